/*
 * Drives the end-of-game ad prompt. OpenPrompt shows the panel, picks the subtext and fires the
 * open animation. Animation events then call StartTalking, which plays the Mummy's voice while the
 * bubble text is typed and stops it when typing ends. Which text keys are used depends on whether
 * the player bought the firewall.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Contains all functions to manage the game ad panel
/// </summary>
public class AdsPrompt : MonoBehaviour {

    /// <summary>
    /// Textbox where to add the character's text.
    /// </summary>
    public Text bubbleText;

    #region Animation Stuffs

    public LocalizedText watchAdSubtext;

    public Animator animator;

    public GameObject contentPanel;

    public GameObject skipButton;

    #endregion

    #region Subscription stuffs
    /// <summary>
    /// Indices 0 and 1 are bubble texts and 2 and 3 are subtexts; in each pair, the second is
    /// chosen when BoughtFirewallAmethyst is true.
    /// </summary>
    string[] keys = {
        "AD_BUBBLE_TEXT_ADPROMPT",
        "AD_BUBBLE_TEXT_FIREWALL",
        "AD_BUBBLE_TEXT_REWARD",
        "AD_BUBBLE_TEXT_THXFIREWALL"
    };
    #endregion


    public bool OpenPrompt(bool delay)
    {
        // Counted and sent to analytics only for players without the firewall.
        if(!SaveManager.PlayerSaveInfo.BoughtFirewallAmethyst)
        {
            MonoSingleton<U_Analytics>.instance.Number_End_Game_Ads++;
            MonoSingleton<U_Analytics>.instance.SendAdsData();
        }


        contentPanel.SetActive(true);
        skipButton.SetActive(false);

        Debug.Log("open ads prompt with delay? " + delay);

        animator.SetTrigger(delay ? "DelayOpen" : "Open");

        watchAdSubtext.UpdateKey(keys[SaveManager.PlayerSaveInfo.BoughtFirewallAmethyst ? 3 : 2]);

        return true;
    }

    public void ClosePrompt()
    {
        animator.SetTrigger("Close");
    }

    /// <summary>
    /// Animation Event / Is the Mummy talking
    /// </summary>
    public void StartTalking()
    {
        SoundManager.PlayClip(new VoiceClip(VizirManager.Mummy.voice.longClip));

        StartCoroutine(DisplayBubbleTextCR());


    }

  

    public void StopTalking()
    {
        SoundManager.StopVoice();
    }


    IEnumerator DisplayBubbleTextCR()
    {
        string text = LocalizationManager.GetLocalizedText(keys[SaveManager.PlayerSaveInfo.BoughtFirewallAmethyst ? 1 : 0]);

        TextBubbleDisplay.WriteToBubble(bubbleText, Utils.ConvertToHTMLFormatting(text));
        // Polls once per frame, so the voice stops as soon as the bubble finishes writing.
        while (TextBubbleDisplay.IsWritingText)
            yield return null;

        StopTalking();
    }



}
