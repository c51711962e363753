/*
 * Flips the options panel between shown and hidden on each call.
 */
using UnityEngine;

public class ToggleDialogOptionsPanel : MonoBehaviour {

    public GameObject optionsPanel;

    public void ToggleOptions() {
        optionsPanel.SetActive(!optionsPanel.activeSelf);
    }

}
