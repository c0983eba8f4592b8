/*
 * Runs the in-game HUD: fading screen vignettes, the run timer, the ascent tracker, the debug
 * menu, and timed subtitles. Awake indexes the serialized vignettes by name and publishes the
 * static instance. After that, every vignette call looks its vignette up by that name. Each frame
 * Update eases every vignette toward its target and polls the F3, F4 and F5 toggles. Subtitles go
 * through the static ShowSubtitle, which restarts one SubtitleDisplay coroutine on the instance.
 * That coroutine shows each segment in turn, timed by its length plus any delay tag.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DarkMachineUI;
using Febucci.UI.Core;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static CL_GameManager;
using static EN_GlobalEnums;

public class CL_UIManager : MonoBehaviour
{
    public bool inGame = true;
    public Transform canvas;
    public Image crosshair;

    public GameObject loadingPopup;

    public GameObject standardInputModule;
    
    public DebugMenu debugMenu;
    public static bool debug = false;
    public static int debugState = 0;

    public CanvasGroup reviveGroup;

    public GameObject vignetteParent;
    public List<Vignette> vignettes;
    private Dictionary<string, Vignette> vignetteDict = new Dictionary<string, Vignette>();

    public UT_TextScrawl header;
    public UT_TextScrawl ascentHeader;
    public UT_TextScrawl highscoreHeader;
    public UT_TextScrawl tipHeader;
    public TMP_Text descriptorText;

    public TMP_Text subtitles;
    public Image subtitleBacking;

    public UI_LerpOpen safeAreaText;

    public TMP_Text scoreTitle;
    public TMP_Text timer;
    public TMP_Text ascentTracker;
    public TMP_Text ascentRateTracker;
    public TMP_Text scoreTracker;
    public TMP_Text highScoreTracker;
    public GameObject cheatTracker;

    public TMP_Text achievementText;
    public TypewriterCore achievementTypewriter;

    public static CL_UIManager instance;

    public static bool ascentTrackerActive;

    /// <summary>
    /// Dictionary.Add throws on a repeated name, so every vignette needs a unique name. All
    /// vignettes start with target 0, so they fade to clear rather than snapping.
    /// </summary>
    private void Awake()
    {
        foreach (var v in vignettes)
        {
            vignetteDict.Add(v.name, v);
            v.SetLerpTarget(0);
        }

        instance = this;

        subtitles.text = "";
        subtitleBacking.color = Color.clear;
    }

    private void OnEnable()
    {
    }
    /// <summary>
    /// debugState is static, so it keeps its value across scene loads. State 0 hides the menu,
    /// state 1 shows it with debug off, and state 2 shows it with debug on.
    /// </summary>
    private void Start()
    {
        timer.gameObject.SetActive(SettingsManager.settings.g_timer);

        if(debugState == 0)
        {
            DebugMenu.visible = false;
            debugMenu.gameObject.SetActive(false);
            debugState = 0;
            debug = false;
        }
        else if(debugState == 2)
        {
            DebugMenu.visible = true;
            debugMenu.gameObject.SetActive(true);
            debug = true;
        }
        else
        {
            DebugMenu.visible = true;
            debugMenu.gameObject.SetActive(true);
            debug = false;
        }
    }
    /// <summary>
    /// Everything here, including vignette easing and the timer text, runs only while inGame is
    /// true.
    /// </summary>
    void Update()
    {
        if (inGame)
        {
            foreach (var v in vignettes)
            {
                v.Update();
            }

            // F5 cycles the state 0 → 1 → 2 → 0. Moving to 2 only sets the flags, because the menu
            // object was already activated on the way through 1.
            if (Input.GetKeyDown(KeyCode.F5))
            {
                debugState++;
                if(debugState > 2)
                {
                    DebugMenu.visible = false;
                    debugMenu.gameObject.SetActive(false);
                    debugState = 0;
                    debug = false;
                }
                else if(debugState == 2)
                {
                    DebugMenu.visible = true;
                    debug = true;
                }
                else
                {
                    DebugMenu.visible = true;
                    debugMenu.gameObject.SetActive(true);
                }
            }

            if (Input.GetKeyDown(KeyCode.F3))
            {
                timer.gameObject.SetActive(!timer.gameObject.activeSelf);
            }
            
            if (Input.GetKeyDown(KeyCode.F4))
            {
                ascentTrackerActive = !ascentTrackerActive;
            }
            // Compares the flag with the parent object first, so SetActive runs only when the
            // state actually changes.
            if (ascentTrackerActive != ascentTracker.transform.parent.gameObject.activeSelf)
            {
                ascentTracker.transform.parent.gameObject.SetActive(ascentTrackerActive);
            }

            {
                // Runs longer than an hour gain an hours field; "ff" is hundredths of a second.
                // For example, 3725.5 s shows 01:02:05:50 and 125.25 s shows 02:05:25.
                var ts = System.TimeSpan.FromSeconds(CL_GameManager.gMan.GetGameTime());
                if (ts.TotalHours >= 1)
                {
                    string b = ts.ToString("hh\\:mm\\:ss\\:ff");
                    
                    timer.text = b;
                }
                else
                {
                    string b = ts.ToString("mm\\:ss\\:ff");
                    timer.text = b;
                }
                
            }
        }
    }

    public void SetDescription(string t)
    {
        descriptorText.text = t;
    }

    public void Hurt()
    {
        SetVignette("hurt", 0.5f);
    }
    /// <summary>
    /// Changes only the target, so Vignette.Update fades toward it over the following frames. An
    /// unknown name throws KeyNotFoundException.
    /// </summary>
    public void SetVignetteTarget(string name, float value)
    {
        vignetteDict[name].SetLerpTarget(value);
    }
    /// <summary>
    /// Sets the current amount and the target to the same value, so the vignette jumps there and
    /// holds instead of fading back.
    /// </summary>
    public void SetVignette(string name, float value)
    {
        vignetteDict[name].SetLerpAmount(value);
        vignetteDict[name].SetLerpTarget(value);
    }
    public void SetVignetteImage(string name, Sprite s)
    {
        vignetteDict[name].image.sprite = s;
    }
    public void FadeOut()
    {
        SetVignetteTarget("fade", 1);
    }

    public void FadeIn()
    {
        SetVignetteTarget("fade", 0);
    }
    public void SetFadeAmount(float a)
    {
        SetVignette("fade", a);
    }
    public void SetFadeTarget(float a)
    {
        SetVignetteTarget("fade", a);
    }
    public void SetVignetteColor(string n, Color c)
    {
        if (vignetteDict.ContainsKey(n))
        {
            vignetteDict[n].SetColor(c);
        }
    }
    /// <summary>
    /// The coroutine is stored on the vignette so a newer flash can stop an older one. Otherwise
    /// the older one would set the target to 0 partway through the newer flash.
    /// </summary>
    public void FlashVignette(string n)
    {
        if (vignetteDict[n].currentCoroutine != null)
        {
            StopCoroutine(vignetteDict[n].currentCoroutine);
        }
        vignetteDict[n].currentCoroutine = FlashCoroutine(1f, n);
        StartCoroutine(vignetteDict[n].currentCoroutine);
    }
    public void QuickFlashVignette(string n)
    {
        if (vignetteDict[n].currentCoroutine != null)
        {
            StopCoroutine(vignetteDict[n].currentCoroutine);
        }
        vignetteDict[n].currentCoroutine = QuickFlashCoroutine(n);
        StartCoroutine(vignetteDict[n].currentCoroutine);
    }
    /// <summary>
    /// This coroutine is not stored in currentCoroutine, so a later flash call does not cancel it.
    /// </summary>
    public void FlashVignetteImage(string n, Sprite s)
    {
        StartCoroutine(FlashImageCoroutine(s, n));
    }
    IEnumerator FlashCoroutine(float flashWait = 1, string n = "hurt")
    {
        SetVignette(n, 1);
        yield return new WaitForSeconds(flashWait);
        SetVignetteTarget(n, 0);
    }
    IEnumerator QuickFlashCoroutine(string n = "hurt")
    {
        SetVignette(n, 1);
        yield return new WaitForSeconds(0.1f);
        SetVignetteTarget(n, 0);
    }
    IEnumerator FlashImageCoroutine(Sprite s, string n = "hurt")
    {
        SetVignetteImage(n, s);
        SetVignette(n, 1f);
        yield return new WaitForSeconds(0.1f);
        SetVignetteTarget(n, 0);
    }
    
    public void SetCrosshairVisibility(bool b)
    {
        crosshair.gameObject.SetActive(b);
    }

    /// <summary>
    /// Static so callers need no reference; it does nothing before any instance has run Awake.
    /// </summary>
    public static void SetLoading(bool b)
    {
        if(instance == null)
        {
            return;
        }
        instance.loadingPopup.SetActive(b);
    }

    internal void ResetVignettes()
    {
        foreach (var v in vignettes)
        {
            v.SetLerpTarget(0);
        }
    }

    /// <summary>
    /// Empty text or disabled subtitles return at once. "&lt;br&gt;" splits the text into segments
    /// shown one after another. The coroutine is stopped and restarted by name, so a new subtitle
    /// replaces one still playing.
    /// </summary>
    public static void ShowSubtitle(string text)
    {
        if (!SettingsManager.settings.showSubtitles || text == "")
        {
            return;
        }
        var subtitleStrings = new List<string>();
        subtitleStrings.AddRange(text.Split("<br>"));
        instance.StopCoroutine("SubtitleDisplay");
        instance.StartCoroutine("SubtitleDisplay", subtitleStrings);
    }

    /// <summary>
    /// One full-screen overlay whose alpha is lerpAmount. The image colour is always a blend from
    /// clear to the stored colour.
    /// </summary>
    [System.Serializable]
    public class Vignette
    {
        public string name;
        public Image image;
        public float fadeSpeed = 1;
        public Color color;
        private float lerpTarget;
        private float lerpAmount;
        public IEnumerator currentCoroutine;

        public void SetColor(Color c)
        {
            color = c;
        }
        public Color GetColorTarget()
        {
            return color;
        }
        /// <summary>
        /// The image is recoloured immediately. A SetColor call therefore only shows after the next
        /// SetLerpAmount.
        /// </summary>
        internal void SetLerpAmount(float value)
        {
            lerpAmount = value;
            image.color = Color.Lerp(Color.clear, color, value);
        }

        public void SetLerpTarget(float t)
        {
            lerpTarget = t;
        }
        /// <summary>
        /// Moves a fraction of the remaining gap each frame, giving an ease-out. With fadeSpeed 1
        /// at 60 fps, about 1/60 of the gap closes per frame. Unscaled time keeps fades running
        /// while the game's time scale is 0.
        /// </summary>
        internal void Update()
        {
            SetLerpAmount(Mathf.Lerp(lerpAmount, lerpTarget, fadeSpeed * Time.unscaledDeltaTime));
        }
    }
    /// <summary>
    /// Handles only the first &lt;delay=N&gt; tag, matched case-insensitively.
    /// </summary>
    static float GetDelayFromText(ref string text)
    {
        float delay = 0;

        var match = Regex.Match(text, @"<delay\s*=\s*([+-]?\d*(?:\.\d+)?|\d+)>", RegexOptions.IgnoreCase);
        // The tag is removed even when the number fails to parse, and the delay then stays 0. For
        // example, "Run<delay=1.5>" becomes "Run" and returns 1.5.
        if (match.Success)
        {
            if (float.TryParse(
                match.Groups[1].Value,
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out float value))
            {
                delay = value;
            }

            // remove <delay=...> from text
            text = text.Remove(match.Index, match.Length);
        }

        return delay;
    }
    /// <summary>
    /// Fading the backing lerps from the current colour with a rising factor. That factor passes 1
    /// after about half a second, at which point the loop stops.
    /// </summary>
    static IEnumerator SubtitleDisplay (List<string> subtitleStrings)
    {
        if (SettingsManager.settings.showSubtitlesBacking)
        {

            float fadeIn = 0;
            while (fadeIn <= 1.0f)
            {
                instance.subtitleBacking.color = Color.Lerp(instance.subtitleBacking.color, new Color(0f, 0f, 0f, 0.8f), fadeIn);
                fadeIn += Time.deltaTime * 2;
                yield return null;
            }
        }
        // The delay tag is stripped only from the local copy shown on screen, not from the list
        // entry.
        for(int i = 0; i < subtitleStrings.Count; i++)
        {
            string str = subtitleStrings[i].TrimStart();
            float delay = 0f;
            delay = GetDelayFromText(ref str);
            Debug.Log(subtitleStrings[i].TrimStart());
            instance.subtitles.text = str;
            
            // The wait uses the untrimmed segment length, including any delay tag. For example, an
            // 8-character segment with no tag waits 8 × 0.1 + 0.8 = 1.6 s.
            yield return new WaitForSeconds((subtitleStrings[i].Length * 0.1f) + 0.8f + delay);
        }
        instance.subtitles.text = "";
        if (SettingsManager.settings.showSubtitlesBacking)
        {
            float fadeIn = 0;
            while (fadeIn <= 1.0f)
            {
                instance.subtitleBacking.color = Color.Lerp(instance.subtitleBacking.color, Color.clear, fadeIn);
                fadeIn += Time.deltaTime * 2;
                yield return null;
            }
        }
    }
}
