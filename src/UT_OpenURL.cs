/*
 * Opens the address field with Application.OpenURL each time Open is called.
 */
using UnityEngine;

public class UT_OpenURL : MonoBehaviour
{
    public string address;

    public void Open()
    {
        Application.OpenURL(address);
    }
}
