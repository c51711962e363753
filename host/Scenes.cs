// The scene builders: each makes a scene's root objects with the game's own components and
// leaves the rest to the engine stand-in's placeholder rule, setting only what a job needs and
// the game cannot set itself.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class Scenes
{
	public const int Loader = 0, Main = 1, Palace = 2, Epilogue = 3, QuestEditor = 4;

	public static void Register()
	{
		RegisterClips();
		Engine.FrameStarting += WaitForTheAI;
		Engine.RegisterScene(Loader, "MainLoader", BuildLoader);
		Engine.RegisterScene(Main, "Main", BuildMain);
		Engine.RegisterScene(Palace, "Palace", () => BuildPalace());
		Engine.RegisterScene(Epilogue, "Epilogue", () => BuildEpilogue());
		Engine.RegisterScene(QuestEditor, "QuestEditor", () => BuildQuestEditor());
	}

	// Each area's builder and its part of the Main scene live in the host's file for that area.
	static partial void BuildPalace();
	static partial void BuildEpilogue();
	static partial void BuildQuestEditor();
	static partial void WireAdventure(UI_MainController main);
	static partial void WireStore(UI_MainController main);
	static partial void WireOnline(UI_MainController main);
	static partial void WirePalaces(UI_MainController main);
	static partial void WireMenu(UI_MainController main);

	/// <summary>
	/// Registers the builders, loads the loader scene, lets its splash play and fires what the
	/// splash animation fires (StartLoading), then runs frames until the main menu is up.
	/// </summary>
	public static void Start(bool editor)
	{
		Register();
		if (editor) {
			SceneManager.LoadScene(QuestEditor);
			Engine.Frames(2);
			return;
		}
		SceneManager.LoadScene(Loader);
		Engine.Frame();
		Engine.RunSeconds(1.1f);
		var loader = UnityEngine.Object.FindObjectOfType<MainLoader>();
		if (loader == null) return;
		// The loader's clip: its first events start the load; once the menu is ready
		// (OnFinishedLoading sets the "done" trigger) the doors open and it goes.
		loader.IsLoading();
		loader.StartLoading();
		for (int i = 0; i < 600 && loader != null; i++) Engine.Frame();
		Engine.Frames(2);
	}

	/// <summary>
	/// The AI searches on a thread of its own while frames go on. Frames run here faster than
	/// the clock, so a frame waits for a running search: the AI answers within a frame, and runs
	/// repeat exactly.
	/// </summary>
	static void WaitForTheAI()
	{
		var search = (Thread)typeof(AIManager).GetField("m_thread", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		if (search != null) search.Join();
	}

	/// <summary>The clips the start and the menus wait on.</summary>
	static void RegisterClips()
	{
		// The loader's doors open once the menu is ready, then the loader goes.
		Clips.On<MainLoader>("done", loader => Clips.Events(loader, 1f, "Up", "Enter", "CheckNotificationManager", "SelfDestruct"));
		// The duel menu shows its palace type slider in the AI and local modes.
		Clips.OnBool("m_sliderParent", "Show", (animator, show) => animator.transform.GetChild(0).gameObject.SetActive(show));
		// The options panel opens (either scene's floatingPanelOn) with its events: it checks its
		// story switch and its quit label; a forced close hides it.
		Clips.On("m_transitionAnimator", "floatingPanelOn", animator => {
			var options = animator.GetComponentInParent<UI_Controller>().optionMenuPanel.GetComponent<UI_OptionPanel>();
			options.OnPanelOpen();
			options.UpdateMenu();
		});
		Clips.On<UI_OptionPanel>("ForceClose", options => options.gameObject.SetActive(false));
	}

	// ---- Helpers ----

	public static GameObject Obj(string name, Transform parent, params Type[] components)
	{
		var g = new GameObject(name, components);
		if (parent != null) g.transform.SetParent(parent, false);
		return g;
	}

	public static T Add<T>(string name, Transform parent) where T : Component
	{
		return Obj(name, parent, typeof(T)).GetComponent<T>();
	}

	/// <summary>A screen-space canvas: the root of a scene's UI.</summary>
	public static RectTransform Canvas(string name)
	{
		return (RectTransform)Obj(name, null, typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler)).transform;
	}

	/// <summary>The camera that Camera.main finds and the event system that delivers touches.</summary>
	static void CameraAndEvents()
	{
		Obj("Main Camera", null, typeof(Camera)).tag = "MainCamera";
		Obj("EventSystem", null, typeof(EventSystem));
	}

	/// <summary>A UI text that LocalizationManager fills from its key.</summary>
	public static LocalizedText Text(string name, Transform parent, string key)
	{
		var text = (LocalizedText)Obj(name, parent, typeof(RectTransform), typeof(Text), typeof(LocalizedText)).GetComponent<LocalizedText>();
		text.m_key = key;
		return text;
	}

	static T Prefab<T>() where T : Component
	{
		return Engine.CreatePrefab(typeof(T).Name, typeof(T)).GetComponent<T>();
	}

	/// <summary>
	/// A scene's options panel, shut until its menu button opens it: its settings in a column on the
	/// left, each a button showing its setting: sounds, music, voices, tutorial, the story (its
	/// toggle shown when the panel allows it) and quit (or leave, or give up).
	/// </summary>
	static void OptionPanel(UI_Controller ui, Transform canvas)
	{
		ui.optionMenuPanel = Obj("OptionPanel", canvas, typeof(RectTransform), typeof(Animator), typeof(UI_OptionPanel));
		Obj("Panel", ui.optionMenuPanel.transform, typeof(RectTransform));
		ui.optionMenuPanel.SetActive(false);
		var options = ui.optionMenuPanel.GetComponent<UI_OptionPanel>();
		var settings = UI<VerticalLayoutGroup>("Settings", options.transform);
		PlaceRect(settings.transform, new Vector2(0f, 0.5f), new Vector2(480f, 1000f), Vector2.zero);
		foreach (var setting in new[] { "Sounds m_soundsText ChangeSoundsButton", "Music m_musicText ChangeMusicsButton", "Voices m_voiceText ChangeVoicesButton",
			"Tutorial m_freedomText ChangeFreedomButton", "Story m_dialogsText ChangeDialogsButton", "Quit m_quitLocalizedText OnClickMainMenu" }) {
			var parts = setting.Split(' ');
			var button = Tappable(parts[0], settings.transform, options, parts[2]);
			typeof(UI_OptionPanel).GetField(parts[1]).SetValue(options, Text(parts[1], button.transform, ""));
		}
		// Quit also shuts the panel (at once, off the main page), after the menu has read its quit text.
		options.m_quitLocalizedText.transform.parent.GetComponent<Button>().onClick.AddPersistentCall(ui, "OnClickOptionMenuButton", true);
		options.dialogToggle = options.m_dialogsText.transform.parent.gameObject;
	}

	// ---- Scenes ----

	static void BuildLoader()
	{
		CameraAndEvents();
		Obj("MainLoader", null, typeof(RectTransform), typeof(Canvas), typeof(Animator), typeof(AudioSource), typeof(MainLoader));
	}

	static void BuildMain()
	{
		CameraAndEvents();
		var managers = Add<SingletonInstantiator>("SingletonInstantiator", null);
		managers.m_logManager = Prefab<LogManager>();
		managers.m_networkManagerPrefab = Prefab<NetworkManager>();
		managers.m_levelManagerPrefab = Prefab<LevelManager>();
		managers.m_levelManagerPrefab.defaultMellarelLevel.Add(Resources.Load<TextAsset>("Levels/DuelRooms/default"));
		managers.m_levelManagerPrefab.defaultMellarelLevel.Add(Resources.Load<TextAsset>("Levels/DuelRooms/cutoff"));
		// The server in service holds the palaces its players certified: here, the game's own duel rooms.
		foreach (var room in managers.m_levelManagerPrefab.defaultMellarelLevel) Backend.AddLevel(room.name, room.text, "DuelRooms", true);
		managers.m_saveManagerPrefab = Prefab<SaveManager>();
		managers.m_gameManagerPrefab = Prefab<GameManager>();
		managers.m_menuManagerPrefab = Prefab<MenuManager>();
		managers.m_menuManagerPrefab.m_uiInfoPanelControllerPrefab = InfoPanelPrefab();
		managers.m_AiManagerPrefab = Prefab<AIManager>();
		managers.m_inputManagerPrefab = Prefab<InputManager>();
		var localization = managers.m_localizationManagerPrefab = Prefab<LocalizationManager>();
		localization.m_languages = new[] { "english", "french" };
		localization.m_texts = Array.ConvertAll(localization.m_languages, l => Resources.Load<TextAsset>("Localizations/" + l));
		var vizirManager = managers.m_vizirManagerPrefab = Prefab<VizirManager>();
		for (int i = 0; i < 22; i++) {
			var vizir = Prefab<Vizir>();
			vizir.index = i;
			vizirManager.vizirs.Add(vizir);
		}
		managers.m_soundManagerPrefab = Prefab<SoundManager>();
		managers.m_soundManagerPrefab.audioSources = new System.Collections.Generic.List<AudioSource>(new AudioSource[6]);
		managers.m_resourceManagerPrefab = Prefab<ResourceManager>();
		managers.m_adsManagerPrefab = Prefab<AdsManager>();
		managers.m_storeManagerPrefab = Prefab<StoreManager>();
		managers.m_IAPManagerPrefab = Prefab<IAPManager>();
		managers.m_SuccessManagerPrefab = Prefab<Success_Manager>();
		managers.m_Secrets_ManagerPrefab = Prefab<Secrets_Manager>();
		managers.m_U_AnalyticsPrefab = Prefab<U_Analytics>();
		managers.m_spriteManagerPrefab = Prefab<SpriteManager>();
		managers.m_notificationManager = Prefab<NotificationManager>();

		// The adventure lists' first-time effect, whose first load marks the quests as seen before the menu builds them.
		var firstTime = Add<FirstTimeAdventureButtonEffect>("FirstTimeAdventureButtonEffect", null);
		var canvas = Canvas("Canvas");
		var main = UI<UI_MainController>("MainMenu", canvas);
		Stretch((RectTransform)main.transform);
		var locks = Add<LockedContent>("LockedContent", main.transform);
		var duels = (DuelsMenuController)Obj("DuelMenuPage", main.transform, typeof(RectTransform), typeof(DuelsMenuController)).GetComponent<DuelsMenuController>();
		main.duelMenuPanel = duels;
		main.m_duelMenuPage = (RectTransform)duels.transform;
		// The palace type slider's holder: an element of the AI and local modes, shown by its clip.
		duels.m_sliderParent = (RectTransform)Obj("m_sliderParent", duels.transform, typeof(RectTransform), typeof(Animator)).transform;
		// The chosen palace's preview above it: a tap opens the palace chooser.
		duels.m_miniPalaceParent = PlaceRect(Obj("m_miniPalaceParent", duels.transform, typeof(RectTransform)).transform, new Vector2(0.5f, 0.5f), new Vector2(220f, 330f), new Vector2(0f, 220f));
		duels.IAElements = new List<GameObject> { duels.m_sliderParent.gameObject };
		duels.LocalElements = new List<GameObject> { duels.m_sliderParent.gameObject };
		// The duel menu's four tabs (AI, local, online, ranked), each a button that LockedContent
		// locks until the player's level opens it.
		var tabs = duels.tabs = Add<TabGroup>("tabs", duels.transform);
		tabs.controller = duels;
		tabs.headers = new List<TabHeader>();
		foreach (var mode in new[] { "duelIA", "duelLocal", "duelOnline", "duelRanked" }) {
			var header = Obj(mode, tabs.transform, typeof(RectTransform), typeof(Animator), typeof(Image), typeof(Button), typeof(ButtonLock), typeof(TabHeader)).GetComponent<TabHeader>();
			header.ID = tabs.headers.Count;
			header.GetComponent<Button>().onClick.AddPersistentCall(header, "OnClick");
			tabs.headers.Add(header);
		}
		// The tabs in a row at the top, the play button at the bottom.
		PlaceRect(tabs.gameObject.AddComponent<HorizontalLayoutGroup>().transform, new Vector2(0.5f, 1f), new Vector2(1080f, 150f), new Vector2(0f, -250f));
		duels.playButton = Obj("playButton", duels.transform, typeof(RectTransform), typeof(Image), typeof(Button), typeof(Animator), typeof(PlayButtonController));
		duels.playButton.GetComponent<Button>().onClick.AddPersistentCall(duels, "OnClickPlay");
		PlaceRect(duels.playButton.transform, new Vector2(0.5f, 0f), new Vector2(400f, 150f), new Vector2(0f, 300f));
		// The XP bonus of the mode chosen, beside it.
		duels.xpBonus = UI<Text>("xpBonus", duels.transform);
		PlaceRect(duels.xpBonus.transform, new Vector2(0.5f, 0f), new Vector2(200f, 150f), new Vector2(320f, 300f));
		// The AI's level above it, a button that changes it.
		duels.iaLevel = Text("iaLevel", duels.transform, "").GetComponent<Text>();
		duels.iaLevel.gameObject.AddComponent<Button>().onClick.AddPersistentCall(duels, "ChangeIALevel");
		PlaceRect(duels.iaLevel.transform, new Vector2(0.5f, 0f), new Vector2(400f, 120f), new Vector2(0f, 500f));
		// The options panel; the profile's pseudo field.
		OptionPanel(main, canvas);
		// The profile page: its pseudo field, level, stats and quote bubble.
		var profile = main.m_profilPage = UI<UI_ProfilMenu>("ProfilePage", main.transform);
		main.m_pseudoInputField = profile.playerNameInputField = Add<InputField>("m_pseudoInputField", profile.transform);
		main.m_playerLevelInBar = Text("m_playerLevelInBar", main.transform, "LEVEL_X");
		main.m_playerLevelProfilMenu = Text("m_playerLevelProfilMenu", profile.transform, "MAINPROFILE_LEVEL");
		Text("Stats", profile.transform, "MAINPROFILE_STATS");
		var bubble = Obj("QuoteBubble", profile.transform, typeof(RectTransform), typeof(Text), typeof(LocalizedText), typeof(ProfileBubble));
		profile.quoteBubbleText = bubble.GetComponent<Text>();
		bubble.SetActive(false);
		main.m_pseudoInputField.onValueChanged.AddPersistentCall(main, "OnNameChanged");
		main.m_pseudoInputField.onEndEdit.AddPersistentCall(main, "OnEndEditProfileName");
		locks.duelIA = tabs.headers[0].gameObject;
		locks.duelLocal = tabs.headers[1].gameObject;
		locks.duelOnline = tabs.headers[2].gameObject;
		locks.duelRanked = tabs.headers[3].gameObject;
		// The solo and binary switch, shown from the level that opens binary duels: a tap swipes it.
		duels.modeSwitch = UI<ModeSwitch>("modeSwitch", duels.transform);
		duels.modeSwitch.gameObject.AddComponent<Animator>();
		duels.modeSwitch.gameObject.AddComponent<Image>();
		duels.modeSwitch.gameObject.AddComponent<Button>().onClick.AddPersistentCall(duels.modeSwitch, "Swipe", "r");
		PlaceRect(duels.modeSwitch.transform, new Vector2(0.5f, 1f), new Vector2(400f, 120f), new Vector2(0f, -450f));
		locks.binary = new[] { duels.modeSwitch.gameObject };
		WireAdventure(main);
		WireStore(main);
		WireOnline(main);
		WirePalaces(main);
		WireMenu(main);
		firstTime.simpleLevels = main.m_adventureSimpleContent.gameObject;
		firstTime.binaryLevels = main.m_adventureBinaryContent.gameObject;
	}
}
