/*
 * Keeps the store catalog: quotes (devises), orbs and emojis, plus the levels that unlock some of
 * them. Start gives every article its Id, type and unlock level before anything else reads them.
 * The static Update_All_Store_Prefabs refreshes every store panel through
 * MenuManager.UIMainController. Unlock_Random_Devise picks an unowned quote, shows it through
 * DisplayQuotePreview and records it in the save. DisplayQuotePreview writes the speech bubble and
 * starts VizirSpeakQuote. It shares the speaking flag and the currentRandom token with later
 * calls, so only the newest preview closes the bubble.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Linq;

/*
  StoreManager manage everything related to the boutique panel
 */

public enum ArticleState
{
    Equip, // the article is owned and equipped
    UnEquip, // the article is owned and not equipped
    CantPurchase, // the article is not owned, not available and cannot be purchased
    Purchase, // the article is owned (or available) and can be purchased
    NonePurchase // the article is not owned and not available (you cannot buy nor equip it) and the player cannot purchase it
}


public class StoreManager : MonoSingleton<StoreManager>
{
    /// <summary>
    /// These are public serialized arrays, so sizes set in the Unity inspector replace these
    /// initial sizes. Initialise_Id_Articles loops over Length, so it works with either size.
    /// </summary>
    public Devise[] devises = new Devise[121];
    public int _iDevise_Active;
    public int nb_devise_to_unlock_gratis;

    public Orbe[] orbes = new Orbe[12];
    public Emoji[] emoji = new Emoji[12];
    public static UI_MainController sc_MainC;
    private Vector2 _startPosition;
    private Vector2 _endPosition;

    #region Levels related

    public List<int> level_quote_offer = new List<int>();
    /// <summary>
    /// Emoji indices 6 to 11 are the purchasable ones. level_to_unlock_emoji has 6 entries, which
    /// Initialise_Id_Articles writes to emoji 0 to 5.
    /// </summary>
    public int[] indices_emojis_purchasable = new int[] { 6, 7, 8, 9, 10, 11 };
    public int[] level_to_unlock_emoji = new int[6];

    /// <summary>
    /// Orb indices 4 to 11 are purchasable. The 4 unlock levels cover orbs 0 to 3, which matches
    /// the type &gt;= 4 test in Orbe_Prefab.
    /// </summary>
    public int[] indices_orbs_purchasable = new int[] { 4, 5, 6, 7, 8, 9, 10, 11 };
    public int[] level_to_unlock_orbs = new int[4];

    #endregion

    public int localized_lvl_unlocked;
    bool speaking;
    int currentRandom;

    /// <summary>
    /// Reads the quote at _iDevise_Active. ActiveQuote below reads the save's iQuoteEquiped
    /// instead, and the two indices are separate.
    /// </summary>
    public static string CurrentQuote => instance.devises[instance._iDevise_Active].Id;

    public int NbQuotesAcquired => SaveManager.PlayerSaveInfo.AllAcquiredQuotes.Count;

    public static Devise ActiveQuote => instance.devises[SaveManager.PlayerSaveInfo.iQuoteEquiped];

    private void Start()
    {
        Initialise_Id_Articles();
    }

    private void Update()
    {
    }

    #region Call this function to Update all prefabs from the store (use it when you want to update every shop precisely and properly)

    /// <summary>
    /// Order matters here. CheckFirstUnlock runs before Update_Devises. For orbs, the equipped
    /// orb's tile is clicked silently before every tile is refreshed. That click deselects all
    /// other tiles, so each later refresh draws the correct selection. gOrbs_prefab is indexed by
    /// iOrbEquiped, so list position must match orb index.
    /// </summary>
    public static void Update_All_Store_Prefabs()
    {
        if (MenuManager.UIMainController != null)
        {
            MenuManager.UIMainController.display_orbe.CheckFirstUnlock();
            MenuManager.UIMainController.displayDevises.CheckFirstUnlock();
            MenuManager.UIMainController.displayDevises.Update_Devises();

            if (MenuManager.UIMainController.display_emojis.gEmojis_prefab != null)
            {
                for (int i = 0; i < MenuManager.UIMainController.display_emojis.gEmojis_prefab.Count; i++)
                {
                    MenuManager.UIMainController.display_emojis.gEmojis_prefab[i].Update_Emoji_Prefab();
                }
            }
            MenuManager.UIMainController.display_vizir.UpdateVizirs();

            if (MenuManager.UIMainController.display_orbe.gOrbs_prefab != null)
            {
                MenuManager.UIMainController.display_orbe.Update_Orbes(SaveManager.PlayerSaveInfo.iOrbEquiped);
                MenuManager.UIMainController.Update_Orbe_Profile();
                MenuManager.UIMainController.display_orbe.gOrbs_prefab[SaveManager.PlayerSaveInfo.iOrbEquiped].OnClick_Orbe(false);

                for (int i = 0; i < MenuManager.UIMainController.display_orbe.gOrbs_prefab.Count; i++)
                {
                    MenuManager.UIMainController.display_orbe.gOrbs_prefab[i].Update_Orbs_Prefabs();
                }
            }
        }
    }

    #endregion

    /// <summary>
    /// Launch repeats each tile's first refresh. A null prefab list is skipped, so either panel can
    /// be missing.
    /// </summary>
    public void Init_Store()
    {
        if (MenuManager.UIMainController.display_emojis.gEmojis_prefab != null)
        {
            for (int i = 0; i < MenuManager.UIMainController.display_emojis.gEmojis_prefab.Count; i++)
            {
                MenuManager.UIMainController.display_emojis.gEmojis_prefab[i].Launch();
            }
        }

        if (MenuManager.UIMainController.display_orbe.gOrbs_prefab != null)
        {
            for (int i = 0; i < MenuManager.UIMainController.display_orbe.gOrbs_prefab.Count; i++)
            {
                MenuManager.UIMainController.display_orbe.gOrbs_prefab[i].Launch();
            }
        }
    }

    /// <summary>
    /// The Ids are built as prefix plus array index. The first article in devises gets "DEVISE_0".
    /// </summary>
    private void Initialise_Id_Articles() // These id are unique and will never change.
    {
        for (int i = 0; i < devises.Length; i++)
        {
            devises[i].Id = "DEVISE_" + i;
            devises[i].type = ItemSaveWrapper.eTypeItem.Quote;
        }

        for (int i = 0; i < orbes.Length; i++)
        {
            orbes[i].Id = "ORBS_" + i;
            orbes[i].type = ItemSaveWrapper.eTypeItem.Orb;
        }

        for (int i = 0; i < emoji.Length; i++)
        {
            emoji[i].Id = "EMOJI_" + i;
            emoji[i].type = ItemSaveWrapper.eTypeItem.Emoji;
        }

        for (int i = 0; i < level_to_unlock_emoji.Length; i++)
        {
            if (i == 0)
            {
                level_to_unlock_emoji[i] = 5;
            }
            else
            {
                // For i >= 1 the level is 7 + (i - 1) * 3. Emoji 0 needs level 5, then 7, 10, 13,
                // 16 and 19 for i = 1 to 5.
                level_to_unlock_emoji[i] = 7 + (i - 1) * 3;
            }
            emoji[i].level_to_unlock = level_to_unlock_emoji[i];
        }

        for (int i = 0; i < level_to_unlock_orbs.Length; i++)
        {
            // The orbs unlock at levels 2, 20, 40 and 60. An entry past index 3 matches no case
            // and keeps its current value.
            switch (i)
            {
                case 0:
                    level_to_unlock_orbs[i] = 2;
                    break;
                case 1:
                    level_to_unlock_orbs[i] = 20;
                    break;
                case 2:
                    level_to_unlock_orbs[i] = 40;
                    break;
                case 3:
                    level_to_unlock_orbs[i] = 60;
                    break;
            }
            orbes[i].levelToUnlock = level_to_unlock_orbs[i];
        }
    }

    /// <summary>
    /// Six accessory slots per vizir are packed into one index. Example: vizir 2, item 3 gives 2 *
    /// 6 + 3 = 15, which is looked up in Accessories_Vizir. Item 0 gives a multiple of 6, so slot 0
    /// of each vizir counts as unlocked without a save entry.
    /// </summary>
    public bool Is_Unlocked(int _ind_vizir, int _ind_item) // Is the accessory already unlocked ?
    {
        int _index = _ind_vizir * 6 + _ind_item;
        return (_index % 6 == 0) || SaveManager.PlayerSaveInfo.Accessories_Vizir.Contains(_index);
    }

    #region Free Devises

    // to be used by gratis license passes, daily challenge and any future perks to grant a player with a new quote
    public static void GrantNewQuote()
    {
        // Raises the count of free quotes to claim, then lets the quote display react if the menu
        // is loaded.
        SaveManager.PlayerSaveInfo.UnlockNewDevises(1);
        if (MenuManager.UIMainController != null)
        {
            MenuManager.UIMainController.displayDevises.Test_gratis_quotes();
        }
    }

    // take a random quote that is not possessed and give it to the player
    public void Unlock_Random_Devise(bool first = false, bool speakIt = true)
    {
        // Collects every quote that is not owned. An empty list means all quotes are owned and
        // nothing is granted.
        List<Devise> availableDevises = new List<Devise>();
        for (int i = 0; i < devises.Length; i++)
        {
            if (!devises[i].Article_Owned)
            {
                availableDevises.Add(devises[i]);
            }
        }

        int count = availableDevises.Count;
        if (count > 0)
        {
            // first always takes the lowest unowned quote in array order. Otherwise Random.Range
            // with int bounds excludes the maximum, so the index falls in 0 to count - 1.
            int index = first ? 0 : UnityEngine.Random.Range(0, count);
            // The vizir speaks only for a non-first unlock that has speakIt set. The first quote
            // is shown silently.
            instance.DisplayQuotePreview(MenuManager.UIMainController.displayDevises.bubbleText, availableDevises[index].Id, !first && speakIt);

            if (!first)
            {
                MenuManager.UIMainController.fireworks.LaunchFireworks();
            }

            // The first, the default quote, is not one the successes count.
            if (!first)
                Success_Manager.instance.IncrementSuccess(eSuccess.DevisesUnlocked);

            // Saved by the quote's Number, not by its position in availableDevises.
            ItemSaveWrapper.AddItem(ItemSaveWrapper.eTypeItem.Quote, availableDevises[index].Number);
        }
        else
        {
            Debug.Log("Vous avez debloqué toutes les devises");
        }
    }

    #endregion

    #region Text Speech
    public void DisplayQuotePreview(Text text, string key, bool playSound=true)
    {
        // Each call takes a new token. The bubble-closing callback below compares this token to
        // the copy it captured.
        currentRandom = UnityEngine.Random.Range(0, int.MaxValue);

        int quoteRandom = currentRandom;
        if (text != null && MenuManager.UIMainController != null)
        {
            // The text is made invisible before Bubble_Store_Devise fills the bubble.
            text.color = Color.clear;
            MenuManager.UIMainController.Bubble_Store_Devise(key, text);

            // A voice still running from an earlier preview is stopped before a new one may start.
            if (speaking)
            {
                SoundManager.StopVoice();
                MenuManager.UIMainController.displayDevises.vizir.StopSpeaking();
                StopCoroutine(VizirSpeakQuote());
            }

            if (playSound)
            {
                StartCoroutine(VizirSpeakQuote());
            }
        }
        // Set even when text is null. Three seconds after the bubble finishes, it closes only if
        // no text is being written and no newer preview has changed currentRandom. Example: if a
        // second preview starts two seconds into the wait, the first callback sees a different
        // token and leaves the bubble open.
        TextBubbleDisplay.callback = () =>
        {
            Utils.WaitAndMakeAction(3.0f, () =>
            {
                if (!TextBubbleDisplay.IsWritingText && currentRandom == quoteRandom)
                {
                    MenuManager.UIMainController.displayDevises.Disabled_Bubble();
                }
            });
        };
    }

    /// <summary>
    /// speaking stays true for the whole clip, including the 0.8 s wait before the bubble's first
    /// opening and the 2 s of speech. DisplayQuotePreview uses it to stop a voice that is still
    /// playing.
    /// </summary>
    IEnumerator VizirSpeakQuote()
    {
        speaking = true;
        if (!MenuManager.UIMainController.deviseBubbleHasOpenened)
        {
            yield return new WaitForSeconds(0.8f);
        }
        else
        {
            SoundManager.StopVoice();
        }
        SoundManager.PlayClip(new VoiceClip(VizirManager.MainVizir.voice.mediumClip));
        MenuManager.UIMainController.displayDevises.vizir.gameObject.GetComponent<Animator>().enabled = true;
        MenuManager.UIMainController.displayDevises.vizir.SpeakForSeconds(2f);
        yield return new WaitForSeconds(2f);
        speaking = false;
    }

    #endregion

    public void Purchase_Skin()
    {

    }
}
