/*
 * Drives one quest button: CheckAdventureQuest chooses locked or unlocked, and
 * UpdateAdventureQuest fills the icon, name key, 1-based quest number, progress images, XP label,
 * medal colors and button sprites from public fields set beforehand. A click plays a canvas
 * transition and starts the quest 0.6 s later through Invoke. Restart asks for confirmation and
 * resets progress only on a yes.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_AdventureButton : MonoBehaviour
{
	public Sprite emptyLevelIcon;

	/// <summary>
	/// Translucent black, alpha 100 of 255, tints a medal whose flag is false.
	/// </summary>
	private static Color m_disabledMedal = new Color32(0, 0, 0, 100);

	public int m_levelProgress;
	public int m_levelNumber;
	public Sprite m_levelIcon;
	public string m_levelName;
	public bool m_scarabMedal;
	public bool m_turnMedal;

	public Image thisLevelIcon;
	public Image roomJauge;

	public Image buttonImage;

	public Image scarabMedalImage;
	public Image turnMedalImage;

	public RectTransform thisEmptyLevelPanel;
	public RectTransform thisLevelPanel;
	public RectTransform thisRoomJauge;

	public LocalizedText thisLevelName;
	public LocalizedText thisLevelQuestNumber;
	public LocalizedText lockedQuestNumber;

	public Text thisLevelCompleteText;

	public Text thisLeveltXp;
	public Image[] thisLevelCompleteImage;

	public Sprite[] normalButtonSprites;
	public Sprite[] pressedButtonSprites;

	public Text m_betaText;


	/// <summary>
	/// Indexed by progress 0 to 2 in UpdateAdventureQuest, so both arrays need three entries.
	/// </summary>
	private string[] xpValue = new string[] { "+15", "+10", "+5" };
    private int[] fontSizesByXpValue = new int[] { 50, 37, 33 };

    public void CheckAdventureQuest(bool unlock) {
		// With QuestBlockedOver 5 and blocking on, level 4 can unlock, level 5 stays locked and
		// shows the beta text, and level 6 stays locked without it.
		if(unlock && (!GameManager.QuestIsBlocked || m_levelNumber < GameManager.QuestBlockedOver)) {
			UpdateAdventureQuest(m_levelIcon, true, m_levelName, xpValue);
		} else {
			UpdateAdventureQuest(emptyLevelIcon, false, m_levelName, xpValue);
			if (GameManager.QuestIsBlocked && m_levelNumber == GameManager.QuestBlockedOver)
				ActivateBetaText ();
		}
	}

	private void UpdateAdventureQuest(Sprite chosenIcon, bool activateLevel, string chosenName, string[] chosenXpText) {
        thisLevelIcon.sprite = chosenIcon;

        thisEmptyLevelPanel.gameObject.SetActive(!activateLevel);
        thisLevelPanel.gameObject.SetActive(activateLevel);

        // Direct assignment does not redraw; the new key shows when that LocalizedText next runs
        // UpdateText or UpdateLanguage.
        thisLevelName.m_key = chosenName;
        // The int goes to the object[] overload, so level index 0 shows "1".
        thisLevelQuestNumber.UpdateText(m_levelNumber + 1);
        lockedQuestNumber.UpdateText(m_levelNumber + 1);


        // Progress 3 lights images 0 to 2 with no count text; progress 7 lights only image 0 and
        // shows "x7".
        if (m_levelProgress < 6) {
            for (int i = 0; i < thisLevelCompleteImage.Length; i++) {
                thisLevelCompleteImage[i].gameObject.SetActive(m_levelProgress >= i + 1);
            }
            thisLevelCompleteText.text = string.Empty;
        }
        else {
            for (int i = 0; i < thisLevelCompleteImage.Length; i++) {
                thisLevelCompleteImage[i].gameObject.SetActive(i == 0);
            }
            thisLevelCompleteText.text = "x" + m_levelProgress;
        }

        // Progress 0, 1 and 2 show +15, +10 and +5 XP in shrinking fonts; above 2 the label is
        // emptied, and a negative value leaves it as it was.
        if(m_levelProgress == 0) {
			thisLeveltXp.text = chosenXpText[0] + "\nXP";
            thisLeveltXp.fontSize = fontSizesByXpValue[0];
        }
        else if(m_levelProgress == 1) {
			thisLeveltXp.text = chosenXpText[1] + "\nXP";
            thisLeveltXp.fontSize = fontSizesByXpValue[1];
        }
        else if(m_levelProgress == 2) {
			thisLeveltXp.text = chosenXpText[2] + "\nXP";
            thisLeveltXp.fontSize = fontSizesByXpValue[2];
        }
        else if(m_levelProgress > 2) {
            thisLeveltXp.text = string.Empty;
        }

        scarabMedalImage.color = m_scarabMedal? Color.cyan : m_disabledMedal;
        turnMedalImage.color = m_turnMedal? Color.white : m_disabledMedal;

        SetButtonSprites(m_levelNumber);
    }
    /// <summary>
    /// Sprites cycle by level: with 3 sprites, level 4 uses index 1.
    /// </summary>
    private void SetButtonSprites(int index) {
        buttonImage.sprite = normalButtonSprites[index % normalButtonSprites.Length];
        // SpriteState is a struct, so it is copied, edited and assigned back.
        SpriteState tmpState = buttonImage.GetComponent<Button>().spriteState;
        tmpState.pressedSprite = pressedButtonSprites[index % pressedButtonSprites.Length];
        buttonImage.GetComponent<Button>().spriteState = tmpState;
    }

    public void OnClickSound()
	{
	}

	public void OnClickAdventureLevel()
	{
        MenuManager.UIMainController.canvasAnimator.SetTrigger("fromAdventureToGame");
        SoundManager.PlayClip(SoundManager.Menu_transition, 0);
        // Invoke finds the method by name, so renaming StartAdventureGame breaks the delayed
        // start.
        Invoke("StartAdventureGame", 0.6f);
    }

	private void StartAdventureGame()
	{
        SoundManager.PlayClip(SoundManager.Menu_transition, 0);
        // Reads column 0 of this level's row in the progress table for the current mode.
        int levelProgress = SaveManager.AdventureSaveInfo.GetSaveLevelProgress(GameManager.BinaryMode)[m_levelNumber, 0];
        GameManager.instance.StartAdventure(GameManager.BinaryMode, m_levelNumber, levelProgress, true, true);

        SaveManager.BinaryScrollPos = MenuManager.UIMainController.binaryScrollContentView.localPosition.y;
        SaveManager.SimpleScrollPos = MenuManager.UIMainController.simpleScrollContentView.localPosition.y;
    }

	public void OnClickRestart()
	{
		MenuManager.DisplayChoiceMessage("ADVENTURE_RESTART_CONFIRM_MESSAGE", "ADVENTURE_RESTART_CONFIRM_TITLE", OnClickConfirmRestart, UI_InfoPanelController.eMainChoice.RestartQuest, false, true, true, true);
	}

	private void OnClickConfirmRestart(bool doRestart)
	{
		if (!doRestart)
			return;

		thisRoomJauge.gameObject.SetActive(false);

		// Level index 9 also clears the end-game flag of the current mode only.
		if (m_levelNumber == 9)
		{
			if(GameManager.BinaryMode)
				SaveManager.AdventureSaveInfo.endGameBinary = false;
			else
				SaveManager.AdventureSaveInfo.endGameSimple = false;
		}

		LevelManager.ResetQuestProgress(m_levelNumber, GameManager.BinaryMode);
		MenuManager.VisualTint(Color.white, 1.0f, null, 0.2f, true);
	}

	public void ActivateBetaText()
	{
		m_betaText.gameObject.SetActive (true);
	}
}
