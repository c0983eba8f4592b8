/*
 * Turns a second count into a time string through TimeSpan; with the default mm:ss format hours
 * drop out, so 3725 seconds gives 02:05.
 */
using UnityEngine;

public class DarkMachineFunctions : MonoBehaviour
{
    public static System.Action<float> offsetAction;
    public static string SecondsToTimeString(float seconds, string format = @"mm\:ss")
    {
        var t = System.TimeSpan.FromSeconds(seconds);

        return t.ToString(format);
    }
}
