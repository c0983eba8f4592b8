/*
 * On initialization, forwards each configured message in list order to the module with the
 * matching target ID through the owning session event. Base activation runs afterwards.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SessionEventModule_SendMessageToModules : SessionEventModule
{
    [System.Serializable]
    public class Message
    {
        public string targetID;
        public string message;
    }

    public List<Message> messages;

    public override void Initialize(SessionEvent s)
    {
        base.Initialize(s);

        Activate();
    }

    public override void Activate()
    {
        foreach (var message in messages)
        {
            sessionEvent.SendMessageToModule(message.targetID, message.message);
        }
        base.Activate();
    }
}
