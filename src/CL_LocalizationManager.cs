/*
 * Reads languageFile as JSON into the static currentLocalization on Awake, so other code can look
 * up announcement lines by key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public class CL_LocalizationManager : MonoBehaviour
{
    [System.Serializable]
    public class LocalizationLine
    {
        public string id;
        public string text;
    }

    [System.Serializable]
    public class Localization
    {
        public Dictionary<string, string> announcements;

        public string GetAnnouncementLine(string key)
        {
            // A missing key yields an empty string rather than throwing.
            if(!announcements.ContainsKey(key)) { return ""; }
            return announcements[key];
        }
    }

    public static Localization currentLocalization;
    public TextAsset languageFile;

    private void Awake()
    {
        currentLocalization = new Localization();

        currentLocalization = JsonConvert.DeserializeObject<Localization>(languageFile.text);

        Debug.Log(currentLocalization);
    }
}
