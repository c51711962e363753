/*
 * Shows the details panel for one palace picked from a list. Feed copies the chosen item's level
 * into a fresh display instance, then fills the title, the delete button and the statistics,
 * setting the palace's averages beside the global ones from SaveManager. The play, modify and
 * remove actions all read the stored levelItem afterwards. Removal is a hold:
 * WaitingToRemovePalaisCreated records the press, and Update hands it to
 * UI_Utils.CheckButtonPressed with RemovePalace each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_PF_CreatedPalace : MonoBehaviour {

	public UI_CreatedPalace prefabPalaceCree;
	public GameObject currentPalaisDescParent;
	public Animator panelAnimator;

	public LocalizedText m_title;
	[Space]
	public Text palaceAverageTime;
	public LocalizedText palaceAverageTurn;
	public Text NPaverageTime;
	public LocalizedText NPaverageTurn;
	public Text palaceSimple;
	public Text palaceBinary;
	public Text NPsimple;
	public Text NPbinary;
	[Space]
	public RectTransform playAIbutton;
	public RectTransform playLocalButton;
	public RectTransform deleteButton;
	UI_CreatedPalace levelItem;
	public Image deletePalaceProgression;
	/// <summary>
	/// Set by WaitingToRemovePalaisCreated from the button state and cleared by RemovePalace.
	/// </summary>
	bool removePalaceButtonIsPressed = false;

	//////////////////////////////////////////////////////////////////////////////

	void Update () {
		UI_Utils.CheckButtonPressed(removePalaceButtonIsPressed, deletePalaceProgression, RemovePalace);
	}

	/// <summary>
	/// Must run before any click handler, since they all read levelItem.Level.
	/// </summary>
	public void Feed(UI_CreatedPalace levelItem){
		this.levelItem = levelItem; 

		m_title.UpdateKey("CREATEDPALACESELESCTED_TITLE_" + (levelItem.Level.isFavorite? "FAVORITE" : "CREATED"));
		deleteButton.gameObject.SetActive(levelItem.Level.isFavorite);

		// Only the first child is removed; DestroyImmediate takes it out of the hierarchy at once
		// instead of at the end of the frame.
		if(currentPalaisDescParent.transform.childCount != 0){
			DestroyImmediate(currentPalaisDescParent.transform.GetChild(0).gameObject);
		}

		UI_CreatedPalace currentPalaisCreated = Instantiate(prefabPalaceCree);
		// worldPositionStays false keeps the prefab's local layout values under the new parent.
		currentPalaisCreated.transform.SetParent(currentPalaisDescParent.transform, false);
		currentPalaisCreated.Level = levelItem.Level;

		palaceAverageTime.text = Utils.ConvertNbSecondsToReadableTimeSpan(levelItem.Level.averageSecondsToFinish);
		palaceAverageTurn.UpdateKey("CREATEDPALACESELESCTED_STATS_TURN_SHORT_" + (levelItem.Level.averageNbTurnsToFinish > 2? "PLURAL" : "SINGULAR"), new string[]{levelItem.Level.averageNbTurnsToFinish.ToString()});
		NPaverageTime.text = Utils.ConvertNbSecondsToReadableTimeSpan(SaveManager.GlobalStatsSaveInfo.averageSecondsToFinish);
		NPaverageTurn.UpdateKey("CREATEDPALACESELESCTED_STATS_TURN_SHORT_" + (SaveManager.GlobalStatsSaveInfo.averageNbTurnsToFinish > 2? "PLURAL" : "SINGULAR"), new string[]{SaveManager.GlobalStatsSaveInfo.averageNbTurnsToFinish.ToString()});

		// With no ranked matches, both shares read 0% instead of soloPercent and its complement.
		if (levelItem.Level.nbTotalRankedMatches == 0) {
			palaceSimple.text = "0%";
			palaceBinary.text = "0%";
		}
		else {
			palaceSimple.text = levelItem.Level.soloPercent + "%";
			// The second share is the complement of soloPercent, so 70 gives 70% and 30%.
			palaceBinary.text = (100 - levelItem.Level.soloPercent) + "%";
		}

		NPsimple.text = SaveManager.GlobalStatsSaveInfo.soloPercent + "%";
		NPbinary.text = (100 - SaveManager.GlobalStatsSaveInfo.soloPercent) + "%";
	}


	public void OnClickStartVsAI() {
		MenuManager.UIMainController.duelMenuPanel.RandomizeIASkin();
		MenuManager.UIMainController.duelMenuPanel.DefineOpponentSkins(MenuManager.UIMainController.duelMenuPanel.iaVizir.Vizir);
		MonoSingleton<GameManager>.instance.StartAiGame(levelItem.Level.file);
	}

	public void OnClickStartLocal() {
		MenuManager.UIMainController.duelMenuPanel.localVizir.ApplySkin(VizirManager.GetVizir(SaveManager.SettingsSaveInfo.opponentSkin));
		MenuManager.UIMainController.duelMenuPanel.DefineOpponentSkins(MenuManager.UIMainController.duelMenuPanel.localVizir.Vizir);
		MonoSingleton<GameManager>.instance.StartLocalGame(levelItem.Level.file);
	}

	public void OnClickDelete() {

	}


	public void OnClickModifyPalace() {
		GameManager.StartConstruction(levelItem.Level.file, levelItem.Level.content);
	}


	void RemovePalace() {
		// Cleared first so Update stops passing a pressed state once the removal is under way.
		removePalaceButtonIsPressed = false;
		//Play deletion Palace Sound
		SoundManager.PlayClip(SoundManager.Menu_destroyPalace);
		SaveManager.UnfavoriteLevel(levelItem.Level.file, NetworkManager.PlayerSaveId);
		Destroy(levelItem.gameObject);
		// Unity defers Destroy to the end of the frame, so the item reference can still be passed
		// here before levelItem is nulled.
		MenuManager.UIMainController.m_pageCreation.OnDeleteCreatedPalace(levelItem);
		levelItem = null;
		panelAnimator.SetTrigger("Off");
	}

	public void WaitingToRemovePalaisCreated(bool isPressed) {
		removePalaceButtonIsPressed = isPressed;
		// Letting go early empties the progress image, so the hold starts over next time.
		if (removePalaceButtonIsPressed == false) {
			deletePalaceProgression.fillAmount = 0;
		}
	}
}
