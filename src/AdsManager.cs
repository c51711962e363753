/*
 * Runs Unity Ads for three uses, an end-of-game video, a rewarded profile video and a clue video,
 * and sends all of them through TryAd, which waits for the placement to be ready and otherwise
 * reports Failed. Each frame, Update adds to a saved end-game timer. It raises the static
 * watch_pub flag once the timer or the adventure condition is met, and Reinitialise_EndGame_Timer
 * clears both. Profile ads draw from a saved allowance, nbAdsAutorised, which refills by one per
 * elapsed hour up to numberMaxOfAdsPerHour. OnProfileAdHasBeenSeen spends that allowance and
 * starts the hourly clock.
 */
using UnityEngine;
using System;
using UnityEngine.Advertisements;
using static Mellarel.Global.Events;

/// <summary>
/// Manages all advertisements related functions
/// </summary>
public class AdsManager : MonoSingleton<AdsManager> {

    
    /// <summary>
    /// Static so that GetWatchPub can read it without the instance; it is set in Update and cleared
    /// only by Reinitialise_EndGame_Timer.
    /// </summary>
    private static bool watch_pub = false;

    /// <summary>
    /// Define how many seconds we must wait to display ads at the end of a game
    /// </summary>
    [Tooltip("Normal value should be 600. Change ony for testing purposes, then revert.")]
    public int secondsBeforeAd;


    /// <summary>
    /// Time we wait if Ad is not ready yet before abandoning
    /// </summary>
    [Tooltip("If Advertisement is not ready for some reason, wait for it then abort after (..) seconds")]
    public float timeBeforeAbortion;


    #region Profile Ad Variables

    /// <summary>
    /// Cap on the profile-ad allowance and also the refill limit, since one ad is restored per
    /// elapsed hour.
    /// </summary>
    public int numberMaxOfAdsPerHour;

    /// <summary>
    /// Amount handed to the XP animation when a profile ad finishes.
    /// </summary>
    const int PROFILE_AD_REWARD = 15;

    #endregion

    #region Unity Ads



    static Action afa;

    
    string gameId = "YOUR_UNITY_ADS_GAME_ID";
    /// <summary>
    /// Placement that TryAd checks for readiness and shows, for every kind of ad.
    /// </summary>
    string placementId = "rewardedVideo";
    #endregion

    /// <summary>
    /// Every frame, update the game timer and enable or disable the profile ad button
    /// </summary>
    private void Update()
    {
        // Every step below reads PlayerSaveInfo, so nothing runs before the first load completes.
        if (!SaveManager.FirstLoadIsDone) { return; }

        // The profile button is shown only while at least one ad remains in the allowance.
        if(MenuManager.UIMainController != null)
            Disable_Ad_Profile(SaveManager.PlayerSaveInfo.nbAdsAutorised <= 0);

        CheckElapsedTimeForProfileAd();


        SaveManager.PlayerSaveInfo.endgameAdTimer += Time.deltaTime;

        // && binds tighter than ||, so this reads (timer past secondsBeforeAd and level above 2)
        // or (Adventure mode with AdventureSumProgress equal to 2); once set, the flag stays true
        // until reset.
        if ((SaveManager.PlayerSaveInfo.endgameAdTimer > secondsBeforeAd
            && SaveManager.PlayerSaveInfo.playerLevel > 2)
            || GameManager.GameMode == GameManager.eGameMode.Adventure && SaveManager.AdventureSumProgress==2) {
            watch_pub = true;
        }
    }

    public static bool GetWatchPub() {
        return watch_pub;
    }

    /// <summary>
    /// Disables the ad button on profile menu
    /// </summary>
    void Disable_Ad_Profile(bool disable)
    {
        if (MenuManager.UIMainController != null)
        {
            MenuManager.UIMainController.Ad_Profile.SetActive(!disable); 
        }
    }

    /// <summary>
    /// Checks if there is a need to recharge the pocket with profile ads
    /// </summary>
    void CheckElapsedTimeForProfileAd()
    {
        if(SaveManager.PlayerSaveInfo.nbAdsAutorised < numberMaxOfAdsPerHour)
        {
            // Integer division drops partial hours: 7,300 seconds since the timestamp gives 2.
            int diffInHours = (Utils.GetTimeStamp(DateTime.UtcNow) - SaveManager.PlayerSaveInfo.profileAdTimestamp) / 3600;

            if (diffInHours >= 1)
            {
                SaveManager.PlayerSaveInfo.nbAdsAutorised = Mathf.Clamp(SaveManager.PlayerSaveInfo.nbAdsAutorised + diffInHours, 0, numberMaxOfAdsPerHour);
                // Advancing the timestamp by whole hours, rather than setting it to now, keeps the
                // leftover seconds (100 in the example) counting toward the next refill.
                SaveManager.PlayerSaveInfo.profileAdTimestamp += (diffInHours * 3600);
            }
        }
    }

    /// <summary>
    /// Reinitialise le timer de jeu.
    /// </summary>
    public void Reinitialise_EndGame_Timer()
    {
        Debug.Log("Reinitialisation of ad timer, it's now 0");
        SaveManager.PlayerSaveInfo.endgameAdTimer = 0.0f;
        watch_pub = false;
    }

    void OnAdHasBeenSeen()
    {
        MenuManager.UIPalaceController.NotifyAdHasBeenSeen();
    }

    void OnProfileAdHasBeenSeen()
    {
        MenuManager.UIMainController.xpAnims.SpawnNow("ads", PROFILE_AD_REWARD, 0,
            MenuManager.UIMainController.m_profilPage.adsXPText, XPAnims.eStatus.normal);

        MonoSingleton<U_Analytics>.instance.Analytics_Ad_Profile();
        SaveManager.PlayerSaveInfo.nbAdsAutorised--;
        // The allowance has just left its maximum (for a maximum of 3 it went from 3 to 2), so the
        // hourly refill clock starts now. While below the maximum, CheckElapsedTimeForProfileAd
        // advances the timestamp instead.
        if (SaveManager.PlayerSaveInfo.nbAdsAutorised == numberMaxOfAdsPerHour-1)
        {
            SaveManager.PlayerSaveInfo.profileAdTimestamp = Utils.GetTimeStamp(DateTime.UtcNow);
        }
    }

    void Start()
    {
        if (Advertisement.isSupported)
        {
            // Initialised only where ads are supported, with test mode off; TryAd also checks
            // isInitialized before showing.
            Advertisement.Initialize(gameId, false);
        }
    }

    public void Launch_EndGame_Ad()
    {
        TryAd(Handle_EndGame_Result);
    }

    void Handle_EndGame_Result(ShowResult result)
    {
        // The chest display follows half a second later when the video finished or was skipped; on
        // failure, finish is passed to the error message as its action instead.
        Action finish = () => Utils.WaitAndMakeAction(0.5f, MenuManager.UIPalaceController.TriggerChestDisplay);

        if (result == ShowResult.Finished)
        {
            finish();
            OnAdHasBeenSeen();
        }
        else if (result == ShowResult.Skipped)
        {
            finish();
            
            Debug.LogError("Video was skipped. Should not happen since we only have unskippable ad");
        }
        else if (result == ShowResult.Failed)
        {
            Debug.LogError("EndGame Video failed to show");
            string msg = "MAINPROFILE_AD_ERROR";
            Action k = finish;

            MenuManager.DisplayMessage(msg, "ERROR_DEFAULT_TITLE", k);
        }
    }

    public void Launch_Profile_Ad_IfPossible()
    {
        // Disabled before the attempt to block repeat presses; Handle_Profile_Result re-enables it
        // for every result.
        MenuManager.UIMainController.m_profilPage.SetAdButtonInteractability(false);
        if (SaveManager.PlayerSaveInfo.nbAdsAutorised > 0)
            TryAd(Handle_Profile_Result);
        else
            Debug.LogError("Button should not be active, can't watch profile ad");
    }
    void Handle_Profile_Result(ShowResult result)
    {
        MenuManager.UIMainController.m_profilPage.SetAdButtonInteractability(true);
        if (result == ShowResult.Finished)
        {
            // The reward and the allowance decrement happen only for a finished video, 0.25
            // seconds later.
            Utils.WaitAndMakeAction(0.25f, OnProfileAdHasBeenSeen);
        }
        else if (result == ShowResult.Skipped)
        {
            
            Debug.LogError("Video was skipped. Should not happen since we only have unskippable ad");
        }
        else if (result == ShowResult.Failed)
        {
            Debug.LogError("Profile Video failed to show");
            MenuManager.DisplayMessage("MAINPROFILE_AD_ERROR", "ERROR_DEFAULT_TITLE");
        }
    }

    public void ShowClueAd(Action<bool> callback)
    {
        // Reduces the result to a bool that is true only for Finished, so Skipped and Failed both
        // count as not watched.
        TryAd((result) => callback(result == ShowResult.Finished));
    }

    void TryAd(Action<ShowResult> resultCallback)
    {
        // The same callback receives the result of Show and, on abort, a Failed result.
        var options = new ShowOptions { resultCallback = resultCallback };

        // AbortablePredicatedEvent receives the readiness check, the show call, the Failed
        // fallback and timeBeforeAbortion as the wait limit.
        new AbortablePredicatedEvent(
            () => Advertisement.isInitialized && Advertisement.IsReady(placementId),
            () => Advertisement.Show(placementId, options),
            () => resultCallback(ShowResult.Failed),
            timeBeforeAbortion
        );
    }
}
