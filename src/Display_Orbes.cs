/*
 * Builds the orb store list and keeps its detail panel, buy/equip button and pointer arrow in step
 * with the selected orb and the saved equipped orb. Launch labels each store orb, spawns one row
 * per orb with its animated preview, flags rows as purchasable or level-unlockable, then selects
 * the equipped orb. The shared button_orbs mode, set by Equipe_Orbe, Change_button_after_purchase
 * or outside callers, decides how Update_Orbes dresses the button. Change_Orbe_Demo swaps the
 * large preview and calls FitArrow, which replaces the arrow and, when the panel is active, grows
 * it with AnimateArrow.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Display_Orbes : MonoBehaviour
{
    public Orbe_Prefab prefab_Orbe;
    private Orbe_Prefab gOrbe_Hierarchy;
    public GameObject Attack_Image;
    public GameObject Amethyste;
    public Image Image_orbe_selected;
    public Button button_purchase;
    [HideInInspector]
    public bool m_onlyPurchasable;
    public Text text_purchase;
    public Text tMaintenir;
    public Text title_orbe_selected;
    public Text description_orbe_selected;
    public Text dispo_to_purchase;
    public GameObject lightItemGifted;
    public GameObject dispoIcon;
    public Text m_price;

    /// <summary>
    /// Holds one localization key per orb, ORBS_TITLE_0 through ORBS_TITLE_11; Display_All_Orbes
    /// reads it at every store orb index, so it covers at most 12 orbs.
    /// </summary>
    private string[] titles_orbes = new string[12];
    public OrbsIdentifier[] prefab_anim_orbe;

    public RectTransform arrowParent;
    public GameObject currentArrow;

    public static Sprite active_sprite;

    /// <summary>
    /// Static copies of the owned and equipped flags of the last orb passed to Equipe_Orbe or
    /// Change_button_after_purchase.
    /// </summary>
    public static bool Article_Owned;
    public static bool Article_Equiped;

    public Button_Mode button_orbs;

    /// <summary>
    /// One row per store orb in store order, so a row's list index equals its type and the equipped
    /// index can address it directly.
    /// </summary>
    public System.Collections.Generic.List<Orbe_Prefab> gOrbs_prefab = new System.Collections.Generic.List<Orbe_Prefab>();

    void Start()
    {
        // Launch runs here only while the first save load has not happened; otherwise Start does
        // nothing.
        if (!SaveManager.FirstLoadIsDone)
        {
            Launch();
        }
    }

    public void Launch()
    {
        for (int i = 0; i < titles_orbes.Length; i++)
        {
            titles_orbes[i] = "ORBS_TITLE_" + i;
        }

        Display_All_Orbes();

        // The arrow is fitted from the equipped orb's prefab, since Launch creates no demo
        // instance.
        FitArrow(prefab_anim_orbe[SaveManager.PlayerSaveInfo.iOrbEquiped]);
    }

    public void Update_Orbs_By_SaveManager()
    {
        // Copies the saved equipped index into the palace controller before the demo refresh,
        // which plays no sound.
        PalaceController.iOrbe_Player = SaveManager.PlayerSaveInfo.iOrbEquiped;
        Change_Orbe_Demo(SaveManager.PlayerSaveInfo.iOrbEquiped, false);
    }

    public void Update_Orbes(int selected)
    {
        switch (button_orbs)
        {
            case Button_Mode.Orb_Equip:
                tMaintenir.enabled = false;
                dispo_to_purchase.enabled = false;
                dispoIcon.SetActive(false);
                Amethyste.SetActive(false);
                lightItemGifted.SetActive(false);

                button_purchase.interactable = true;
                text_purchase.GetComponent<LocalizedText>().UpdateKey("STORE_EQUIP");
                button_purchase.GetComponent<UI_EventAllButtons>().playDefaultButtonSounds = true;
                break;

            case Button_Mode.Purchase_Orb:
                tMaintenir.enabled = true;
                Amethyste.SetActive(true);
                // Purchase-only orbs cost 30 and the others 15, and the availability icon uses
                // bank sprite 13 or 14 to match.
                m_price.text = m_onlyPurchasable ? "30" : "15";

                dispo_to_purchase.enabled = true;
                dispoIcon.SetActive(true);
                lightItemGifted.SetActive(false);
                dispoIcon.GetComponent<Image>().sprite = MenuManager.UIMainController.images_bank[m_onlyPurchasable ? 13 : 14];

                button_purchase.interactable = true;
                text_purchase.GetComponent<LocalizedText>().UpdateKey("STORE_BUY");
                button_purchase.GetComponent<UI_EventAllButtons>().playDefaultButtonSounds = false;
                break;

            case Button_Mode.Orb_To_Unlock:
                tMaintenir.enabled = false;
                Amethyste.SetActive(false);
                dispo_to_purchase.enabled = false;
                dispoIcon.SetActive(false);
                lightItemGifted.SetActive(false);

                button_purchase.interactable = false;
                text_purchase.GetComponent<LocalizedText>().UpdateKey("STORE_TO_UNLOCK_LVL");
                button_purchase.GetComponent<UI_EventAllButtons>().playDefaultButtonSounds = false;
                break;

            case Button_Mode.Orb_Unlockable:
                tMaintenir.enabled = true;
                Amethyste.SetActive(false);
                dispo_to_purchase.enabled = false;
                dispoIcon.SetActive(false);
                lightItemGifted.SetActive(true);

                button_purchase.interactable = true;
                text_purchase.GetComponent<LocalizedText>().UpdateKey("STORE_UNLOCK");
                button_purchase.GetComponent<UI_EventAllButtons>().playDefaultButtonSounds = false;
                break;

            case Button_Mode.Orb_Already_Equip:
                tMaintenir.enabled = false;
                Amethyste.SetActive(false);
                dispo_to_purchase.enabled = false;
                dispoIcon.SetActive(false);
                lightItemGifted.SetActive(false);

                button_purchase.interactable = false;
                text_purchase.GetComponent<LocalizedText>().UpdateKey("STORE_ALREADY_EQUIPED");
                button_purchase.GetComponent<UI_EventAllButtons>().playDefaultButtonSounds = true;
                break;

            default:
                Debug.LogError("Unexpected Button Value : " + button_orbs);
                break;
        }

        // Only the already-equipped mode greys the label and drops its shadow, matching the
        // non-interactable button set in that case.
        text_purchase.GetComponent<Shadow>().enabled = button_orbs != Button_Mode.Orb_Already_Equip;
        text_purchase.color = button_orbs != Button_Mode.Orb_Already_Equip ? CustomColors.buttonBeige : CustomColors.greyOnPurple;

        foreach (Orbe_Prefab gOrb in gOrbs_prefab)
        {
            // The selected row turns purple and others black, then the equipped row is forced
            // green; e.g. selected 3 and equipped 5 give 3 purple and 5 green, and selecting the
            // equipped orb shows it green.
            gOrb.orbName.color = gOrb.type == selected ? CustomColors.selectedPurple : Color.black;
            if (gOrb.type == SaveManager.PlayerSaveInfo.iOrbEquiped)
            {
                gOrb.orbName.color = CustomColors.equippedGreen;
            }
        }
    }

    void Display_All_Orbes()
    {
        // The store's orb count drives the loop, and each title key is also written back into the
        // store data, where Change_Orbe_Demo later reads it.
        for (int i = 0; i < MonoSingleton<StoreManager>.instance.orbes.Length; i++)
        {
            MonoSingleton<StoreManager>.instance.orbes[i].title = titles_orbes[i];
            // gOrbe_Hierarchy is only a scratch reference to the row being built; after the loop
            // it still points at the last row.
            gOrbe_Hierarchy = Instantiate(prefab_Orbe, transform.parent.position, Quaternion.identity);
            gOrbe_Hierarchy.transform.SetParent(gameObject.transform);
            gOrbe_Hierarchy.transform.localScale = Vector3.one;

            gOrbe_Hierarchy.transform.GetChild(0).GetComponent<LocalizedText>().UpdateKey(MonoSingleton<StoreManager>.instance.orbes[i].title);
            gOrbe_Hierarchy.type = i;

            // The animated preview sits under the row's second child at 60 times scale and a fixed
            // local offset.
            OrbsIdentifier gOrbsIdentifier = Instantiate(prefab_anim_orbe[i], gOrbe_Hierarchy.transform.GetChild(1).transform.position, Quaternion.identity);
            gOrbsIdentifier.transform.SetParent(gOrbe_Hierarchy.transform.GetChild(1).transform, false);
            gOrbsIdentifier.transform.localScale = Vector3.one * 60;
            gOrbsIdentifier.transform.localPosition = new Vector2(80, 20);

            ParticleSystem.MainModule particleMain = gOrbsIdentifier.transform.GetChild(2).GetComponent<ParticleSystem>().main;
            // Local simulation space keeps the particles attached to the preview as the UI moves
            // instead of trailing in world space.
            particleMain.simulationSpace = ParticleSystemSimulationSpace.Local;

            gOrbe_Hierarchy.OrbsIdentifier = gOrbsIdentifier;

            // Purchasable Orbs
            for (int j = 0; j < MonoSingleton<StoreManager>.instance.indices_orbs_purchasable.Length; j++)
            {
                // A row is purchasable when its index appears anywhere in the store's purchasable
                // index list.
                if (MonoSingleton<StoreManager>.instance.indices_orbs_purchasable[j] == i)
                {
                    gOrbe_Hierarchy.purchasable = true;
                }
            }

            // Unlockable Orbs
            if (i < MonoSingleton<StoreManager>.instance.level_to_unlock_orbs.Length)
            {
                // Only the first level_to_unlock_orbs.Length orbs are unlockable, each with the
                // level at the same index; later orbs keep their prefab values.
                gOrbe_Hierarchy.lvl_unlocked = MonoSingleton<StoreManager>.instance.level_to_unlock_orbs[i];
                gOrbe_Hierarchy.bUnlockable = true;
            }

            gOrbs_prefab.Add(gOrbe_Hierarchy);
        }

        // The mode is reset to None before the equipped row is clicked without sound and the panel
        // is refreshed for the equipped index.
        button_orbs = Button_Mode.None;
        gOrbs_prefab[SaveManager.PlayerSaveInfo.iOrbEquiped].OnClick_Orbe(false);
        Update_Orbes(SaveManager.PlayerSaveInfo.iOrbEquiped);
    }

    public void Change_button_after_purchase(int _id_Item)
    {
        // After a purchase the button offers Equip, and every row refreshes so its owned state
        // shows.
        Article_Owned = MonoSingleton<StoreManager>.instance.orbes[_id_Item].Article_Owned;
        Article_Equiped = MonoSingleton<StoreManager>.instance.orbes[_id_Item].Equipped;
        button_orbs = Button_Mode.Orb_Equip;
        Update_Orbes(_id_Item);

        for (int i = 0; i < gOrbs_prefab.Count; i++)
        {
            gOrbs_prefab[i].Update_Orbs_Prefabs();
        }
    }

    public void Equipe_Orbe(int _id_Item)
    {
        Article_Owned = MonoSingleton<StoreManager>.instance.orbes[_id_Item].Article_Owned;
        Article_Equiped = MonoSingleton<StoreManager>.instance.orbes[_id_Item].Equipped;

        PalaceController.iOrbe_Player = _id_Item;
        // Both the palace controller and the save record take the new index before Update_Orbes
        // runs, so the green equipped colour moves to this orb.
        SaveManager.PlayerSaveInfo.iOrbEquiped = _id_Item;

        button_orbs = Button_Mode.Orb_Already_Equip;

        MenuManager.UIMainController.Update_Orbe_Profile();

        SoundManager.PlayClip(SoundManager.Vizir_equipItem, 0);

        for (int i = 0; i < gOrbs_prefab.Count; i++)
        {
            gOrbs_prefab[i].Update_Orbs_Prefabs();
        }

        Update_Orbes(_id_Item);
    }

    public void Change_Orbe_Demo(int iD, bool playSound = true)
    {
        if (Attack_Image.transform.childCount > 0)
        {
            // Destroy is deferred to the end of the frame, so removing children while iterating
            // the transform does not disturb the loop.
            foreach (Transform child in Attack_Image.transform)
            {
                Destroy(child.gameObject);
            }
        }

        OrbsIdentifier newOrbe_Demo = Instantiate(prefab_anim_orbe[iD], Attack_Image.transform.position, Quaternion.identity);
        ParticleSystem.MainModule particleMain = newOrbe_Demo.transform.GetComponentInChildren<ParticleSystem>().main;
        particleMain.simulationSpace = ParticleSystemSimulationSpace.Local;

        // Parenting with worldPositionStays false keeps the preview's local layout; the demo is
        // scaled to 40, smaller than the 60 used in rows.
        newOrbe_Demo.transform.SetParent(Attack_Image.transform, false);
        newOrbe_Demo.transform.localScale = Vector3.one * 40;

        if (playSound)
            SoundManager.PlayClip(new SFXClip(newOrbe_Demo.ExplosionAudio), 0);

        FitArrow(newOrbe_Demo);

        title_orbe_selected.GetComponent<LocalizedText>().UpdateKey(MonoSingleton<StoreManager>.instance.orbes[iD].title);
        // The description key is the store orb's Id, while the title uses the ORBS_TITLE key set
        // in Display_All_Orbes.
        description_orbe_selected.transform.GetComponent<LocalizedText>().UpdateKey(MonoSingleton<StoreManager>.instance.orbes[iD].Id);
    }

    public void CheckFirstUnlock()
    {
        // Orb 0 is granted only when it is not yet owned; repeat calls return here.
        if (MonoSingleton<StoreManager>.instance.orbes[0].Article_Owned)
        {
            return;
        }

        ItemSaveWrapper.AddItem(ItemSaveWrapper.eTypeItem.Orb, 0);
        Change_Orbe_Demo(0);
        // Change_Orbe_Demo already placed an arrow that may be animating; this forced call
        // replaces it with a full-width arrow, and the destroyed arrow ends the earlier
        // AnimateArrow through its null check.
        FitArrow(prefab_anim_orbe[0], true);
        Equipe_Orbe(0);
    }

    private void FitArrow(OrbsIdentifier orb, bool forceScale = false)
    {
        GameObject arrow = Instantiate(orb.arrow);
        arrow.transform.SetParent(arrowParent);
        arrow.SetActive(true);
        RectTransform arrowTransform = arrow.GetComponent<RectTransform>();
        arrowTransform.anchoredPosition3D = new Vector3(36, 129, 0);
        // Width starts at 0 when the arrow will be animated, otherwise it is set to the final 220
        // at once.
        arrowTransform.sizeDelta = new Vector2(gameObject.activeInHierarchy && !forceScale ? 0 : 220, 125);
        arrowTransform.localRotation = Quaternion.Euler(new Vector3(0, 0, -87.431f));
        arrowTransform.localScale = new Vector3(1, -1, 1);
        // The previous arrow is destroyed so arrows do not pile up under arrowParent on repeated
        // calls.
        Destroy(currentArrow);
        currentArrow = arrow;

        // Coroutines cannot be started on an inactive object, so the inactive case skips animation
        // and relies on the full width set above.
        if (gameObject.activeInHierarchy && !forceScale)
        {
            StartCoroutine(AnimateArrow());
        }
    }

    IEnumerator AnimateArrow()
    {
        float maxWidth = 220f;
        float timeMax = .25f;
        float time = 0;

        // The arrow is captured once; if FitArrow replaces it mid-animation, the old one is
        // destroyed and the null check ends this loop.
        RectTransform arrow = currentArrow.GetComponent<RectTransform>();

        while (time < timeMax)
        {
            if (arrow == null) {
                yield break;
            }
            // Square-root easing grows fast then slows; at time 0.0625 of 0.25 the width is
            // sqrt(0.25) × 220 = 110.
            arrow.sizeDelta = new Vector2(Mathf.Sqrt(time / timeMax) * maxWidth, arrow.sizeDelta.y);
            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        // Snaps to full width because the last step inside the loop is computed for a time still
        // below timeMax.
        arrow.sizeDelta = new Vector2(maxWidth, arrow.sizeDelta.y);
    }
}
