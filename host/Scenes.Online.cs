// The Main scene's online part: the friend tab's room name, the friend lobby (UI_NecroLobby), the
// ranked tab's rankings, tournament clock and search panel, the end-of-tournament panel and the
// pantheon. OnlineClips does what the lobby's clips would (see there).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static partial void WireOnline(UI_MainController main)
	{
		var duels = main.duelMenuPanel;
		// The friend tab's field is the one the main controller reads the room name from.
		var room = duels.roomName = main.m_friendRoomNameInputField = Rect<InputField>("roomName", duels.transform);
		room.onEndEdit.AddPersistentCall(duels, "ValidateRoomName");

		// The friend lobby is a page of its own, shown by the canvas's clips.
		var lobby = main.m_necroLobby = Rect<UI_NecroLobby>("NecroLobby", main.transform);
		main.m_simpleDuelPage = (RectTransform)lobby.transform;
		lobby.m_sliderPrefab = TypeSliderPrefab();
		// The palace type slider lies at the bottom, clear of the rest.
		var sliderParent = lobby.m_sliderParent = (RectTransform)Obj("SliderParent", lobby.transform, typeof(RectTransform)).transform;
		sliderParent.anchoredPosition = new Vector2(0f, -600f);
		sliderParent.sizeDelta = new Vector2(800f, 100f);
		lobby.gameObject.SetActive(false);
		Obj("OnlineClips", main.transform, typeof(OnlineClips));

		// The ranked tab: the two ladders of six rows and the search panel.
		var ranks = duels.rankPanel = Rect<RankPanelController>("RankPanel", duels.transform);
		ranks.simpleRanksElements = RankRows("Simple", ranks.transform);
		ranks.binaryRanksElements = RankRows("Binary", ranks.transform);
		ranks.waitPanel = duels.waitPanel = Rect<TournamentWaitPanel>("TournamentWaitPanel", duels.transform);
		ranks.waitPanel.gameObject.AddComponent<Animator>();

		// The hall of fame: one entry a tournament, its number, two winners and period.
		var pantheon = Rect<Display_Pantheon>("Pantheon", main.transform);
		pantheon.Pantheon_Prefab = Engine.CreatePrefab("PantheonEntry", typeof(RectTransform), typeof(Pantheon_Prefab)).GetComponent<Pantheon_Prefab>();
		var entry = Obj("Entry", pantheon.Pantheon_Prefab.transform, typeof(RectTransform)).transform;
		Rect<Text>("Number", entry);
		Rect<TMPro.TextMeshProUGUI>("SoloWinner", entry);
		Rect<TMPro.TextMeshProUGUI>("BinaryWinner", entry);
		Obj("Period", entry, typeof(RectTransform), typeof(Text), typeof(LocalizedText)).GetComponent<LocalizedText>().m_key = "PANTHEON_PERIOD";
	}

	static RankElement[] RankRows(string name, Transform parent)
	{
		var rows = new RankElement[6];
		for (int i = 0; i < rows.Length; i++) rows[i] = Rect<RankElement>(name + i, parent);
		return rows;
	}

	/// <summary>A UI object carrying T.</summary>
	static T Rect<T>(string name, Transform parent) where T : Component
	{
		return Obj(name, parent, typeof(RectTransform), typeof(T)).GetComponent<T>();
	}

	/// <summary>The palace type slider: one choice a level type, in the type's order, and its handle.</summary>
	static UI_Slider TypeSliderPrefab()
	{
		var slider = Engine.CreatePrefab("TypeSlider", typeof(RectTransform), typeof(UI_Slider)).GetComponent<UI_Slider>();
		var row = Rect<HorizontalLayoutGroup>("Choices", slider.transform);
		((RectTransform)row.transform).sizeDelta = new Vector2(800f, 100f);
		foreach (GameManager.eTypeLevel type in System.Enum.GetValues(typeof(GameManager.eTypeLevel))) {
			var choice = Rect<UI_SliderChoice>(type.ToString(), row.transform);
			choice.m_toCast = (int)type;
			choice.m_slider = slider;
			choice.gameObject.AddComponent<Image>();
			choice.gameObject.AddComponent<Button>().onClick.AddPersistentCall(choice, "OnClick");
		}
		Rect<UI_SliderChoiceSelector>("Selector", slider.transform).m_slider = slider;
		return slider;
	}
}

/// <summary>
/// What the Main scene's clips do for the online pages: the canvas's lobby transitions show or
/// hide the lobby (and the duel menu), and the end of a lobby vizir panel's "Show" clip sends its
/// OnShowVizirEnd event.
/// </summary>
class OnlineClips : MonoBehaviour
{
	void LateUpdate()
	{
		var main = MenuManager.UIMainController;
		if (main == null) return;
		var lobby = main.m_necroLobby;
		if (Fired(main.canvasAnimator, "toSimpleDual") | Fired(main.canvasAnimator, "reopenLobby")) {
			main.m_duelMenuPage.gameObject.SetActive(false);
			lobby.gameObject.SetActive(true);
		}
		if (Fired(main.m_transitionAnimator, "rankedBackToDuals")) {
			lobby.gameObject.SetActive(false);
			main.m_duelMenuPage.gameObject.SetActive(true);
		}
		if (Fired(main.m_transitionAnimator, "fromSimpleDual")) lobby.gameObject.SetActive(false);
		if (!lobby.gameObject.activeInHierarchy) return;
		if (Fired(lobby.localVizirPanelAnimator, "Show")) lobby.OnShowVizirEnd(true);
		if (Fired(lobby.opponentVizirPanelAnimator, "Show")) lobby.OnShowVizirEnd(false);
	}

	/// <summary>A set trigger is taken by its transition.</summary>
	static bool Fired(Animator animator, string trigger)
	{
		if (animator == null || !animator.GetBool(trigger)) return false;
		animator.ResetTrigger(trigger);
		return true;
	}
}
