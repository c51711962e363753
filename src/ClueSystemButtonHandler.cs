/*
 * Decides at start which help button the level shows. The clue button, which also turns on
 * recording in the clue panel, shows only in Adventure mode outside corridor and duel rooms. The
 * rules button shows only outside Adventure mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class ClueSystemButtonHandler : MonoBehaviour
{
    public GameObject gameRulesButton;
    public GameObject clueButton;
    public ClueSystemPanel cluePanel;
    public Image buttonImage;
    public GameObject shine;

    void Start()
    {
        SetButtonActive(GameManager.GameMode == GameManager.eGameMode.Adventure && !LevelManager.LevelInfos.corridor && !LevelManager.LevelInfos.duelRoom);
    }

    void SetButtonActive(bool b)
    {
        // In Adventure corridors and duel rooms, neither button shows.
        gameRulesButton.SetActive(!b && !(GameManager.GameMode == GameManager.eGameMode.Adventure));
        clueButton.SetActive(cluePanel.CanRecord = b);
    }

    //shiny == clue has been read.
    public void SetButtonState(bool shiny)
    {
        buttonImage.color = shiny ? CustomColors.buttonExtraGreen : CustomColors.buttonExtraGold;
        shine.SetActive(shiny);
    }
}
