/*
 * Converts values to and from byte arrays with BitConverter, in the machine's byte order, and
 * builds packets with a length header. Vectors take 12 bytes, as three floats. Quaternions and
 * directions are squeezed to one byte per component by mapping -1..1 onto 0..255. Each decoder
 * reads from an optional start offset s.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PacketEncoder
{
    public byte[] EmptyArray()
    {
        // Returns a single byte holding 0, the encoding of false.
        return BitConverter.GetBytes(false);
    }


    public byte[] SoloByte(byte s)
    {
        // The byte is widened to a short, so the result has two bytes; on a little-endian machine,
        // 7 gives {7, 0}.
        return BitConverter.GetBytes((short)s);
    }
    
    public byte[] Bool2Byte(bool i)
    {
        return BitConverter.GetBytes(i);
    }
    
    public byte[] Float2Bytes(float i)
    {
        return BitConverter.GetBytes(i);
    }

    public byte[] Int2Bytes(int i)
    {
        return BitConverter.GetBytes(i);
    }

    public byte[] Vector32Bytes(Vector3 i)
    {
        List<Byte> bytes = new List<Byte>();
        bytes.AddRange(BitConverter.GetBytes(i.x));
        bytes.AddRange(BitConverter.GetBytes(i.y));
        bytes.AddRange(BitConverter.GetBytes(i.z));
        return bytes.ToArray();
    }

    public bool Bytes2Bool(byte[] b, int s = 0)
    {
        return BitConverter.ToBoolean(b, s);
    }

    public Vector3 Bytes2Vector3(byte[] b, int s = 0)
    {
        if (b.Length < 12)
        {
            Debug.Log("Byte array not long enough " + b.Length);
            return Vector3.zero;
        }
        return new Vector3
        {
            x = BitConverter.ToSingle(b, s),
            y = BitConverter.ToSingle(b, 4 + s),
            z = BitConverter.ToSingle(b, 8 + s),
        };

    }

    public byte[] Quaternion2Bytes(Quaternion q)
    {
        List<Byte> bytes = new List<Byte>();

        // Each component in -1..1 maps to 0..255 and is truncated toward zero: w = 0.5 gives 1.5 /
        // 2 * 255 = 191.25, which is stored as 191.
        bytes.Add((byte)((q.w + 1f)/2f * 255));
        bytes.Add((byte)((q.x + 1f)/2f * 255));
        bytes.Add((byte)((q.y + 1f)/2f * 255));
        bytes.Add((byte)((q.z + 1f)/2f * 255));

        return bytes.ToArray();
    }
    public Quaternion Bytes2Quaternion(byte[] b, int s = 0)
    {
        if (b.Length < 4)
        {
            Debug.Log("Byte array not long enough " + b.Length);
            return Quaternion.identity;
        }
        // Reverses Quaternion2Bytes: 191 decodes to 191 / 255 * 2 - 1 ≈ 0.498. Each component can
        // be off by up to about 0.008, and the result is not renormalized.
        return new Quaternion
        {
            w = b[s]/255f * 2f - 1f,
            x = b[1 + s]/255f * 2f - 1f,
            y = b[2 + s]/255f * 2f - 1f,
            z = b[3 + s]/255f * 2f - 1f,
        };

    }

    public byte[] Dir2Bytes(Vector3 d)
    {
        List<Byte> bytes = new List<Byte>();

        // Uses the same mapping as quaternions, so a component of -1 gives 0 and 1 gives 255.
        bytes.Add((byte)((d.x+1)/2f * 255));
        bytes.Add((byte)((d.y+1)/2f * 255));
        bytes.Add((byte)((d.z+1)/2f * 255));

        return bytes.ToArray();
    }
    
    public Vector3 Bytes2Dir(byte[] b, int s = 0)
    {
        if (b.Length < 3)
        {
            Debug.Log("Byte array not long enough " + b.Length);
            return Vector3.zero;
        }
        return new Vector3
        {
            x = (b[s]/ 255f * 2f - 1f),
            y = ((b[1 + s]/ 255f) * 2f - 1f),
            z = ((b[2 + s]/ 255f) * 2f - 1f),
        };

    }

    //return the array of bytes used to send into the packet
    public byte[] PackByte(byte x, UInt16 y, byte command, byte[] z)
    {   
        // Before the length field is inserted, the layout is x, then y in two bytes, then command,
        // then the payload z.
        List<Byte> bytes = new List<byte>();
        bytes.Add(x);
        bytes.AddRange(BitConverter.GetBytes(y));
        bytes.Add(command);
        bytes.AddRange(z);

        // Inserts a two-byte length right after x. Count is read before the insertion, so adding 2
        // makes the field equal the full packet length. With a 4-byte z: 1 + 2 + 1 + 4 = 8, so the
        // field holds 10 and the array has 10 bytes.
        bytes.InsertRange(1, BitConverter.GetBytes(Convert.ToUInt16(bytes.Count + 2)));   
        return bytes.ToArray();

    }
}
