// The host's own lines, the player's keys, mouse and eyes: `press`, `click`, `set`, `wait` and
// `screen`. Any other line is typed into the game's console.
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Obj = UnityEngine.Object;

namespace Host
{
    public static partial class Game
    {
        /// <summary>
        /// Runs one line as the player gives it: a host line, or else a console line followed by
        /// some frames.
        /// </summary>
        public static void Enter(string line, int frames = 120)
        {
            string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string rest = w.Length > 1 ? string.Join(" ", w, 1, w.Length - 1) : "";
            try
            {
                switch (w.Length > 0 ? w[0] : "")
                {
                    case "press":
                        Press(w);
                        break;
                    case "click":
                        Click(rest);
                        break;
                    case "set":
                        Set(w.Length > 1 ? w[1] : "", w.Length > 2 ? string.Join(" ", w, 2, w.Length - 2) : "");
                        break;
                    case "wait":
                        Step(w.Length > 1 ? int.Parse(w[1]) : 1);
                        break;
                    case "screen":
                        ShowScreen();
                        break;
                    default:
                        Type(line, frames);
                        break;
                }
            }
            catch (FormatException)
            {
                Output("Usage: press NAME[+NAME] [FRAMES] | press NAME X Y [FRAMES] | click [NAME] | set NAME VALUE | wait FRAMES | screen");
            }
        }

        // Holds actions or keys (joined by '+') for some frames, then lets them go; with X Y a value
        // action (Move, Look) is held at that value.
        static void Press(string[] w)
        {
            if (w.Length < 2)
            {
                throw new FormatException();
            }
            bool isValue = w.Length >= 4;
            Vector2 v = isValue ? new Vector2(Number(w[2]), Number(w[3])) : Vector2.zero;
            int frames = w.Length == 3 || w.Length == 5 ? int.Parse(w[w.Length - 1]) : 1;
            List<Action<bool>> held = new List<Action<bool>>();
            foreach (string name in w[1].Split('+'))
            {
                InputAction a = actions.FindAction(name);
                if (a != null)
                {
                    held.Add(on =>
                    {
                        if (isValue)
                        {
                            a.StubSetValue(on ? v : Vector2.zero);
                        }
                        else
                        {
                            a.StubSetPressed(on);
                        }
                    });
                }
                else if (Enum.TryParse(name, true, out KeyCode k) && Enum.IsDefined(typeof(KeyCode), k))
                {
                    held.Add(on =>
                    {
                        if (on)
                        {
                            Input.StubPressKey(k);
                        }
                        else
                        {
                            Input.StubReleaseKey(k);
                        }
                    });
                }
                else
                {
                    Output("No action or key named " + name);
                    return;
                }
            }
            held.ForEach(h => h(true));
            Step();
            // As a real key press, it lasts until a physics step has seen it: the game reads input
            // in Update and moves the player in the next physics steps.
            float fixedTime = Time.fixedTime;
            Step(frames - 1);
            for (int i = 0; i < 3 && Time.fixedTime == fixedTime && Time.timeScale > 0; i++)
            {
                Step();
            }
            held.ForEach(h => h(false));
            Step();
        }

        static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        // The UI a player can use now: active, enabled and interactable.
        static List<Selectable> Usable()
        {
            return new List<Selectable>(Obj.FindObjectsOfType<Selectable>()).FindAll(s => s.isActiveAndEnabled && s.IsInteractable());
        }

        // A left click as the event system's pointer gives it: the object is selected, then every
        // click handler on it is told.
        static void Click(string name)
        {
            // Buttons and toggles.
            List<Selectable> all = Usable().FindAll(s => s is IPointerClickHandler);
            if (name == "")
            {
                Output("Clickable: " + string.Join(", ", all.ConvertAll(s => s.name)));
                return;
            }
            Selectable target = all.Find(s => s.name == name);
            if (target == null)
            {
                Output("Nothing clickable named " + name);
                return;
            }
            EventSystem es = EventSystem.current;
            if (es != null && !es.alreadySelecting)
            {
                es.SetSelectedGameObject(target.gameObject);
            }
            PointerEventData click = new PointerEventData(es) { button = PointerEventData.InputButton.Left };
            foreach (IPointerClickHandler h in target.GetComponents<IPointerClickHandler>())
            {
                if (!(h is Behaviour b) || b.isActiveAndEnabled)
                {
                    h.OnPointerClick(click);
                }
            }
            Step();
        }

        // Gives a slider, toggle, dropdown or input field a value as a player does, so its change
        // event fires.
        static void Set(string name, string value)
        {
            foreach (Selectable s in Usable().FindAll(u => u.name == name))
            {
                switch (s)
                {
                    case Slider slider:
                        slider.value = Number(value);
                        break;
                    case Toggle toggle:
                        toggle.isOn = bool.Parse(value);
                        break;
                    case TMP_Dropdown dropdown:
                        dropdown.value = int.Parse(value);
                        break;
                    case TMP_InputField field:
                        field.text = value;
                        break;
                    case InputField field:
                        field.text = value;
                        break;
                    default:
                        continue;
                }
                Step();
                return;
            }
            Output("Nothing to set named " + name);
        }

        // Every text now shown, after its object's name.
        static void ShowScreen()
        {
            foreach (Graphic g in Obj.FindObjectsOfType<Graphic>())
            {
                string text = g is TMP_Text t ? t.text : g is Text u ? u.text : null;
                if (g.isActiveAndEnabled && !string.IsNullOrEmpty(text))
                {
                    Output(g.name + ": " + text);
                }
            }
        }
    }
}
