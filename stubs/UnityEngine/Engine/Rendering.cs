// Stand-in for Unity's rendering classes (Camera, Renderer family, Material, Shader, textures, Sprite, Mesh, Gizmos, GL, ScreenCapture); the Unity engine can't be had here. Nothing is drawn; values are stored.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public partial class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        public static CameraCallback onPreRender;

        /// <summary>The camera being rendered (inside Render), else null.</summary>
        public static Camera current { get; private set; }

        /// <summary>The first enabled camera tagged "MainCamera" on an active object.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (c.enabled && c.gameObject.CompareTag("MainCamera")) return c;
                }
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public DepthTextureMode depthTextureMode { get; set; }

        /// <summary>Perspective projection for the fixed screen's aspect.</summary>
        public Matrix4x4 projectionMatrix
        {
            get
            {
                float f = 1f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                float n = nearClipPlane, fa = farClipPlane;
                Matrix4x4 m = new Matrix4x4();
                m.m00 = f * Screen.height / Screen.width;
                m.m11 = f;
                m.m22 = -(fa + n) / (fa - n);
                m.m23 = -2f * fa * n / (fa - n);
                m.m32 = -1f;
                return m;
            }
        }

        /// <summary>Host-facing: raises onPreRender, OnPreRender on the camera's scripts and OnRenderObject on all scripts, with current set (draws nothing).</summary>
        public void Render()
        {
            Camera before = current;
            current = this;
            try
            {
                onPreRender?.Invoke(this);
                foreach (Component c in GetComponents<MonoBehaviour>())
                {
                    MonoBehaviour mb = (MonoBehaviour)c;
                    if (mb.enabled && mb.L.started)
                    {
                        Runtime.CallMessage(mb, "OnPreRender");
                    }
                }
                Runtime.Phase("OnRenderObject", false);
            }
            finally
            {
                current = before;
            }
        }
    }

    public partial class Renderer : Component
    {
        Material[] mats = new Material[0];

        public bool enabled { get; set; } = true;

        /// <summary>World bounds of the MeshFilter's mesh, else a point at the position.</summary>
        public Bounds bounds
        {
            get
            {
                MeshFilter mf = GetComponent<MeshFilter>();
                Mesh mesh = mf != null ? mf.sharedMesh : null;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                Bounds local = mesh.bounds;
                var b = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 c = new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z);
                    b.Encapsulate(transform.TransformPoint(c));
                }
                return b;
            }
        }

        public Material sharedMaterial
        {
            get => mats.Length > 0 ? mats[0] : null;
            set { mats = new[] { value }; }
        }

        /// <summary>Like Unity: the first access (also on a clone) makes instance copies of the shared materials.</summary>
        public Material material
        {
            get => materials.Length > 0 ? mats[0] : null;
            set => materials = new[] { value };
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < mats.Length; i++)
                {
                    if (mats[i] != null && !ReferenceEquals(mats[i].owner, this))
                    {
                        mats[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)", owner = this };
                    }
                }
                return (Material[])mats.Clone();
            }
            set
            {
                mats = value == null ? new Material[0] : (Material[])value.Clone();
                foreach (Material m in mats)
                {
                    if (m != null && m.owner == null) m.owner = this;
                }
            }
        }

        public void SetMaterials(List<Material> materials) { this.materials = materials.ToArray(); }
    }

    public partial class MeshRenderer : Renderer { }

    public partial class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public partial class SpriteRenderer : Renderer
    {
        static Material defaultMaterial;

        // Like Unity, a new sprite renderer starts with the default sprite material.
        public SpriteRenderer()
        {
            if (defaultMaterial == null) defaultMaterial = new Material(Shader.Find("Sprites/Default")) { name = "Sprites-Default" };
            sharedMaterial = defaultMaterial;
        }

        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public partial class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();

        internal T Get<T>(string name, T fallback) => values.TryGetValue(Shader.PropertyToID(name), out var v) && v is T t ? t : fallback;
        internal void Put(string name, object value) => values[Shader.PropertyToID(name)] = value;

        public void SetFloat(string name, float value) => Put(name, value);
        public void SetMatrix(string name, Matrix4x4 value) => Put(name, value);
    }

    public partial class Material : Object
    {
        readonly MaterialPropertyBlock props = new MaterialPropertyBlock();

        // The renderer this material is the instance of (set by Renderer.material/materials).
        internal Renderer owner;

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            foreach (var kv in source.props.values) props.values[kv.Key] = kv.Value;
        }

        public Shader shader { get; set; }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public void SetFloat(string name, float value) => props.Put(name, value);
        public void SetColor(string name, Color value) => props.Put(name, value);
        public void SetTexture(string name, Texture value) => props.Put(name, value);
        public void SetVector(string name, Vector4 value) => props.Put(name, value);
        public void SetTextureOffset(string name, Vector2 value) => props.Put(name + "_ST_Offset", value);
        public float GetFloat(string name) => props.Get(name, 0f);
        public Color GetColor(string name) => props.Get(name, default(Color));
        public Texture GetTexture(string name) => props.Get<Texture>(name, null);
    }

    public partial class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id))
                {
                    // Ids here are handed out as 1, 2, 3 in order of first use within the process,
                    // for example "_MainTex" then "_Color" gives 1 then 2. Unity's ids are other
                    // numbers, so only equality between ids carries over.
                    id = ids.Count + 1;
                    ids[name] = id;
                }
                return id;
            }
        }

        /// <summary>A shader object for any name (the build's shaders are not loaded here).</summary>
        public static Shader Find(string name)
        {
            // Shader.Find in Unity returns null for a name that matches no shader. Here every name
            // gets a shader object, cached per name so repeated lookups return the same one.
            if (!shaders.TryGetValue(name, out Shader s))
            {
                s = new Shader { name = name };
                shaders[name] = s;
            }
            return s;
        }

        public static void SetGlobalFloat(string name, float value) => globals[PropertyToID(name)] = value;
        public static void SetGlobalInt(string name, int value) => globals[PropertyToID(name)] = (float)value;
        public static void SetGlobalVector(string name, Vector4 value) => globals[PropertyToID(name)] = value;
        public static void SetGlobalTexture(string name, Texture value) => globals[PropertyToID(name)] = value;
        public static void SetGlobalVectorArray(string name, Vector4[] values) => globals[PropertyToID(name)] = (Vector4[])values.Clone();
        public static void SetGlobalVectorArray(string name, List<Vector4> values) => globals[PropertyToID(name)] = values.ToArray();
        public static float GetGlobalFloat(string name) => globals.TryGetValue(PropertyToID(name), out var v) && v is float f ? f : 0f;
        public static Vector4 GetGlobalVector(string name) => globals.TryGetValue(PropertyToID(name), out var v) && v is Vector4 f ? f : default;
    }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public partial class Texture2D : Texture
    {
        readonly Color[] pixels;

        /// <summary>
        /// textureFormat and mipChain are ignored here. Unity uses them for the pixel layout and
        /// for building mipmaps.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[Math.Max(0, width * height)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color;
        }

        /// <summary>
        /// Apply does nothing here, while Unity uploads the pixels to the GPU. SetPixel has already
        /// written to the array.
        /// </summary>
        public void Apply() { }
    }

    public partial class RenderTexture : Texture
    {
        /// <summary>
        /// depth is ignored here, while Unity uses it for the depth buffer's bit count.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        /// <summary>
        /// Release frees nothing here, while Unity releases the GPU-side texture.
        /// </summary>
        public void Release() { }
    }

    public partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        /// <summary>Host-facing too: a blank placeholder is Sprite.Create(null, rect, pivot), then a name.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            // pixelsPerUnit is dropped here, while Unity uses it to size the sprite in world
            // units.
            return new Sprite { texture = texture, rect = rect, pivot = pivot };
        }
    }

    public partial class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];

        // The MeshFilter this mesh is the instance of (set by MeshFilter.mesh).
        internal MeshFilter owner;

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set { verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
        public int[] triangles { get; set; } = new int[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = new Bounds(); return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (Vector3 v in verts) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            int[] t = triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 f = Vector3.Cross(verts[t[i + 1]] - verts[t[i]], verts[t[i + 2]] - verts[t[i]]);
                n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }
    }

    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        /// <summary>Like Unity: the first access (also on a clone) makes an instance copy of the shared mesh.</summary>
        public Mesh mesh
        {
            get
            {
                Mesh m = sharedMesh;
                if (m != null && !ReferenceEquals(m.owner, this))
                {
                    sharedMesh = new Mesh { name = m.name + " Instance", vertices = m.vertices, triangles = m.triangles, normals = m.normals, uv = m.uv, bounds = m.bounds, owner = this };
                }
                return sharedMesh;
            }
            set
            {
                sharedMesh = value;
                if (value != null && value.owner == null) value.owner = this;
            }
        }
    }

    /// <summary>Draws nothing.</summary>
    public static partial class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling = true) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling, Color tint) { }
    }

    public static partial class GL
    {
        /// <summary>
        /// Unity converts the matrix to the graphics API's conventions, such as depth range and a
        /// vertical flip when renderIntoTexture is true on some APIs. Here it is returned
        /// unchanged, so renderIntoTexture has no effect.
        /// </summary>
        public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture) => proj;
    }

    public static partial class ScreenCapture
    {
        /// <summary>Writes a blank placeholder PNG of the screen size (times superSize).</summary>
        public static void CaptureScreenshot(string filename, int superSize = 1)
        {
            int s = Math.Max(1, superSize);
            string dir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(filename));
            System.IO.Directory.CreateDirectory(dir);
            // The file is written at once here, while Unity writes it later in the frame after
            // rendering. A file check straight after the call therefore succeeds here but may fail
            // in Unity.
            System.IO.File.WriteAllBytes(filename, Png.Blank(Screen.width * s, Screen.height * s));
        }
    }

    /// <summary>Minimal PNG writer: an opaque black RGBA image.</summary>
    internal static class Png
    {
        internal static byte[] Blank(int w, int h)
        {
            var raw = new System.IO.MemoryStream();
            for (int y = h - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < w; x++)
                {
                    raw.WriteByte(0); raw.WriteByte(0); raw.WriteByte(0); raw.WriteByte(255);
                }
            }
            byte[] data = raw.ToArray();
            var z = new System.IO.MemoryStream();
            z.WriteByte(0x78); z.WriteByte(0x9C);
            using (var d = new System.IO.Compression.DeflateStream(z, System.IO.Compression.CompressionLevel.Fastest, true))
            {
                d.Write(data, 0, data.Length);
            }
            uint a = 1, b = 0;
            foreach (byte d in data) { a = (a + d) % 65521; b = (b + a) % 65521; }
            WriteBE(z, (b << 16) | a);
            var png = new System.IO.MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new System.IO.MemoryStream();
            WriteBE(ihdr, (uint)w); WriteBE(ihdr, (uint)h);
            ihdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            Chunk(png, "IHDR", ihdr.ToArray());
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteBE(System.IO.Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
        }

        static void Chunk(System.IO.Stream s, string type, byte[] data)
        {
            byte[] t = System.Text.Encoding.ASCII.GetBytes(type);
            WriteBE(s, (uint)data.Length);
            s.Write(t, 0, 4);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte[] part in new[] { t, data })
            {
                foreach (byte d in part)
                {
                    crc ^= d;
                    for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            WriteBE(s, ~crc);
        }
    }
}
