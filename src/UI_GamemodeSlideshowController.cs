/*
 * Cycles through gamemode art by crossfading two stacked Images. Start keeps only the unlocked
 * slide groups, and each enable restarts the loop coroutine. The loop shows a random sprite from
 * each group in turn for displayTime seconds, then fades to the next over fadeDuration. Which
 * Image holds the current slide alternates each step and is tracked by isForegroundActive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_GamemodeSlideshowController : MonoBehaviour
{
    [Header("Slide Data")]
    public List<SlideHolder> slides;

    [Header("UI References")]
    public Image imageForeground;
    public Image imageBackground;

    private List<SlideHolder> currentSlides = new List<SlideHolder>();

    [Header("Timing")]
    public float displayTime = 2.0f;
    public float fadeDuration = 1.0f;

    private bool isForegroundActive = true;

    [Serializable]
    public class SlideHolder
	{
        public List<Sprite> slideImages;

        //if not set, is unlocked by default
        public string unlockFlagID;

        public bool IsUnlocked()
		{
            if(unlockFlagID == "")
			{
                return true;
			}
            return StatManager.saveData.GetFlagState(unlockFlagID);
        }

        public Sprite GetRandomSlideSprite()
		{
            if(slideImages == null || slideImages.Count == 0)
			{
                return null;
			}

            // The int overload of Random.Range excludes the upper bound, so the index spans 0 to
            // Count - 1.
            int index = UnityEngine.Random.Range(0, slideImages.Count);

            return slideImages[index];
        }
	}

	private void Start()
	{
		if (slides == null || slides.Count == 0)
		{
			Debug.LogWarning("No slides assigned to the slideshow.");
			return;
		}

        foreach(SlideHolder i in slides)
		{
            if(i.IsUnlocked() == true)
			{
                currentSlides.Add(i);
			}
		}
    }

	private void OnEnable()
	{
        // Stopping first keeps a re-enable from running two loops that fight over the same Images.
        StopAllCoroutines();
        StartCoroutine(SlideshowLoop());
    }

    private IEnumerator SlideshowLoop()
    {
        // Waiting one frame lets Start fill currentSlides, since on the first enable OnEnable runs
        // before Start.
        yield return null;

        imageForeground.sprite = currentSlides[0].GetRandomSlideSprite();
        
        SetImageAlpha(imageForeground, 1f);
        SetImageAlpha(imageBackground, 0f);

        int currentIndex = 0;

        yield return new WaitForSeconds(displayTime);

        while (true)
        {
            // The index wraps: with 3 unlocked slides, index 2 is followed by (2 + 1) % 3 = 0.
            int nextIndex = (currentIndex + 1) % currentSlides.Count;
            Sprite nextSprite = currentSlides[nextIndex].GetRandomSlideSprite();

            if (isForegroundActive)
            {
                // The next sprite sits fully opaque behind the foreground, so fading the
                // foreground out reveals it.
                imageBackground.sprite = nextSprite;
                SetImageAlpha(imageBackground, 1f);

                yield return StartCoroutine(FadeOut(imageForeground));
                isForegroundActive = false;
            }
            else
            {
                imageForeground.sprite = nextSprite;
                // Here the background holds the current slide, so the foreground fades in over it.
                // The background is then cleared so the next step starts from the foreground
                // again.
                SetImageAlpha(imageForeground, 0f);

                yield return StartCoroutine(FadeIn(imageForeground));
                SetImageAlpha(imageBackground, 0f);
                isForegroundActive = true;
            }

            currentIndex = nextIndex;

            yield return new WaitForSeconds(displayTime);
        }
    }

	private IEnumerator FadeIn(Image img)
    {
        float elapsed = 0f;
        SetImageAlpha(img, 0f);

        // elapsed uses scaled delta time. A fadeDuration of zero or less skips the loop, and the
        // assignment after it sets the end alpha at once.
        while (elapsed < fadeDuration)
        {
            elapsed += Time.deltaTime;
            float alpha = Mathf.Clamp01(elapsed / fadeDuration);
            SetImageAlpha(img, alpha);
            yield return null;
        }

        SetImageAlpha(img, 1f);
    }

    private IEnumerator FadeOut(Image img)
    {
        float elapsed = 0f;
        SetImageAlpha(img, 1f);

        while (elapsed < fadeDuration)
        {
            elapsed += Time.deltaTime;
            float alpha = Mathf.Clamp01(elapsed / fadeDuration);
            SetImageAlpha(img, 1f - alpha);
            yield return null;
        }

        SetImageAlpha(img, 0f);
    }

    private void SetImageAlpha(Image img, float alpha)
    {
        // Only the alpha changes; the Image's RGB tint is kept.
        if (img == null) return;
        Color c = img.color;
        c.a = alpha;
        img.color = c;
    }
}
