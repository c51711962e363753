/*
 * Runs one orb tile in the store, tied to StoreManager.instance.orbes[type] through the type
 * index. Awake creates the tile's own unlock animation. Start then calls Launch, Init_Prefab and
 * Update_Orbs_Prefabs in turn, so the animation exists before the first refresh reads it.
 * Update_Orbs_Prefabs sets the status icon, the unlock animation and the button sprites from five
 * inputs: ownership, purchasability, player level, equipped state and selection. OnClick_Orbe
 * makes this tile the only selected one and refreshes its siblings. It then copies the orb's data
 * into Display_Orbes, UI_MainController and StoreManager, and picks the store's action button
 * mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class Orbe_Prefab : MonoBehaviour
{
    public Text orbName;
    public Image i_validate;
    public Image i_possession;
    public Sprite[] arrow_orbe;
    /// <summary>
    /// Index into StoreManager.instance.orbes and arrow_orbe. OnClick_Orbe also treats values of 4
    /// and above as purchasable-only orbs.
    /// </summary>
    public int type;
    /// <summary>
    /// Player level the orb needs. It is compared with SaveManager.PlayerSaveInfo.playerLevel in
    /// both Update_Orbs_Prefabs and OnClick_Orbe.
    /// </summary>
    public int lvl_unlocked;
    public bool bUnlockable;
    public bool purchasable;
    /// <summary>
    /// This file only sets it to true, never to false. Once it is set, every later refresh forces
    /// the 6/7 (or 7/7) sprites while the orb stays unowned.
    /// </summary>
    public bool bAvailable;
    public bool bSelected;

    OrbsIdentifier orbsIdentifier;

    public OrbsIdentifier OrbsIdentifier { get; set; }

    // Anim Unlock
    public GameObject anim_unlock_prefab;
    public RectTransform anim_unlock_parent;
    private GameObject anim_unlock;

    public Canvas buttonCanvas;
    public Button button;

    void Awake()
    {
        // Each tile gets its own copy under anim_unlock_parent. Update_Orbs_Prefabs toggles that
        // copy instead of the prefab.
        anim_unlock = Instantiate(anim_unlock_prefab, anim_unlock_parent);
    }

    private void Start()
    {
        Launch();
    }

    public void Launch()
    {
        Init_Prefab();
    }

    /// <summary>
    /// The later sprite calls override the earlier ones, so the last ChangeButtonSpriteStates call
    /// decides the button. Example for an unselected orb that is owned and equipped: the ownership
    /// branch sets 8/9, then the equipped check sets 10/11, which is the final result. The status
    /// icon and unlock animation come only from the first block of branches.
    /// </summary>
    public void Update_Orbs_Prefabs()
    {
        // Without a main controller there are no sprites to read, so the whole refresh is skipped.
        if (MenuManager.UIMainController != null)
        {
            if (bSelected == false)
            {
                // Unselected tiles go on the "Button" sorting layer. The selected tile moves to
                // "Default" in the else branch.
                buttonCanvas.sortingLayerName = "Button";

                if (StoreManager.instance.orbes[type].Article_Owned == true) // si il est possédé
                {
                    i_validate.sprite = MenuManager.UIMainController.Possessed;
                    i_validate.transform.localScale = Vector3.one;
                    anim_unlock.SetActive(false);
                    ChangeButtonSpriteStates(8, 9);
                }
                else if (StoreManager.instance.orbes[type].Article_Owned == false && purchasable == true) // si il est pas possédé et achetable
                {
                    i_validate.sprite = MenuManager.UIMainController.Saphir;
                    i_validate.transform.localScale = Vector3.one;
                    anim_unlock.SetActive(false);
                    ChangeButtonSpriteStates(8, 9);
                }
                else if (StoreManager.instance.orbes[type].Article_Owned == false && purchasable == false && SaveManager.PlayerSaveInfo.playerLevel < lvl_unlocked) // si il est pas possédé et pas achetable et pas au niveau
                {
                    i_validate.sprite = MenuManager.UIMainController.Locked_Item;
                    anim_unlock.SetActive(false);
                    ChangeButtonSpriteStates(8, 9);
                }
                else if (StoreManager.instance.orbes[type].Article_Owned == false && purchasable == false && SaveManager.PlayerSaveInfo.playerLevel >= lvl_unlocked) // si il est pas possédé et pas achetable et au niveau
                {
                    bAvailable = true;
                    i_validate.sprite = MenuManager.UIMainController.Unlocked_Item;
                    anim_unlock.SetActive(true);
                    ChangeButtonSpriteStates(6, 7);
                    // The save check plus the notified flag make the unlock get recorded once,
                    // even though this refresh runs on every click and every store update.
                    if (!StoreManager.instance.orbes[type].notified && !StoreManager.instance.orbes[type].notified &&
                        !ItemSaveWrapper.HasUnlockedItem(ItemSaveWrapper.eTypeItem.Orb, type))
                    {
                        ItemSaveWrapper.UnlockItem(ItemSaveWrapper.eTypeItem.Orb, type);
                        StoreManager.instance.orbes[type].notified = true;
                    }
                }
                // The equipped check runs after the ownership branches, so it replaces whatever
                // sprites they chose.
                if (StoreManager.instance.orbes[type].Equipped == true) // si il est equiper
                {
                    ChangeButtonSpriteStates(10, 11);
                }
                else if (StoreManager.instance.orbes[type].Equipped == false)
                {
                    ChangeButtonSpriteStates(8, 9);
                }

                // Runs last so an available but unowned orb shows the 6/7 pair, even if the
                // equipped check just set other sprites.
                if (bAvailable == true && StoreManager.instance.orbes[type].Article_Owned == false)
                {
                    ChangeButtonSpriteStates(6, 7);
                }
            }
            else
            {
                // The selected tile uses each pressed sprite as its normal sprite too, so it looks
                // pressed all the time. For example, owned and equipped gives 11/11.
                buttonCanvas.sortingLayerName = "Default";
                if (StoreManager.instance.orbes[type].Article_Owned == true) // si il est possédé
                {
                    i_validate.sprite = MenuManager.UIMainController.Possessed;
                    i_validate.transform.localScale = Vector3.one;
                    anim_unlock.SetActive(false);
                    ChangeButtonSpriteStates(9, 9);
                }
                else if (StoreManager.instance.orbes[type].Article_Owned == false && purchasable == true) // si il est pas posédé et achetable
                {
                    i_validate.sprite = MenuManager.UIMainController.Saphir;
                    i_validate.transform.localScale = Vector3.one;
                    anim_unlock.SetActive(false);
                    ChangeButtonSpriteStates(9, 9);
                }
                else if (StoreManager.instance.orbes[type].Article_Owned == false && purchasable == false && SaveManager.PlayerSaveInfo.playerLevel < lvl_unlocked) // si il est pas posédé et pas achetable
                {
                    i_validate.sprite = MenuManager.UIMainController.Locked_Item;
                    anim_unlock.SetActive(false);
                    ChangeButtonSpriteStates(9, 9);
                }
                else if (StoreManager.instance.orbes[type].Article_Owned == false && purchasable == false && SaveManager.PlayerSaveInfo.playerLevel >= lvl_unlocked) // si il est pas possédé et pas achetable et au level
                {
                    bAvailable = true;
                    i_validate.sprite = MenuManager.UIMainController.Unlocked_Item;
                    anim_unlock.SetActive(true);
                    ChangeButtonSpriteStates(7, 7);
                }
                if (StoreManager.instance.orbes[type].Equipped == true) // si il est equiper
                {
                    ChangeButtonSpriteStates(11, 11);
                }
                else if (StoreManager.instance.orbes[type].Equipped == false)
                {
                    ChangeButtonSpriteStates(9, 9);
                }

                if (bAvailable == true && StoreManager.instance.orbes[type].Article_Owned == false)
                {
                    ChangeButtonSpriteStates(7, 7);
                }
            }
        }
    }

    /// <summary>
    /// Takes two indices into images_bank: the normal image and the pressed image.
    /// Button.spriteState returns a struct copy, so the copy is edited and then assigned back.
    /// Editing it in place would change nothing.
    /// </summary>
    private void ChangeButtonSpriteStates(int normal, int pushed)
    {
        i_possession.sprite = MenuManager.UIMainController.images_bank[normal];
        SpriteState ss = button.spriteState;
        ss.pressedSprite = MenuManager.UIMainController.images_bank[pushed];
        button.spriteState = ss;
    }

    private void Init_Prefab()
    {
        Update_Orbs_Prefabs();
    }

    #region OnClick Methods.

    /// <summary>
    /// playSound is passed on to Change_Orbe_Demo. StoreManager.Update_All_Store_Prefabs calls this
    /// with false to reselect the equipped orb silently.
    /// </summary>
    public void OnClick_Orbe(bool playSound = true)
    {
        bSelected = true;
        // Clears the selection on every other tile and refreshes each one, so only one tile keeps
        // the selected look.
        for (int i = 0; i < MenuManager.UIMainController.display_orbe.gOrbs_prefab.Count; i++)
        {
            if (MenuManager.UIMainController.display_orbe.gOrbs_prefab[i].GetComponent<Orbe_Prefab>() != this)
            {
                MenuManager.UIMainController.display_orbe.gOrbs_prefab[i].GetComponent<Orbe_Prefab>().bSelected = false;
                MenuManager.UIMainController.display_orbe.gOrbs_prefab[i].GetComponent<Orbe_Prefab>().Update_Orbs_Prefabs();
            }
        }
        // Refreshes this tile after bSelected is set, so it gets the selected-branch sprites.
        Update_Orbs_Prefabs();
        Display_Orbes.active_sprite = arrow_orbe[type];
        Display_Orbes.Article_Owned = StoreManager.instance.orbes[type].Article_Owned;
        Display_Orbes.Article_Equiped = StoreManager.instance.orbes[type].Equipped;
        UI_MainController.Id_OrbItem = type;
        // Orbs of type 4 and above are flagged purchasable-only. This matches
        // StoreManager.indices_orbs_purchasable, which starts at 4.
        MenuManager.UIMainController.display_orbe.m_onlyPurchasable = type >= 4;
        StoreManager.instance.localized_lvl_unlocked = lvl_unlocked;

        if (MenuManager.UIMainController != null)
        {
            // The first matching branch wins. Example: an orb that is not owned, with bUnlockable
            // true and the player below lvl_unlocked, gets Purchase_Orb with the level-requirement
            // key. Once the level is reached it gets Orb_Unlockable. These branches test
            // bUnlockable, while Update_Orbs_Prefabs tests purchasable.
            if (StoreManager.instance.orbes[type].Article_Owned && !StoreManager.instance.orbes[type].Equipped)
            {
                MenuManager.UIMainController.display_orbe.button_orbs = Button_Mode.Orb_Equip;
            }
            else if (!StoreManager.instance.orbes[type].Article_Owned && bUnlockable == false)
            {
                MenuManager.UIMainController.display_orbe.button_orbs = Button_Mode.Purchase_Orb;
                MenuManager.UIMainController.display_orbe.dispo_to_purchase.GetComponent<LocalizedText>().UpdateKey("EMOJI_PURCHASE_DISPO");
            }
            else if (!StoreManager.instance.orbes[type].Article_Owned && bUnlockable == true && SaveManager.PlayerSaveInfo.playerLevel < lvl_unlocked)
            {
                MenuManager.UIMainController.display_orbe.button_orbs = Button_Mode.Purchase_Orb;
                MenuManager.UIMainController.display_orbe.dispo_to_purchase.GetComponent<LocalizedText>().UpdateKey("STORE_TO_UNLOCK_LVL");
            }
            else if (!StoreManager.instance.orbes[type].Article_Owned && bUnlockable == true && SaveManager.PlayerSaveInfo.playerLevel >= lvl_unlocked)
            {
                MenuManager.UIMainController.display_orbe.button_orbs = Button_Mode.Orb_Unlockable;
            }
            else if (StoreManager.instance.orbes[type].Article_Owned && StoreManager.instance.orbes[type].Equipped)
            {
                MenuManager.UIMainController.display_orbe.button_orbs = Button_Mode.Orb_Already_Equip;
            }
            // The button mode is set before the demo and Update_Orbes run, so the display reads
            // the mode for this orb.
            MenuManager.UIMainController.display_orbe.Change_Orbe_Demo(type, playSound);
            MenuManager.UIMainController.display_orbe.Update_Orbes(type);
        }
    }

    #endregion
}
