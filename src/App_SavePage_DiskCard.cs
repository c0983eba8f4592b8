/*
 * Shows a disk's name and capacity, e.g. "Capacity: 3x".
 */
using UnityEngine;
using TMPro;

public class App_SavePage_DiskCard : MonoBehaviour
{
    public TMP_Text text;

    internal void Initialize(string diskName, int capacity)
    {
        text.text = $"{diskName}\nCapacity: {capacity}x";
    }
}
