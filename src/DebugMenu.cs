/*
 * Shows named debug text labels cloned from a template child. Other code uses the static
 * CreateDebugText, UpdateDebugText and DeleteDebugText actions, which Start subscribes and
 * OnDestroy unsubscribes, so callers need no reference to the menu. Labels are tracked by name in
 * a dictionary.
 */
using System.Collections.Generic;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using static HandholdManager;

public class DebugMenu : MonoBehaviour
{
    public class DebugText
    {
        public string name;
        public string text;
        public TMP_Text textObject;
    }

    private Dictionary<string, DebugText> debugTextDictionary = new Dictionary<string, DebugText>();

    private GameObject defaultText;

    public static System.Action<string, string> CreateDebugText;
    public static System.Action<string, string> UpdateDebugText;
    public static System.Action<string> DeleteDebugText;

    /// <summary>
    /// True between Start and OnDestroy; the static actions are null with no subscriber, so callers
    /// can check this before invoking them.
    /// </summary>
    public static bool initialized;
    public static bool visible;

    private void Start()
    {
        CreateDebugText += RegisterDebugText;
        UpdateDebugText += SetDebugText;
        DeleteDebugText += RemoveDebugText;

        // The first child is the label template; it stays hidden and each label is a copy parented
        // under this object.
        defaultText = transform.GetChild(0).gameObject;
        defaultText.SetActive(false);

        // The menu starts hidden once it has wired itself up.
        gameObject.SetActive(false);

        initialized = true;
    }

    private void OnDestroy()
    {
        CreateDebugText -= RegisterDebugText;
        UpdateDebugText -= SetDebugText;
        DeleteDebugText -= RemoveDebugText;
        initialized = false;
    }

    public void RegisterDebugText(string name, string content)
    {
        DebugText debugText = new DebugText
        {
            name = name,
            text = content,
            textObject = Instantiate(defaultText, transform).GetComponent<TMP_Text>(),
        };

        debugText.textObject.gameObject.SetActive(true);
        debugText.textObject.text = content;

        // Dictionary.Add throws on a name already in use, so repeated creation has to go through
        // SetDebugText.
        debugTextDictionary.Add(name, debugText);
    }
    public void SetDebugText(string name, string content)
    {
        // Unknown names are created on first update, so SetDebugText alone is enough to show a
        // label.
        if (!debugTextDictionary.ContainsKey(name))
        {
            RegisterDebugText(name, content);
        }
        debugTextDictionary[name].text = content;
        debugTextDictionary[name].textObject.text = content;
    }
    public void RemoveDebugText(string name)
    {
        if (debugTextDictionary.ContainsKey(name))
        {
            Destroy(debugTextDictionary[name].textObject.gameObject);
            debugTextDictionary.Remove(name);
        }
    }
}
