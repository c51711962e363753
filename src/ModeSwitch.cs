/*
 * Toggles between simple and binary modes: it plays direction-suffixed transition triggers chosen
 * by the mode before the toggle, then flips GameManager.BinaryMode and saves the inverse as the
 * solo setting.
 */
using UnityEngine;

public class ModeSwitch : MonoBehaviour
{
    public Animator swordsAnimator;
    public Animator rankPanelAnimator;

    public bool showsBinary;

    public void Swipe(string dir)
    {
        GetComponent<Animator>().SetTrigger((GameManager.BinaryMode ? "BtoS_" : "StoB_") + dir);

        swordsAnimator.SetTrigger(GameManager.BinaryMode ? "btos" : "stob");

        if (rankPanelAnimator.gameObject.activeInHierarchy)
        {
            rankPanelAnimator.SetTrigger((GameManager.BinaryMode ? "BtoS_" : "StoB_") + dir);
        }

        GameManager.BinaryMode = !GameManager.BinaryMode;
        SaveManager.SettingsSaveInfo.solo = !GameManager.BinaryMode;

        showsBinary = GameManager.BinaryMode;
    }
}
