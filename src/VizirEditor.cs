/*
 * Edits the accessory and optional item of the selected vizir. ApplySkin shows the avatar and
 * syncs the toggle groups to the vizir's values. The toggle handlers call Equip on the vizir and
 * then ask VizirSelectorPanel.UpdateSkins to redraw the slot, the chooser and this editor.
 */
using UnityEngine;
using UnityEngine.UI;

public class VizirEditor : MonoBehaviour {

    public VizirAvatarController vizir;
    public GameObject noVizirImage;

    public VizirSelectorPanel vizirSelector;

    public ToggleGroup accSelector;

    public Toggle[] accToggles;

    public ToggleGroup optSelector;

    public Toggle[] optToggles;

    /// <summary>
    /// True while ApplySkin sets toggles from code, so OnSelectAcc and OnSelectOpt return early
    /// during that time.
    /// </summary>
    private bool ignoreInputs;

    private Vizir vizirSkin;

    private void Awake() {
        vizir.ShowBust = false;
    }

    public void ApplySkin(Vizir v) {
        vizir.gameObject.SetActive(v!=null);
        noVizirImage.SetActive(v == null);
        // Enemies and an empty slot get no equipment selectors.
        accSelector.gameObject.SetActive(v != null && !v.enemy);
        optSelector.gameObject.SetActive(v != null && !v.enemy);
        vizirSkin = v;
        if (v != null) {
            ignoreInputs = true;
            vizir.ApplySkin(v);
            accSelector.SetAllTogglesOff();
            // Accessory values start at 1, so accessory 1 turns on accToggles[0]. Optional 0 means
            // none, and then no optional toggle is turned on.
            accToggles[v.Accessory - 1].isOn = true;
            optSelector.SetAllTogglesOff();
            if (v.Optionnal > 0) {
                optToggles[v.Optionnal - 1].isOn = true;
            }
            ignoreInputs = false;
        }
    }

    public void OnSelectAcc(int what) {
        if (ignoreInputs) { return; }
        if (vizirSkin != null) {
            vizirSkin.Equip(what, vizirSkin.Optionnal); 
        }
        vizirSelector.UpdateSkins();
    }

    public void OnSelectOpt(int what) {
        if (ignoreInputs) { return; }
        if(vizirSkin != null) { 
            // Equips what when its toggle is on and 0 when it was turned off: for what 2,
            // optToggles[1] on gives 2 and off gives 0.
            vizirSkin.Equip(vizirSkin.Accessory, optToggles[what-1].isOn ? what : 0);
        }
        vizirSelector.UpdateSkins();
    }

}
