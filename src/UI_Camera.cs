/*
 * Finds the object named "OSManager" in Start and switches its cursor to crosshairs while the
 * pointer is over this element, then back to the pointer on exit. The static mouseOver flag
 * records the hover state and is shared by every instance.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UI_Camera : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Camera cam;
    public Vector3 mousePos;

    OS_Manager osMan;
    public static bool mouseOver = false;

    // Start is called before the first frame update
    void Start()
    {
        osMan = GameObject.Find("OSManager").GetComponent<OS_Manager>();
    }

    // Update is called once per frame
    void Update()
    {
        MouseOverGame();
    }

    public bool MouseOverGame()
    {
        return mouseOver;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        osMan.SetCursorImage(OS_Manager.cursorType.crosshairs);
        mouseOver = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        osMan.SetCursorImage(OS_Manager.cursorType.pointer);
        mouseOver = false;
    }
}
