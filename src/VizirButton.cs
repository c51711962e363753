/*
 * Shows one vizir slot in the editor. ApplySkin keeps vizirSkin and shows either the avatar or a
 * placeholder, a click is forwarded to VizirSelectorPanel, and SetSelected moves the selection
 * frame. who is the slot number the panel uses for its rules and for VizirManager lookups.
 */
using UnityEngine;
using UnityEngine.UI;

public class VizirButton : MonoBehaviour {

    public VizirSelectorPanel parent;

    public VizirAvatarController vizir;

    public GameObject noVizirImage;
    public GameObject selectionFrame;

    public bool Selected { get; private set; }

    public Vizir vizirSkin;

    public int who;

    private void Awake() {
        vizir.ShowBust = false;
    }

    public void ApplySkin(Vizir v) {
        vizirSkin = v;
        vizir.gameObject.SetActive(v != null);
        noVizirImage.SetActive(v == null);
        if (v != null) {
            vizir.ApplySkin(v);
        }
    }

    public void OnClick() {
        parent.OnClickVizir(this);
    }

    public void SetSelected(bool b) {
        Selected = b;
        selectionFrame.SetActive(Selected);
    }

}
