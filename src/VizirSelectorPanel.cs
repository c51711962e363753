/*
 * Lets the editor assign a vizir to each slot button and edit it. Start builds the choosers in a
 * fixed order that the hide helpers rely on. Clicking a slot opens the editor and shows only the
 * choosers allowed for that slot. Picking a chooser stores an encoded vizir for the slot in
 * VizirManager and redraws it. currentButton is the slot all these steps act on; PickVizirs loads
 * a full set of slots and then clears it.
 */
using System.Collections.Generic;
using UnityEngine;

public class VizirSelectorPanel : MonoBehaviour{

    public Vizir CurrentVizir {
        get; private set;
    }

    public VizirButton[] buttons;
    /// <summary>
    /// Slot targeted by SetButtonVizir and UpdateSkins; both dereference it, so it must be set
    /// first.
    /// </summary>
    private VizirButton currentButton;
    public VizirEditor vizirEditor;
    public GameObject editorParent;

    private List<VizirChooser> allChoosers;

    private List<VizirChooser> presetChoosers;

    public VizirChooser vizirChooserModel;
    /// <summary>
    /// Last chooser picked; UpdateSkins writes equipment back into it, and PickVizirs clears it.
    /// </summary>
    private VizirChooser currentVizirChooser;
    public Transform choosersParent;

    private string[] vizirNames;

    private void Start() {

        // Presets are created first, so they come before the other choosers under choosersParent.
        CreatePresets();

        // One name per chooser: a None entry, then the enemies, then the vizirs.
        vizirNames = new string[1+ VizirManager.Enemies.Count+ VizirManager.Vizirs.Count];
        allChoosers = new List<VizirChooser>();
        SetVizirChoser(0, null, false);
        // allChoosers layout: 0 is None, 1 to 4 are the first four enemies and 5 onward are the
        // vizirs. HideEnemyChoosers and HideNoneChooser use these fixed positions.
        for (int i = 1; i < 5; i++) {
            SetVizirChoser(i, VizirManager.Enemies[i-1], true);
        }
        for (int i = 5; i < vizirNames.Length; i++) {
            // With four enemies, index 5 reads Vizirs[0].
            SetVizirChoser(i, VizirManager.Vizirs[i-(VizirManager.Enemies.Count+ 1)], false);
        }
    }

    private void SetVizirChoser(int i, Vizir v, bool enemy) {
        vizirNames[i] = v == null ? "None" : v.Name;
        VizirChooser vc = Instantiate(vizirChooserModel, choosersParent);
        vc.SetUp(this, v, vizirNames[i], enemy);
        allChoosers.Add(vc);
    }

    /// <summary>
    /// The three preset choosers are kept apart from allChoosers so they can be hidden as a group.
    /// </summary>
    private void CreatePresets() {
        presetChoosers = new List<VizirChooser>();
        VizirChooser vc3 = Instantiate(vizirChooserModel, choosersParent);
        vc3.SetUp(this, VizirManager.GetVizir(21), "<Scory>", false);
        VizirChooser vc2 = Instantiate(vizirChooserModel, choosersParent);
        vc2.SetUp(this, VizirManager.GetVizir(20), "<Darjan>", false);
        VizirChooser vc1 = Instantiate(vizirChooserModel, choosersParent);
        vc1.SetUp(this, VizirManager.GetVizir(19), "<Sélénite>", false);
        presetChoosers.Add(vc3);
        presetChoosers.Add(vc2);
        presetChoosers.Add(vc1);
    }

    public void PickVizirs(int[][] vizirSkins) {
        // Cleared so that UpdateSkins does not copy loaded equipment into a leftover chooser.
        currentVizirChooser = null;
        for (int i = 0; i < vizirSkins.Length; i++) {
            currentButton = buttons[i];
            if (vizirSkins[i] != null) {
                // Each entry is {vizir index, accessory, optional}, and a negative first value
                // marks an enemy, matching the encoding that SetButtonVizir writes. vizirSkins
                // must not be longer than buttons.
                SetButtonVizir(VizirManager.GetVizir(vizirSkins[i][0]), vizirSkins[i][0] < 0, vizirSkins[i]);
            } else {
                SetButtonVizir(null, false, null);
            }
        }
        currentButton = null;
        CurrentVizir = null;
        vizirEditor.ApplySkin(null);
    }

    private void ShowAllChoosers() {
        foreach (VizirChooser i in allChoosers) {
            i.gameObject.SetActive(true);
        }
        foreach (VizirChooser i in presetChoosers) {
            i.gameObject.SetActive(true);
        }
    }

    private void HidePresetChoosers() {
        foreach (VizirChooser i in presetChoosers) {
            i.gameObject.SetActive(false);
        }
    }

    private void HideEnemyChoosers() {
        for (int i=1; i<5; i++ ) {
            allChoosers[i].gameObject.SetActive(false);
        }
    }

    private void HideNoneChooser() {
        allChoosers[0].gameObject.SetActive(false);
    }

    public void OnClickVizir(VizirButton vizirButton) {
        CurrentVizir = vizirButton.vizirSkin;
        // CurrentVizir is set even when this guard returns. Slots 1 and 2 stay locked while
        // buttons[0] is empty, and slot 3 stays locked while buttons[2] is empty.
        if((vizirButton.who == 2 && buttons[0].vizirSkin == null) || (vizirButton.who == 3 && buttons[2].vizirSkin == null) || (vizirButton.who==1 && buttons[0].vizirSkin == null)) { return; }
        ShowAllChoosers();
        // Slots 0 and 2 cannot take enemies, slot 0 cannot be emptied with None, and slots 1 and 3
        // cannot take presets.
        if (vizirButton.who == 0 || vizirButton.who == 2) {
            HideEnemyChoosers();
        }
        if (vizirButton.who == 0) {
            HideNoneChooser();
        }
        if (vizirButton.who == 1 ||vizirButton.who == 3) {
            HidePresetChoosers();
        }
        currentButton = vizirButton;
        vizirEditor.ApplySkin(vizirButton.vizirSkin);
        // Clicking the slot that is already selected toggles the editor; clicking any other slot
        // opens it.
        editorParent.gameObject.SetActive(vizirButton.Selected ? !editorParent.gameObject.activeSelf : true);
        foreach (VizirButton i in buttons) {
            i.SetSelected(false);
        }
        vizirButton.SetSelected(true);
    }

    public int GetCharacterIndex(Vizir v) {
        for (int i = 0; i < buttons.Length; i++) {
            if (buttons[i].vizirSkin == null) { continue; }
            if (buttons[i].vizirSkin.index == v.index && buttons[i].vizirSkin.enemy == v.enemy) {
                return i;
            }
        }
        // Returns 0 both for slot 0 and when no slot holds v.
        return 0;
    }

    public void UpdateSkins() {
        if (currentVizirChooser != null) {
            // Copies the slot's current accessory and optional item into the chooser, so picking
            // it again keeps them.
            currentVizirChooser.UpdateInfos(VizirManager.GetAdventureVizir(currentButton.who));
        }
        currentButton.ApplySkin(VizirManager.GetAdventureVizir(currentButton.who));
        vizirEditor.ApplySkin(VizirManager.GetAdventureVizir(currentButton.who));
    }

    public void OnVizirChosen(VizirChooser chooser) {
        currentVizirChooser = chooser;
        SetButtonVizir(chooser.Vizir, chooser.enemy, chooser.vizirInfos);
    }

    private void SetButtonVizir(Vizir v, bool enemy, int[] infos) { 
        if (v != null) {
            // Enemies are stored as -index - 1, so enemy 0 becomes -1 and never clashes with vizir
            // 0; enemy 3 becomes -4.
            VizirManager.SetAdventureVizir(currentButton.who, new int[] { enemy ? v.index * -1 - 1 : v.index, infos[1], infos[2] });
            UpdateSkins();
            CurrentVizir = currentButton.vizirSkin;
        } else {
            // Clearing a slot only redraws it; nothing is written to VizirManager in this branch.
            currentButton.ApplySkin(null);
            vizirEditor.ApplySkin(null);
            CurrentVizir = null;
        }
        
    }

}
