/*
 * Builds the emoji store grid by cloning one Emoji_Prefab per StoreManager emoji, and drives the
 * shared purchase button for the selected emoji. Launch fills the title keys, then
 * Display_All_Emojis creates the clones and marks each one purchasable or level-unlockable from
 * StoreManager's tables. Update_Emojis sets the button, price and icons from button_emojis;
 * callers set that mode first, as Change_button_after_purchase does after a purchase. The first
 * time the panel is enabled after a load, the first emoji is clicked so the preview is filled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class Display_Emojis : MonoBehaviour
{
    [SerializeField] public Emoji_Prefab prefab_Orbe;
    /// <summary>
    /// Holds the clone being set up during Display_All_Emojis.
    /// </summary>
    private Emoji_Prefab gEmoji_Hierarchy;                                        
    /// <summary>
    /// All clones in emoji index order, so entry 0 is the emoji selected on first enable.
    /// </summary>
    public List<Emoji_Prefab> gEmojis_prefab = new List<Emoji_Prefab>();
    [SerializeField] public GameObject Amethyste;
    public Text m_price;
    public Button button_purchase;
    /// <summary>
    /// When true, the price is 25 and the icon is images_bank entry 13; otherwise the price is 15
    /// and the icon is entry 14.
    /// </summary>
    [HideInInspector] public bool m_onlyPurchasable;
    public Text text_purchase;
    public Text tMaintenir;
    public Text title_emoji_selected;
    public Text description_emoji_selected;
    public Text dispo_to_purchase;
    public GameObject lightItemGifted;
    public GameObject dispoIcon;

    public static bool Article_Owned = false;
    /// <summary>
    /// Static, so shared by every instance; Update_Emojis sets it to whether the button currently
    /// accepts a purchase or unlock.
    /// </summary>
    public static bool button_purchase_on = true;

    public Button_Mode button_emojis;

    /// <summary>
    /// Arms the automatic first click in OnEnable; RefreshOnLoad sets it again.
    /// </summary>
    private bool firstTimeLoad = true;
    /// <summary>
    /// Keys EMOJI_TITLE_0 to EMOJI_TITLE_11. Display_All_Emojis indexes this array by emoji, so the
    /// store can hold at most twelve emojis.
    /// </summary>
    private string[] titles_emojis = new string[12];

    public bool RefreshOnLoad
    {
        set { firstTimeLoad = value; }
    }

    /// <summary>
    /// Builds the grid here only while SaveManager reports that the first load is not done.
    /// </summary>
    private void Start()
    {
        if (!SaveManager.FirstLoadIsDone)
        {
            Launch();
        }
    }

    /// <summary>
    /// Selects the first emoji once each time firstTimeLoad is armed; with no clones yet it does
    /// nothing and stays armed.
    /// </summary>
    private void OnEnable()
    {
        if (firstTimeLoad && gEmojis_prefab.Count > 0)
        {
            gEmojis_prefab[0].OnClick_Emoji(false);
            firstTimeLoad = false;
        }
    }

    public void Launch()
    {

        for(int i = 0; i < titles_emojis.Length; i++)
        {
            titles_emojis[i] = "EMOJI_TITLE_" + i;
        }

        Display_All_Emojis();

        // Unity already ran OnEnable before the clones existed, so it is called by hand to make
        // the first selection.
        if (isActiveAndEnabled)
        {
            OnEnable();
        }
    }    

    public void Update_Emojis_By_SaveManager()
    {
        var emoji = SaveManager.PlayerSaveInfo.AllAcquiredEmojis; 
        if (emoji != null)
        {
        }
    }

    /// <summary>
    /// Already_Possessed and Emoji_To_Unlock disable the button; Purchase_Emoji shows the price and
    /// icon; Emoji_Unlockable shows the gift light. Any other mode changes nothing in this switch.
    /// </summary>
    public void Update_Emojis()
    {
        switch (button_emojis)
        {
            case Button_Mode.Emoji_Already_Possessed:
                tMaintenir.enabled = false;
                Amethyste.SetActive(false);

                button_purchase_on = false;

                lightItemGifted.SetActive(false);
                button_purchase.interactable = false;
                dispo_to_purchase.enabled = false;
                dispoIcon.SetActive(false);
                text_purchase.GetComponent<LocalizedText>().UpdateKey("STORE_POSSESSED");
                break;

            case Button_Mode.Purchase_Emoji:
                tMaintenir.enabled = true;
                Amethyste.SetActive(true);
                m_price.text = m_onlyPurchasable ? "25" : "15";

                button_purchase_on = true;

                lightItemGifted.SetActive(false);
                button_purchase.interactable = true;
                dispo_to_purchase.enabled = true;
                dispoIcon.SetActive(true);
                dispoIcon.GetComponent<Image>().sprite = MenuManager.UIMainController.images_bank[m_onlyPurchasable ? 13 : 14];
                text_purchase.GetComponent<LocalizedText>().UpdateKey("STORE_BUY");
                break;

            case Button_Mode.Emoji_To_Unlock:
                tMaintenir.enabled = true;
                Amethyste.SetActive(false);

                lightItemGifted.SetActive(false);
                button_purchase.interactable = false;
                dispo_to_purchase.enabled = false;
                dispoIcon.SetActive(false);
                text_purchase.GetComponent<LocalizedText>().UpdateKey("STORE_TO_UNLOCK_LVL");
                button_purchase_on = false;
                break;

            case Button_Mode.Emoji_Unlockable:
                tMaintenir.enabled = true;
                Amethyste.SetActive(false);
                dispo_to_purchase.enabled = false;

                lightItemGifted.SetActive(true);
                dispoIcon.SetActive(false);
                button_purchase.interactable = true;
                text_purchase.GetComponent<LocalizedText>().UpdateKey("STORE_UNLOCK");
                button_purchase_on = true;
                break;

            default:
                break;
        }

        // Shadow and beige text apply to every mode except Already_Possessed, including None.
        // Display_All_Emojis sets None, so after it only these two lines take effect.
        text_purchase.GetComponent<Shadow>().enabled = (button_emojis != Button_Mode.Emoji_Already_Possessed);
        text_purchase.color = (button_emojis != Button_Mode.Emoji_Already_Possessed) ? CustomColors.buttonBeige : CustomColors.greyOnPurple;
    }

    /// <summary>
    /// Creates the clones under this object, giving each its title key, its sprite and its index as
    /// type.
    /// </summary>
    private void Display_All_Emojis()
    {
        for (int i = 0; i < StoreManager.instance.emoji.Length; i++)
        {
            StoreManager.instance.emoji[i].sTitle = titles_emojis[i];
            gEmoji_Hierarchy = Instantiate(prefab_Orbe, transform.parent.position, Quaternion.identity);
            gEmoji_Hierarchy.transform.SetParent(gameObject.transform);
            gEmoji_Hierarchy.transform.localScale = Vector3.one;

            EasterEggEmoteTrigger easterEggEmoteTrigger = gEmoji_Hierarchy.i_possession.GetComponent<EasterEggEmoteTrigger>();

            // Emojis 8 and 9 get their own easter egg emote types; every other emoji uses Other.
            if (i == 8)
            {
                easterEggEmoteTrigger.type = EasterEggEmoteTrigger.EasterEggEmoteType.Mocking;
            }
            else if (i == 9)
            {
                easterEggEmoteTrigger.type = EasterEggEmoteTrigger.EasterEggEmoteType.Perplex;
            }
            else
            {
                easterEggEmoteTrigger.type = EasterEggEmoteTrigger.EasterEggEmoteType.Other;
            }

            gEmoji_Hierarchy.transform.GetChild(0).GetComponent<LocalizedText>().UpdateKey(StoreManager.instance.emoji[i].sTitle);
            gEmoji_Hierarchy.type = i;
            gEmoji_Hierarchy.i_Emote.sprite = StoreManager.instance.emoji[i].Image_Emoji;

            // Purchasable if the index appears anywhere in indices_emojis_purchasable; a repeated
            // index only sets the same flag again.
            for (int j = 0; j < StoreManager.instance.indices_emojis_purchasable.Length; j++)
            {
                if (StoreManager.instance.indices_emojis_purchasable[j] == i)
                {
                    gEmoji_Hierarchy.bPurchasable = true;
                }
            }

            // Only the first level_to_unlock_emoji.Length emojis get a required level. With four
            // levels, emojis 0 to 3 are unlockable and the rest are not.
            if (i < StoreManager.instance.level_to_unlock_emoji.Length)
            {
                gEmoji_Hierarchy.lvl_unlocked = StoreManager.instance.level_to_unlock_emoji[i];
                gEmoji_Hierarchy.bUnlockable = true;
            }

            gEmojis_prefab.Add(gEmoji_Hierarchy);
        }

        button_emojis = Button_Mode.None;

        Update_Emojis();
    }

    /// <summary>
    /// Switches the button to possessed and refreshes every clone so that their ownership display
    /// updates.
    /// </summary>
    public void Change_button_after_purchase(int _id_Item)
    {
        Article_Owned = StoreManager.instance.emoji[_id_Item].Article_Owned;
        button_emojis = Button_Mode.Emoji_Already_Possessed;
        Update_Emojis();

        for (int i = 0; i < gEmojis_prefab.Count; i++)
        {
            gEmojis_prefab[i].Update_Emoji_Prefab();
        }
    }

    /// <summary>
    /// Updates the preview labels, using sTitle as the title key and the emoji's Id as the
    /// description key.
    /// </summary>
    public void Change_demo_emoji(int _iD)
    {
        title_emoji_selected.GetComponent<LocalizedText>().UpdateKey(StoreManager.instance.emoji[_iD].sTitle);
        description_emoji_selected.transform.GetComponent<LocalizedText>().UpdateKey(StoreManager.instance.emoji[_iD].Id);
    }
}
