/*
 * Tracks play time and reports events through Unity Analytics. Each frame, Update adds
 * Time.deltaTime to one bucket chosen from the game mode. It saves all buckets to PlayerPrefs
 * about every 11 seconds, and after 10 minutes sends them as one event and zeroes them. Start
 * reloads the buckets, the report countdown and the session count, so totals carry across launches
 * until sent. The static senders build one custom event each and pass its result to
 * LogEventResults. The last-try values live only in static memory.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using System;

public class U_Analytics : MonoSingleton<U_Analytics>
{
    /// <summary>
    /// Last-try figures per puzzle mode, one pair for binary and one for simple; the bool argument
    /// of each accessor picks the pair. Being static and never saved, they reset to zero on each
    /// launch.
    /// </summary>
    private static float m_lastTrySecondsLastRoom_simple = 0.0f;
    private static int m_lastTryMovesLastRoom_simple = 0;
    private static float m_lastTrySecondsLastRoom_binary = 0.0f;
    private static int m_lastTryMovesLastRoom_binary = 0;

    public static float GetLastTrySecondsLastRoom(bool binary)
    {
        return binary ? m_lastTrySecondsLastRoom_binary : m_lastTrySecondsLastRoom_simple;
    }

    public static void SetLastTrySecondsLastRoom(bool binary, float value)
    {
        if (binary)
        {
            m_lastTrySecondsLastRoom_binary = value;
        }
        else
        {
            m_lastTrySecondsLastRoom_simple = value;
        }
    }

    public static int GetLastTryMovesLastRoom(bool binary)
    {
        return binary ? m_lastTryMovesLastRoom_binary : m_lastTryMovesLastRoom_simple;
    }

    public static void SetLastTryMovesLastRoom(bool binary, int value)
    {
        if (binary)
        {
            m_lastTryMovesLastRoom_binary = value;
        }
        else
        {
            m_lastTryMovesLastRoom_simple = value;
        }
    }

    #region Timers in game
    /// <summary>
    /// Ten minutes, in seconds, between time reports.
    /// </summary>
    private static float TimerToSendTimeData = 10.0f * 60.0f;
    private static float TimerToSaveTimeData = 11.0f; //Non multiple de TimerToSendTimeData pour ne pas qu'ils tombent en même temps, en cas de crash on perdrait tout

    private float Timer_Duels_AI;
    private float Timer_Duels_Online;
    private float Timer_Duels_Local;
    private float Timer_Duels_Ranked;
    private float Timer_Adventure_Mode;
    private float Timer_Secret_Mode;
    private float Timer_In_Menu;
    private float Timer_In_Construction;
    /// <summary>
    /// Sessions counted since the last report, including the current one.
    /// </summary>
    private int NbOfSessions;
    /// <summary>
    /// Countdowns in seconds toward the next report and the next save. Only the report countdown is
    /// saved, so a restart continues toward the same report.
    /// </summary>
    private float m_currentTimerToSendTimeData;
    private float m_currentTimerToSaveTimeData;

    void Start()
    {
        LoadTimerKeyIfItExists("Timer_Duels_AI", ref Timer_Duels_AI);
        LoadTimerKeyIfItExists("Timer_Duels_Online", ref Timer_Duels_Online);
        LoadTimerKeyIfItExists("Timer_Duels_Local", ref Timer_Duels_Local);
        LoadTimerKeyIfItExists("Timer_Duels_Ranked", ref Timer_Duels_Ranked);

        LoadTimerKeyIfItExists("Timer_Adventure_Mode", ref Timer_Adventure_Mode);
        LoadTimerKeyIfItExists("Timer_Secret_Mode", ref Timer_Secret_Mode);

        LoadTimerKeyIfItExists("Timer_In_Menu", ref Timer_In_Menu);
        LoadTimerKeyIfItExists("Timer_In_Construction", ref Timer_In_Construction);
        // Restoring the report countdown keeps each short session from restarting the 10-minute
        // wait.
        LoadTimerKeyIfItExists("m_currentTimerToSendTimeData", ref m_currentTimerToSendTimeData);

        if (PlayerPrefs.HasKey("NbOfSessions"))
        {
            // The incremented count stays in memory until the next SaveTimeData writes it.
            NbOfSessions = PlayerPrefs.GetInt("NbOfSessions") + 1;
        }
        else
        {
            NbOfSessions = 1;
            PlayerPrefs.SetInt("NbOfSessions", 1);
        }
    }

    void LoadTimerKeyIfItExists(string key, ref float timer)
    {
        if (PlayerPrefs.HasKey(key))
        {
            timer = PlayerPrefs.GetFloat(key);
        }
        else
        {
            // A missing key is created with 0, so the timer starts fresh.
            timer = 0.0f;
            PlayerPrefs.SetFloat(key, 0.0f);
        }
    }

    void Update()
    {
        // Accumulates first, so saving and sending both see this frame's time.
        UpdateSpentTime();

        CheckSaveTimeData();
        CheckSendTimeEvent();
    }

    void UpdateSpentTime()
    {
        // Palace play outside Construction goes to its mode bucket. Construction time counts only
        // while not voting, and everything else, voting included, counts as menu. A palace played
        // in a mode or duel type not listed here adds to no bucket.
        if (GameManager.IsPlayingPalace && GameManager.GameMode != GameManager.eGameMode.Construction)
        {
            if (GameManager.GameMode == GameManager.eGameMode.Adventure)
            {
                Timer_Adventure_Mode += Time.deltaTime;
            }
            else if (GameManager.GameMode == GameManager.eGameMode.Secret)
            {
                Timer_Secret_Mode += Time.deltaTime;
            }
            else if (GameManager.GameMode == GameManager.eGameMode.Duel)
            {
                if (GameManager.VsAI)
                {
                    Timer_Duels_AI += Time.deltaTime;
                }
                else if (GameManager.Online)
                {
                    // A ranked frame counts in both Ranked and Online, so Ranked is part of the
                    // Online total: 0.02 s of ranked play raises each by 0.02.
                    if (NetworkManager.Ranked)
                    {
                        Timer_Duels_Ranked += Time.deltaTime;
                    }

                    Timer_Duels_Online += Time.deltaTime;
                }
                else if (GameManager.Local)
                {
                    Timer_Duels_Local += Time.deltaTime;
                }
            }
        }
        else if (GameManager.GameMode == GameManager.eGameMode.Construction && !GameManager.IsVoting)
        {
            Timer_In_Construction += Time.deltaTime;
        }
        else
        {
            Timer_In_Menu += Time.deltaTime;
        }
    }

    void CheckSendTimeEvent()
    {
        m_currentTimerToSendTimeData += Time.deltaTime;

        // The test is strictly greater, so the send happens on the first frame past 600 seconds.
        // The countdown restarts at 0 even when SendSpentTimeData skips sending.
        if (m_currentTimerToSendTimeData > TimerToSendTimeData)
        {
            SendSpentTimeData();
            m_currentTimerToSendTimeData = 0.0f;
        }
        
    }
    void CheckSaveTimeData()
    {
        m_currentTimerToSaveTimeData += Time.deltaTime;

        if(m_currentTimerToSaveTimeData > TimerToSaveTimeData)
        {
            // SaveTimeData restarts this countdown itself.
            SaveTimeData();
        }
    }

    /// <summary>
    /// Prints the event name and its AnalyticsResult only when GameManager.LogUnityEvents is on.
    /// </summary>
    static void LogEventResults(string name, AnalyticsResult result)
    {
        if(GameManager.LogUnityEvents)
        {
            Debug.Log("Event \"" + name + "\" sent. Result : " + result);
        }
    }


    /// <summary>
    /// Writes every bucket, the report countdown and the session count. The +1 that Start applied
    /// to NbOfSessions reaches PlayerPrefs here.
    /// </summary>
    void SaveTimeData()
    {
        m_currentTimerToSaveTimeData = 0.0f;
        PlayerPrefs.SetFloat("Timer_Duels_AI", Timer_Duels_AI);
        PlayerPrefs.SetFloat("Timer_Duels_Online", Timer_Duels_Online);
        PlayerPrefs.SetFloat("Timer_Duels_Local", Timer_Duels_Local);
        PlayerPrefs.SetFloat("Timer_Duels_Ranked", Timer_Duels_Ranked);

        PlayerPrefs.SetFloat("Timer_Adventure_Mode", Timer_Adventure_Mode);
        PlayerPrefs.SetFloat("Timer_Secret_Mode", Timer_Secret_Mode);

        PlayerPrefs.SetFloat("Timer_In_Menu", Timer_In_Menu);
        PlayerPrefs.SetFloat("Timer_In_Construction", Timer_In_Construction);

        PlayerPrefs.SetFloat("m_currentTimerToSendTimeData", m_currentTimerToSendTimeData);
        PlayerPrefs.SetInt("NbOfSessions", NbOfSessions);
    }

    void SendSpentTimeData()
    {
        // Before the first save load, nothing is sent and nothing is zeroed. The buckets keep
        // growing, and the next try comes a full period later.
        if (!SaveManager.FirstLoadIsDone)
            return;

        // Each bucket is rounded to whole seconds, so 59.6 s is sent as 60; NbOfSessions is sent
        // as is.
        var result = Analytics.CustomEvent("__ElapsedTimeInGame", new Dictionary<string, object> {
            {"DuelsAI", Mathf.RoundToInt(Timer_Duels_AI)},
            {"DuelsFriendOnline", Mathf.RoundToInt(Timer_Duels_Online)},
            {"DuelsLocal", Mathf.RoundToInt(Timer_Duels_Local)},
            {"DuelsRanked", Mathf.RoundToInt(Timer_Duels_Ranked)},
            {"Adventure", Mathf.RoundToInt(Timer_Adventure_Mode)},
            {"Secret", Mathf.RoundToInt(Timer_Secret_Mode)},
            {"Menu", Mathf.RoundToInt(Timer_In_Menu)},
            {"Creation", Mathf.RoundToInt(Timer_In_Construction)},
            {"NbOfSessions", NbOfSessions}});

        LogEventResults("__ElapsedTimeInGame", result);

        Timer_Duels_AI = 0.0f;
        Timer_Duels_Online = 0.0f;
        Timer_Duels_Local = 0.0f;
        Timer_Duels_Ranked = 0.0f;
        Timer_Adventure_Mode = 0.0f;
        Timer_Secret_Mode = 0.0f;
        Timer_In_Menu = 0.0f;
        Timer_In_Construction = 0.0f;
        // Set to 1, not 0, because the running session belongs to the next report.
        NbOfSessions = 1;

        // Persists the zeroed totals at once, so a relaunch before the next periodic save does not
        // count the sent time again.
        SaveTimeData();
    }
    #endregion

    #region Ads
    private int Number_Profile_Ads = 0;
    [HideInInspector]
    public int Number_End_Game_Ads = 0;
    [HideInInspector]
    public int Number_Ads_Accepted = 0;
    [HideInInspector]
    public int Number_Ads_Refused = 0;

    public void SendAdsData()
    {
        // With every counter at zero, logs an error and sends nothing.
        if (Number_Profile_Ads == 0 && Number_End_Game_Ads == 0 && Number_Ads_Accepted == 0 && Number_Ads_Refused == 0)
        {
            Debug.LogError("Should not be possible to call this Ad AnalyticsEvent for nothing");
            return;
        }

        AnalyticsResult result;
        // The forced event omits Number_Ads_Refused; all four counters are cleared after either
        // event.
        if (!SaveManager.PlayerSaveInfo.Ad_Forced)
        {
            result = Analytics.CustomEvent("Proposed_Ads_Datas", new Dictionary<string, object> {
            {"Number_Profile_Ads", Number_Profile_Ads},
            {"Number_End_Game_Ads", Number_End_Game_Ads},
            {"Number_Ads_Accepted", Number_Ads_Accepted},
            {"Number_Ads_Refused", Number_Ads_Refused} });

            LogEventResults("Proposed_Ads_Datas", result);
        }
        else
        {
            result = Analytics.CustomEvent("Forced_Ads_Datas", new Dictionary<string, object> {
            {"Number_Profile_Ads", Number_Profile_Ads},
            {"Number_End_Game_Ads", Number_End_Game_Ads},
            {"Number_Ads_Accepted", Number_Ads_Accepted} });

            LogEventResults("Forced_Ads_Datas", result);
        }

        Number_Profile_Ads = 0;
        Number_End_Game_Ads = 0;
        Number_Ads_Accepted = 0;
        Number_Ads_Refused = 0;
    }
    #endregion

    #region Adventure Mode
    public static void Send_Level_Information(int quest, int room, int totalSeconds, int lastTrySeconds, int totalMoves, int lastTryMoves, int nbTries, bool binaryMode, bool hasUsedClues, int numberCluesUsed)
    {
        // The name encodes mode, quest and room: binary quest 2 room 5 gives _B_Q2_R5, and simple
        // gives _S_Q2_R5.
        string name = "_" + (binaryMode ? "B" : "S") + "_Q" + quest + "_R" + room;

        var result = Analytics.CustomEvent(name, new Dictionary<string, object> {
            {"totalSeconds", totalSeconds},
            {"lastTrySeconds", lastTrySeconds},
            {"totalMoves", totalMoves},
            {"lastTryMoves", lastTryMoves},
            {"numberTries", nbTries},
            {"hasUsedClues", hasUsedClues},
            {"numberCluesUsed", numberCluesUsed},
        });
    
        LogEventResults(name, result);
    }

    public static void UnlockEnigme(int enigme)
    {
        // The index is zero-based and the event name one-based, so enigme 0 gives _E_1_Unlocked.
        // Launch and Finish below follow the same rule.
        string name = "_E_" + (enigme + 1) + "_Unlocked";
        var result = Analytics.CustomEvent(name, new Dictionary<string, object> {});

        LogEventResults(name, result);
    }

    public static void LaunchEnigme(int enigme)
    {
        string name = "_E_" + (enigme + 1) + "_Launched";
        var result = Analytics.CustomEvent(name, new Dictionary<string, object> {});

        LogEventResults(name, result);
    }

    public static void FinishEnigme(int enigme)
    {
        string name = "_E_" + (enigme + 1) + "_Finished";
        var result = Analytics.CustomEvent(name, new Dictionary<string, object> {});

        LogEventResults(name, result);
    }
    #endregion

    public static void SendStartApplicationEvent()
    {
        LogEventResults("First_Launch", Analytics.CustomEvent("First_Launch"));
    }

    public static void SendStartFirstLevelEvent()
    {
        LogEventResults("Start_First_Level", Analytics.CustomEvent("Start_First_Level"));
    }

    public static void SendDialogueChoiceEvent(bool dialogue)
    {
        var result = Analytics.CustomEvent("Dialogue_Choice", new Dictionary<string, object> {
            {"dialogue", dialogue} });

        LogEventResults("Dialogue_Choice", result);
    }

    /// <summary>
    /// Counts one profile ad and sends at once, so this event reports 1 for profile ads plus
    /// whatever the other counters hold since the last send.
    /// </summary>
    public void Analytics_Ad_Profile()
    {
        Number_Profile_Ads += 1;
        SendAdsData();
    }

    public static void SendLoyaltyEvent(int day)
    {
        var result = Analytics.CustomEvent("Loyalty", new Dictionary<string, object> {


            {"day", day}
        });

        LogEventResults("Loyalty", result);
    }

    public static void SendLostLoyaltyEvent(DateTime lastLaunch)
    {
        // The date is sent as day, month and year joined by colons, without zero padding.
        var result = Analytics.CustomEvent("LoyaltyLost", new Dictionary<string, object> {


            {"lastLaunch", lastLaunch.Day + ":" + lastLaunch.Month + ":" + lastLaunch.Year}
        });

        LogEventResults("LoyaltyLost", result);
    }

    public static void SendNotifRewardEvent(int tier)
    {
        var result = Analytics.CustomEvent("NotifReward", new Dictionary<string, object> {
            {"tier", tier}
        });

        LogEventResults("NotifReward", result);
    }

    public static void SendEndRankedEvent(bool hasMadePalaceFavorite, bool hasCongratulated, bool hasBeenCongratulated)
    {
        var result = Analytics.CustomEvent("EndRankedGame", new Dictionary<string, object> {
            {"hasMadePalaceFavorite", hasMadePalaceFavorite},
            {"hasCongratulated", hasCongratulated},
            {"hasBeenCongratulated", hasBeenCongratulated}
        });

        LogEventResults("EndRankedGame", result);
    }


    public static void SendSecretVizirEvent(string vizirName)
    {
        // Unlike the other senders, this prints to the console whether or not LogUnityEvents is
        // set.
        Debug.Log("SendSecretVizirEvent : " + vizirName);
        var result = Analytics.CustomEvent("VizirSecret", new Dictionary<string, object> {
            {"vizirName", vizirName}
        });

        LogEventResults("SendSecretVizir", result);
    }
}
