// The Palace scene: the board of duels, adventure rooms and secret rooms. The scene holds the
// palace UI (UI_PalaceController) and the board's parent; GameManager instantiates the
// PalaceController from its prefab, which builds the squares and the players from theirs.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
	static GameManager s_palacePrefabsOwner;
	static PlayerController s_playerPrefab;

	static partial void BuildPalace()
	{
		CameraAndEvents();
		var canvas = Canvas("Canvas");
		var ui = UI<UI_PalaceController>("UI_PalaceController", canvas);
		Stretch((RectTransform)ui.transform);
		// The board's parent: the PalaceController puts itself under the object tagged PalaceParent.
		var board = Obj("PalaceParent", ui.transform, typeof(RectTransform));
		board.tag = "PalaceParent";
		((RectTransform)board.transform).sizeDelta = new Vector2(1000f, 1500f);
		ui.palaceParent = board;
		board.AddComponent<InputRect>().mode = InputManager.eMode.Game;
		// Told over the board while the online opponent is away (OpponentDisconnected shows it).
		ui.disconnectedOpponentText = Text("disconnectedOpponentText", ui.transform, "DUELS_OPPONENT_DISCONNECTED").gameObject;
		ui.disconnectedOpponentText.SetActive(false);
		ui.m_playerOneName = new Text[2];
		ui.m_playerTwoName = new Text[2];
		ui.m_movingParticleSystem = new ParticleSystem[10]; // dust of each kind of square, then the flash move
		// The end turn button, below the board.
		ui.m_endTurnButtonMatch = UI<Button>("m_endTurnButtonMatch", ui.transform);
		ui.m_endTurnButtonMatch.gameObject.AddComponent<Image>();
		((RectTransform)ui.m_endTurnButtonMatch.transform).anchoredPosition = new Vector2(0f, -850f);
		ui.m_endTurnButtonMatch.onClick.AddPersistentCall(ui, "OnClickSkipTurn");
		// The adventure's panel, shown in its rooms, with its own end turn button at the same place;
		// the room's retry and (a developer's) previous and next rooms along the bottom too.
		ui.m_adventurePanel = (RectTransform)Obj("m_adventurePanel", ui.transform, typeof(RectTransform)).transform;
		ui.m_endTurnButtonAdventure = Tappable("m_endTurnButtonAdventure", ui.m_adventurePanel, ui, "OnClickSkipTurn");
		((RectTransform)ui.m_endTurnButtonAdventure.transform).anchoredPosition = new Vector2(0f, -850f);
		foreach (var button in new[] { "m_previousLevelButton OnClickPreviousButton -200", "m_nextLevelButton OnClickNextButton 200", "m_restartLevelButton OnClickRestartLevel 400" }) {
			var parts = button.Split(' ');
			var tappable = Tappable(parts[0], ui.transform, ui, parts[1]);
			((RectTransform)tappable.transform).anchoredPosition = new Vector2(float.Parse(parts[2]), -850f);
			typeof(UI_PalaceController).GetField(parts[0]).SetValue(ui, tappable);
		}
		// The chat button's icon holder: chat, (unused), spin unlocked, spin locked, emote.
		ui.chatButton = UI<Button>("chatButton", ui.transform);
		var icons = Obj("icons", ui.chatButton.transform, typeof(RectTransform)).transform;
		for (int i = 0; i < 5; i++) Obj("icon" + i, icons, typeof(RectTransform), typeof(Image));
		// The emote panel: its button opens the bubble, whose third child, the emotes' grid, its
		// clips show and hide; an emote, named as the panel names it, plays it, its label first.
		var emotes = ui.emotes = UI<UI_EmotePanel>("emotes", ui.transform);
		emotes.emoteButton = Tappable("emoteButton", emotes.transform, emotes, "OnClickEmoteMenu");
		((RectTransform)emotes.emoteButton.transform).anchoredPosition = new Vector2(-400f, -850f);
		var bubble = emotes.emoteBubblePanel = UI<Animator>("emoteBubblePanel", emotes.transform);
		emotes.getEmotesText = Obj("getEmotesText", bubble.transform, typeof(RectTransform));
		Obj("bubble", bubble.transform, typeof(RectTransform));
		var grid = UI<GridLayoutGroup>("emoteContainerPanel", bubble.transform);
		grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
		grid.constraintCount = 4;
		grid.cellSize = new Vector2(200f, 200f);
		emotes.emoteContainerPanel = grid.gameObject;
		foreach (var emote in emotes.Emotes) {
			Text("label", Tappable(emote.Key, grid.transform, emotes, "OnClickEmote", emote.Value).transform, "EMOJI_TITLE_" + emote.Value);
		}
		grid.gameObject.SetActive(false);
		foreach (var open in new[] { "On", "On_online", "Off" })
			Clips.On("emoteBubblePanel", open, animator => animator.transform.GetChild(2).gameObject.SetActive(open != "Off"));
		// The duel's end panel, shown by DisplayEndDuelPanelCR; the rewards' screen and its three
		// chests, whose buttons hand their chest to OnClickRewardButton as the Inspector's argument.
		ui.duelPanelEnd = Obj("duelPanelEnd", ui.transform, typeof(RectTransform), typeof(Animator), typeof(UI_DuelEndPanelController));
		ui.duelPanelEnd.SetActive(false);
		var end = ui.duelPanelEnd.GetComponent<UI_DuelEndPanelController>();
		end.m_miniPalaceParent = (RectTransform)Obj("m_miniPalaceParent", ui.duelPanelEnd.transform, typeof(RectTransform)).transform;
		end.favoriteButton = UI<Button>("favoriteButton", ui.duelPanelEnd.transform);
		end.favoriteButton.gameObject.AddComponent<Image>();
		((RectTransform)end.favoriteButton.transform).anchoredPosition = new Vector2(400f, -800f);
		end.favoriteButton.onClick.AddListener(() => end.OnClick(end.favoriteButton));
		// Its continue button, held to go on to the rewards, its fill over it.
		var next = UI<Button>("continueAfterDuelEndButton", ui.duelPanelEnd.transform);
		next.gameObject.AddComponent<Image>();
		((RectTransform)next.transform).anchoredPosition = new Vector2(0f, -650f);
		ui.continueAfterDuelEndButton = next.gameObject;
		ui.continueButtonFillImage = Held(next, ui, "ContinueButton", "continueButtonFillImage");
		ui.m_uiReward = (RectTransform)Obj("m_uiReward", ui.transform, typeof(RectTransform), typeof(Animator)).transform;
		Stretch(ui.m_uiReward);
		// Its texts, behind the chests: the heading, the reward's line, the ad's line (shown once an ad is seen).
		ui.m_rewardUpText = Text("m_rewardUpText", ui.m_uiReward, "REWARD_UP_TEXT_WIN");
		ui.m_rewardText = Text("m_rewardText", ui.m_uiReward, "REWARD_CHEST_REWARD");
		(ui.m_rewardAdText = Text("m_rewardAdText", ui.m_uiReward, "REWARD_EXTRALINE_AD")).gameObject.SetActive(false);
		ui.chestTransforms = new RectTransform[3];
		for (int i = 0; i < 3; i++) {
			var chest = ui.chestTransforms[i] = (RectTransform)Obj("chest" + i, ui.m_uiReward, typeof(RectTransform), typeof(Animator), typeof(RewardChest), typeof(Image), typeof(Button)).transform;
			Obj("xpText", UI<XPChest>("xpChest", chest).transform, typeof(RectTransform), typeof(Text));
			// Its XP modifiers: the ad's line, shown by the animator's "ad".
			var modifiers = chest.GetComponent<RewardChest>();
			modifiers.xpModifiers = UI<Animator>("xpModifiers", chest);
			modifiers.adModifierText = Text("adModifierText", modifiers.xpModifiers.transform, "");
			modifiers.adModifierText.gameObject.SetActive(false);
			chest.GetComponent<Button>().onClick.AddListener(() => ui.OnClickRewardButton(chest));
		}
		Clips.OnBool("xpModifiers", "ad", (animator, seen) => animator.transform.GetChild(0).gameObject.SetActive(seen));
		// The ad offer over the chests: its content shown by OpenPrompt and hidden by its animator's
		// Close, its Yes and No below its text.
		var ad = ui.m_adPanel = UI<AdsPrompt>("m_adPanel", ui.transform);
		ad.animator = ad.gameObject.AddComponent<Animator>();
		ad.contentPanel = Obj("contentPanel", ad.transform, typeof(RectTransform));
		ad.watchAdSubtext = Text("watchAdSubtext", ad.contentPanel.transform, "");
		Answer("seeAdYes", ad.contentPanel.transform, ui, "OnClickSeeAdYes", -250f);
		Answer("seeAdNo", ad.contentPanel.transform, ui, "OnClickSeeAdNo", 250f);
		ad.contentPanel.SetActive(false);
		Clips.On<AdsPrompt>("Close", prompt => prompt.contentPanel.SetActive(false));
		// The gauges' panel slides with its own animator, whose clips end with OnEndSlide; the end
		// panel's clip counts the ratings and lets the winner speak.
		var gauges = ui.playerGauges = UI<PlayerGauges>("playerGauges", ui.transform);
		gauges.panelAnimator = gauges.gameObject.AddComponent<Animator>();
		foreach (var slide in new[] { "appear", "disappear" })
			Clips.On<PlayerGauges>(slide, g => Clips.Events(g, 0.5f, "OnEndSlide"));
		foreach (var show in new[] { "Show", "ShowFree" })
			Clips.On<UI_DuelEndPanelController>(show, p => Clips.Events(p, 0.5f, "StartIncrementingWinnerElo", "StartDecrementingLoserElo", "StartTalking"));
		// The tutorial bubble shows only while a tutorial bubble is up.
		// Its Image catches the taps while a bubble is up; its animator shows the bubble.
		var bubbles = (TutorialBubbles)Obj("TutorialBubbles", ui.transform, typeof(RectTransform), typeof(Animator), typeof(Image), typeof(TutorialBubbles)).GetComponent<TutorialBubbles>();
		bubbles.bubble = UI<TutorialBubble>("bubble", bubbles.transform);
		bubbles.bubble.gameObject.SetActive(false);
		// The options over the board: their button at the top centre, over their panel.
		OptionPanel(ui, canvas);
		PlaceRect(Tappable("OptionsButton", canvas, ui, "OnClickOptionMenuButton", false).transform, new Vector2(0.5f, 1f), new Vector2(160f, 160f), Vector2.zero);
		if (GameManager.instanceExists) PalacePrefabs(GameManager.instance);
		ui.currentPC = s_playerPrefab; // set by SetMainPC; not a scene object
	}

	static T UI<T>(string name, Transform parent) where T : Component
	{
		return Obj(name, parent, typeof(RectTransform), typeof(T)).GetComponent<T>();
	}

	/// <summary>A button and its image, calling the target's method as the Inspector wires it (with its static arguments).</summary>
	static Button Tappable(string name, Transform parent, Component target, string method, params object[] arguments)
	{
		var button = UI<Button>(name, parent);
		button.gameObject.AddComponent<Image>();
		button.onClick.AddPersistentCall(target, method, arguments);
		return button;
	}

	/// <summary>One of a panel's two answers, side by side below its middle (x -250 or 250).</summary>
	static Button Answer(string name, Transform panel, Component target, string method, float x, params object[] arguments)
	{
		var button = Tappable(name, panel, target, method, arguments);
		PlaceRect(button.transform, new Vector2(0.5f, 0.5f), new Vector2(400f, 150f), new Vector2(x, -300f));
		return button;
	}

	/// <summary>
	/// A button held to confirm, as the Inspector wires it: its event trigger calls the target's
	/// method with true on pointer down and false on pointer up; the fill image that the game polls,
	/// named after its field, lies over it, empty (the game tests the finger against the fill).
	/// </summary>
	static Image Held(Component button, Component target, string method, string fill)
	{
		var trigger = button.gameObject.AddComponent<EventTrigger>();
		foreach (var down in new[] { true, false }) {
			var entry = new EventTrigger.Entry { eventID = down ? EventTriggerType.PointerDown : EventTriggerType.PointerUp };
			entry.callback.AddPersistentCall(target, method, down);
			trigger.triggers.Add(entry);
		}
		var image = UI<Image>(fill, button.transform);
		Stretch((RectTransform)image.transform);
		image.type = Image.Type.Filled;
		image.fillAmount = 0f;
		return image;
	}

	static void Stretch(RectTransform rt)
	{
		rt.anchorMin = Vector2.zero;
		rt.anchorMax = Vector2.one;
		rt.sizeDelta = Vector2.zero;
	}

	static T UIPrefab<T>(string name, params Type[] parts) where T : Component
	{
		var types = new List<Type> { typeof(RectTransform), typeof(T) };
		types.AddRange(parts);
		return Engine.CreatePrefab(name, types.ToArray()).GetComponent<T>();
	}

	/// <summary>
	/// The GameManager's palace prefabs and the Inspector slots they rest on, made once for each
	/// GameManager: a board filling its parent, the squares in a grid of one column per square of
	/// a row, the men above them, the orbs, the squares' animations and the wall decorations.
	/// </summary>
	static void PalacePrefabs(GameManager gm)
	{
		if (s_palacePrefabsOwner == gm) return;
		s_palacePrefabsOwner = gm;
		var pc = Engine.CreatePrefab("PalaceController", typeof(RectTransform), typeof(PalaceController), typeof(TutorialTargets), typeof(MoveAudioEmitter)).GetComponent<PalaceController>();
		var root = (RectTransform)pc.transform;
		var moveAudio = pc.GetComponent<MoveAudioEmitter>();
		moveAudio.move1audio = new AudioClip[1];
		moveAudio.move2audio = new AudioClip[1];
		moveAudio.move3audio = new AudioClip[1];
		Stretch(root);
		pc.m_gridLayoutGroup = UI<GridLayoutGroup>("Squares", root);
		pc.m_gridLayoutGroup.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
		pc.m_gridLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
		pc.m_squaresParent = (RectTransform)pc.m_gridLayoutGroup.transform;
		foreach (var name in new[] { "WallDecos", "Men", "Orbs" }) Obj(name, root, typeof(RectTransform));
		foreach (RectTransform child in root) Stretch(child);
		pc.m_wallDecoparent = (RectTransform)root.Find("WallDecos");
		pc.m_menParent = (RectTransform)root.Find("Men");
		pc.Orb_Parent = root.Find("Orbs").gameObject;

		var square = pc.m_squarePrefab = UIPrefab<SquareController>("Square");
		square.gameObject.AddComponent<TileSoundEmitter>();
		// The scribbled image that the down animation draws over a fallen square.
		var down = UI<DiagAppear>("downSquare", square.transform);
		square.m_downDiagAppear = down;
		square.m_downSquare = down.GetComponent<Image>();
		var player = s_playerPrefab = pc.m_playerPrefab = UIPrefab<PlayerController>("Player");
		player.gameObject.AddComponent<Animator>();
		player.m_rectTransform = (RectTransform)player.transform;
		player.currentOccupiedSquare = square; // set by InitPlayer
		// The orbs in the store's order; an adventure room names them by adventureIndex.
		pc.orbPrefabs = new List<OrbsIdentifier>();
		for (int i = 0; i < 12; i++) {
			var orb = UIPrefab<OrbsIdentifier>("Orb" + i);
			orb.adventureIndex = i;
			pc.orbPrefabs.Add(orb);
		}
		gm.m_palaceControllerPrefab = pc;

		gm.m_allLinesSprites = new[] { Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero) };
		gm.wallPrefab = new WallDeco[5];
		for (int i = 0; i < 5; i++) gm.wallPrefab[i] = UIPrefab<WallDeco>("Wall" + (i + 1));
		// One animation for each kind of square, item and door (a door's has its closed and open looks).
		gm.m_lSquareAnim.Clear();
		foreach (SquareController.eType t in Enum.GetValues(typeof(SquareController.eType)))
			if (t != SquareController.eType.Empty && t != SquareController.eType.Ground) gm.m_lSquareAnim.Add(new GameManager.SquareAnim { type = t, squareAnim = SquareAnim(t.ToString()) });
		foreach (SquareController.eItem t in Enum.GetValues(typeof(SquareController.eItem)))
			if (t != 0) gm.m_lSquareAnim.Add(new GameManager.SquareAnim { item = t, squareAnim = SquareAnim(t.ToString()) });
		foreach (SquareController.eDoor t in Enum.GetValues(typeof(SquareController.eDoor)))
			if (t != 0) gm.m_lSquareAnim.Add(new GameManager.SquareAnim { door = t, squareAnim = SquareAnim(t.ToString(), typeof(StairsDoor)) });
		foreach (SquareController.eUnlockItem t in Enum.GetValues(typeof(SquareController.eUnlockItem)))
			if (t != 0) gm.m_lSquareAnim.Add(new GameManager.SquareAnim { unlockItem = t, squareAnim = SquareAnim(t.ToString()) });
		foreach (SquareController.Decoration_Case t in Enum.GetValues(typeof(SquareController.Decoration_Case)))
			if (t != 0) gm.m_lSquareAnim.Add(new GameManager.SquareAnim { case_deco = t, squareAnim = SquareAnim(t.ToString()) });
	}

	static GameObject SquareAnim(string name, params Type[] components)
	{
		var g = Engine.CreatePrefab(name, typeof(RectTransform));
		foreach (var c in components) g.AddComponent(c);
		for (int i = 0; i < 4; i++) Obj("look" + i, g.transform, typeof(RectTransform));
		return g;
	}
}
