using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Duel-win reward ladder of 30 paliers; currentPalierDuelSuccess is the last claimed palier, -1
/// for none and -2 for not yet computed.
/// </summary>
public class DuelMenuSuccess : MonoBehaviour
{
    // Number of won duels to need to reach each palier
    static int[] wonDuelsNeeded = new int[30];
    // Cumulated number of won duels needed to reach each palier
    static int[] cumulatedWonDuelsNeeded = new int[30];
    // XP gained per victory at this palier
    static int[] rewardXp = new int[30];

    public LocalizedText m_duelText; // won / to-win duels
    public Image m_bar; // % progression towards next palier
    public LocalizedText m_wobbleXpText;
    public Button m_rewardButton;
    public Image m_cross; // special red cross used when max palier is reached

    private void Awake()
    {
        // Init arrays
        wonDuelsNeeded[0] = 4;
        // Step is +2 up to index 18, then +10: 4, 6, ..., 40 at index 18, then 50, 60, ... up to
        // 150 at index 29.
        for (int i = 1; i < wonDuelsNeeded.Length; i++)
            wonDuelsNeeded[i] =  wonDuelsNeeded[i-1] + (i < 19 ? 2 : 10);

        // Running totals: 4, 10, 18, 28, ...
        cumulatedWonDuelsNeeded[0] = wonDuelsNeeded[0];
        for (int i = 1; i < cumulatedWonDuelsNeeded.Length; i++)
            cumulatedWonDuelsNeeded[i] = cumulatedWonDuelsNeeded[i - 1] + wonDuelsNeeded[i];

        for (int i = 0; i < rewardXp.Length; i++) {
            // Truncated to int: 4 wins give 10 XP, 6 give 15, 50 give 125.
            rewardXp[i] = (int)(wonDuelsNeeded[i] * 2.5f);
        }
    }

    private void OnEnable()
    {
        // First opening grants every palier already covered by wins, without offering rewards for
        // them.
        if(SaveManager.StatsSaveInfo.currentPalierDuelSuccess == -2)
            SaveManager.StatsSaveInfo.currentPalierDuelSuccess = GetMaxPalierICouldGet();
        UpdateDisplay();
    }

    /// Give the max palier I could get with my rewarded wins
    private int GetMaxPalierICouldGet()
    {
        // Returns -1 when wins are below 4; e.g. 12 wins fall below the total 18 at index 2,
        // giving palier 1.
        for(int i = 0; i < cumulatedWonDuelsNeeded.Length; i++)
        {
            if ((SaveManager.StatsSaveInfo.rankedMatchesWonThisTournament < cumulatedWonDuelsNeeded[i]))
                return i - 1; // palier i-1
        }
        return cumulatedWonDuelsNeeded.Length - 1; // last palier
    }

    /// Is there any reward we could claim?
    private bool CanValidatePalier()
    {
        return SaveManager.StatsSaveInfo.currentPalierDuelSuccess < GetMaxPalierICouldGet();
    }

    /// Is this palier the max palier we could reached?
    private bool HasReachedMaxPalier()
    {
        // True only once the last of the 30 paliers has been claimed.
        return SaveManager.StatsSaveInfo.currentPalierDuelSuccess == cumulatedWonDuelsNeeded.Length-1;
    }

    /// Displays the "+xp" wobble or not
    private void ActivateWobble(bool activate)
    {
        m_wobbleXpText.GetComponent<Animator>().enabled = activate;
        m_wobbleXpText.GetComponent<Text>().color = activate ? CustomColors.greenOK : CustomColors.necropalaceGrey;
        m_wobbleXpText.GetComponent<Shadow>().enabled = activate;
        if(!activate)
        {
            // The animator may stop mid-scale, so scale is restored by hand.
            m_wobbleXpText.transform.localScale = Vector3.one; // reset scale otherwise it will stuck in the middle of wobbling
        }
    }

    /// Refresh the displayed text and gauge. Display the wobble if palier win is available
    /// Also, animates the gauge increase
    private void UpdateDisplay()
    {
        // Starts from the saved fill without animation so the bar animates from where it last was.
        FillGaugeTo(SaveManager.MoreData.DuelSuccessProgress, false);

        if (CanValidatePalier())
        {
            ActivateWobble(true);
            // A claimable palier shows as full, e.g. 6/6.
            m_duelText.UpdateText(wonDuelsNeeded[SaveManager.StatsSaveInfo.currentPalierDuelSuccess + 1], wonDuelsNeeded[SaveManager.StatsSaveInfo.currentPalierDuelSuccess + 1]);

            FillGaugeTo(1f, true);
            m_rewardButton.interactable = true;

            m_wobbleXpText.UpdateText(rewardXp[SaveManager.StatsSaveInfo.currentPalierDuelSuccess + 1]);
        }
        else if (HasReachedMaxPalier())
        {
            m_duelText.UpdateText(SaveManager.StatsSaveInfo.rankedMatchesWonThisTournament, cumulatedWonDuelsNeeded[SaveManager.StatsSaveInfo.currentPalierDuelSuccess]);

            FillGaugeTo(1f, true);
            m_cross.gameObject.SetActive(true);
            m_rewardButton.gameObject.SetActive(false);
        }
        else // cannot claim any reward
        {
            ActivateWobble(false);

            // Wins since the last claimed palier; with none claimed all tournament wins count.
            int numberOfWinsThisPalier = SaveManager.StatsSaveInfo.rankedMatchesWonThisTournament
                                      - (SaveManager.StatsSaveInfo.currentPalierDuelSuccess == -1 ? 0 : cumulatedWonDuelsNeeded[SaveManager.StatsSaveInfo.currentPalierDuelSuccess]);
            m_duelText.UpdateText(numberOfWinsThisPalier, wonDuelsNeeded[SaveManager.StatsSaveInfo.currentPalierDuelSuccess + 1]);

            // Fill from past get to current
            FillGaugeTo((float)numberOfWinsThisPalier / (float)wonDuelsNeeded[SaveManager.StatsSaveInfo.currentPalierDuelSuccess + 1], true);

            m_rewardButton.interactable = false;
            m_wobbleXpText.UpdateText(rewardXp[SaveManager.StatsSaveInfo.currentPalierDuelSuccess + 1]);
        }
    }

    private void FillGaugeTo(float fill, bool animate = true)
    {
        if(!animate)
        {
            m_bar.fillAmount = fill;
        }
        else
        {
            // Each call starts a new coroutine; the target is saved immediately, even before the
            // animation ends.
            StartCoroutine(AnimateFill(m_bar.fillAmount, fill));
        }

        SaveManager.MoreData.DuelSuccessProgress = fill;
    }

    /// Animates a fill amount change (pre delay to wait for old page animation to end
    IEnumerator AnimateFill(float fromFill, float toFill)
    {
        // Waits 0.5 s, then interpolates linearly over 0.4 s and snaps to the exact target.
        float predelay = 0.5f;
        float counter = 0;
        float targetTime = 0.4f;
        yield return new WaitForSeconds(predelay);
        while(counter < targetTime)
        {
            m_bar.fillAmount = (counter / targetTime) * toFill + ((1f - counter / targetTime) * fromFill);
            counter += Time.deltaTime;
            yield return null;
        }
        m_bar.fillAmount = toFill;
    }

    /// On click reward button. Launch a wobble then come back gauge/text to normal to ask for new progress
    public void OnClickGetReward()
    {
        // Ignores clicks while the XP animation is busy.
        if (!XPAnims.Available)
        {
            return;
        }


        // Claims the next palier first, so the checks below describe the state after this claim.
        SaveManager.StatsSaveInfo.currentPalierDuelSuccess++;

        XPAnims.eStatus mode;
        if (CanValidatePalier())
        {
            mode = XPAnims.eStatus.normal;
        }
        else if (HasReachedMaxPalier())
        {
            mode = XPAnims.eStatus.hide;
        }
        else
        {
            mode = XPAnims.eStatus.grey;
        }
        
        int currentXP = rewardXp[SaveManager.StatsSaveInfo.currentPalierDuelSuccess];
        // Nothing comes after the last palier, so next XP is 0 there.
        int nextXP = SaveManager.StatsSaveInfo.currentPalierDuelSuccess == cumulatedWonDuelsNeeded.Length - 1 ? 0 : rewardXp[SaveManager.StatsSaveInfo.currentPalierDuelSuccess + 1];

        MenuManager.RecordPlayerState();
        MenuManager.UIMainController.xpAnims.SpawnNow("success", currentXP, nextXP, m_wobbleXpText.gameObject, mode);

        UpdateDisplay();
    }
}
