// The Main scene's online part: the friend tab's room name, the friend lobby (UI_NecroLobby), the
// ranked tab's rankings, tournament clock and search panel, the end-of-tournament panel and the
// pantheon (a panel of the successes page), and the clips these pages wait on.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static partial void WireOnline(UI_MainController main)
	{
		var duels = main.duelMenuPanel;
		// The friend tab's field is the one the main controller reads the room name from.
		var room = duels.roomName = main.m_friendRoomNameInputField = UI<InputField>("roomName", duels.transform);
		room.onEndEdit.AddPersistentCall(duels, "ValidateRoomName");

		// The friend lobby is a page of its own, shown by the canvas's clips (Scenes.Menu.cs).
		var lobby = main.m_necroLobby = UI<UI_NecroLobby>("NecroLobby", main.transform);
		main.m_simpleDuelPage = (RectTransform)lobby.transform;
		lobby.m_sliderPrefab = TypeSliderPrefab();
		// The palace type slider lies at the bottom, clear of the rest.
		var sliderParent = lobby.m_sliderParent = (RectTransform)Obj("SliderParent", lobby.transform, typeof(RectTransform)).transform;
		sliderParent.anchoredPosition = new Vector2(0f, -600f);
		sliderParent.sizeDelta = new Vector2(800f, 100f);
		lobby.m_readyText = Text("m_readyText", lobby.transform, "NECROLOBBY_READY");
		// The ready button at the bottom, the chat button (it opens the phone's keyboard) at its
		// right, the quit button at its left.
		var ready = Tappable("m_readyImageButton", lobby.transform, lobby, "OnClickReadyNecroLobby");
		lobby.m_readyImageButton = ready.GetComponent<Image>();
		PlaceRect(ready.transform, new Vector2(0.5f, 0f), new Vector2(400f, 150f), new Vector2(0f, 100f));
		PlaceRect(Tappable("ChatButton", lobby.transform, lobby, "OnClickAnswerChatMessage").transform, Vector2.right, new Vector2(160f, 160f), new Vector2(0f, 100f));
		PlaceRect(Tappable("QuitButton", lobby.transform, lobby, "OnClickQuitNecroLobby").transform, Vector2.zero, new Vector2(160f, 160f), new Vector2(0f, 100f));
		// The duel mode near the top: its texts, the simple one shown first, between its arrows.
		var mode = lobby.m_duelModeAnimator = UI<Animator>("m_duelModeAnimator", lobby.transform);
		PlaceRect(mode.transform, new Vector2(0.5f, 1f), new Vector2(1080f, 150f), new Vector2(0f, -400f));
		lobby.m_simpleTextsNecroLobby = new[] { Text("Simple", mode.transform, "MEDAL_HIERARCHY_MODE_SIMPLE").GetComponent<Text>() };
		lobby.m_binaryTextsNecroLobby = new[] { Text("Binary", mode.transform, "MEDAL_HIERARCHY_MODE_BINARY").GetComponent<Text>() };
		lobby.m_binaryTextsNecroLobby[0].color = Color.clear;
		lobby.m_binaryTextsNecroLobby[0].gameObject.SetActive(false);
		foreach (var left in new[] { true, false })
			PlaceRect(Tappable(left ? "ModeLeft" : "ModeRight", mode.transform, lobby, "OnClickArrowNecroLobby", left).transform, new Vector2(left ? 0f : 1f, 0.5f), new Vector2(150f, 150f), Vector2.zero);
		lobby.gameObject.SetActive(false);
		OnlineClips();

		// The ranked tab: the two ladders of six rows and the search panel.
		var ranks = duels.rankPanel = UI<RankPanelController>("RankPanel", duels.transform);
		ranks.simpleRanksElements = RankRows("Simple", ranks.transform);
		ranks.binaryRanksElements = RankRows("Binary", ranks.transform);
		// The search panel, hidden until its clip shows it; its cancel button closes it.
		var wait = ranks.waitPanel = duels.waitPanel = UI<TournamentWaitPanel>("TournamentWaitPanel", duels.transform);
		wait.gameObject.AddComponent<Animator>();
		wait.cancelButton = Tappable("cancelButton", wait.transform, wait, "Close");
		((RectTransform)wait.cancelButton.transform).anchoredPosition = new Vector2(0f, -400f);
		wait.gameObject.SetActive(false);

		// The hall of fame: one entry a tournament, its number, two winners and period; the successes
		// page's third panel, after the successes and the medals, its arrows turning them as the shop's do.
		var page = main.m_successMedalsPage.transform;
		var pantheon = UI<Display_Pantheon>("Pantheon", page);
		var medals = page.GetComponentInChildren<Display_Medals>(true);
		Arrow(main, page, "SuccessesLeft", "OnClickChangeMedalSuccesPantheon", false);
		Arrow(main, page, "SuccessesRight", "OnClickChangeMedalSuccesPantheon", true);
		Carousel("m_medalSuccesPantheonAnim", m => m.Container_Success.transform, m => medals, m => pantheon);
		medals.gameObject.SetActive(false);
		pantheon.gameObject.SetActive(false);
		pantheon.Pantheon_Prefab = Engine.CreatePrefab("PantheonEntry", typeof(RectTransform), typeof(Pantheon_Prefab)).GetComponent<Pantheon_Prefab>();
		var entry = Obj("Entry", pantheon.Pantheon_Prefab.transform, typeof(RectTransform)).transform;
		UI<UnityEngine.UI.Text>("Number", entry);
		UI<TMPro.TextMeshProUGUI>("SoloWinner", entry);
		UI<TMPro.TextMeshProUGUI>("BinaryWinner", entry);
		Text("Period", entry, "PANTHEON_PERIOD");

		// The end-of-tournament panel stays hidden until its box's "On" clip shows it.
		var box = Obj("EndTournament", main.transform, typeof(RectTransform), typeof(Animator));
		var end = main.m_endTournamentPanel = UI<UI_EndTournamentPanel>("EndTournamentPanel", box.transform);
		end.m_myAnimator = box.GetComponent<Animator>();
		end.m_rank = Text("m_rank", end.transform, "ENDTOURNAMENTPANEL_RANK");
		end.m_top1Reward = Text("m_top1Reward", end.transform, "ENDTOURNAMENTPANEL_TOP1_REWARD");
		// Its button, below the texts, takes the medal's reward and closes it.
		Answer("takeRewardButton", end.transform, end, "OnClickReward", 0f);
		end.gameObject.SetActive(false);
	}

	/// <summary>
	/// The online pages' clips: a lobby vizir panel's "Show" clip ends with OnShowVizirEnd; the
	/// lobby's mode turns by one (Left or Right: the mode shown fades out, the other in); the
	/// end-of-tournament box and the search panel show or hide.
	/// </summary>
	static void OnlineClips()
	{
		foreach (var turn in new[] { "Left", "Right" })
			Clips.On("m_duelModeAnimator", turn, a => {
				var lobby = MenuManager.UIMainController.m_necroLobby;
				foreach (var text in lobby.m_simpleTextsNecroLobby.Concat(lobby.m_binaryTextsNecroLobby)) {
					text.color = new Color(text.color.r, text.color.g, text.color.b, 1f - text.color.a);
					text.gameObject.SetActive(text.color.a == 1f);
				}
			});
		Clips.ShowHide<TournamentWaitPanel>();
		Clips.On("localVizirPanelAnimator", "Show", a => Utils.WaitAndMakeAction(1f, () => MenuManager.UIMainController.m_necroLobby.OnShowVizirEnd(true)));
		Clips.On("opponentVizirPanelAnimator", "Show", a => Utils.WaitAndMakeAction(1f, () => MenuManager.UIMainController.m_necroLobby.OnShowVizirEnd(false)));
		Clips.On("EndTournament", "On", a => a.transform.GetChild(0).gameObject.SetActive(true));
		// The Off clip hides the panel at its end, unless the next medal's On came meanwhile.
		Clips.On("EndTournament", "Off", a => {
			a.ResetTrigger("On");
			Utils.WaitAndMakeAction(1f, () => a.transform.GetChild(0).gameObject.SetActive(a.GetBool("On")));
		});
	}

	static RankElement[] RankRows(string name, Transform parent)
	{
		var rows = new RankElement[6];
		for (int i = 0; i < rows.Length; i++) rows[i] = UI<RankElement>(name + i, parent);
		return rows;
	}

	/// <summary>The palace type slider: one choice a level type, in the type's order, and its handle.</summary>
	static UI_Slider TypeSliderPrefab()
	{
		var slider = Engine.CreatePrefab("TypeSlider", typeof(RectTransform), typeof(UI_Slider)).GetComponent<UI_Slider>();
		var row = UI<HorizontalLayoutGroup>("Choices", slider.transform);
		((RectTransform)row.transform).sizeDelta = new Vector2(800f, 100f);
		foreach (GameManager.eTypeLevel type in System.Enum.GetValues(typeof(GameManager.eTypeLevel))) {
			var choice = UI<UI_SliderChoice>(type.ToString(), row.transform);
			choice.m_toCast = (int)type;
			choice.m_slider = slider;
			choice.gameObject.AddComponent<Image>();
			choice.gameObject.AddComponent<Button>().onClick.AddPersistentCall(choice, "OnClick");
		}
		UI<UI_SliderChoiceSelector>("Selector", slider.transform).m_slider = slider;
		return slider;
	}
}
