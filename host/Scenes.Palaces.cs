// The Main scene's part for palaces made by players: the created and favourite palaces list, the
// selected palace's panel, the certification panel and the palace chooser. A list entry's mini
// palace takes the taps on its whole area; entries are laid out three to a row.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class Scenes
{
	static partial void WirePalaces(UI_MainController main)
	{
		var list = Obj("CreatedPalacesPage", main.transform, typeof(RectTransform), typeof(UI_CreationController)).GetComponent<UI_CreationController>();
		list.m_createdPalacePrefab = list.prefabPalaceCree = CreatedPalacePrefab();
		// The list scrolls in its view; the scroll's moves reach UI_CreationController.Scroll.
		var view = list.m_scrollRect = Obj("View", list.transform, typeof(RectTransform), typeof(Image), typeof(ScrollRect)).GetComponent<ScrollRect>();
		PlaceRect(view.transform, new Vector2(0.5f, 1f), new Vector2(1080f, 1190f), Vector2.zero);
		view.horizontal = false;
		view.onValueChanged.AddPersistentCall(list, "Scroll");
		var grid = Obj("Palaces", view.transform, typeof(RectTransform), typeof(GridLayoutGroup)).GetComponent<GridLayoutGroup>();
		PlaceRect(grid.transform, new Vector2(0.5f, 1f), new Vector2(1080f, 1190f), Vector2.zero);
		view.content = (RectTransform)grid.transform;
		grid.cellSize = new Vector2(360f, 595f);
		grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
		grid.constraintCount = 3;
		list.palaisCreesContainer = list.content = (RectTransform)grid.transform;
		list.m_evaluatingMiniPalaceParent = PlaceRect(Obj("EvaluatingPalace", list.transform, typeof(RectTransform)).transform, new Vector2(0.5f, 0f), new Vector2(360f, 595f), Vector2.zero);
		list.m_createdButton = Text("CreatedButton", list.transform, "MAINCREATEDPALACE_TITLE");
		list.m_favoriteButton = Text("FavoriteButton", list.transform, "MAINFAVORITEDPALACE_TITLE");
		main.m_pageCreation = list;
		// Under the list, on the left: the count of the player's palaces.
		main.m_createdPalaceText = PlaceRect(Obj("m_createdPalaceText", list.transform, typeof(RectTransform), typeof(Text)).transform, Vector2.zero, new Vector2(360f, 100f), new Vector2(0f, 620f)).GetComponent<Text>();

		// The panel of the palace selected in the list, over the list.
		var selected = Obj("CreatedPalaceSelectedPage", list.transform, typeof(RectTransform), typeof(UI_PF_CreatedPalace)).GetComponent<UI_PF_CreatedPalace>();
		// The panel shows the palace in its stat-panel form, the entry without a delete button.
		var statPanel = selected.prefabPalaceCree = CreatedPalacePrefab();
		WhenBuilt(() => {
			Object.DestroyImmediate(statPanel.m_deleteButton.gameObject);
			statPanel.m_deleteButton = null;
		});
		main.m_PFcreatedPalace = selected;
		// Hidden until its animator's "On", gone on "Off"; its buttons to play the palace.
		main.m_constructionPalaisCreatedSelectedPage = selected.panelAnimator = selected.gameObject.AddComponent<Animator>();
		Clips.ShowHide<UI_PF_CreatedPalace>();
		selected.gameObject.SetActive(false);
		foreach (var play in new[] { "playAIbutton OnClickStartVsAI -250", "playLocalButton OnClickStartLocal 250" }) {
			var parts = play.Split(' ');
			var button = Tappable(parts[0], selected.transform, selected, parts[1]);
			typeof(UI_PF_CreatedPalace).GetField(parts[0]).SetValue(selected, PlaceRect(button.transform, new Vector2(0.5f, 0f), new Vector2(400f, 150f), new Vector2(float.Parse(parts[2]), 200f)));
		}
		// Above them, a favourite's delete button, held to remove it from the favourites, its fill over it.
		var delete = UI<Button>("deleteButton", selected.transform);
		delete.gameObject.AddComponent<Image>();
		selected.deleteButton = PlaceRect(delete.transform, new Vector2(0.5f, 0f), new Vector2(400f, 150f), new Vector2(0f, 400f));
		selected.deletePalaceProgression = Held(delete, selected, "WaitingToRemovePalaisCreated", "deletePalaceProgression");

		// The certification panel, under the list on the right, hidden until its animator's "On", gone
		// on "Off": the progress of the palace in evaluation, its cancel button and the evaluation's
		// below it, one over the other, right of the evaluating palace and above the play buttons,
		// each held, its fill over it.
		var certification = main.m_certificationInProgressPanel = UI<Animator>("m_certificationInProgressPanel", list.transform);
		PlaceRect(certification.transform, Vector2.right, new Vector2(360f, 100f), new Vector2(0f, 620f));
		Clips.On("m_certificationInProgressPanel", "On", a => a.gameObject.SetActive(true));
		Clips.On("m_certificationInProgressPanel", "Off", a => a.gameObject.SetActive(false));
		certification.gameObject.SetActive(false);
		var progression = Obj("ProgressionText", certification.transform, typeof(RectTransform), typeof(Text), typeof(LocalizedText));
		progression.GetComponent<LocalizedText>().m_key = "CERTIFICATION_PROGRESSION";
		main.m_progessionText = progression.GetComponent<Text>();
		foreach (var cancel in new[] { "cancelCertificationButton WaitingToCancelCertification m_cancelCertificationProgression -145", "cancelEvaluationButton WaitingToCancelEvaluation cancelEvaluationButtonProgression -305" }) {
			var parts = cancel.Split(' ');
			var button = UI<Button>(parts[0], certification.transform);
			button.gameObject.AddComponent<Image>();
			PlaceRect(button.transform, new Vector2(0.5f, 0.5f), new Vector2(300f, 150f), new Vector2(0f, float.Parse(parts[3])));
			typeof(UI_MainController).GetField(parts[2]).SetValue(main, Held(button, main, parts[1], parts[2]));
		}

		var choose = Obj("ChoosePalace", main.transform, typeof(RectTransform), typeof(UI_ChoosePalace)).GetComponent<UI_ChoosePalace>();
		choose.nbElementsPerPage = 4;
		var slots = Obj("Palaces", choose.transform, typeof(RectTransform), typeof(GridLayoutGroup));
		PlaceRect(slots.transform, new Vector2(0.5f, 0.5f), new Vector2(800f, 1200f), Vector2.zero);
		slots.GetComponent<GridLayoutGroup>().cellSize = new Vector2(400f, 600f);
		choose.palacesToChooseParent = (RectTransform)slots.transform;
		for (int i = 0; i < choose.nbElementsPerPage; i++)
			((RectTransform)Obj("Slot" + i, slots.transform, typeof(RectTransform)).transform).sizeDelta = new Vector2(400f, 600f);
		choose.prefabPalaceCree = CreatedPalacePrefab();
		main.choosePalace = choose;
		// Hidden until its animator's "On", gone on "Off".
		choose.animator = choose.gameObject.AddComponent<Animator>();
		Clips.ShowHide<UI_ChoosePalace>();
		choose.gameObject.SetActive(false);
		main.duelMenuPanel.m_miniPalacePrefab = MiniPalacePrefab();
		main.duelMenuPanel.m_sliderPrefab = TypeSliderPrefab();
		SceneManager.sceneLoaded -= OnClueRecordingScene;
		SceneManager.sceneLoaded += OnClueRecordingScene;

		// The mini palaces' tiles are cut from a sprite sheet of 5 x 5 tiles of 16 pixels: here each
		// tile is a colour of its own.
		var sheet = new Texture2D(80, 80);
		var pixels = new Color[80 * 80];
		for (int i = 0; i < pixels.Length; i++)
			pixels[i] = new Color((i % 80 / 16) / 4f, (i / 80 / 16) / 4f, 0.5f, 1f);
		sheet.SetPixels(pixels);
		var resources = Object.FindObjectOfType<SingletonInstantiator>().m_resourceManagerPrefab;
		typeof(ResourceManager).GetField("miniPalaceSpriteSheet", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
			.SetValue(resources, Sprite.Create(sheet, new Rect(0, 0, 80, 80), Vector2.zero));
	}

	/// <summary>
	/// The Palace scene's clue recording, as the scene held it: the clue button's handler (in an
	/// adventure room it shows the button and lets the moves be recorded), the clue creator's
	/// record, play and pause buttons in a row, and its sliders: the event's and the clues' bounds,
	/// a row each below them in the lower part of the screen, the two handles of a clue's bounds on
	/// the same row.
	/// </summary>
	static void OnClueRecordingScene(Scene scene, LoadSceneMode mode)
	{
		var ui = MenuManager.UIPalaceController;
		if (scene.buildIndex != Palace || ui == null) return;
		var clues = ui.cluePanel;
		var handler = Obj("ClueButtonHandler", clues.transform, typeof(ClueSystemButtonHandler)).GetComponent<ClueSystemButtonHandler>();
		handler.cluePanel = clues;
		handler.clueButton = clues.clueButton;
		handler.gameRulesButton = Obj("gameRulesButton", ui.transform, typeof(RectTransform));
		var creator = clues.creator;
		var display = creator.cluePlayer.clueDisplay;
		creator.recButton.onClick.AddPersistentCall(creator, "StartRecording");
		creator.playButton.onClick.AddPersistentCall(display, "Play");
		creator.pauseButton.onClick.AddPersistentCall(display, "Stop");
		var controls = new[] { creator.recButton, creator.playButton, creator.pauseButton };
		for (int i = 0; i < controls.Length; i++) {
			controls[i].gameObject.AddComponent<Image>();
			PlaceRect(controls[i].transform, new Vector2(0.5f, 0.5f), new Vector2(200f, 100f), new Vector2(300f * (i - 1), -300f));
		}
		creator.cluePlayer.slider.onValueChanged.AddPersistentCall(creator.cluePlayer, "OnSliderChanged");
		SliderRow(creator.cluePlayer.slider, -400f);
		var setter = creator.cluePlayer.clueSetter;
		var rows = new[] { setter.clueSetter1, setter.clueSetter2, setter.clueSetter3 };
		for (int row = 0; row < rows.Length; row++) {
			var bounds = rows[row];
			bounds.sliderLeft.onValueChanged.AddPersistentCall(bounds, "OnLeftSliderChanged");
			bounds.sliderRight.onValueChanged.AddPersistentCall(bounds, "OnRightSliderChanged");
			foreach (var slider in new[] { bounds.sliderLeft, bounds.sliderRight }) SliderRow(slider, -500f - 100f * row);
		}
	}

	/// <summary>A slider across the screen at that height, with its handle.</summary>
	static void SliderRow(Slider slider, float y)
	{
		PlaceRect(slider.transform, new Vector2(0.5f, 0.5f), new Vector2(900f, 60f), new Vector2(0f, y));
		slider.handleRect = PlaceRect(UI<Image>("Handle", slider.transform).transform, new Vector2(0f, 0.5f), new Vector2(60f, 60f), Vector2.zero);
		slider.handleRect.pivot = new Vector2(0.5f, 0.5f);
	}

	/// <summary>
	/// Runs once the scene being built is filled: there a slot that the scene leaves empty (which
	/// the placeholder rule has filled) is emptied again.
	/// </summary>
	static void WhenBuilt(System.Action action)
	{
		UnityAction<Scene, LoadSceneMode> once = null;
		once = (scene, mode) => {
			SceneManager.sceneLoaded -= once;
			action();
		};
		SceneManager.sceneLoaded += once;
	}

	static RectTransform PlaceRect(Transform t, Vector2 anchor, Vector2 size, Vector2 position)
	{
		var rt = (RectTransform)t;
		rt.anchorMin = rt.anchorMax = rt.pivot = anchor;
		rt.sizeDelta = size;
		rt.anchoredPosition = position;
		return rt;
	}

	/// <summary>A list entry: its mini palace in the upper part, its delete button in the upper right corner.</summary>
	static UI_CreatedPalace CreatedPalacePrefab()
	{
		var palace = Engine.CreatePrefab("CreatedPalace", typeof(RectTransform), typeof(UI_CreatedPalace)).GetComponent<UI_CreatedPalace>();
		((RectTransform)palace.transform).sizeDelta = new Vector2(360f, 595f);
		palace.m_miniPalacePrefab = MiniPalacePrefab();
		palace.m_miniPalaceParent = PlaceRect(Obj("MiniPalaceParent", palace.transform, typeof(RectTransform)).transform, new Vector2(0.5f, 1f), new Vector2(280f, 400f), new Vector2(0f, -10f));
		palace.m_deleteButton = Obj("DeleteButton", palace.transform, typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>();
		PlaceRect(palace.m_deleteButton.transform, Vector2.one, new Vector2(60f, 60f), Vector2.zero);
		palace.m_deleteButton.onClick.AddPersistentCall(palace, "OnClickDelete");
		// The statistics' lines, each in the layout that FeedTypeDependentItem shows or hides.
		palace.m_totalMatchesLayout = Obj("TotalMatchesLayout", palace.transform, typeof(RectTransform), typeof(HorizontalLayoutGroup)).GetComponent<HorizontalLayoutGroup>();
		palace.m_typePalace = Obj("Type", palace.transform, typeof(RectTransform), typeof(TMPro.TextMeshProUGUI), typeof(LocalizedText)).GetComponent<LocalizedText>();
		palace.m_totalMatches = Text("TotalMatches", palace.m_totalMatchesLayout.transform, "TYPE_PALACE_CREATED_PLAYED");
		palace.m_favoritesLayout = Obj("FavoritesLayout", palace.transform, typeof(RectTransform), typeof(HorizontalLayoutGroup)).GetComponent<HorizontalLayoutGroup>();
		palace.m_favoriteText = Text("Favorite", palace.m_favoritesLayout.transform, "TYPE_PALACE_CREATED_FAVORITE");
		return palace;
	}

	/// <summary>The mini palace fills its parent and is its own button.</summary>
	static UI_MiniPalace MiniPalacePrefab()
	{
		var mini = Engine.CreatePrefab("MiniPalace", typeof(RectTransform), typeof(Image), typeof(Button), typeof(UI_MiniPalace)).GetComponent<UI_MiniPalace>();
		var rt = (RectTransform)mini.transform;
		rt.anchorMin = Vector2.zero;
		rt.anchorMax = Vector2.one;
		rt.sizeDelta = Vector2.zero;
		mini.m_button = mini.GetComponent<Button>();
		mini.m_button.onClick.AddPersistentCall(mini, "OnClick");
		return mini;
	}
}
