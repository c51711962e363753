/*
 * Shows or hides the clue dialog and swaps between the player view and the clue creator. Opening
 * or closing sets the dialog animation, the background, the palace lock and the creation button
 * together, and leaving creation saves the creator's clues.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClueSystemPanel : MonoBehaviour
{
    public Image backgroundImage;
    public GameObject clueButton;
    public ClueSystemPlayerInterface dialogGUI;
    public GameObject creationButton;

    public ClueSystemCreator creator;

    public bool CanRecord { get; set; }

    public void Open()
    {
        ManageGUI(true);
    }

    public void Close()
    {
        ManageGUI(false);
    }

    public void SlowClose()
    {
        ManageGUI(false, true);
    }

    public void OnClickCreation()
    {
        Close();
        ManageCreation(true);
    }

    public void OnClickLeaveCreation()
    {
        ManageCreation(false);
        creator.SaveClues();
    }

    void ManageGUI(bool open, bool slow = false)
    {
        dialogGUI.SetOpen(open, slow);
        backgroundImage.enabled = open;
        GameManager.ForceLockPalace = open;
        // The creation button appears only while the dialog is open and dev mode is on.
        creationButton.SetActive(open && GameManager.DevMode);
    }

    void ManageCreation(bool open)
    {
        clueButton.SetActive(!open);
        creator.gameObject.SetActive(open);
    }
}
