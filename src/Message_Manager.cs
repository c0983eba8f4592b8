/*
 * Creates message popups from packets and tracks whether one is on screen. CreateMessage
 * instantiates the prefab of the first MessageType whose name equals packet.type under
 * messageParent, initializes it with the packet and shows the blocker. It also adds HideBlocker to
 * the message's exitFunction, so closing the message hides the blocker and clears showingMessage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Message_Manager : MonoBehaviour
{
	public Transform messageParent;
	public Transform blocker;

	[Serializable]
	public class MessageType
	{
		public string name;
		public Message messageAsset;

	}

	public List<MessageType> messageTypes;

	public class Message_Packet
	{
		public string type;
		public string message;
		public string closeText;
		public string aText;
		public Action closeFunction;
		public Action optionAFunction;
		public Vector2 screenPos;
		public List<string> data;

	}

	public void HideBlocker()
	{
		blocker.gameObject.SetActive(false);
		showingMessage = false;
	}

	public void ShowBlocker()
	{
		blocker.gameObject.SetActive(true);
		showingMessage = true;
	}

	public Message CreateMessage(Message_Packet packet)
	{
		foreach (MessageType m in messageTypes)
		{
			if (m.name == packet.type)
			{
				Message mes = Instantiate(m.messageAsset, packet.screenPos, Quaternion.identity, messageParent);
				// Instantiate's position argument is in world space, so localPosition is set
				// afterwards to place the message at screenPos relative to messageParent.
				mes.transform.localPosition = packet.screenPos;
				mes.Initialize(packet);
				mes.exitFunction += HideBlocker;
				ShowBlocker();
				return mes;
			}
				
		}


		{
			// When no name matches, the first entry is used, so messageTypes must hold at least
			// one entry or the indexing throws.
			Message mes = Instantiate(messageTypes[0].messageAsset, packet.screenPos, Quaternion.identity, messageParent);
			mes.transform.localPosition = packet.screenPos;
			mes.Initialize(packet);
			mes.exitFunction += HideBlocker;
			ShowBlocker();
			return mes;
		}
	}

	public bool showingMessage;


	public bool IsShowingMessage()
	{
		return showingMessage;
	}
}
