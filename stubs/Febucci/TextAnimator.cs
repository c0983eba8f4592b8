// Stand-in for Febucci's Text Animator (Febucci.UI): a typewriter writing into the TMP_Text beside it (Text Animator can't be had here).
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Febucci.UI.Core
{
    // Shows the text it is given one visible character at a time (rich-text tags are kept whole and
    // cost no time), writing what is visible into the TMP_Text on the same GameObject, and hides it
    // again from the end when told to disappear. Runs on unscaled time.
    public abstract partial class TypewriterCore : MonoBehaviour
    {
        public bool useTypeWriter = true;
        public float waitForNormalChars = 0.03f;
        public UnityEvent onTextShowed = new UnityEvent();
        public UnityEvent onTypewriterStart = new UnityEvent();
        public UnityEvent onTextDisappeared = new UnityEvent();
        public UnityEvent<char> onCharacterVisible = new UnityEvent<char>();

        string source = "";
        int visible;
        int total;
        float timer;
        TMP_Text tmp;

        public bool isShowingText { get; private set; }
        public bool isHidingText { get; private set; }


        public void ShowText(string text)
        {
            source = text ?? "";
            total = CountVisible(source);
            isHidingText = false;
            timer = 0f;
            visible = useTypeWriter ? 0 : total;
            Write();
            isShowingText = false;
            if (useTypeWriter && total > 0)
            {
                StartShowingText();
            }
        }

        public void StartShowingText(bool restart = false)
        {
            if (restart)
            {
                visible = 0;
                Write();
            }
            isHidingText = false;
            isShowingText = true;
            onTypewriterStart.Invoke();
        }

        public void StopShowingText() => isShowingText = false;

        public void SkipTypewriter()
        {
            Reveal(total - visible);
        }

        public void StartDisappearingText()
        {
            isShowingText = false;
            isHidingText = true;
        }

        public void StopDisappearingText() => isHidingText = false;

        void Update()
        {
            if (!isShowingText && !isHidingText)
            {
                return;
            }
            timer += Time.unscaledDeltaTime;
            int n = waitForNormalChars <= 0f ? total : (int)(timer / waitForNormalChars);
            timer -= n * waitForNormalChars;
            if (n <= 0)
            {
                return;
            }
            if (isShowingText)
            {
                Reveal(n);
            }
            else
            {
                visible = Mathf.Max(0, visible - n);
                Write();
                if (visible == 0)
                {
                    isHidingText = false;
                    onTextDisappeared.Invoke();
                }
            }
        }

        void Reveal(int n)
        {
            int from = visible;
            visible = Mathf.Min(total, visible + n);
            Write();
            string plain = Visible(source, int.MaxValue, true);
            for (int i = from; i < visible; i++)
            {
                onCharacterVisible.Invoke(plain[i]);
            }
            if (visible >= total && isShowingText)
            {
                isShowingText = false;
                onTextShowed.Invoke();
            }
        }

        void Write()
        {
            tmp = tmp != null ? tmp : GetComponent<TMP_Text>();
            if (tmp != null)
            {
                tmp.text = visible <= 0 ? "" : visible >= total ? source : Visible(source, visible, false);
            }
        }

        static int CountVisible(string s) => Visible(s, int.MaxValue, true).Length;

        // The first `count` visible characters, with the tags among them (or without tags).
        static string Visible(string s, int count, bool plain)
        {
            var sb = new StringBuilder();
            int shown = 0;
            for (int i = 0; i < s.Length; i++)
            {
                int close = s[i] == '<' ? s.IndexOf('>', i) : -1;
                if (close > i)
                {
                    if (!plain && shown < count)
                    {
                        sb.Append(s, i, close - i + 1);
                    }
                    i = close;
                    continue;
                }
                if (shown >= count)
                {
                    break;
                }
                sb.Append(s[i]);
                shown++;
            }
            return sb.ToString();
        }
    }

    // Holds Text Animator's shared settings; nothing in it is needed here.
    public static partial class TAnimCore
    {
    }
}

namespace Febucci.UI
{
    // The typewriter component put on text objects.
    public partial class TypewriterByCharacter : Core.TypewriterCore
    {
    }
}

namespace Febucci.UI.Core.Parsing
{
    internal static class NamespaceMarker
    {
    }
}
