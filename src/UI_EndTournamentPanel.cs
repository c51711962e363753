/*
 * Shows the end-of-tournament result for one Medal. Feed fills the title, phrase, rank and reward
 * texts from the medal, and Open plays the show animation. The first reward click credits the
 * medal's reward to virtualMoney. If more results are queued in MenuManager, that click also
 * brings up the next one after 0.5 s.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_EndTournamentPanel : MonoBehaviour 
{
    public Animator m_myAnimator;
    public LocalizedText m_title;
    public LocalizedText m_phrase;
    public LocalizedText m_rank;
    public LocalizedText m_ankh;
    public LocalizedText m_amethyst;
    public LocalizedText m_top1Reward;
    public VerticalLayoutGroup m_vlgReward;
    public GameObject m_amethysyPop;

    Medal m_medal;
    /// <summary>
    /// Feed clears this and the first reward click sets it, so each fed medal pays out once.
    /// </summary>
    bool m_hadReward;


    public void Feed(Medal medal) {
        Debug.Log("Feeding end tournament panel : medal " + medal.GetMedal_Type());
        m_hadReward = false;
        m_medal = medal;
        // The tournament number and matches-won count are passed with the localized keys. 0 or 1
        // wins picks the SINGULAR phrase, and 2 or more picks PLURAL.
        m_title.UpdateKey("ENDTOURNAMENTPANEL_TITLE_" + (medal.simpleMode ? "SOLO" : "BINARY"), medal.nbTournament);
        m_phrase.UpdateKey("ENDTOURNAMENTPANEL_MAIN_PHRASE_" + (medal.nbMatchesWon <= 1 ? "SINGULAR" : "PLURAL"), medal.nbMatchesWon);
        m_rank.UpdateText(medal.rankPlayer);

        var t = medal.GetMedal_Type();
        // Only Platine shows the top-1 reward line, and it is also the case that keeps spacing 0
        // instead of -20.
        m_top1Reward.gameObject.SetActive(t == Medal.Medal_Type.Platine);
        m_vlgReward.spacing = t == Medal.Medal_Type.Platine ? 0 : -20;

        switch (t) {
        case Medal.Medal_Type.Plomb:
            m_ankh.UpdateKey("MAINDUEL_MENU_TOURNAMENT_MEDAL_100");
            m_amethyst.UpdateKey("MAINDUEL_MENU_TOURNAMENT_REWARD_100");
            break;
        case Medal.Medal_Type.Bronze:
            m_ankh.UpdateKey("MAINDUEL_MENU_TOURNAMENT_MEDAL_TOP_100");
            m_amethyst.UpdateKey("MAINDUEL_MENU_TOURNAMENT_REWARD_TOP_100");
            break;
        case Medal.Medal_Type.Argent:
            m_ankh.UpdateKey("MAINDUEL_MENU_TOURNAMENT_MEDAL_20");
            m_amethyst.UpdateKey("MAINDUEL_MENU_TOURNAMENT_REWARD_20");
            break;
        case Medal.Medal_Type.Or:
            m_ankh.UpdateKey("MAINDUEL_MENU_TOURNAMENT_MEDAL_5");
            m_amethyst.UpdateKey("MAINDUEL_MENU_TOURNAMENT_REWARD_5");
            break;
        case Medal.Medal_Type.Platine:
            m_ankh.UpdateKey("MAINDUEL_MENU_TOURNAMENT_MEDAL_1");
            m_amethyst.UpdateKey("MAINDUEL_MENU_TOURNAMENT_REWARD_1");
            break;
        // An unknown type only logs an error and leaves the ankh and amethyst texts as the
        // previous medal set them.
        default:
            Debug.LogError("No medal ? " + medal.GetMedal_Type());
            break;
        }
    }

    public void Open() {
        m_myAnimator.SetTrigger("On");
    }

    void Close() {
        m_myAnimator.SetTrigger("Off");
    }

    public void OnClickReward() {
        Close();
        if (!m_hadReward) {
            // The coroutine dequeues the next medal only after its 0.5 s wait.
            if (MenuManager.ToShowQueueEndTournament != null && MenuManager.ToShowQueueEndTournament.Count != 0) {
                StartCoroutine(WaitAndStartNewMedalEndPanelCR());
            }

            if (m_medal.GetMedalReward() > 0) {
                SaveManager.PlayerSaveInfo.virtualMoney += m_medal.GetMedalReward();
                // True when no further medal is waiting, found by peeking before the coroutine
                // dequeues. The same value fills both flag arguments.
                var dequeued = MenuManager.ToShowQueueEndTournament == null || MenuManager.ToShowQueueEndTournament.Count == 0 || MenuManager.ToShowQueueEndTournament.Peek() == null;
                MenuManager.UIMainController.xpAnims.SpawnAmethysts(m_medal.GetMedalReward(), m_amethysyPop, dequeued, dequeued);
            }

            m_hadReward = true;
        }
    }

    IEnumerator WaitAndStartNewMedalEndPanelCR() {
        yield return new WaitForSeconds(0.5f);
        MenuManager.UIMainController.ActivateEndTournamentPanel(MenuManager.ToShowQueueEndTournament.Dequeue());
    }
}
