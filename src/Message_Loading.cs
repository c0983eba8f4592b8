/*
 * A message box that fills a progress bar over the number of seconds given in packet.data[0]. It
 * blocks input to the current OS for that time, then closes itself through CloseMessage.
 */
using System.Collections;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

public class Message_Loading : Message
{
	public Image loadingBar;

	private bool initialized;

	private bool hasFinished;

	public override void Initialize(Message_Manager.Message_Packet packet)
	{
		// Parsed with the invariant culture, so "2.5" means two and a half seconds whatever the
		// system locale is.
		float loadTime = float.Parse(packet.data[0], NumberStyles.Float, CultureInfo.InvariantCulture);
		textObject.text = packet.message;
		if (packet.closeFunction != null)
		{
			closeFunction = packet.closeFunction;
		}
		initialized = true;
		StartCoroutine(LoadingAnimation(loadTime));
	}

	private void OnDisable()
	{
		// If the box is disabled before the bar completes, input is restored and the box closes at
		// once, so disabling it does not leave input blocked.
		if (initialized && !hasFinished)
		{
			OS_Manager.GetCurrentOS().SetInteractable(activate: true);
			CloseMessage("done");
		}
	}

	private IEnumerator LoadingAnimation(float loadTime)
	{
		float timer = 0f;
		OS_Manager.GetCurrentOS().SetInteractable(activate: false);
		while (timer < loadTime)
		{
			timer += Time.deltaTime;
			// Bar fraction: with loadTime 2, _Amount is 0.5 after one second; the final frame can
			// push it slightly past 1.
			loadingBar.material.SetFloat("_Amount", timer / loadTime);
			yield return null;
		}
		hasFinished = true;
		OS_Manager.GetCurrentOS().SetInteractable(activate: true);
		CloseMessage("done");
	}
}
