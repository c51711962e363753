/*
 * Runs one vizir tile, keyed by id in VizirManager. UpdateVizir first reads the status flags, then
 * sets the object name, avatar skin, name and number, and dims blocked vizirs. It then calls
 * UpdateButtons, which shows one large status button for unowned vizirs or main/secondary choose
 * buttons for owned ones. Equip_Vizir handles those buttons. Pressing the slot the vizir already
 * holds opens its profile. Any other press goes to EquipVizir, which assigns or swaps the slots
 * and refreshes the affected tiles.
 */
using UnityEngine;
using UnityEngine.UI;

public class Vizir_Prefab : MonoBehaviour
{
    /// <summary>
    /// Shown as the number label. id is the key used for every VizirManager query.
    /// </summary>
    [HideInInspector]
    public int number;

    [HideInInspector]
    public int id;

    // properties
    private bool purchasable;
    private bool owned;
    private bool equiped;
    private bool available;
    private bool unlockable;
    /// <summary>
    /// 1 means the main slot and 2 the secondary slot, as Equip_Vizir and UpdateButtons compare it.
    /// EquipVizir treats any nonzero value as equipped.
    /// </summary>
    private int equipedStatus;

    [SerializeField]
    private GameObject largeButton;

    [SerializeField]
    private Image largeButtonIconImage;

    [SerializeField]
    private Image largeButtonImage;

    [SerializeField]
    private GameObject dualButtons;

    [SerializeField]
    private Image setMainButtonImage;

    [SerializeField]
    private Text setMainButtonText;

    [SerializeField]
    private Image setSecondaryButtonImage;

    [SerializeField]
    private Text setSecondaryButtonText;
    

    [SerializeField]
    private Outline vizirNameOutline;

    [SerializeField]
    private GameObject unlockAnim_Prefab;

    [SerializeField]
    private RectTransform unlockAnimParent;

    private GameObject unlockAnim;
    private Image lightAnim1;
    private Image lightAnim2;

    [SerializeField]
    private Transform vizirAvatarPrefab;

    [SerializeField]
    private Transform vizirName;
    [SerializeField]
    private Transform vizirNumber;

    private UI_ProfilPanel vizirPanel;

    private void Awake()
    {
        // The prefab's root Image and its first child's Image are the two light effects. Awake
        // also reads profilPanel, so MenuManager.UIMainController must exist before this tile
        // wakes.
        unlockAnim = Instantiate(unlockAnim_Prefab, unlockAnimParent);
        lightAnim1 = unlockAnim.GetComponent<Image>();
        lightAnim2 = unlockAnim.transform.GetChild(0).GetComponent<Image>();

        vizirPanel = MenuManager.UIMainController.profilPanel;
    }

    public void OnClick_Vizir() => vizirPanel.OpenPanel(id, false);

    // update prefab
    public void UpdateVizir()
    {
        SetVizirInfos();

        var vizir = VizirManager.GetVizir(id);
        name = "Vizir_Prefab, " + VizirManager.Vizirs[id].Name;
        transform.SetParent(gameObject.transform);
        transform.localScale = Vector3.one;

        // change the avatar
        vizirAvatarPrefab.GetComponent<VizirAvatarController>().ShowBust = false;
        vizirAvatarPrefab.GetComponent<VizirAvatarController>().ApplySkin(vizir);
        vizirName.GetComponent<LocalizedText>().UpdateKey(vizir.NameKey);
        vizirNumber.GetComponent<LocalizedText>().UpdateText(number.ToString());
        // Vizirs blocked in the store are drawn at 35% opacity but stay clickable.
        GetComponent<CanvasGroup>().alpha = VizirManager.IsBlockedInStore(id) ? 0.35f : 1f;

        UpdateButtons();
    }

    // update vizir infos
    void SetVizirInfos()
    {
        unlockable = VizirManager.IsUnlockable(id);
        purchasable = VizirManager.IsPurchasable(id);
        owned = VizirManager.IsOwned(id);
        equiped = VizirManager.IsEquiped(id);
        available = VizirManager.IsAvailable(id);
        equipedStatus = VizirManager.EquipedStatus(id);
    }

    // update buttons
    void UpdateButtons()
    {
        // large button
        if (available)
            largeButtonIconImage.sprite = MenuManager.UIMainController.Unlocked_Item;
        else if (owned)
            largeButtonIconImage.sprite = MenuManager.UIMainController.Possessed;
        else if (purchasable)
            largeButtonIconImage.sprite = MenuManager.UIMainController.Saphir;
        else if(unlockable)
            largeButtonIconImage.sprite = MenuManager.UIMainController.Locked_Item;

        // images_bank pairs: 6/7 for an available vizir, 8/9 otherwise. A fresh SpriteState sets
        // only the pressed sprite.
        largeButtonImage.sprite = MenuManager.UIMainController.images_bank[available ? 6 : 8];
        var ss = new SpriteState();
        ss.pressedSprite = MenuManager.UIMainController.images_bank[available ? 7 : 9];
        largeButtonImage.gameObject.GetComponent<Button>().spriteState = ss;

        // Each choose button is highlighted when equipedStatus matches its slot. Both stay plain
        // when the status is 0.
        SetChooseVizirButtonState(equipedStatus == 1, dualButtons.transform.GetChild(0), setMainButtonImage, setMainButtonText);
        SetChooseVizirButtonState(equipedStatus == 2, dualButtons.transform.GetChild(1), setSecondaryButtonImage, setSecondaryButtonText);

        vizirNameOutline.effectColor = equiped ? CustomColors.outlinePurple : CustomColors.outlineBeige;

        // Unowned vizirs show the large button and owned ones show the dual buttons, never both.
        largeButton.SetActive(!owned);
        dualButtons.SetActive(owned);

        // The lights glow only for a vizir that is available but neither owned nor purchasable.
        lightAnim1.enabled = !owned && !purchasable && available;
        lightAnim2.enabled = !owned && !purchasable && available;
    }

    /// <summary>
    /// A highlighted button shows the Observe_Vizir icon in place of its text and uses the 10/11
    /// pair. Otherwise it shows text and uses 8/9.
    /// </summary>
    void SetChooseVizirButtonState(bool enabled, Transform button, Image img, Text text)
    {
        img.enabled = enabled;
        text.enabled = !enabled;

        if (enabled)
            img.sprite = MenuManager.UIMainController.Observe_Vizir;

        button.GetComponent<Image>().sprite = MenuManager.UIMainController.images_bank[enabled ? 10 : 8];
        var ss = new SpriteState();
        ss.pressedSprite = MenuManager.UIMainController.images_bank[enabled ? 11 : 9];
        button.GetComponent<Button>().spriteState = ss;
    }

    // Called when we click on a button Equip Vizir or Already Equipped.
    public void Equip_Vizir(bool mainVizir)
    {
        // Pressing the slot this vizir already holds opens its profile and sets it to the same
        // slot again. Every other press goes to EquipVizir.
        if (equiped && equipedStatus == 1 && mainVizir)
        {
            OnClick_Vizir();
            VizirManager.SetMainVizir(id);
        }
        else if (equiped && equipedStatus == 2 && !mainVizir)
        {
            OnClick_Vizir();
            VizirManager.SetSecondaryVizir(id);
        }
        else
        {
            EquipVizir(mainVizir);
        }
        MenuManager.UIMainController.UpdateAllMenuVizirs();
    }

    void EquipVizir(bool main)
    {

        SoundManager.PlayClip(new VoiceClip(VizirManager.GetVizir(id).voice.mediumClip));
        SoundManager.PlayClip(SoundManager.Vizir_equipItem);

        // The old slot holders are read before any change, so their tiles can be refreshed
        // afterwards.
        int mainVid = VizirManager.MainVizir.index;
        int secVid = VizirManager.SecondaryVizir.index;
        // An already equipped vizir causes a swap of main and secondary, and main is ignored.
        // Example: main A and secondary B, then pressing main on B gives main B and secondary A.
        if (VizirManager.EquipedStatus(id) != 0)
        {
            VizirManager.SetSecondaryVizir(mainVid);
            VizirManager.SetMainVizir(secVid);
        }
        else 
        {
            VizirManager.SetVizir(main, id);
        }

        // update vizirs preview
        MenuManager.UIMainController.display_vizir.UpdateVizir(mainVid);
        // Refreshes the previous main, the previous secondary and this tile. Any of these can be
        // the same vizir.
        MenuManager.UIMainController.display_vizir.UpdateVizir(secVid);
        MenuManager.UIMainController.display_vizir.UpdateVizir(id);
        // make the vizir speak
        vizirAvatarPrefab.GetComponent<VizirAvatarController>().SpeakForSeconds(1.5f);
    }
}
