/*
 * Moves an Image's color toward a target each frame, with an optional delayed fade at start.
 * FadeIn targets fully clear, and FadeOut targets the color the Image had at Start; BeginFade
 * picks the initial target after startFadeTime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_Fade : MonoBehaviour
{
	public enum StartFade { none, fadeIn, fadeOut};
	public StartFade startFade;
	public float startFadeTime = 1;
	public float fadeSpeed = 1;

	Image fadeImage;
	Color fadeTarget;
	Color fadeColor;
	// Start is called before the first frame update
	void Start()
	{
		fadeImage = GetComponent<Image>();
		fadeColor = fadeImage.color;
		StartCoroutine(BeginFade());
	}

	IEnumerator BeginFade()
	{
		if(startFade == StartFade.fadeOut)
		{
			// For fadeOut the image starts clear and stays clear during the delay, because the
			// target is read from it next.
			fadeImage.color = Color.clear;
		}
		
		fadeTarget = fadeImage.color;
		yield return new WaitForSeconds(startFadeTime);
		
		switch(startFade)
		{
			case StartFade.none:
				fadeTarget = fadeImage.color;
				break;
			case StartFade.fadeIn:
				fadeTarget = Color.clear;
				break;
			case StartFade.fadeOut:
				fadeImage.color = Color.clear;
				fadeTarget = fadeColor;
				break;
		}
	}

	public void FadeIn()
	{
		fadeTarget = Color.clear;
	}
	public void FadeOut()
	{
		fadeTarget = fadeColor;
	}

	void Update()
	{
		// Lerping from the current color by deltaTime * fadeSpeed approaches the target
		// exponentially; at fadeSpeed 1 and 60 frames per second, each frame covers about 1.7% of
		// the remaining gap.
		fadeImage.color = Color.Lerp(fadeImage.color, fadeTarget, Time.deltaTime * fadeSpeed);
	}
}
