/*
 * On each enable, picks a level panel from questSolo, sets BinaryMode to its negation, hides that
 * panel's buttons and reveals them after 0.25 s; the other panel is untouched.
 */
using System.Collections;
using UnityEngine;

public class UI_AdventureMenu : MonoBehaviour
{
    public Animator levelButtonsAnimator;
    public UI_AdventureButtonPanel simpleLevelsButtonsPanel;
    public UI_AdventureButtonPanel binaryLevelsButtonsPanel;

    private void OnEnable()
    {
        // questSolo false selects the simple panel and makes BinaryMode true.
        UI_AdventureButtonPanel levelButtonsPanelToActivate = !SaveManager.SettingsSaveInfo.questSolo ?
            simpleLevelsButtonsPanel : binaryLevelsButtonsPanel;

        GameManager.BinaryMode = !SaveManager.SettingsSaveInfo.questSolo;

        levelButtonsPanelToActivate.SetContentVisible(false);
        if(GameManager.BinaryMode )
            levelButtonsAnimator.SetTrigger(MenuManager.UIMainController.revertAdventureAnimation ? "Left" : "Right");

        // Cleared after being read, so a reversed direction applies once.
        MenuManager.UIMainController.revertAdventureAnimation = false;

        StartCoroutine(WaitAndActivateButtons(levelButtonsPanelToActivate));
    }

    private IEnumerator WaitAndActivateButtons(UI_AdventureButtonPanel target)
    {
        yield return new WaitForSeconds(0.25f);
        target.SetContentVisible(true);
    }
}
