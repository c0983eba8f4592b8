/*
 * Shows the shared right-click menu: while enabled it listens on the static OnClick, and each call
 * clears the old rows, builds one button per option and positions the menu near the mouse.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class ContextMenu_Manager : MonoBehaviour
{
    public Text tipText;
    public RectTransform contextMenu;

    /// <summary>
    /// Static so any ContextMenu reaches the enabled manager directly.
    /// </summary>
    public static System.Action<string, Vector2, List<ContextMenu.ContextOption>> OnClick;
    public Button contextOptionPrefab;

    private void OnEnable()
    {
        OnClick += ShowMenu;
    }
    private void OnDisable()
    {
        OnClick -= ShowMenu;
    }

    // Start is called before the first frame update
    void Start()
    {
        contextMenu.gameObject.SetActive(false);
    }

    void ShowMenu(string tip, Vector2 mousePos, List<ContextMenu.ContextOption> options)
    {
        contextMenu.gameObject.SetActive(true);
        OS_Manager.soundPlayer.PlaySound("tap");
        foreach (Transform child in contextMenu) { Destroy(child.gameObject); }

        for (int i = 0; i < options.Count; i++)
        {
            ContextMenu.ContextOption option = options[i];

            Button optObj = Instantiate(contextOptionPrefab, contextMenu.position, Quaternion.identity, contextMenu.transform);
            // Rows stack downward 19 units apart; the third option (i 2) sits at y -38.
            optObj.transform.localPosition = new Vector3(0, i * -19, 0);
            optObj.transform.GetChild(0).GetComponent<Text>().text = option.text;
            // Each button runs its option's event and then hides the menu.
            optObj.onClick.AddListener(delegate
            {
                option.clickEvent?.Invoke();
            });

            UnityAction hideMenu = new UnityAction(HideMenu);

            optObj.onClick.AddListener(hideMenu);
        }

        contextMenu.gameObject.SetActive(true);

        Vector3 pos = new Vector2(mousePos.x, mousePos.y);
        // With width 100 and mouse x 450 (past 512 - 100) the menu shifts left by 70; with mouse y
        // below half the height it rises by half the height.
        if (OS_Manager.mousePosition.x > 512 - contextMenu.sizeDelta.x)
        {
            pos.x -= contextMenu.sizeDelta.x * 0.7f;
        }
        if (OS_Manager.mousePosition.y < contextMenu.sizeDelta.y / 2)
        {
            pos.y += contextMenu.sizeDelta.y / 2;
        }
        contextMenu.transform.position = pos;
    }

    void HideMenu()
    {
        OS_Manager.soundPlayer.PlaySound("click");
        contextMenu.gameObject.SetActive(false);
    }
}
