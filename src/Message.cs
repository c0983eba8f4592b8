/*
 * A modal message box. An Initialize overload fills in its text and callbacks and focuses
 * firstSelect. Each button calls CloseMessage or OptionA, which runs its optional callback, then
 * exitFunction, then destroys the box and plays a button sound. Subclasses can override Initialize
 * to change how a packet is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class Message : MonoBehaviour
{
	public string messageText;

	public Text textObject;

	public Text closeText;

	public Text optionAText;

	internal System.Action closeFunction;

	internal System.Action optionAFunction;

	/// <summary>
	/// Both buttons call this without a null check, so it must be assigned before either button is
	/// pressed.
	/// </summary>
	public System.Action exitFunction;

	public Selectable firstSelect;

	private void Start()
	{
	}

	private void Update()
	{
	}

	public void CloseMessage(string s)
	{
		if (closeFunction != null)
		{
			closeFunction();
		}
		exitFunction();
		Object.Destroy(base.gameObject);
		OS_Manager.soundPlayer.PlaySound("os:app-button");
	}

	public void OptionA(string s)
	{
		if (optionAFunction != null)
		{
			optionAFunction();
		}
		exitFunction();
		Object.Destroy(base.gameObject);
		OS_Manager.soundPlayer.PlaySound("os:app-button");
	}

	public virtual void Initialize(string message, string closeString)
	{
		textObject.text = message;
		closeText.text = closeString;
		firstSelect.Select();
	}

	public virtual void Initialize(string message, System.Action cF, string closeString)
	{
		textObject.text = message;
		closeFunction = cF;
		closeText.text = closeString;
		firstSelect.Select();
	}

	/// <summary>
	/// Also reveals the option A button, which is the parent of optionAText; the shorter overloads
	/// leave it as it was.
	/// </summary>
	public virtual void Initialize(string message, System.Action cF, string closeString, System.Action aF, string aString)
	{
		textObject.text = message;
		closeFunction = cF;
		closeText.text = closeString;
		optionAFunction = aF;
		optionAText.text = aString;
		optionAText.transform.parent.gameObject.SetActive(true);
		firstSelect.Select();
	}

	public virtual void Initialize(Message_Manager.Message_Packet packet)
	{
		textObject.text = packet.message;
		// A packet without a close callback keeps any closeFunction already set.
		if (packet.closeFunction != null)
		{
			closeFunction = packet.closeFunction;
		}
		closeText.text = packet.closeText;
		if (packet.optionAFunction != null)
		{
			optionAFunction = packet.optionAFunction;
			optionAText.text = packet.aText;
			optionAText.transform.parent.gameObject.SetActive(true);
		}
		else
		{
			optionAText.transform.parent.gameObject.SetActive(false);
		}
		firstSelect.Select();
	}
}
