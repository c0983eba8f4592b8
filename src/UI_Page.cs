/*
 * Marks a page object and holds the title UI_PageHolder shows for it.
 */
using UnityEngine;

public class UI_Page : MonoBehaviour
{
    public string title;
}
