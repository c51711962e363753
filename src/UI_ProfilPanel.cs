/*
 * Shows one vizir's details in a panel: story texts, six accessory buttons and a purchase or
 * unlock button, and it plays the vizir's voice. OpenPanel stores the id and vizir, clears the
 * selection to -1 and draws everything. Clicks on accessory buttons preview, equip or unequip
 * through the save data and then redraw the buttons. Buttons 0 to 2 are accessories stored in
 * vizir.Accessory as index + 1, buttons 3 to 5 are optional items stored in vizir.Optionnal as
 * index - 2, and 0 in either field means none. A purchase fires only after the purchase button has
 * been held for 0.8 s, which Update checks every frame.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UI_ProfilPanel : MonoBehaviour {
    #region Private Parameters
    int id;
    Vizir vizir;

    private bool AccessorySelectedIsUnlocked { get => StoreManager.instance.Is_Unlocked(id, accessorySelectedIndex); }
    /// <summary>
    /// Maps a button index to the stored fields, e.g. button 4 is equipped when Optionnal is 2; the
    /// nonzero check keeps button 2 (2 - 2 = 0) from matching an empty optional slot.
    /// </summary>
    private bool AccessorySelectedIsEquiped { get => vizir.Accessory == accessorySelectedIndex + 1 || ( vizir.Optionnal == accessorySelectedIndex - 2 && vizir.Optionnal != 0 ); }

    int accessorySelectedIndex = 0;
    bool inProfilMenu = false;
    #endregion

    #region Serialized Scene References
    [SerializeField] Animator vizirAnimator = null;
    [SerializeField] Animator vizirPanel = null;

    [SerializeField] Display_Vizir displayVizir = null;

    [SerializeField] Image[] accessoriesImage = new Image[6];
    [SerializeField] VizirAvatarController vizirSkin = null;
    [SerializeField] LocalizedText nameTitle = null;
    [SerializeField] LocalizedText storyText = null;
    [SerializeField] LocalizedText causeText = null;
    [SerializeField] LocalizedText deviseText = null;
    [SerializeField] LocalizedText ageText = null;
    [SerializeField] LocalizedText accessory1Text = null;
    [SerializeField] LocalizedText accessory2Text = null;

    [SerializeField] GameObject accessoriesParent = null;
    [SerializeField] GameObject purchaseOrUnlockableText = null;
    [SerializeField] Button purchaseButton = null;
    [SerializeField] GameObject switchVizirButton = null;
    [SerializeField] Text priceText = null;
    [SerializeField] Text maintenirButtonText = null;
    [SerializeField] GameObject amethyste = null;
    [SerializeField] GameObject itemGifted = null;
    [SerializeField] Text titleButtonText = null;
    [SerializeField] Image vizirFillProgression;
    #endregion

    #region MonoBehaviours
    private void Update() {
        CheckButtonPressedVizir( purchaseButtonIsPressed, BuyVizir );
    }
    #endregion

    #region Panel Methods
    /// <summary>
    /// A selection of -1 means no accessory, which DisplayButtons and BuyVizir treat as the vizir
    /// itself. Resetting purchaseIsDown lets a new hold fire, and vizir is fetched before
    /// DisplayPanel reads it.
    /// </summary>
    public void OpenPanel( int id, bool inProfilMenu = false) {
        this.id = id;
        accessorySelectedIndex = -1;
        purchaseIsDown = false;
        this.inProfilMenu = inProfilMenu;
        vizir = VizirManager.GetVizir(id);

        // Turns off any button wobble animators left running from an earlier opening.
        for( int i = 0; i < accessoriesImage.Length; i++)
            accessoriesImage[i].transform.parent.GetComponent<Animator>().enabled = false;

        DisplayPanel();
        vizirPanel.SetTrigger("On");
    }

    void DisplayPanel() {
        DisplayTexts();
        DisplayAccessories();
        DisplayButtons();
        vizirSkin.ApplySkin(VizirManager.GetVizir(id), null);
    }

    void DisplayTexts() {
        nameTitle.UpdateKey(VizirManager.Vizirs[id].NameKey);
        storyText.UpdateKey(vizir.story.background);
        causeText.UpdateKey(vizir.story.causeOfImprisonment);
        deviseText.UpdateKey(vizir.story.quote);

        // A negative age shows an inaccessible label instead of a number.
        if( vizir.story.age >= 0 ) {
            ageText.UpdateKey ("VIZIR_AGE");
            ageText.UpdateText(vizir.story.age);
        } else {
            ageText.UpdateKey("MAINMENU_INACCESSIBLE");
        }

        accessory1Text.UpdateKey(vizir.story.accessory1Name);
        accessory2Text.UpdateKey(vizir.story.accessory2Name);
    }

    void DisplayAccessories() {
        // Assumes AllItems returns no more sprites than accessoriesImage holds.
        Sprite[] allSprites = vizir.AllItems();
        for( int i = 0; i < allSprites.Length; i++)
            accessoriesImage[i].sprite = allSprites[i];

        // A vizir that is not owned hides the accessory buttons and shows how it can be obtained;
        // an owned vizir without accessories shows a notice instead.
        if(!VizirManager.IsOwned(id)) {
            accessoriesParent.SetActive (false);

            purchaseOrUnlockableText.SetActive (true);
            if( VizirManager.IsPurchasable( id ) ) {
                purchaseOrUnlockableText.GetComponent<LocalizedText>().UpdateKey ("VIZIR_ONLY_PURCHASABLE");
            } else if ( VizirManager.IsAvailable( id ) ) {
                purchaseOrUnlockableText.GetComponent<LocalizedText>().UpdateKey ("VIZIR_UNLOCKABLE_NOW");
                purchaseOrUnlockableText.GetComponent<Text>().color = CustomColors.greenOK;
            } else if ( !VizirManager.IsAvailable (id) && VizirManager.IsUnlockable(id) ) {
                purchaseOrUnlockableText.GetComponent<LocalizedText>().UpdateKey ("VIZIR_WILL_BE_UNLOCKABLE");
                purchaseOrUnlockableText.GetComponent<LocalizedText>().UpdateText (vizir.unlockLevel.ToString ());
            }
        } else if(!vizir.hasAccessories) {
            accessoriesParent.SetActive (false);

            purchaseOrUnlockableText.SetActive (true);
            purchaseOrUnlockableText.GetComponent<LocalizedText>().UpdateKey ("VIZIR_DOESNT_HAVE_ACCESSORIES");
        } else {
            accessoriesParent.SetActive (true);
            purchaseOrUnlockableText.SetActive (false);
        }

        // Gold marks unlocked buttons and ash locked ones; green then overrides the equipped
        // accessory and optional item. Scales reset to 1 to undo any wobble enlargement.
        for(int i = 0; i < 6; i++) {
            ColorAccessoryButton(StoreManager.instance.Is_Unlocked(id, i) ? CustomColors.gold : CustomColors.ash, i);
            accessoriesImage[i].transform.parent.GetComponent<RectTransform>().localScale = Vector3.one;
        }

        if( vizir.Accessory != 0)
            ColorAccessoryButton(CustomColors.greenXP, vizir.Accessory - 1);
        if( vizir.Optionnal != 0 )
            ColorAccessoryButton(CustomColors.greenXP, vizir.Optionnal + 2);
    }

    void ColorAccessoryButton(Color color, int accessoryIndex) {
        accessoriesImage[accessoryIndex].transform.parent.GetComponent<Image>().color = color;
        accessoriesImage[accessoryIndex].transform.parent.transform.GetChild(0).GetComponent<Image>().color = color;
    }

    void DisplayButtons() {
        purchaseButton.image.sprite = MenuManager.UIMainController.images_bank[12];

        // With no selection or an unlocked accessory there is nothing to buy; a locked accessory
        // costs 20 for buttons 0 to 2 and 25 for 3 to 5. A vizir that is not owned shows a free
        // unlock with the gift icon when available, otherwise a buy at its price.
        if(VizirManager.IsOwned(id)) {
            if( accessorySelectedIndex == -1 ) UpdateButton(false, false, null, false, false);
            else  if( AccessorySelectedIsUnlocked ) UpdateButton( false, false, null, false, false );
                else UpdateButton(true, true, "STORE_BUY", true, false, accessorySelectedIndex < 3 ? "20" : "25");
        } else if ( VizirManager.IsAvailable( id ) ) {
            UpdateButton(true, false, "STORE_UNLOCK", true, true);
        } else {
            UpdateButton(true, true, "STORE_BUY", true, false, VizirManager.GetVizir(id).price.ToString());
        }
    }

    /// <summary>
    /// A null or empty purchaseKey keeps the title from the previous call. The purchase button is
    /// hidden by scaling it to zero, and the switch-vizir button appears only when nothing is for
    /// sale and the panel was opened from the profile menu.
    /// </summary>
    void UpdateButton( bool maintenir, bool amethyste, string purchaseKey, bool buttonPurchase, bool itemGifted ) {
        maintenirButtonText.gameObject.SetActive(maintenir);

        this.amethyste.SetActive(amethyste);
        this.itemGifted.SetActive(itemGifted);

        if( !string.IsNullOrEmpty(purchaseKey) )
            titleButtonText.GetComponent<LocalizedText>().UpdateKey(purchaseKey);

        purchaseButton.transform.localScale = buttonPurchase ? Vector3.one : Vector3.zero;

        switchVizirButton.SetActive( !buttonPurchase && inProfilMenu );
    }

    void UpdateButton(bool maintenir, bool amethyste, string purchaseKey, bool buttonPurchase, bool itemGifted, String text) {
        UpdateButton( maintenir, amethyste, purchaseKey, buttonPurchase, itemGifted );
        priceText.text = text;
    }

    /// <summary>
    /// Called when a hold completes. With an accessory selected it charges that group's price.
    /// Otherwise it acquires the vizir: free when available, so the money test is skipped, else
    /// charging the vizir's price.
    /// </summary>
    void BuyVizir() {
        if( accessorySelectedIndex != -1) {
            int accessoryPrice = accessorySelectedIndex < 3 ? 20 : 25;
            if( SaveManager.PlayerSaveInfo.virtualMoney >= accessoryPrice) {
                // Ownership is saved as accessorySelectedIndex + 6 * id, e.g. button 4 of vizir 2
                // gives 16; it is recorded before the equip and redraw steps below.
                SaveManager.PlayerSaveInfo.Accessories_Vizir.Add( accessorySelectedIndex + 6 * id);
                SaveManager.StatsSaveInfo.Money_Spent += accessoryPrice;
                SaveManager.PlayerSaveInfo.virtualMoney -= accessoryPrice;
                Success_Manager.instance.IncrementSuccess(eSuccess.AmethystsSpent, accessoryPrice);
                MenuManager.UIMainController.Actualise_Money_UI(true);
                MenuManager.UIMainController.fireworks.LaunchFireworks();
                EquipAccessory();
                DisplayAccessories();
                StopAllWobble();
            } else {
                MenuManager.DisplayMessage( "ERROR_NOT_ENOUGH_MONEY", "ERROR_DEFAULT_TITLE" );
            }
        } else {
            var vizPrice = VizirManager.GetVizir(id).price;
            if( SaveManager.PlayerSaveInfo.virtualMoney >= vizPrice || VizirManager.IsAvailable( id ) ) {
                Success_Manager.instance.IncrementSuccess( eSuccess.NonHiddenVizirsUnlocked, 1 );
                MenuManager.UIMainController.fireworks.LaunchFireworks();
                if( VizirManager.IsAvailable(id) ) {
                    ItemSaveWrapper.AcquireUnlockedItem(ItemSaveWrapper.eTypeItem.Vizir, id);
                } else {
                    ItemSaveWrapper.AddItem(ItemSaveWrapper.eTypeItem.Vizir, id);

                    Success_Manager.instance.IncrementSuccess(eSuccess.AmethystsSpent, vizPrice);
                    SaveManager.PlayerSaveInfo.virtualMoney -= vizPrice;
                    SaveManager.StatsSaveInfo.Money_Spent += vizPrice;
                    MenuManager.UIMainController.Actualise_Money_UI( true );
                }
                DisplayButtons();
                ActiveAccessories();
                displayVizir.UpdateVizir(id);
            } else {
                MenuManager.DisplayMessage( "ERROR_NOT_ENOUGH_MONEY", "ERROR_DEFAULT_TITLE" );
            }
        }

        // Runs on every path, including when the purchase is refused.
        MenuManager.UIMainController.UpdateAllMenuVizirs(false);
    }

    void ActiveAccessories() {
        if(vizir.hasAccessories) {
            accessoriesParent.SetActive (true);
            purchaseOrUnlockableText.gameObject.SetActive(false);
        } else {
            accessoriesParent.SetActive(false);
            purchaseOrUnlockableText.gameObject.SetActive(true);
            purchaseOrUnlockableText.GetComponent<LocalizedText>().UpdateKey ("VIZIR_DOESNT_HAVE_ACCESSORIES");
        }
    }

    void EquipAccessory() {
        SaveManager.PlayerSaveInfo.EquipItem(id, accessorySelectedIndex);
        DisplayButtons();
        MenuManager.UIMainController.UpdateAllMenuVizirs(false);
        displayVizir.UpdateVizir(id);
        SoundManager.PlayClip(SoundManager.Vizir_equipItem, 0f);
    }

    void DesequipAccesory() {
        SaveManager.PlayerSaveInfo.UnequipItem(id);
        DisplayButtons();
        MenuManager.UIMainController.UpdateAllMenuVizirs(false);
        displayVizir.UpdateVizir(id);
        SoundManager.PlayClip(SoundManager.Vizir_unequipItem, 0f);
    }

    /// <summary>
    /// Returns every button to scale 1 with its animator off.
    /// </summary>
    void StopAllWobble() {
        for ( int i = 0; i < accessoriesImage.Length; i++ ) {
            ActivateWobble( false, i );
        }
    }

    /// <summary>
    /// Turning the wobble on enlarges the button to 1.25 times its current scale and starts its
    /// animator; turning it off restores scale 1. Rebind resets the animator in both cases.
    /// </summary>
    void ActivateWobble( bool activate, int index ) {
        accessoriesImage[index].transform.parent.GetComponent<RectTransform>().localScale = activate ? accessoriesImage[index].transform.parent.GetComponent<RectTransform>().localScale * 1.25f : Vector3.one;

        accessoriesImage[index].transform.parent.GetComponent<Animator>().enabled = activate;

        accessoriesImage[index].transform.parent.GetComponent<Animator>().Rebind();
    }
    #endregion

    #region Buy Vizir Button
    bool purchaseButtonIsPressed = false;
    bool purchaseIsDown = false;

    /// <summary>
    /// A release resets the fill and purchaseIsDown, which allows the next purchase.
    /// </summary>
    public void WaitingToBuyVizir( bool down ) {
        purchaseButtonIsPressed = down;
        if( !purchaseButtonIsPressed ) {
            vizirFillProgression.fillAmount = 0;
            purchaseIsDown = false;
        }
    }

    /// <summary>
    /// Any frame with the touch off the button resets the fill. While held, the fill grows by
    /// deltaTime / 0.8, so it reaches 1 after 0.8 s (about 48 frames at 60 fps). It then resets,
    /// sets purchaseIsDown so that holding on does not buy again, and invokes the action.
    /// </summary>
    void CheckButtonPressedVizir( bool buttonPressed, Action action ) {
        if( vizirFillProgression == null ) return;

        if( !UI_Utils.TouchOnButton( vizirFillProgression ) ) {
            vizirFillProgression.fillAmount = 0;
            return;
        }

        if( buttonPressed && InputManager.IsTouching && !purchaseIsDown) {
            vizirFillProgression.fillAmount += Time.deltaTime / 0.8f;
            if( vizirFillProgression.fillAmount >= 1 ) {
                vizirFillProgression.fillAmount = 0;
                purchaseIsDown = true;
                action.Invoke();
            }
        }
    }
    #endregion

    #region Onclick FunctionsButtons
    public void OnClick_Accessory(int index) {
        // When the previous selection was none or an accessory (below 3), the previous index is
        // taken to be the new one. E.g. with Optionnal 1 and selection -1, clicking button 3 gives
        // previous 3 and unequips it; clicking button 3 straight after button 5 gives previous 5
        // and leaves it equipped.
        int previousSelectedAccessory = accessorySelectedIndex < 3 ? index : accessorySelectedIndex;
        accessorySelectedIndex = index;
        // Stopping all wobbles first means the 1.25 enlargement starts from scale 1 instead of
        // compounding.
        StopAllWobble();
        ActivateWobble( true, index );
        PreviewAccessory(previousSelectedAccessory);

        // An unlocked item is equipped at once, and an equipped accessory 0 to 2 is never
        // unequipped by a click. A locked item only plays a sound and waits for a purchase.
        if( AccessorySelectedIsUnlocked ) {
            if( !AccessorySelectedIsEquiped ) {
                EquipAccessory();
            } else {
                if( previousSelectedAccessory == accessorySelectedIndex && accessorySelectedIndex >= 3 ) 
                    DesequipAccesory();
            }
        } else {
            SoundManager.PlayClip(SoundManager.Option_toggleOff, 0f);
        }

        DisplayButtons();
        PreviewAccessoriesButtons(index);
    }

    /// <summary>
    /// Previews the selection on the avatar without saving. The array copies skin, accessory and
    /// optional item, and one slot is replaced; the optional slot previews as 0 under the same
    /// condition that makes OnClick_Accessory unequip.
    /// </summary>
    void PreviewAccessory(int previousSelectedAccessory) {
        // Get the skin, the accessory and the optionnal item
        int[] vizirSkinSetUp = new int[] { vizirSkin.SkinIndex , vizir.Accessory, vizir.Optionnal };

        // if the user has selected an accessory button (0-3), we preview it
        if( accessorySelectedIndex < 3 ) {
            vizirSkinSetUp[1] = accessorySelectedIndex + 1;
        } else {
            // if the user pressed an optional button (3-6), preview it but if it is already equiped, it will desequip it
            vizirSkinSetUp[2] = accessorySelectedIndex - 2 == vizirSkinSetUp[2] && previousSelectedAccessory == accessorySelectedIndex ? 0 : accessorySelectedIndex - 2;
        }
        // Apply these accessories
        vizirSkin.ApplySkin( VizirManager.GetVizir( vizirSkinSetUp ) );
    }

    /// <summary>
    /// Redraws only the group of three that holds the clicked button. Only the clicked button can
    /// turn green; the others show gold or ash.
    /// </summary>
    void PreviewAccessoriesButtons(int accessoryIndex) {
        
        int start = accessoryIndex < 3 ? 0 : 3;
        int end = accessoryIndex < 3 ? 3 : 6;

        for(int i = start; i < end; i++) {
            bool accessoryIsEquiped = vizir.Accessory == i + 1 || (vizir.Optionnal == i - 2 && vizir.Optionnal != 0);
            bool accessoryIsUnlocked = StoreManager.instance.Is_Unlocked(id, i);

            if( i == accessoryIndex ) {
                ColorAccessoryButton(accessoryIsEquiped ? CustomColors.greenXP :  accessoryIsUnlocked ? CustomColors.gold : CustomColors.ash, i );
            } else {
                ColorAccessoryButton(accessoryIsUnlocked ? CustomColors.gold : CustomColors.ash, i );
            }
        }
    }

    bool isHearingVoice = false;
    /// <summary>
    /// Each enable plays the voice after 0.33 s.
    /// </summary>
    void OnEnable() {
        WaitAndPlayVoiceCR();
    }

    /// <summary>
    /// Ignored while a voice is already playing.
    /// </summary>
    public void HearVoice() {
        if(isHearingVoice) return;

        isHearingVoice = true;
        PlayVoice();
    }

    public void StopVoice() {
        vizirAnimator.SetBool("Speaking", false);
        SoundManager.StopVoice( true );
        isHearingVoice = false;
    }

    void WaitAndPlayVoiceCR() {
        Utils.WaitAndMakeAction(0.33f, PlayVoice);
    }

    /// <summary>
    /// Marks the vizir as speaking and plays its medium clip, then clears the speaking state after
    /// 2.2 s.
    /// </summary>
    void PlayVoice() {
        Utils.DoWaitDo( () => {
            isHearingVoice = true;
            vizirAnimator.SetBool("Speaking", true);
            SoundManager.PlayClip( new VoiceClip( vizir.voice.mediumClip ) );
        }, 2.2f, () => {
            vizirAnimator.SetBool("Speaking", false);
            isHearingVoice = false;
        });
    }

    /// <summary>
    /// Selects the Viziers store page and hides the panel, then 0.1 s later moves the canvas from
    /// the profile to the shop.
    /// </summary>
    public void GotoVizirStore() {
        Utils.DoWaitDo( () => {
            MenuManager.FavoriteStorePanel = "Viziers";
            vizirPanel.SetTrigger( "Off" );
        }, 0.1f,
        () => {
            MenuManager.UIMainController.canvasAnimator.SetTrigger("fromProfile");
            MenuManager.UIMainController.canvasAnimator.SetTrigger("toShop");
        } );
    }
    #endregion
}
