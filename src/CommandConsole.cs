/*
 * A persistent in-game developer console: Shift plus backquote toggles a panel whose input line is
 * run as a command, and output is appended to a scrolling text history. Commands live in a
 * lowercase-keyed dictionary for lookup and in a name-sorted list used by help and Tab completion,
 * and other components register theirs through the static AddCommand. Commands flagged as cheats
 * run only when the static cheatsEnabled flag is on and the current game mode allows cheats, and
 * the first such run sets hasCheated and shows the cheat tracker. Static Log and LogError write to
 * both the history and the Unity log.
 */
using Febucci.UI.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CommandConsole : MonoBehaviour
{
    public GameObject consoleUI;
    public TMPro.TMP_Text historyText;
    public TMPro.TMP_InputField inputField;
    public ScrollRect historyScrollRect;
    /// <summary>
    /// Set by the first console to wake and read by every static helper here; Log, LogError,
    /// AddCommand and RemoveCommand do nothing while it is null.
    /// </summary>
    public static CommandConsole instance;

    /// <summary>
    /// Every line submitted with Return, in order, including unknown commands; the Up and Down
    /// arrows browse it.
    /// </summary>
    private List<string> commandHistory = new List<string>();
    private List<string> enteredCommands = new List<string>();
    /// <summary>
    /// Position in commandHistory for arrow navigation; ExecuteCommand resets it to Count, one past
    /// the last entry, so the first Up lands on the newest line.
    /// </summary>
    private int commandHistoryIndex = -1;

    public static bool cheatsEnabled = false;
    /// <summary>
    /// Set once a cheat command runs or cheats are switched on, and cleared here only when a
    /// console wakes.
    /// </summary>
    public static bool hasCheated;
    private bool isConsoleVisible = false;
    /// <summary>
    /// Latch that makes a held Shift+backquote toggle the console once per press instead of every
    /// frame.
    /// </summary>
    private bool buttonPressed;

    /// <summary>
    /// Keyed by lowercased name; only the first Command registered under a name is stored, and its
    /// delegate accumulates callbacks registered later under the same name.
    /// </summary>
    private Dictionary<string, Command> commands = new Dictionary<string, Command>();
    /// <summary>
    /// Sorted by name after each registration, so help output and Tab completion follow
    /// alphabetical order; it can hold several Command objects with one name.
    /// </summary>
    private List<Command> commandList = new List<Command>();

    public class Command
    {
        public string command;
        public bool cheat;
        public Action<string[]> callback;
    }

    /// <summary>
    /// Only the first console keeps itself, survives scene loads and registers the two built-in
    /// non-cheat commands, while later copies destroy themselves. hasCheated is reset on every
    /// wake, including a copy's, and HideConsole then acts on the surviving instance.
    /// </summary>
    void Awake()
    {
        hasCheated = false;
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            RegisterCommand("help", HelpCommand, false);
            RegisterCommand("cheats", EnableCheatsCommand, false);
        }
        else
        {
            Destroy(gameObject);
        }

        HideConsole();
    }
    private void LateUpdate()
    {

        // Both keys held and not yet latched: clear the input line, then latch and toggle.
        if (Input.GetKey(KeyCode.BackQuote) && Input.GetKey(KeyCode.LeftShift) && !buttonPressed)
        {
            inputField.text = string.Empty;
            buttonPressed = true;
            ToggleConsole();
        }
        // The latch releases only once either key is let go, allowing the next toggle.
        if ((Input.GetKey(KeyCode.BackQuote) && Input.GetKey(KeyCode.LeftShift)) == false && buttonPressed == true)
        {
            buttonPressed = false;
        }


        // Return, the arrows, Tab and Escape are checked in that order, so at most one of them
        // acts per frame.
        if (isConsoleVisible)
        {
            if (Input.GetKeyDown(KeyCode.Return))
            {
                ExecuteCommand(inputField.text);
                inputField.text = string.Empty;
                // Refocus the field so typing can continue straight after submitting.
                inputField.ActivateInputField();
            }
            else if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                NavigateCommandHistory(-1);
            }
            else if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                NavigateCommandHistory(1);
            }
            else if (Input.GetKeyDown(KeyCode.Tab))
            {
                AutocompleteCommand();
            }
            else if (Input.GetKeyDown(KeyCode.Escape))
            {
                HideConsole();
            }
        }
    }

    /// <summary>
    /// Writes only while a console instance exists; with none, the message does not reach the Unity
    /// log either.
    /// </summary>
    public static void Log(string message, bool printToConsole = false)
    {
        if (instance != null)
        {
            instance.AddMessageToHistory(message);
            Debug.Log(message);
        }
    }
    public static void LogError(string message)
    {
        if (instance != null)
        {
            // The history shows the message wrapped in a rich-text color tag, while the Unity
            // error log gets it plain.
            instance.AddMessageToHistory("<color=red>" + message + "</color>");
            Debug.LogError(message);
        }
    }
    /// <summary>
    /// Lowercases the name before registering, so 'FreeCam' and 'freecam' share one dictionary
    /// entry. Calls made before a console has woken are dropped, and cheat defaults to true.
    /// </summary>
    public static void AddCommand(string command, Action<string[]> callback, bool cheat = true)
    {
        command = command.ToLower();
        if (instance != null)
        {
            instance.RegisterCommand(command, callback, cheat);

        }
    }
    public static void RemoveCommand(string command)
    {
        command = command.ToLower();

        // Only the Command object held in the dictionary leaves commandList.
        if (instance != null && instance.commands.ContainsKey(command))
        {
            instance.commandList.Remove(instance.commands[command]);
            instance.commands.Remove(command);
        }
    }
    /// <summary>
    /// The dictionary key is lowercased but newCmd keeps the name as passed. A new name adds an
    /// entry; an existing name appends the callback to that entry's delegate, so one input then
    /// runs every registered callback in registration order.
    /// </summary>
    public void RegisterCommand(string command, Action<string[]> callback, bool cheat = true)
    {
        Command newCmd = new Command
        {
            command = command,
            callback = callback,
            cheat = cheat,
        };
        command = command.ToLower();
        if (!commands.ContainsKey(command))
        {
            commands.Add(command, newCmd);
        } else
        {
            newCmd.callback += callback;
            commands[command].callback += callback;
        }

        // Contains compares references because Command does not override Equals, so the freshly
        // built newCmd is always appended, even for a repeated name.
        if (!commandList.Contains(newCmd))
        {
            commandList.Add(newCmd);
        }

        commandList.Sort((x, y) => x.command.CompareTo(y.command));

    }
    /// <summary>
    /// Flips visibility, shows or hides the panel, and mirrors the state into the game manager's
    /// lockPlayerInput.
    /// </summary>
    void ToggleConsole()
    {
        isConsoleVisible = !isConsoleVisible;
        consoleUI.SetActive(isConsoleVisible);
        if (isConsoleVisible)
        {
            inputField.ActivateInputField();
            Cursor.lockState = CursorLockMode.None;
        }
        else
        {
            // On close, the cursor is relocked only while the player is alive and the game is
            // unpaused; otherwise it stays unlocked.
            if (CL_GameManager.isDead() == false && CL_GameManager.gMan.isPaused == false)
            {
                Cursor.lockState = CursorLockMode.Locked;
            }
        }
        CL_GameManager.gMan.lockPlayerInput = isConsoleVisible;
    }
    public static void HideConsole()
    {

        // Reads the static instance directly, so a console must exist when this is called.
        if (instance.isConsoleVisible == true)
        {
            instance.ToggleConsole();
        }
    }
    public static bool IsConsoleVisible()
    {
        if (instance == null)
        {
            return false;
        }
        return instance.isConsoleVisible;
    }
    /// <summary>
    /// Splits on single spaces: 'freecam true' gives command 'freecam' and arguments ['true'], and
    /// an empty line gives command '' with no arguments. Lookup is case-sensitive against
    /// lowercased keys, so 'Help' is reported as unknown.
    /// </summary>
    public void ExecuteCommand(string input)
    {
        AddMessageToHistory(input);
        commandHistory.Add(input);
        commandHistoryIndex = commandHistory.Count;
        string[] args = input.Split(' ');
        string command = args[0];
        string[] methodArgs = new string[args.Length - 1];
        Array.Copy(args, 1, methodArgs, 0, methodArgs.Length);

        if (commands.ContainsKey(command))
        {
            // With cheats off, a cheat command is reported exactly like an unknown one; with
            // cheats on but blocked by the game mode, a separate message is shown. Both return
            // before the cheat flag can be set.
            if (!cheatsEnabled && commands[command].cheat)
            {
                AddMessageToHistory("Unknown command: " + command);
                return;
            } else if (commands[command].cheat && !CL_GameManager.gamemode.allowCheats)
            {
                AddMessageToHistory("Hey, cheats are blocked here. Stop it!");
                return;
            }
            commands[command].callback(methodArgs);
        }

        else
        {
            AddMessageToHistory("Unknown command: " + command);
        }

        // Reached only after the callback ran or the command was unknown, so the flag is raised
        // only for a cheat that actually executed.
        if (!hasCheated && commands.ContainsKey(command) && commands[command].cheat)
        {
            hasCheated = true;
            CL_UIManager.instance.cheatTracker.SetActive(true);
            Log("WARNING: Cheat activated. Saving of stats has been disabled for this session.");
        }

    }


    /// <summary>
    /// StartCoroutine cannot run on an inactive object, so scrolling is skipped then; the text is
    /// appended regardless.
    /// </summary>
    private void AddMessageToHistory(string message)
    {
        historyText.text += "\n" + message;
        if(gameObject.activeInHierarchy)
            StartCoroutine(WaitForScrollToBottom());
    }
    /// <summary>
    /// Waits one frame so the layout reflects the appended text before snapping the scroll view to
    /// its bottom end.
    /// </summary>
    IEnumerator WaitForScrollToBottom()
    {
        yield return new Unity.VisualScripting.WaitForNextFrameUnit();
        historyScrollRect.verticalNormalizedPosition = -1f;
    }

    /// <summary>
    /// Non-cheat commands are always listed; cheat commands appear only when cheats are on and the
    /// game mode allows them, matching the gate in ExecuteCommand.
    /// </summary>
    void HelpCommand(string[] args)
    {
        string message = "---\nAvailable commands:\n";
        foreach (Command cmd in commandList)
        {
            if(!cmd.cheat)
            {
                message += cmd.command + "\n";
            } else if(cheatsEnabled && cmd.cheat && CL_GameManager.gamemode.allowCheats)
            {
                message += cmd.command + "\n";
            }
        }
        AddMessageToHistory(message);
    }
    /// <summary>
    /// No argument flips cheatsEnabled; an argument must pass bool.TryParse, otherwise the flag is
    /// left unchanged and a message is logged. Turning cheats on marks the session as cheated at
    /// once, before any cheat command runs.
    /// </summary>
    void EnableCheatsCommand(string[] args)
    {
        if (args.Length == 0)
        {
            cheatsEnabled = !cheatsEnabled;
        }
        else
        {
            if(bool.TryParse(args[0], out bool test))
            {
                cheatsEnabled = Convert.ToBoolean(args[0]);
            }
            else
            {
                Log("Unable to parse " + args[0] + " arg needs to be a boolean (true/false/0/1).");
                return;
            }
        }
        if(cheatsEnabled)
        {
            AddMessageToHistory("Cheats Enabled");
            AddMessageToHistory("WARNING: Cheat activated. Saving of stats has been disabled for this session.");
            hasCheated = true;
            CL_UIManager.instance.cheatTracker.SetActive(true);
        }
        else
        {
            AddMessageToHistory("Cheats Disabled");
        }
    }


    private void NavigateCommandHistory(int direction)
    {
        // Nothing to browse before the first submission.
        if (commandHistory.Count == 0)
        {
            return;
        }

        // Clamped to [0, Count-1]: with three entries and the index at 3, Up gives 2, and Down
        // from 2 stays on 2.
        commandHistoryIndex = Mathf.Clamp(commandHistoryIndex + direction, 0, commandHistory.Count - 1);
        inputField.text = commandHistory[commandHistoryIndex];
        inputField.caretPosition = inputField.text.Length;
    }

    /// <summary>
    /// Takes the first command in sorted order whose name starts with the typed text, ignoring
    /// case; an empty field completes to the alphabetically first command, and no match leaves the
    /// text unchanged.
    /// </summary>
    private void AutocompleteCommand()
    {
        string currentCommand = inputField.text;

        foreach (var cmd in commandList)
        {
            if (cmd.command.StartsWith(currentCommand, StringComparison.OrdinalIgnoreCase))
            {
                inputField.text = cmd.command;
                inputField.caretPosition = cmd.command.Length;
                return;
            }
        }
    }
    /// <summary>
    /// Returns the live list, not a copy, so changes by callers affect arrow navigation.
    /// </summary>
    public List<string> GetCommandHistory()
    {
        return commandHistory;
    }
}
