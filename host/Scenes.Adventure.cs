// The adventure's part of the Main scene (the quest buttons, the secrets page, the records), and
// what the Palace scene's adventure panels need once it is loaded: the quest animations' clips,
// the tutorial bubble's clips and the clue dialog's listeners with the recorded clues.
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class Scenes
{
	static ClueRecordings s_clueRecordings;

	static partial void WireAdventure(UI_MainController main)
	{
		main.m_adventureLevelIcons = Enumerable.Range(1, 10).Select(i => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f))).ToArray();
		// A quest button: locked, its number; open, its name and number and the button that opens it.
		var quest = Engine.CreatePrefab("QuestButton", typeof(RectTransform), typeof(UI_AdventureButton)).GetComponent<UI_AdventureButton>();
		var open = quest.thisLevelPanel = (RectTransform)Obj("thisLevelPanel", quest.transform, typeof(RectTransform)).transform;
		quest.thisEmptyLevelPanel = (RectTransform)Obj("thisEmptyLevelPanel", quest.transform, typeof(RectTransform)).transform;
		quest.thisLevelName = Text("thisLevelName", open, "");
		quest.thisLevelQuestNumber = Text("thisLevelQuestNumber", open, "MAINADVENTURE_QUEST_NUMBER");
		quest.lockedQuestNumber = Text("lockedQuestNumber", quest.thisEmptyLevelPanel, "MAINADVENTURE_QUEST_NUMBER");
		quest.buttonImage = Obj("buttonImage", open, typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Image>();
		quest.buttonImage.GetComponent<Button>().onClick.AddPersistentCall(quest, "OnClickAdventureLevel");
		// The room gauge right of it, shown while the quest is under way, and its button that restarts the quest.
		quest.thisRoomJauge = (RectTransform)Obj("thisRoomJauge", quest.transform, typeof(RectTransform)).transform;
		quest.thisRoomJauge.anchoredPosition = new Vector2(400f, 0f);
		quest.roomJauge = Obj("roomJauge", quest.thisRoomJauge, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
		Tappable("restartButton", quest.thisRoomJauge, quest, "OnClickRestart");
		quest.thisRoomJauge.gameObject.SetActive(false);
		// The quest's icon (a fish's easter egg takes taps on one) lies left of the button.
		quest.thisLevelIcon = Obj("thisLevelIcon", quest.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
		((RectTransform)quest.thisLevelIcon.transform).anchoredPosition = new Vector2(-300f, 0f);
		// Its unlock effect, off until the menu plays it: its animator's clip turns the locked panel into the open one.
		var appear = quest.gameObject.AddComponent<LevelButtonAppear>();
		appear.buttonActive = open.gameObject;
		appear.buttonInactive = quest.thisEmptyLevelPanel.gameObject;
		appear.buttonActiveImage = quest.buttonImage;
		appear.buttonActivateAnimator = quest.gameObject.AddComponent<Animator>();
		appear.buttonActivateAnimator.enabled = appear.enabled = false;
		var unlock = quest.gameObject.AddComponent<AnimatorClip>();
		unlock.animator = appear.buttonActivateAnimator;
		unlock.image = quest.buttonImage;
		unlock.target = appear;
		unlock.events = new[] { "SwapSprite", "OnAnimationEnd" };
		main.m_adventureLevelPrefab = quest.gameObject;

		// The secrets page: the items that Secrets_Manager makes from its list go in its container.
		var secrets = Obj("SecretsPage", main.transform, typeof(RectTransform), typeof(UI_SecretsPage)).GetComponent<UI_SecretsPage>();
		main.m_SecretsMenu = (RectTransform)secrets.transform;
		main.secretScrollContentView = main.Container_Prefab_Secrets = secrets.Container_Prefab_Secrets = (RectTransform)Obj("Container", secrets.transform, typeof(RectTransform)).transform;
		var item = Engine.CreatePrefab("SecretItem", typeof(RectTransform), typeof(UI_SecretsItem)).GetComponent<UI_SecretsItem>();
		// Its title, drawn under its button.
		item.title_text = Text("title_text", item.transform, "SECRETS_TITLE_UNKNOWN").GetComponent<Text>();
		item.bouton_image = Obj("button", item.transform, typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Image>();
		item.bouton_image.GetComponent<Button>().onClick.AddPersistentCall(item, "StartSecretRoom");
		// The jump to the end, below the button, hidden until the secret is finished.
		item.jumpToEndButton = Obj("jumpToEndButton", item.transform, typeof(RectTransform), typeof(Animator), typeof(Image), typeof(Button));
		item.jumpToEndButton.GetComponent<Button>().onClick.AddPersistentCall(item, "OnClickJumpToEnd");
		((RectTransform)item.jumpToEndButton.transform).anchoredPosition = new Vector2(0f, -120f);
		item.jumpToEndButton.SetActive(false);

		// The records of the rooms are kept by a component of the managers, which outlive the scenes.
		var managers = UnityEngine.Object.FindObjectOfType<SingletonInstantiator>();
		managers.m_Secrets_ManagerPrefab.prefab_secret = item;
		managers.m_levelManagerPrefab.gameObject.AddComponent<SaveRecords>();

		SceneManager.sceneLoaded -= OnAdventureScene;
		SceneManager.sceneLoaded += OnAdventureScene;
		RegisterAdventureClips();
	}

	/// <summary>The Palace scene's adventure panels, set as the scene held them.</summary>
	static void OnAdventureScene(Scene scene, LoadSceneMode mode)
	{
		var ui = MenuManager.UIPalaceController;
		if (scene.buildIndex != Palace || ui == null) return;
		var quest = ui.dialogs.questAnims;
		// The panels that the quest animations show are hidden until shown; the opening and the
		// closing end with their event, the others hide themselves at their clip's end.
		foreach (var panel in new[] { quest.opening, quest.closing, quest.gameOver, quest.victory, quest.defeat, quest.gameEnd, quest.visualTint.gameObject, ui.dialogs.dialogPrompt, ui.dialogs.glitchEffect })
			panel.SetActive(false);
		OnEnableClip(quest.opening, 2f, () => quest.OnAnimationEnd(quest.opening));
		OnEnableClip(quest.closing, 3.5f, () => quest.OnAnimationEnd(quest.closing));
		foreach (var panel in new[] { quest.beetleTaken, quest.fragmentTaken, quest.secretUnlocked, quest.turnLimit }) {
			panel.SetActive(false);
			OnEnableClip(panel, 2f, () => panel.SetActive(false));
		}

		// The game over screen (asked for, the placeholder gets the scene's GameOverScreen with its
		// parts): a tap on it restarts the room, as does its restart button; its quit button leaves
		// once its Close clip ends.
		var gameOver = quest.gameOver.GetComponent<GameOverScreen>();
		PlaceRect(gameOver.transform, new Vector2(0.5f, 0.5f), new Vector2(1080f, 1920f), Vector2.zero);
		gameOver.gameObject.AddComponent<Image>();
		gameOver.gameObject.AddComponent<Button>().onClick.AddPersistentCall(gameOver, "OnClick");
		Answer("restartButton", gameOver.transform, quest, "OnClickRestart", -250f);
		Answer("quitButton", gameOver.transform, quest, "OnClickQuit", 250f);

		// The dialogs' bubble: its text and its skip button (a tap on the bubble turns the page) on
		// it, so that both go when it hides. The story prompt, shown by a "##dialogprompt" line, with
		// its buttons to keep the story or not.
		var bubblePanel = ui.dialogs.bubblePanel;
		bubblePanel.bubble.sizeDelta = new Vector2(1000f, 300f);
		foreach (var part in new Component[] { ui.dialogs.bubbleText, bubblePanel.skipButton }) part.transform.SetParent(bubblePanel.bubble, false);
		Stretch((RectTransform)bubblePanel.skipButton.transform);
		bubblePanel.skipButton.gameObject.AddComponent<Image>();
		bubblePanel.skipButton.onClick.AddPersistentCall(bubblePanel, "OnClick");
		var down = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
		down.callback.AddPersistentCall(ui.dialogs, "OnPointerDown");
		bubblePanel.skipButton.gameObject.AddComponent<EventTrigger>().triggers.Add(down);
		var prompt = ui.dialogs.dialogPrompt.AddComponent<DialogPrompt>();
		Text("label", Answer("keepStoryButton", prompt.transform, prompt, "OnClick", -250f, true).transform, "OPTIONPANEL_DIALOGS_ON");
		Text("label", Answer("ignoreStoryButton", prompt.transform, prompt, "OnClick", 250f, false).transform, "OPTIONPANEL_DIALOGS_OFF");

		quest.openingQuestNumber.m_key = quest.closingQuestNumber.m_key = "MAINADVENTURE_QUEST_NUMBER";
		quest.closingQuestOver.m_key = "ADVENTURE_QUEST_OVER";
		foreach (var text in new[] { quest.openingQuestNumber, quest.openingQuestTitle }) text.transform.SetParent(quest.opening.transform, false);
		foreach (var text in new[] { quest.closingQuestNumber, quest.closingQuestOver }) text.transform.SetParent(quest.closing.transform, false);
		ui.m_adventureOptimalTurn.GetComponent<LocalizedText>().m_key = "ADVENTURE_OPTIMAL_TURNS";

		// The tutorial's help bubbles explain the adventure panel, which is shut until the room
		// shows it: they are looked for when it opens. The bubbles' animator, the body's fading
		// and the image that catches the taps while a bubble is up.
		var tutorial = TutorialBubbles.Instance;
		var adventurePanel = ui.m_adventurePanel.gameObject;
		adventurePanel.SetActive(false);
		foreach (var bubble in tutorial.bubbles) {
			bubble.parent.SetActive(false);
			bubble.parent = adventurePanel;
		}
		adventurePanel.AddComponent<TutorialBubbles.TutorialHelpEnabler>().tutorialBubbles = tutorial;
		Stretch((RectTransform)tutorial.transform);
		tutorial.transform.SetAsLastSibling();
		if (tutorial.bubble.GetComponent<CanvasGroup>() == null) tutorial.bubble.gameObject.AddComponent<CanvasGroup>();
		tutorial.bubbleText.transform.SetParent(tutorial.bubble.transform, false);
		tutorial.GetComponent<Image>().enabled = false;

		// The clue dialog plays the clues it gives on the board's display, and closes. The clue
		// creator (a developer's tool) is shut until opened; it shares the display and the
		// recorded clues.
		var clues = ui.cluePanel;
		var display = clues.creator.cluePlayer.clueDisplay;
		display.transform.SetParent(ui.palaceParent.transform, false);
		clues.creator.gameObject.SetActive(false);
		if (s_clueRecordings == null) {
			s_clueRecordings = ScriptableObject.CreateInstance<ClueRecordings>();
			JsonUtility.FromJsonOverwrite(Resources.Load<TextAsset>("Prefabs/ClueRecordings").text, s_clueRecordings);
		}
		display.recordings = clues.creator.allRecordings = s_clueRecordings;
		// A ghost's clips call it: its animator is on its own object.
		display.ghostPrefab.animator = display.ghostPrefab.GetComponent<Animator>();
		clues.dialogGUI.onSeeClue.AddPersistentCall(display, "PlayClue");
		clues.dialogGUI.onClose.AddPersistentCall(clues, "Close");
		// The dialog's window, the animator's object, holds its title, its buy and see buttons side by
		// side at the top of the screen and its close button below them; its Open clip shows it,
		// Close and SlowClose hide it. The clue button (top right, shown in adventure rooms) opens it.
		var window = clues.dialogGUI.animator.gameObject;
		window.name = "clueDialog";
		foreach (var part in new[] { clues.dialogGUI.titleText.gameObject, clues.dialogGUI.buyButton, clues.dialogGUI.seeButton }) part.transform.SetParent(window.transform, false);
		window.SetActive(false);
		ClueButton(clues.dialogGUI, clues.dialogGUI.buyButton, new Vector2(-200f, 800f), "OnClickBuy");
		ClueButton(clues.dialogGUI, clues.dialogGUI.seeButton, new Vector2(200f, 800f), "OnClickSee");
		ClueButton(clues, Obj("closeButton", window.transform, typeof(RectTransform)), new Vector2(0f, 650f), "Close");
		ClueButton(clues, clues.clueButton, new Vector2(460f, 880f), "Open");
	}

	static void ClueButton(Component target, GameObject control, Vector2 position, string method)
	{
		control.AddComponent<Image>();
		control.AddComponent<Button>().onClick.AddPersistentCall(target, method);
		((RectTransform)control.transform).anchoredPosition = position;
	}

	static void RegisterAdventureClips()
	{
		// The tutorial bubble's clips show and hide it; a clue's ghost goes at the end of its clip.
		Clips.On<TutorialBubbles>("Open", bubbles => bubbles.bubble.gameObject.SetActive(true));
		Clips.On<TutorialBubbles>("Close", bubbles => bubbles.bubble.gameObject.SetActive(false));
		Clips.On<ClueSystemGhost>("Disappear", ghost => Clips.Events(ghost, 0.5f, "DestroyObject"));
		foreach (var trigger in new[] { "Open", "Close", "SlowClose" })
			Clips.On("clueDialog", trigger, animator => animator.gameObject.SetActive(trigger == "Open"));
		// The story prompt's close ends with DisableMe; the game over's with the quest animations' end.
		Clips.On<DialogPrompt>("close", prompt => Clips.Events(prompt, 0.5f, "DisableMe"));
		Clips.On<GameOverScreen>("Close", screen => Utils.WaitAndMakeAction(0.5f, () => screen.questAnims.OnAnimationEnd(screen.gameObject)));
	}

	static void OnEnableClip(GameObject panel, float length, Action end)
	{
		var clip = panel.AddComponent<EnableClip>();
		clip.length = length;
		clip.end = end;
	}
}

/// <summary>
/// The clip of an animator that plays once the animator is enabled: at its end the image it fades
/// in is shown, and its events call the target.
/// </summary>
class AnimatorClip : MonoBehaviour
{
	public Animator animator;
	public Image image;
	public Component target;
	public float length = 1f;
	public string[] events;
	float m_time;

	void Update()
	{
		m_time = animator.enabled ? m_time + Time.deltaTime : 0f;
		if (m_time < length || m_time - Time.deltaTime >= length) return;
		image.enabled = true;
		image.color = Color.white;
		foreach (var e in events) Engine.CallMethod(target, e);
	}
}

/// <summary>A clip that plays when its object is enabled and runs its last event at its end.</summary>
class EnableClip : MonoBehaviour
{
	public float length;
	public Action end;

	void OnEnable()
	{
		StartCoroutine(Play());
	}

	IEnumerator Play()
	{
		yield return new WaitForSeconds(length);
		end();
	}
}
