/*
 * Holds the game's settings in one static GameSettings object, saved as JSON under the persistent
 * data path. Awake loads it once, Start applies it, and OnDestroy saves it. Other scripts read and
 * write fields by name as strings through GetSetting and SetSetting, which use reflection. They
 * then call RefreshSettings, which pushes the values into shaders, audio, vsync, the UI and the
 * display and notifies SettingsRefreshUpdate listeners.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;

public class SettingsManager : MonoBehaviour
{
    /// <summary>
    /// Static, so it outlives any single manager and is loaded only while still null.
    /// </summary>
    public static GameSettings settings;

    private string filePath;

    public AudioMixer musicMixer;
    public AudioMixer effectMixer;

    /// <summary>
    /// The first manager to wake becomes the instance; RefreshSettings uses it for the music mixer
    /// and to run the display coroutine.
    /// </summary>
    public static SettingsManager instance;

    /// <summary>
    /// RefreshSettings updates handhold materials and invokes this only when it has subscribers.
    /// </summary>
    public static Action SettingsRefreshUpdate;

    public static BuildType buildType;

    public enum BuildType
    {
        standard,
        dev,
    }

    /// <summary>
    /// JsonUtility serializes this class field by field; the field names are also the keys that
    /// SetSetting and GetSetting accept.
    /// </summary>
    public class GameSettings
    {
        public int version = 1;

        public bool fullscreen = true;

        public int screenResX;
        public int screenResY;
        public bool useControllerGyro;

        public string refreshRate;
        public float playerFOV = 90;

        public float masterVolume = 0.75f;
        public float musicVolume = 0.75f;

        public float mouseSensitivity = 0.5f;
        public float controllerAcceleration = 0.2f;
        public float controllerGyroSensitivity = 1;

        public float brightness = 1;

        public bool toggleInventory = false;
        public bool toggleCrouch = false;
        public bool alwaysSprint = false;

        public bool directionalSwing = true;
        public bool inverseRopeSwing = false;

        public bool invertY = false;

        public bool g_competitive;
        public bool g_timer;
        public bool g_hard;

        public int controlScheme;
        public bool forceKeyboard;

        public int voice;
        public int crosshair;

        public bool vsync = true;
        public bool showSubtitles;
        public bool showSubtitlesBacking;

        public bool ditherEffect = true;
        public bool crtEffect = true;
        public bool vertexJitter = true;
        public bool disableSprintFov;
        public bool unlockAll;

        public bool autoswitchControls = true;

        public float UIScale = 0.75f;
        public float crosshairScale = 1f;

        public float handIconScale = 0.8f;

        public int cloudQuality = 2;
        public int effectQuality = 2;

        public bool handholdHighVis;
        public bool itemHighVis;
        public bool extraHandholdShimmer;

        public bool lowQualityFog;

        public bool debugCamDepthDisable;

        public bool unlockFramerate;
        public int targetFramerate = 144;
    }

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }

        filePath = Path.Combine(Application.persistentDataPath, "settings.json");

        if (settings == null)
        {
            LoadSettings();
        }

        buildType = BuildType.standard;
        // Cleared on every Awake, so a saved true never carries into play.
        settings.unlockAll = false;
    }

    void Start()
    {
        RefreshSettings();
    }

    private void OnDestroy()
    {
        // Settings are written whenever a manager is destroyed, even one that is not the instance.
        SaveSettings();
    }

    /// <summary>
    ///
    /// Saves the current settings to a JSON file.
    ///
    /// </summary>
    public void SaveSettings()
    {
        string json = JsonUtility.ToJson(settings, true);

        File.WriteAllText(filePath, json);
    }

    /// <summary>
    ///
    /// Deletes the settings file and reloads the settings if a SettingsManager instance exists.
    ///
    /// </summary>
    public static void WipeSettings()
    {
        string filepath = Path.Combine(Application.persistentDataPath, "settings.json");

        // With the file gone, LoadSettings takes its defaults branch and writes in the current
        // screen size.
        File.Delete(filepath);

        if (instance != null)
            instance.LoadSettings();
    }

    /// <summary>
    ///
    /// Loads the settings from a JSON file if it exists.
    ///
    /// By default settings are generated.
    ///
    /// </summary>
    public void LoadSettings()
    {
        if (File.Exists(filePath))
        {
            string json = File.ReadAllText(filePath);
            // An empty file is rebuilt from defaults like a missing one, but without the UI scale
            // step.
            if (json.Length > 0)
            {
                settings = JsonUtility.FromJson<GameSettings>(json);
            }
            else
            {
                settings = new GameSettings();
                float resY = Screen.currentResolution.height;
                float resX = Screen.currentResolution.width;

                // The float is turned into text and parsed back as an int, e.g. 1920f gives
                // "1920", which int.TryParse accepts.
                SetSetting(new string[] { "screenResX", resX.ToString() });
                SetSetting(new string[] { "screenResY", resY.ToString() });
            }
        }
        else
        {
            settings = new GameSettings();
            float resY = Screen.currentResolution.height;
            float resX = Screen.currentResolution.width;

            if (resY >= 1000)
            {
                settings.UIScale = 0.75f;
            }

            SetSetting(new string[] { "screenResX", resX.ToString() });
            SetSetting(new string[] { "screenResY", resY.ToString() });
            SetSetting(new string[] { "UIScale", settings.UIScale.ToString() });
        }

        // Set here and again in RefreshSettings, which runs straight after.
        AudioListener.volume = settings.masterVolume;
        RefreshSettings();
    }

    /// <summary>
    ///
    /// Sets a value in the 'settings' GameSettings class
    ///
    /// args[0] represents the variable name.
    /// args[1] represents a string, that will get parsed to the variable type automatically.
    ///
    /// </summary>
    public static void SetSetting(params String[] args)
    {
        if (args.Length < 2)
        {
            Debug.LogError("Insufficient arguments provided. Expected format: [variableName, value]");
            return;
        }

        string variableName = args[0];
        string valueString = args[1];

        // Only public instance fields of GameSettings match, and the name must match exactly,
        // including case.
        FieldInfo field = typeof(GameSettings).GetField(
            variableName,
            BindingFlags.Public | BindingFlags.Instance
        );

        if (field == null)
        {
            Debug.LogError($"Setting '{variableName}' not found.");
            return;
        }

        // A value that cannot be converted is logged, and the field keeps its old value.
        try
        {
            object value = ConvertValue(valueString, field.FieldType);
            field.SetValue(settings, value);
        }
        catch (Exception ex)
        {
            Debug.LogError(
                $"Failed to set setting '{variableName}' with value '{valueString}'. Error: {ex.Message}"
            );
        }
    }

    /// <summary>
    /// Handles bool, float, int and string fields; any other field type throws, which SetSetting
    /// catches and logs. bool.TryParse ignores case, so the "True" that GetSetting returns parses
    /// back.
    /// </summary>
    private static object ConvertValue(string valueString, Type targetType)
    {
        if (targetType == typeof(bool))
        {
            if (bool.TryParse(valueString, out bool boolValue))
            {
                return boolValue;
            }
            throw new ArgumentException($"Cannot convert '{valueString}' to bool.");
        }
        else if (targetType == typeof(float))
        {
            if (float.TryParse(valueString, out float floatValue))
            {
                return floatValue;
            }
            throw new ArgumentException($"Cannot convert '{valueString}' to float.");
        }
        else if (targetType == typeof(int))
        {
            if (int.TryParse(valueString, out int intValue))
            {
                return intValue;
            }
            throw new ArgumentException($"Cannot convert '{valueString}' to int.");
        }
        else if (targetType == typeof(string))
        {
            return valueString;
        }
        else
        {
            throw new ArgumentException($"Unsupported target type '{targetType}'.");
        }
    }

    /// <summary>
    ///
    /// Gets a setting by name, represented as a string. Null if setting was not found.
    ///
    /// </summary>
    /// <param name="variableName"></param>
    /// <returns></returns>
    public static string GetSetting(string variableName)
    {
        FieldInfo field = typeof(GameSettings).GetField(
            variableName,
            BindingFlags.Public | BindingFlags.Instance
        );

        if (field == null)
        {
            Debug.LogError($"Setting '{variableName}' not found.");
            return null;
        }

        object value = field.GetValue(settings);
        // An unset string field such as refreshRate comes back as the text "null", unlike the real
        // null returned for an unknown name.
        if (value == null)
            return "null";
        return value.ToString();
    }

    public static void RefreshSettings(string setting = "")
    {
        // An empty name means refresh everything; a name only limits the display step below, and
        // every other step runs on each call.
        bool all = setting == "";

        //HANDHOLD mat

        if (settings.itemHighVis)
        {
            Shader.SetGlobalFloat("_OUTLINEBRIGHT", 4);
        }
        else
        {
            Shader.SetGlobalFloat("_OUTLINEBRIGHT", 1);
        }

        // Post Processing

        Shader.SetGlobalFloat("_DITHEREFFECT", settings.ditherEffect ? 1 : 0);

        Shader.SetGlobalFloat("_USEJITTER", settings.vertexJitter ? 1 : 0);

        //Overrides

        if (!CL_AchievementManager.GetAchievementValue("ACH_ABYSS"))
        {
            // Without the achievement, both modes are switched off on every refresh, whatever was
            // saved.
            settings.g_hard = false;
            settings.g_competitive = false;
        }

        // Audio

        if (settings.masterVolume < 0.05)
            settings.masterVolume = 0;
        // Volumes below 0.05 snap to silence before they reach the listener.
        AudioListener.volume = settings.masterVolume;

        // Music volume 0 to 1 maps linearly onto -30 to 0 on the mixer's MasterVolume, e.g. 0.5
        // gives -15; exactly 0 uses -80 instead.
        if (settings.musicVolume > 0)
            instance.musicMixer.SetFloat(
                "MasterVolume",
                Mathf.Lerp(-30, 0, settings.musicVolume)
            );
        else
            instance.musicMixer.SetFloat("MasterVolume", -80);

        // Framerate

        if (settings.vsync)
            QualitySettings.vSyncCount = 1;
        else
            QualitySettings.vSyncCount = 0;

        // UI

        if (!settings.showSubtitlesBacking)
        {
            // The backing is only cleared when it is disabled; turning it back on here does not
            // restore its colour.
            if (CL_UIManager.instance != null)
                CL_UIManager.instance.subtitleBacking.color = Color.clear;
        }

        // Fullscreen stuff

        if (all || setting == "fullscreen" || setting == "refreshRate" || setting == "screenResX" || setting == "screenResY")
        {
            // Fullscreen is set first; the coroutine then waits 0.1 seconds before applying size
            // and refresh rate, and without an instance that step runs at once.
            Screen.fullScreen = settings.fullscreen;

            if (instance != null)
                instance.StartCoroutine(RefreshDisplayCoroutine());
            else
                RefreshDisplay();
        }

        //Events

        if (SettingsRefreshUpdate != null)
        {
            // Handhold materials are updated before listeners run, and only when at least one
            // listener is attached.
            FXManager.UpdateHandholdMaterialSettings();
            SettingsRefreshUpdate();
        }
    }

    public static int GetTargetFramerate()
    {
        if (settings.unlockFramerate)
        {
            // An unlocked framerate reports 1000 instead of the stored target.
            return 1000;
        }

        return settings.targetFramerate;
    }

    private static System.Collections.IEnumerator RefreshDisplayCoroutine()
    {
        yield return new WaitForSeconds(0.1f);
        RefreshDisplay();
        yield return new WaitForSeconds(0.1f);
    }

    private static void RefreshDisplay()
    {
        // The exclusive starting value is always replaced: fullscreen maps to a borderless window,
        // anything else to windowed.
        FullScreenMode mode = FullScreenMode.ExclusiveFullScreen;
        if (settings.fullscreen)
        {
            mode = FullScreenMode.FullScreenWindow;
        }
        else
        {
            mode = FullScreenMode.Windowed;
        }

        var NewRefreshRate = new RefreshRate();

        // Directly use the refreshRateRatio as it is a struct that holds numerator and denominator
        float framerate = (float)Screen.currentResolution.refreshRateRatio.value;
        // TryParse sets framerate to 0 when parsing fails, so the monitor value read just above is
        // lost and the zero check below restores it.
        float.TryParse(settings.refreshRate, out framerate);

        // A stored rate that is missing, unparsable or above the monitor's current rate is
        // replaced by that rate and written back to settings.
        if (
            float.IsNaN(framerate)
            || framerate == 0
            || framerate > (float)Screen.currentResolution.refreshRateRatio.value
        )
        {
            settings.refreshRate = Screen
                .currentResolution.refreshRateRatio.value.ToString();
            framerate = (float)Screen.currentResolution.refreshRateRatio.value;
        }

        // The rate is kept to three decimals, e.g. 59.94 becomes 59940/1000.
        NewRefreshRate.numerator = (uint)Mathf.RoundToInt(framerate * 1000);
        NewRefreshRate.denominator = 1000;

        // Only applied while Screen.fullScreen is true; in windowed mode the stored size is not
        // pushed here.
        if (Screen.fullScreen)
            Screen.SetResolution(
                settings.screenResX,
                settings.screenResY,
                mode,
                NewRefreshRate
            );

        // The applied rate, truncated, becomes the target framerate, e.g. 59.94 gives 59, unless
        // unlockFramerate makes GetTargetFramerate return 1000.
        SettingsManager.settings.targetFramerate = (int)NewRefreshRate.value;
        Application.targetFrameRate = GetTargetFramerate();
    }
}
