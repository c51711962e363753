/*
 * One entry in the vizir choice list, set up by VizirSelectorPanel; a pointer click reports it
 * back to the panel.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class VizirChooser : MonoBehaviour, IPointerClickHandler {

    private VizirSelectorPanel parent;

    public Vizir Vizir { get; private set; }

    public Text vizirName;

    public bool enemy;

    /// <summary>
    /// Slots 1 and 2 hold the accessory and the optional item, which
    /// VizirSelectorPanel.SetButtonVizir reads. The default means accessory 1 and no optional item,
    /// and slot 0 is never written here.
    /// </summary>
    public int[] vizirInfos = new int[] { 0, 1, 0 };

    public void SetUp(VizirSelectorPanel parent, Vizir v, string name, bool enemy) {
        this.parent = parent;
        this.Vizir = v;
        this.enemy = enemy;
        vizirName.text = name;
        gameObject.name = name;
    }

    /// <summary>
    /// Called by VizirSelectorPanel.UpdateSkins so the chooser keeps the latest equipment for its
    /// next pick.
    /// </summary>
    public void UpdateInfos(Vizir vizir) {
        UpdateInfos(vizir.Accessory, vizir.Optionnal);
    }

    public void UpdateInfos(int acc, int opt) {
        vizirInfos[1] = acc;
        vizirInfos[2] = opt;
    }

    public void OnPointerClick(PointerEventData eventData) {
        parent.OnVizirChosen(this);
    }


}
