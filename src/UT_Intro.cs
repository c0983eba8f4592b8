/*
 * Plays an intro video while the next scene loads in the background with activation held back. Any
 * key press or the video ending, plus one extra second, ends the intro. Ending shows a loading
 * percentage and lets the scene activate once loading nears completion.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.Events;
using TMPro;
using UnityEngine.SceneManagement;

public class UT_Intro : MonoBehaviour
{
    public string loadScene;
    VideoPlayer video;
    float videoTime;

    bool hasSkipped;
    public UnityEvent onSkip;
    public UnityEvent onEnd;

    AsyncOperation loadMenuOperation;

    public TMP_Text loadPercentageText;

    private void Start()
    {
        video = GetComponent<VideoPlayer>();
        // One second of slack past the clip length before the intro ends on its own.
        videoTime = (float)video.length + 1f;
        StartCoroutine(Initialization());
    }

    private void Update()
    {
        // The flag stops EndIntro from running twice.
        if(hasSkipped) { return; }
        if(Input.GetKeyDown(KeyCode.Space) || Input.GetButtonDown("Jump") || Input.anyKeyDown)
        {
            EndIntro();
        }
        else if(videoTime <= 0)
        {
            EndIntro();
        }

        videoTime -= Time.deltaTime;
    }
    
    private void EndIntro()
    {
        video.Stop();
        hasSkipped = true;
        loadPercentageText.transform.parent.gameObject.SetActive(true);
        loadPercentageText.text = "Loading: " + "0" + "%";
        StartCoroutine(EndIntroSequence());
    }

    IEnumerator Initialization()
    {
        // The loading panel's parent is shown for a single frame, then hidden, before the async
        // load begins.
        loadPercentageText.transform.parent.gameObject.SetActive(false);
        yield return null;
        loadPercentageText.transform.parent.gameObject.SetActive(true);
        yield return null;
        loadPercentageText.transform.parent.gameObject.SetActive(false);

        loadMenuOperation = SceneManager.LoadSceneAsync(loadScene);
        // Unity holds an async load at 0.9 progress while activation is disallowed, so the menu
        // scene cannot appear before the intro ends.
        loadMenuOperation.allowSceneActivation = false;
    }

    IEnumerator EndIntroSequence()
    {
        yield return new WaitForSeconds(.1f);
        onEnd.Invoke();
        yield return new WaitForSeconds(.1f);

        // isDone only becomes true after activation is allowed, so the loop has to enable it once
        // progress reaches the 0.9 hold point, or it would never end.
        while (!loadMenuOperation.isDone)
        {
            loadPercentageText.text = "Loading: " + Mathf.RoundToInt(loadMenuOperation.progress * 100).ToString() + "%";
            yield return null;
            yield return null;
            if (loadMenuOperation.progress >= 0.89)
            {
                loadMenuOperation.allowSceneActivation = true;
            }
        }

        loadPercentageText.text = "Loading: " + Mathf.RoundToInt(loadMenuOperation.progress * 100).ToString() + "%";
        loadMenuOperation.allowSceneActivation = true;
    }
}
