/*
 * Registers a console command under commandName while the component is enabled and turns each run
 * of that command into commandEvent.
 */
using UnityEngine;

public class UT_CustomCommand : MonoBehaviour
{
    public string commandName = "customcommand";
    public bool cheat = true;
    public bool addCommandOnEnable = true;

    private void OnEnable()
    {
        if (addCommandOnEnable)
        {
            AddCommand();
        }
    }

    private void OnDisable()
    {
        // Removal goes by name, whether or not this component added the command.
        RemoveCommand();
    }

    public void AddCommand()
    {
        CommandConsole.AddCommand(commandName, CustomCommand, cheat);
    }

    public void RemoveCommand()
    {
        CommandConsole.RemoveCommand(commandName);
    }

    public UnityEngine.Events.UnityEvent commandEvent;

    /// <summary>
    /// The console's arguments are ignored; every run just invokes the event.
    /// </summary>
    public void CustomCommand(string[] args)
    {
        commandEvent.Invoke();
    }
}
