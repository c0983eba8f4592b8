/*
 * Shows the text of the window's file as pages the user can flip through. Start reads the file
 * text, using the TextAsset when one is set and the raw data string otherwise. It splits the text
 * on "</page>" markers, trims leading whitespace from each page, shows the first page and sets up
 * the controls. ChangePage moves by an offset and ignores any step that would leave the page
 * range. UpdateButtons keeps the counter and both arrows in step with curPage.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class App_DocumentReader : MonoBehaviour
{
    OS_Window window;
    public TMP_Text text, pageCounter;
    string[] pages;
    int curPage;
    public Button rightButton, leftButton;
    RectTransform rectTransform;
    private void Start()
    {
        window = GetComponent<OS_Window>();
        string source = "";
        if (window.file.fileInfo.textAssetData == null)
        {
            source = window.file.fileInfo.data;
        }
        else
        {
            source = window.file.fileInfo.textAssetData.text;
        }
        pages = new string[]{ source };
        Debug.Log(source);
        if (source.Contains("</page>"))
        {
            // Example: "A</page>\nB" gives "A" and "\nB", and the trim below turns the second into
            // "B". Text after the last marker becomes a final page, which may be empty.
            pages = source.Split("</page>");
        }
        for (int i = 0; i < pages.Length; i++)
        {
            if (pages[i].Length > 0)
            {
                pages[i] = pages[i].TrimStart();
            }
        }
        
        text.text = pages[0];
        rectTransform = GetComponent<RectTransform>();
        UpdateButtons();
    }

    public void ChangePage(int i)
    {
        // A step below page 0 or past the last page is dropped with no sound, e.g. ChangePage(-1)
        // on the first page.
        if (curPage + i < 0 || (curPage + i >= pages.Length))
        {
            return;
        }
        curPage += i;
        text.text = pages[curPage];
        OS_Manager.soundPlayer.PlaySound("os:click");
        UpdateButtons();
    }

    void UpdateButtons()
    {
        if (pages.Length > 1)
        {
            // The counter is 1-based, so curPage 0 of 3 shows "Page 1/3". A single page shows no
            // counter.
            pageCounter.text = string.Format("Page {0}/{1}", curPage + 1, pages.Length);
        }
        else
        {
            pageCounter.text = "";
        }
        // The right arrow is hidden on the last page and the left arrow on the first, so a single
        // page hides both.
        if (curPage + 1 >= pages.Length)
        {
            rightButton.gameObject.SetActive(false);
        }
        else
        {
            rightButton.gameObject.SetActive(true);
        }

        if ((curPage - 1) < 0)
        {
            leftButton.gameObject.SetActive(false);
        }
        else
        {
            leftButton.gameObject.SetActive(true);
        }
    }
}
