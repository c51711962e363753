/*
 * Vizir avatar button used in dialog editing, with two roles set by asChoice. As a field, it opens
 * VizirPicker aimed at itself. As an entry inside the picker, it reports its Vizir, which the
 * picker applies to the field button and passes to the dialog options along with the locutor flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class VizirDialogButton : MonoBehaviour {

    public VizirAvatarController vizir;

    public GameObject noVizirImage;

    public Vizir Vizir { get; private set; }

    public VizirPicker picker;

    public bool asChoice;

    public bool locutor;

    private void Awake() {
        vizir.ShowBust = false;
    }

    public void ApplySkin(Vizir v) {
        Vizir = v;
        noVizirImage.SetActive(v == null);
        vizir.gameObject.SetActive(v != null);
        if (v != null) {
            vizir.ApplySkin(v);
        }
    }

    public void OnClick() {
        if (!asChoice) {
            picker.Open(this);
        } else {
            picker.OnClickVizir(this.Vizir);
        }
    }

}
