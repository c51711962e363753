/*
 * Runs a daily-login program of programDuration days with two counters. rewardPendingUpTo counts
 * days earned and rewardUnlockedUpTo counts days claimed; both are mirrored into the save.
 * CheckLastConnection compares the saved last-launch stamp with current UTC time. A new day within
 * 48 hours earns one day. A longer gap with earned days starts an animated reset. OnTakeReward
 * claims the next day through the grid and LoyaltyGift, and AfterRewardGiven restarts the program
 * after the last day. While nothing is claimable, a countdown to the next UTC midnight refreshes
 * each second.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LoyaltyPanel : MonoBehaviour
{
    Animator panelAnimator;
    public LoyaltyRewardGrid rewardGrid;
    public LocalizedText rewardText;
    public GameObject getRewardButton;
    public LoyaltyGift giftPanel;
    public Image flashImage;

    [Tooltip("A reward pending is a reward that is possible for the player to grab")]
    [SerializeField, Range(0, programDuration)]
    private int rewardPendingUpTo;
    [Tooltip("A reward unlocked is a reward the player has grabbed already and is not available anymore")]
    [SerializeField, Range(0, programDuration)]
    private int rewardUnlockedUpTo;

    DateTime now;
    bool shouldUpdate;
    bool rewardsResetting;
    bool lastLaunchUpdateAllowed;

    /// <summary>
    /// Days earned but not yet claimed: pending 5 and unlocked 3 give 2.
    /// </summary>
    public int AvailableRewards { get { return rewardPendingUpTo - rewardUnlockedUpTo; } }
    public bool ShouldResetRewards { get; private set; }
    public const int programDuration = 30;

    const float timeOfResetEffet = 0.15f;
    const float maxEffectAlpha = 0.5f;
    bool shouldAcceptInputs = true;
    public bool verbose;

    public bool overrideLoyaltyTimer;
    /// <summary>
    /// Null while the network has no time and the override is off. Callers test HasValue first.
    /// </summary>
    DateTime? UtcNow { get { return overrideLoyaltyTimer ? DateTime.UtcNow : NetworkManager.Now; } }

    /************************************************************/

    void Awake()
    {
        panelAnimator = GetComponent<Animator>();
    }

    void Start()
    {
        Mellarel.Global.Events.OnFirstLoad.Do(OnFirstLoad);
    }

    void OnFirstLoad()
    {
        rewardPendingUpTo  = SaveManager.PlayerSaveInfo.loyaltyPending;
        rewardUnlockedUpTo = SaveManager.PlayerSaveInfo.loyaltyUnlocked;
        rewardGrid.Initialize();
        if (rewardGrid.data.Count != programDuration)
            Debug.LogError("Warning! Reward data for the loyalty program isn't the length of the set duration for the program (" + programDuration + " days)");
    }

    public void Open()
    {
        panelAnimator.SetTrigger("On");
        StartCoroutine(OnEnableCR());
    }

    /// <summary>
    /// Polls each frame until the grid is active, because ResetRewards does nothing on an inactive
    /// grid. It then rebuilds the cells and re-runs the connection check.
    /// </summary>
    IEnumerator OnEnableCR()
    {
        while (!rewardGrid.gameObject.activeInHierarchy)
            yield return null;

        UpdateTime();
        rewardGrid.ForceResetAll();
        rewardGrid.Initialize();
        CheckLastConnection();
    }

    public void OnClickClose()
    {
        if (shouldAcceptInputs)
            Close();
    }

    /// <summary>
    /// If a reset animation is running, it stops every coroutine and zeroes the counters directly.
    /// Otherwise the counters would stay frozen partway down.
    /// </summary>
    public void ForceClose()
    {
        shouldUpdate = false;
        shouldAcceptInputs = true;
        if (rewardsResetting)
        {
            StopAllCoroutines();
            rewardPendingUpTo = 0;
            rewardUnlockedUpTo = 0;
            rewardsResetting = false;
            flashImage.color = Color.clear;
        }
    }

    public void Close()
    {
        shouldUpdate = false;
        panelAnimator.SetTrigger("Off");
    }

    public void ApplicationLaunched()
    {
        UpdateTime();
        CheckLastConnection();
    }

    void CheckLastConnection()
    {
        PrintInfo("Last Launch " + SaveManager.PlayerSaveInfo.lastLaunch);
        // UpdateLastLaunch refuses to write the stamp until this flag has been set.
        lastLaunchUpdateAllowed = true;
        // Called for its side effect: it refreshes now from UtcNow before the gap is computed.
        GetStringNow();

        if (CorrectTimeFormat(SaveManager.PlayerSaveInfo.lastLaunch))
        {
            // TimeArrayAsDate keeps only the year, month and day, so the gap is measured from
            // midnight of the last launch day. Example: a launch Monday 23:00 and now Tuesday
            // 10:00 gives 34 hours, which earns a reward. A launch Monday 01:00 and now Wednesday
            // 01:00 gives 49 hours, which resets.
            DateTime lastLaunch = TimeArrayAsDate(GetIntArrayLastLaunch());
            TimeSpan timeNoSee  = now.Subtract(lastLaunch);

            if (string.IsNullOrEmpty(GetStringNow()))
            {
                Debug.LogError("Now doesn't have any value for loyalty program!");
                return;
            }

            PrintInfo("GetStringNow: "              + GetStringNow());
            PrintInfo("Last Launch at midnight: "   + lastLaunch);
            PrintInfo("Now: "                       + now);
            PrintInfo("OnSameDay: "                 + OnSameDay(lastLaunch, now));
            PrintInfo("Time no see: "               + (int)timeNoSee.TotalHours + "; " + timeNoSee.Minutes);

            if (!OnSameDay(lastLaunch, now))
            {
                // A negative gap is only logged. The chain then falls through to UpdateLastLaunch,
                // which overwrites the stamp from the future. A gap of 48 hours or more with
                // nothing pending does the same.
                if (timeNoSee.TotalHours < 0)
                    Debug.LogError("Last player app launch is in the future! That's weird... ignoring." +
                                   "Current: " + GetStringNow() + " ; Last: " + SaveManager.PlayerSaveInfo.lastLaunch);

                else if (timeNoSee.TotalHours < 48)
                {
                    PrintInfo("Less than a day : give reward !");
                    IncrementReward(false);
                }

                else if (rewardPendingUpTo >= 1)
                {
                    PrintInfo("More than a day... reset rewards");
                    // Returns without stamping or redrawing; ResetRewardsCR does both and re-runs
                    // this check. If the grid is inactive, ResetRewards does nothing.
                    // ShouldResetRewards then stays true, so the button shows lost rewards until
                    // the panel opens.
                    ShouldResetRewards = true;
                    ResetRewards(false);
                    return;
                }

                UpdateLastLaunch();
            }
        }
        else
            UpdateLastLaunch();

        UpdateStates();
    }

    void UpdateLastLaunch()
    {
        if (!lastLaunchUpdateAllowed)
        {
            Debug.LogError("Forbidden update of last launch string. Aborting.");
            return;
        }

        SaveManager.PlayerSaveInfo.lastLaunch = GetStringNow();
        NetworkManager.SendNewLastLaunch(SaveManager.PlayerSaveInfo.lastLaunch);
        PrintInfo("Updating the last launch string");
    }

    void Update()
    {
        // The cached now is refreshed inside UpdateRewardText, so the text updates once each time
        // the UTC second changes.
        if (shouldUpdate && (NetworkManager.Now.HasValue || overrideLoyaltyTimer) && now.Second != UtcNow.Value.Second)
            UpdateRewardText();

        // The EndSynchro flag is consumed once: the counters are reloaded from the save, the grid
        // is redrawn and the connection check runs again.
        if (NetworkManager.EndSynchro)
        {
            NetworkManager.EndSynchro = false;
            OnFirstLoad();
            UpdateStates();
            CheckLastConnection();
        }
    }

    void IncrementReward(bool updateStates)
    {
        int oldVal = rewardPendingUpTo;
        // Clamped at programDuration: 30 stays 30. Analytics fire only on a real change.
        SaveManager.PlayerSaveInfo.loyaltyPending = rewardPendingUpTo = rewardPendingUpTo >= programDuration ? programDuration : rewardPendingUpTo + 1;
        if (oldVal != rewardPendingUpTo)
            U_Analytics.SendLoyaltyEvent(rewardPendingUpTo);

        if (updateStates)
            UpdateStates();
    }

    public void OnTakeReward()
    {
        if (!shouldAcceptInputs)
            return;

        // Once all days are claimed nothing is granted, but the save is still written.
        if (rewardUnlockedUpTo < programDuration)
        {
            SaveManager.PlayerSaveInfo.loyaltyUnlocked = ++rewardUnlockedUpTo;
            shouldAcceptInputs = false;
            rewardGrid.PrepareGift(rewardUnlockedUpTo, giftPanel, AfterRewardGiven);
            
            // On the final claim the saved counters drop to 0 and the stamp is renewed. The
            // in-memory counters stay at 30 until AfterRewardGiven animates the reset.
            if (rewardUnlockedUpTo == programDuration)
            {
                UpdateLastLaunch();
                SaveManager.PlayerSaveInfo.loyaltyPending = 0;
                SaveManager.PlayerSaveInfo.loyaltyUnlocked = 0;
            }
        }
        SaveManager.SavePlayerInfo();
    }

    public void AfterRewardGiven()
    {
        shouldAcceptInputs = true;

        // Setting rewardsResetting before UpdateStates stops it from writing 30 back over the
        // zeroed save.
        if (rewardUnlockedUpTo == programDuration)
            rewardsResetting = true;

        UpdateStates(true);

        if(rewardsResetting)
            ResetRewards(true);
    }

    void ResetRewards(bool maxLoyalty)
    {
        if (!rewardGrid.gameObject.activeInHierarchy)
            return;

        UpdateStates();

        if(maxLoyalty)
            rewardGrid.Initialize();

        else
            U_Analytics.SendLostLoyaltyEvent(TimeArrayAsDate(GetIntArrayLastLaunch()));

        // A completed program flashes green after 0.25 s; a lost streak flashes dark red after
        // 0.45 s.
        StartCoroutine(ResetRewardsCR(maxLoyalty ? CustomColors.greenOK : CustomColors.darkRed, maxLoyalty ? 0.25f : 0.45f, maxLoyalty));
    }

    IEnumerator ResetRewardsCR(Color color, float preDelay, bool maxLoyalty)
    {
        shouldAcceptInputs = false;
        shouldUpdate = false;
        ShouldResetRewards = false;
        rewardText.UpdateKey("LOYALTYPROGRAM_RESET_" + (maxLoyalty ? "GOOD" : "BAD"));
        rewardText.GetComponent<Animator>().SetTrigger("reset" + (maxLoyalty ? "Good" : "Bad"));
        getRewardButton.SetActive(false);
        UpdateLastLaunch();
        
        // Post-decrement resets the cell at the current pending index, then lowers the count.
        ResetOneCell(rewardPendingUpTo--);
        yield return new WaitForSeconds(preDelay);

        // This reduces to Max(0.15, 1/(n+1)), where n is the pending count. With n = 2, each cell
        // takes about 0.33 s; with n = 29, each takes 0.15 s.
        float timeToEffect = Mathf.Max(timeOfResetEffet, timeOfResetEffet / ((rewardPendingUpTo + 1) * timeOfResetEffet));
        // Each RemoveOneRewardCR lowers the pending count by one, so the loop ends at -1. The
        // counters are then forced back to 0.
        while (rewardPendingUpTo >= 0)
            yield return StartCoroutine(RemoveOneRewardCR(color, timeToEffect));

        rewardPendingUpTo = 0;
        rewardUnlockedUpTo = 0;
        rewardText.GetComponent<Animator>().SetTrigger("resetEnd");
        yield return new WaitForSeconds(0.075f);
        rewardText.gameObject.SetActive(true);
        CheckLastConnection();
        shouldAcceptInputs = true;
        shouldUpdate = true;
        rewardsResetting = false;
    }

    IEnumerator RemoveOneRewardCR(Color color, float time)
    {
        float counter = 0;
        float halfTime = time / 2;
        bool hasReset = false;

        while (counter <= time)
        {
            // Triangle fade: alpha rises from 0 to 0.5 over the first half, then falls back. With
            // time 0.3 and counter 0.075, alpha is 0.25.
            color.a = (counter <= halfTime ? counter / halfTime : 1 - (counter - halfTime) / halfTime) * maxEffectAlpha;
            flashImage.color = color;

            if(!hasReset)
            {
                ResetOneCell(rewardPendingUpTo--);
                // Keeps the unlocked count at or below the pending count while the pending count
                // shrinks.
                rewardUnlockedUpTo = Mathf.Min(rewardPendingUpTo, rewardUnlockedUpTo);
                hasReset = true;
            }

            counter += Time.deltaTime;
            yield return null;
        }

        color.a = 0;
        flashImage.color = color;
    }

    void ResetOneCell(int i)
    {
        LoyaltyRewardGridCell.eRewardState state = i >= 1 ? LoyaltyRewardGridCell.eRewardState.unlocked : LoyaltyRewardGridCell.eRewardState.locked;
        rewardGrid.ResetStateOf(i, state);
    }

    public void UpdateStates(bool playSound = false)
    {
        // During a reset, the save keeps its zeros instead of the counters being animated down.
        if(!rewardsResetting)
        {
            SaveManager.PlayerSaveInfo.loyaltyPending  = rewardPendingUpTo;
            SaveManager.PlayerSaveInfo.loyaltyUnlocked = rewardUnlockedUpTo;
        }
        rewardGrid.UpdateStates(rewardPendingUpTo, rewardUnlockedUpTo, playSound);
        UpdateRewardText();
    }

    void UpdateRewardText()
    {
        bool showButton = AvailableRewards > 0;
        // The countdown runs only while nothing is claimable, and never during a reset.
        shouldUpdate = !showButton;

        if (rewardsResetting)
            shouldUpdate = false;

        if (rewardText.gameObject.activeInHierarchy)
            rewardText.GetComponent<Animator>().SetBool("blinking", showButton);
        getRewardButton.SetActive(showButton && !rewardsResetting);
        rewardText.UpdateKey(showButton ? "LOYALTYPROGRAM_GIFTREADY" : "LOYALTYPROGRAM_NEXTGIFT");

        if (showButton)
            rewardText.UpdateText(rewardUnlockedUpTo + 1);
        else
        {
            var timeToNextReward = GetTimeToNextReward();
            rewardText.UpdateText(timeToNextReward[0],timeToNextReward[1],timeToNextReward[2]);
        }
    }

    /******* C# Snippets *******/
    string GetStringNow()
    {
        if (!UtcNow.HasValue)
            return string.Empty;
        
        now = UtcNow.Value;
        // Six colon-separated unpadded integers, the format CorrectTimeFormat and
        // GetIntArrayLastLaunch expect.
        return now.Year + ":" + now.Month + ":" + now.Day + ":" + now.Hour + ":" + now.Minute + ":" + now.Second;
    }

    int[] GetIntArrayLastLaunch()
    {
        string[] stringArray = SaveManager.PlayerSaveInfo.lastLaunch.Split(':');
        return new int[] { int.Parse(stringArray[0]), int.Parse(stringArray[1]), int.Parse(stringArray[2])
                         , int.Parse(stringArray[3]), int.Parse(stringArray[4]), int.Parse(stringArray[5]) };
    }

    DateTime TimeArrayAsDate(int[] ints) { return new DateTime(ints[0], ints[1], ints[2]); }
    bool OnSameDay(DateTime d1, DateTime d2) { return d1.Day == d2.Day && d1.Month == d2.Month && d1.Year == d2.Year; }
    bool CorrectTimeFormat(string str) { return !string.IsNullOrEmpty(str) ? str.Split(':').Length == 6 : false; }

    // Working with GMT time
    string[] GetTimeToNextReward()
    {
        UpdateTime();
        // Adding 1 to the day of week always lands on the next calendar day: Saturday becomes 7,
        // which is above 6, so Next adds one day. The span therefore runs to the next UTC
        // midnight.
        DateTime nextDay = Next(now, (DayOfWeek)((int)now.DayOfWeek + 1));
        DateTime dayTmp = new DateTime(nextDay.Year, nextDay.Month, nextDay.Day, 0, 0, 0);
        TimeSpan timespan = dayTmp.Subtract(now);

        // The span is under 24 hours, so this matches only during the final second before
        // midnight, when the Seconds component truncates to 0. It then earns a day.
        if (timespan.Seconds <= 0 && timespan.Minutes == 0 && timespan.Hours == 0 && timespan.Days == 0)
        {
            IncrementReward(true);
            return new string[] { (rewardUnlockedUpTo + 1) + string.Empty, string.Empty, string.Empty };
        }

        // Each part is zero-padded to two digits: 5 h 3 min 9 s becomes "05", "03", "09".
        return new string[] { (timespan.Hours < 10 ? "0" : string.Empty) + timespan.Hours, (timespan.Minutes < 10 ? "0" : string.Empty) + timespan.Minutes, (timespan.Seconds < 10 ? "0" : string.Empty) + timespan.Seconds };
    }

    void UpdateTime()
    {
        if (UtcNow.HasValue)
            now = UtcNow.Value;
        else
        {
            // Without a time source, the server error text is shown and the countdown stops.
            rewardText.UpdateKey("LOYALTYPROGRAM_ERRORSERVER");
            shouldUpdate = false;
        }
    }

    DateTime Next(DateTime orig, DayOfWeek targetDay)
    {
        int current = (int)orig.DayOfWeek;
        int target = (int)targetDay;
        if (target <= current)
            target += 7;
        // Example: from Friday (5) to Monday (1), the target becomes 8, so 3 days are added.
        return orig.AddDays(target - current);
    }

    void PrintInfo(string msg)
    {
        if (verbose)
            Debug.Log(msg);
    }
}
