/*
 * Popup for choosing a vizir for a dialog field. Open copies the skins of VizirSelectorPanel's
 * slots into its own buttons by index and remembers the calling button. Choosing or removing a
 * skin applies it to that button, sets the matching locutor in DialogOptions and closes the popup.
 */
using UnityEngine;

public class VizirPicker : MonoBehaviour{

    public VizirSelectorPanel vizirSelector;

    public VizirDialogButton[] vizirButtons;

    public DialogOptions options;

    [HideInInspector]
    public VizirDialogButton currentButton;

    public void Open(VizirDialogButton vdb) {
        this.gameObject.SetActive(true);

        // Needs at least as many selector slots as picker buttons.
        for (int i = 0; i < vizirButtons.Length; i++) {
            vizirButtons[i].ApplySkin(vizirSelector.buttons[i].vizirSkin);
        }
        currentButton = vdb;
    }

    public void OnClickVizir(Vizir v) {
        currentButton.ApplySkin(v);
        options.SetLocutor(v, currentButton.locutor);
        this.gameObject.SetActive(false);
    }

    public void OnClickRemoveSkin() {
        currentButton.ApplySkin(null);
        options.SetLocutor(null, currentButton.locutor);
        this.gameObject.SetActive(false);
    }

}
