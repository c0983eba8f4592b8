/*
 * Shows one page at a time from a list and labels it with its title and position. NextPage and
 * PreviousPage wrap the index and then refresh through UpdatePage.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class UI_PageHolder : MonoBehaviour
{
    public int currentPage = 0;
    public List<UI_Page> pages;
    public TMP_Text pageTitle;

    void Start()
    {
        UpdatePage();
    }

    public void UpdatePage()
    {
        for(int i = 0; i < pages.Count; i++)
        {
            if(currentPage == i)
            {
                pages[i].gameObject.SetActive(true);
            }
            else
            {
                pages[i].gameObject.SetActive(false);
            }
        }

        if(pageTitle != null)
        {
            // The position counts from one, so index 1 of 4 pages titled Map reads "Map (2/4)".
            // The pages list must not be empty while a title label is set.
            pageTitle.text = pages[currentPage].title + string.Format(" ({0}/{1})", currentPage + 1, pages.Count);
        }
    }

    public void NextPage()
    {
        currentPage++;

        // With 3 pages, index 2 becomes 3, fails this bound and wraps to 0.
        if (currentPage >= pages.Count)
        {
            currentPage = 0;
        }

        UpdatePage();
    }

    public void PreviousPage()
    {
        currentPage--;

        if (currentPage < 0)
        {
            currentPage = pages.Count - 1;
        }
        UpdatePage();
    }
}
