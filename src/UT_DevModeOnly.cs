/*
 * Declares no fields or methods, so it adds nothing beyond being on an object.
 */
using UnityEngine;

public class UT_DevModeOnly : MonoBehaviour
{

}
