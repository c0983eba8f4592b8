/*
 * Window in the OS interface, made of a body image, a contents object and a title bar child named
 * "Title Bar" that is looked up when needed. Clicking the window raises it to the top and fires
 * clickEvent. The title bar drives dragging and calls back into HideContents, ShowContents,
 * MoveToTop and OnMove. Closing fires closeEvent, then deactivates the window.
 */
using UnityEngine;
using DarkMachine.Extensions;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.Events;
using Febucci.UI;
using DarkMachine.UI;
using UnityEngine.SceneManagement;

public class UI_Window : MonoBehaviour, IPointerClickHandler
{
    public GameObject contents;
    private UI_Window_Title titlebar;
    public Sprite windowSprite, flickerSprite;

    private Image image;

    public UnityEvent closeEvent, moveEvent, clickEvent;

    public string dragEndSound;

    void Awake()
    {
        image = GetComponent<Image>();
        if (titlebar == null)
        {
            titlebar = transform.Find("Title Bar").GetComponent<UI_Window_Title>();
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    public UI_Window_Title GetTitleBar()
    {
        if (titlebar == null)
        {
            titlebar = transform.Find("Title Bar").GetComponent<UI_Window_Title>();
        }
        return titlebar;
    }

    public void HideContents()
    {
        contents.SetActive(false);
        image.sprite = flickerSprite;
    }

    public void ShowContents()
    {
        contents.SetActive(true);
        image.sprite = windowSprite;
    }

    public void MoveToTop()
    {
        // The last sibling is drawn last among its siblings, so the window appears in front of
        // them.
        this.transform.SetAsLastSibling();
    }

    public void OnMove()
    {
        moveEvent.Invoke();
    }

    public void OnClick()
    {
        clickEvent.Invoke();
    }

    /// <summary>
    /// Runs two 25 ms steps: contents shown without the title bar, then the title bar without
    /// contents, ending with both shown and the normal sprite.
    /// </summary>
    IEnumerator FlickerShow()
    {
        image.sprite = flickerSprite;
        contents.SetActive(true);
        titlebar.gameObject.SetActive(false);
        yield return new WaitForSeconds(0.025f);
        titlebar.gameObject.SetActive(true);
        contents.SetActive(false);
        yield return new WaitForSeconds(0.025f);
        contents.SetActive(true);
        image.sprite = windowSprite;
    }

    public void Close()
    {
        // Listeners run while the window is still active.
        closeEvent.Invoke();
        this.gameObject.SetActive(false);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        MoveToTop();
        OnClick();
    }
}
