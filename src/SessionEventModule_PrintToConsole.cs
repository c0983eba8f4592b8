/*
 * On initialization, writes each configured line to the command console and then runs the console
 * command, unless it is an empty string. Messages are logged in list order before the command
 * executes.
 */
using Febucci.UI;
using Febucci.UI.Core;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SessionEventModule_PrintToConsole : SessionEventModule
{
    public List<string> consoleMessages;
    public string consoleCommand;

    public override void Initialize(SessionEvent s)
    {
        base.Initialize(s);
        Activate();
    }

    public override void Activate()
    {
        if(consoleMessages.Count > 0)
        {
            foreach(var msg in consoleMessages)
            {
                CommandConsole.Log(msg, false);
            }
        }

        if(consoleCommand != "")
        {
            CommandConsole.instance.ExecuteCommand(consoleCommand);
        }
        base.Activate();
    }
}
