/*
 * Drives one emoji entry in the store: its icon, button sprites and unlock animation reflect
 * whether the emoji is owned, for sale or gated by player level, and clicking it selects it across
 * the whole emoji list. Update_Emoji_Prefab reads store and save data and picks a sprite pair for
 * each state, with a pressed-looking pair when selected. OnClick_Emoji deselects every other
 * entry, publishes this entry's type and unlock level to shared state, chooses the display's
 * button mode, then asks the display and main controller to refresh and preview the emote.
 */
using UnityEngine;
using UnityEngine.UI;

public class Emoji_Prefab : MonoBehaviour
{
    /// <summary>
    /// Index into the store's emoji array, also passed as the emoji id to the demo and preview
    /// calls.
    /// </summary>
    public int type;
    public Text emoteName;
    public Image i_validate;
    public Image i_possession;
    public Image i_Emote;
    public int lvl_unlocked;
    public bool bUnlockable;
    public bool bPurchasable;
    public bool bAvailable;
    public bool bSelected;
    public GameObject anim_unlock_prefab;
    public RectTransform anim_unlock_parent;
    private GameObject anim_unlock;
    public Canvas buttonCanvas;
    public Button button;

    void Awake()
    {
        // Created in Awake so it exists before the first Update_Emoji_Prefab call from Start
        // toggles it.
        anim_unlock = Instantiate(anim_unlock_prefab, anim_unlock_parent);
    }

    void Start()
    {
        Launch();
    }

    public void Launch()
    {
        Init_Prefabs();
    }

    public void Update_Emoji_Prefab()
    {
        // Nothing is refreshed until the main UI controller exists.
        if (MenuManager.UIMainController != null)
        {
            buttonCanvas.sortingLayerName = "Button";
            emoteName.color = bSelected ? CustomColors.selectedPurple : Color.black;

            if (!bSelected)
            {
                // Branches are tried in order: owned, for sale, below unlock level, unlock level
                // reached; each picks a normal and pressed sprite pair from the image bank.
                if (MonoSingleton<StoreManager>.instance.emoji[type].Article_Owned)
                {
                    i_validate.sprite = MenuManager.UIMainController.Possessed;
                    i_validate.transform.localScale = Vector3.one;
                    anim_unlock.SetActive(false);
                    ChangeButtonSpriteStates(10, 11);
                }
                else if (!MonoSingleton<StoreManager>.instance.emoji[type].Article_Owned
                    && bPurchasable)
                {
                    i_validate.sprite = MenuManager.UIMainController.Saphir;
                    i_validate.transform.localScale = Vector3.one;
                    anim_unlock.SetActive(false);
                    ChangeButtonSpriteStates(8, 9);
                }
                else if (!MonoSingleton<StoreManager>.instance.emoji[type].Article_Owned
                    && !bPurchasable
                    && SaveManager.PlayerSaveInfo.playerLevel < lvl_unlocked)
                {
                    anim_unlock.SetActive(false);
                    if (i_validate != null)
                    {
                        i_validate.sprite = MenuManager.UIMainController.Locked_Item;
                    }
                    ChangeButtonSpriteStates(8, 9);
                }
                else if (!MonoSingleton<StoreManager>.instance.emoji[type].Article_Owned
                    && !bPurchasable
                    && SaveManager.PlayerSaveInfo.playerLevel >= lvl_unlocked)
                {
                    // bAvailable is set here and never cleared in this class, so it stays true for
                    // later refreshes.
                    bAvailable = true;
                    i_validate.sprite = MenuManager.UIMainController.Unlocked_Item;
                    anim_unlock.SetActive(true);
                    ChangeButtonSpriteStates(6, 7);

                    // The unlock is recorded once: bNotified and the saved unlock state both guard
                    // against repeats.
                    if (!MonoSingleton<StoreManager>.instance.emoji[type].bNotified && !ItemSaveWrapper.HasUnlockedItem(ItemSaveWrapper.eTypeItem.Emoji, type))
                    {
                        ItemSaveWrapper.UnlockItem(ItemSaveWrapper.eTypeItem.Emoji, type);
                        MonoSingleton<StoreManager>.instance.emoji[type].bNotified = true;
                    }
                }

                // For an unowned entry marked available, this overrides the pair chosen above with
                // the unlocked pair 6 and 7.
                if (bAvailable)
                {
                    if (!MonoSingleton<StoreManager>.instance.emoji[type].Article_Owned)
                    {
                        ChangeButtonSpriteStates(6, 7);
                    }
                }
            }
            else
            {
                // Selected entries use the pressed sprite for both states, e.g. owned shows 11
                // whether pushed or not, and reaching the level here does not record the unlock as
                // the unselected path does.
                buttonCanvas.sortingLayerName = "Default";
                if (MonoSingleton<StoreManager>.instance.emoji[type].Article_Owned)
                {
                    i_validate.sprite = MenuManager.UIMainController.Possessed;
                    i_validate.transform.localScale = Vector3.one;
                    anim_unlock.SetActive(false);
                    ChangeButtonSpriteStates(11, 11);
                }
                else if (!MonoSingleton<StoreManager>.instance.emoji[type].Article_Owned
                    && bPurchasable)
                {
                    i_validate.sprite = MenuManager.UIMainController.Saphir;
                    i_validate.transform.localScale = Vector3.one;
                    anim_unlock.SetActive(false);
                    ChangeButtonSpriteStates(9, 9);
                }
                else if (!MonoSingleton<StoreManager>.instance.emoji[type].Article_Owned
                    && !bPurchasable
                    && SaveManager.PlayerSaveInfo.playerLevel < lvl_unlocked)
                {
                    anim_unlock.SetActive(false);
                    if (i_validate != null)
                    {
                        i_validate.sprite = MenuManager.UIMainController.Locked_Item;
                    }
                    ChangeButtonSpriteStates(9, 9);
                }
                else if (!MonoSingleton<StoreManager>.instance.emoji[type].Article_Owned
                    && !bPurchasable
                    && SaveManager.PlayerSaveInfo.playerLevel >= lvl_unlocked)
                {
                    bAvailable = true;
                    i_validate.sprite = MenuManager.UIMainController.Unlocked_Item;
                    anim_unlock.SetActive(true);
                    ChangeButtonSpriteStates(7, 7);
                }

                if (bAvailable)
                {
                    if (!MonoSingleton<StoreManager>.instance.emoji[type].Article_Owned)
                    {
                        ChangeButtonSpriteStates(7, 7);
                    }
                }
            }
        }
    }

    private void ChangeButtonSpriteStates(int normal, int pushed)
    {
        i_possession.sprite = MenuManager.UIMainController.images_bank[normal];
        // SpriteState is a struct, so it is copied, changed and assigned back for the button to
        // use the new pressed sprite.
        SpriteState spriteState = button.spriteState;
        spriteState.pressedSprite = MenuManager.UIMainController.images_bank[pushed];
        button.spriteState = spriteState;
    }

    void Init_Prefabs()
    {
        Update_Emoji_Prefab();
    }

    public void OnClick_Emoji()
    {
        // Parameterless form that always plays the preview sound.
        OnClick_Emoji(true);
    }

    public void OnClick_Emoji(bool playSound = true)
    {
        bSelected = true;
        // Every other entry is cleared and refreshed first, then this one, so only this entry
        // keeps bSelected in the list.
        for (int i = 0; i < MenuManager.UIMainController.display_emojis.gEmojis_prefab.Count; i++)
        {
            if (MenuManager.UIMainController.display_emojis.gEmojis_prefab[i].GetComponent<Emoji_Prefab>() != this)
            {
                MenuManager.UIMainController.display_emojis.gEmojis_prefab[i].GetComponent<Emoji_Prefab>().bSelected = false;
                MenuManager.UIMainController.display_emojis.gEmojis_prefab[i].GetComponent<Emoji_Prefab>().Update_Emoji_Prefab();
            }
        }
        Update_Emoji_Prefab();
        Display_Emojis.Article_Owned = MonoSingleton<StoreManager>.instance.emoji[type].Article_Owned;
        UI_MainController.Id_EmojiItem = type;
        // Types 6 and above count as purchase-only; e.g. type 7 sets it true and type 5 false.
        MenuManager.UIMainController.display_emojis.m_onlyPurchasable = type >= 6;
        MonoSingleton<StoreManager>.instance.localized_lvl_unlocked = lvl_unlocked;
        if (MenuManager.UIMainController != null)
        {
            // Both unowned cases without a reached unlock level use Purchase_Emoji and differ only
            // in the availability text: non-unlockable entries show the purchase note, unlockable
            // ones below their level show the level requirement.
            if (MonoSingleton<StoreManager>.instance.emoji[type].Article_Owned)
            {
                MenuManager.UIMainController.display_emojis.button_emojis = Button_Mode.Emoji_Already_Possessed;
            }
            else if (!MonoSingleton<StoreManager>.instance.emoji[type].Article_Owned
                && !bUnlockable)
            {
                MenuManager.UIMainController.display_emojis.button_emojis = Button_Mode.Purchase_Emoji;
                MenuManager.UIMainController.display_emojis.dispo_to_purchase.GetComponent<LocalizedText>(). UpdateKey("EMOJI_PURCHASE_DISPO");
            }
            else if (!MonoSingleton<StoreManager>.instance.emoji[type].Article_Owned
               && bUnlockable
               && SaveManager.PlayerSaveInfo.playerLevel < lvl_unlocked)
            {
                MenuManager.UIMainController.display_emojis.button_emojis = Button_Mode.Purchase_Emoji;
                MenuManager.UIMainController.display_emojis.dispo_to_purchase.GetComponent<LocalizedText>().UpdateKey("STORE_TO_UNLOCK_LVL");
            }
            else if (!MonoSingleton<StoreManager>.instance.emoji[type].Article_Owned
                && bUnlockable
                && SaveManager.PlayerSaveInfo.playerLevel >= lvl_unlocked)
            {
                MenuManager.UIMainController.display_emojis.button_emojis = Button_Mode.Emoji_Unlockable;
            }

            // The demo and display refresh run after the mode and shared fields above have been
            // set.
            MenuManager.UIMainController.display_emojis.Change_demo_emoji(type);
            MenuManager.UIMainController.display_emojis.Update_Emojis();

            MenuManager.UIMainController.PreviewEmoji(type, playSound);
        }
    }
}
