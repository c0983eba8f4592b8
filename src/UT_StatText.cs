/*
 * Writes one statistic, prefixed by textPrefix, into a TMP_Text. The source is the global save, a
 * named gamemode, the base gamemode, the session, a mode passed in, or one read from a
 * GamemodeHolder. The text refreshes on enable and whenever StatManager raises refreshStatText. It
 * falls back to defaultText when no stats or no value are found.
 */
using UnityEngine;
using TMPro;

public class UT_StatText : MonoBehaviour
{
    public StatSource source;
    public string gamemode;
    public GameObject modeHolder;
    public string statistic;
    public string textPrefix;

    public string defaultText = "";

    TMP_Text text;

    public bool roundToInt;

    void Awake()
    {
        if (text == null)
        {
            text = GetComponent<TMP_Text>();
        }
    }


    void OnEnable()
    {
        RefreshText();
        // Subscribing here and unsubscribing in OnDisable means disabled texts skip broadcast
        // refreshes.
        StatManager.refreshStatText += Refresh;
    }
    void OnDisable()
    {
        StatManager.refreshStatText -= Refresh;
    }

    public void Refresh()
    {
        // Passing the gamemode field lets a custom source keep the mode it was last given;
        // OnEnable's parameterless call passes "", so a custom source shows defaultText when
        // enabled.
        RefreshText(gamemode);
    }

    public void RefreshText(string customGameMode = "")
    {
        StatManager.GameStats stats = null;

        if(source == StatSource.global)
        {

            stats = StatManager.saveData.gameStats;
        }
        else if(source == StatSource.gamemode || source == StatSource.custom || source == StatSource.modeHolder)
        {
            if (source == StatSource.custom)
            {

                if (customGameMode != "")
                {
                    // The given mode is stored in the gamemode field, so later Refresh calls reuse
                    // it.
                    gamemode = customGameMode;
                }
                else
                {
                    text.text = defaultText;
                    return;
                }
            }else if(source == StatSource.modeHolder && modeHolder != null)
            {
                // The holder's current mode name overwrites gamemode on every refresh; with no
                // holder assigned, the stored gamemode is used unchanged.
                gamemode = modeHolder.GetComponent<GamemodeHolder>().GetGamemode().gamemodeName;
            }

            if(StatManager.saveData.GetGameMode(gamemode) != null)
            {
                stats = StatManager.saveData.GetGameMode(gamemode).stats;
            }
        }
        else if (source == StatSource.baseGamemode)
        {
            if (StatManager.saveData.GetGameMode(CL_GameManager.GetGamemodeName(true)) != null)
            {
                stats = StatManager.saveData.GetGameMode(CL_GameManager.GetGamemodeName(true)).stats;
            }
        }
        else if (source == StatSource.session)
        {
            stats = StatManager.sessionStats;
        }
        else if(stats == null)
        {
            text.text = defaultText;
        }

        if (stats != null)
        {
            StatManager.Statistic s = stats.GetStatistic(statistic);
            string t = s.GetString();
            if (roundToInt)
            {
                if (s.type == StatManager.Statistic.DataType.Float)
                {
                    if(s.displayType == StatManager.Statistic.DisplayType.Default)
                    {
                        // Only float statistics with the Default display type are rounded; for
                        // example, 12.6 shows as "13", and other types keep GetString's text.
                        t = Mathf.RoundToInt((float)stats.GetStatistic(statistic).GetValue()).ToString();
                    }
                }

                    
            }

            // An empty formatted value shows defaultText rather than the bare prefix.
            if (t == "")
            {
                text.text = defaultText;
                return;
            }
            text.text = textPrefix + t;
            
        }
        else
        {
            text.text = defaultText;
        }
    }

    public enum StatSource
    {
        gamemode,
        baseGamemode,
        session,
        global,
        custom,
        modeHolder
    }
}
