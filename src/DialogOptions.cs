using UnityEngine;

/// <summary>
/// Speaker options of the dialog page being edited: who speaks and to whom, as slots of the vizir
/// selector (1 to 4, 0 for none).
/// </summary>
public class DialogOptions : MonoBehaviour
{
    public Dialog currentDialog;

    public VizirSelectorPanel vizirSelector;
    public VizirDialogButton locutorButton;
    public VizirDialogButton locuteeButton;

    public void SetOptions()
    {
        locutorButton.ApplySkin(SlotVizir(currentDialog.locutor));
        locuteeButton.ApplySkin(SlotVizir(currentDialog.locutee));
    }

    public void SetLocutor(Vizir v, bool locutor)
    {
        int slot = v == null ? 0 : vizirSelector.GetCharacterIndex(v) + 1;
        if (locutor)
        {
            currentDialog.locutor = slot;
        }
        else
        {
            currentDialog.locutee = slot;
        }
    }

    private Vizir SlotVizir(int slot)
    {
        return slot > 0 ? vizirSelector.buttons[slot - 1].vizirSkin : null;
    }
}
