/*
 * Lets a component receive a float; the default ignores it.
 */
using UnityEngine;

[SerializeField]
public interface ValueControl
{
    public void SetValue(float v) { }
}
