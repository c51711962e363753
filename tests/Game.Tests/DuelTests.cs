using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using eType = SquareController.eType;

/// <summary>
/// Duels against the AI and on one device, binary duels, the turn timer and sudden
/// death, the end of a duel and emotes; then the rules they rest on. The palaces of the rules are
/// symmetric through their centre, so whoever starts, each side meets the same squares.
/// </summary>
public class DuelTests : GameTest
{
	static PalaceController Palace { get { return GameManager.instance.PalaceController; } }
	static PlayerController Current { get { return Palace.CurrentPlayer; } }

	/// <summary>
	/// A duel from the duel menu: the AI (easy, or medium) or the local tab, solo or binary, on a
	/// random empty room or on a palace of the save (its layout given: the player's own, or another
	/// player's among the favourites), chosen by the palace type slider.
	/// </summary>
	static void StartDuel(bool local, string layout = null, bool binary = false, string maker = null, bool medium = false)
	{
		if (layout != null) SaveManager.SaveLevel("test", "", 0, layout, false, maker, maker == null ? SaveManager.eLevelType.Draft : SaveManager.eLevelType.Certified, maker != null);
		// The local tab opens at level 3, binary duels at level 4.
		if (local || binary) Run("call SaveManager.ExperienceAdd 3000", "call LockedContent.Poll");
		if (MenuManager.UIMainController.m_mainMenuPage.gameObject.activeSelf) Run("tap DuelsButton", "wait 1");
		if (medium) Run("tap iaLevel");
		if (local) Run("tap duelLocal");
		if (binary) Run("tap modeSwitch");
		if (layout != null) Run("tap Choices/" + (maker == null ? "Created" : "Favorite"));
		Run("tap playButton", "wait 6");
	}

	/// <summary>A square of the board, counted from the current player's corner of a symmetric palace.</summary>
	static SquareController Rel(int row, int col)
	{
		bool first = Palace.CurrentPlayerIndex == 0;
		return Palace.Squares[first ? row : Palace.GridHeight - 1 - row, first ? col : Palace.GridLength - 1 - col];
	}

	static void Tap(Component c) { Commands.Tap(Commands.ScreenPoint(c.gameObject)); }

	/// <summary>Two quick taps on the board: just after a move they skip the attack, later they end the turn.</summary>
	static void DoubleTap()
	{
		Tap(Current.currentOccupiedSquare);
		Tap(Current.currentOccupiedSquare);
	}

	/// <summary>
	/// A slide from the current player, towards its corner's rows and columns, long enough for that
	/// strength. A slide exactly along the screen's x axis aims nowhere, so it leans a hair upwards.
	/// </summary>
	static void Slide(int rows, int cols, int strength)
	{
		int side = Palace.CurrentPlayerIndex == 0 ? 1 : -1;
		var from = Commands.ScreenPoint(Current.currentOccupiedSquare.gameObject);
		float step = InputManager.instance.m_distanceToIncreaseStrength * (rows != 0 && cols != 0 ? 1.4142f : 1f);
		var way = new Vector2(side * cols, -side * rows + 0.01f);
		Commands.Drag(from, from + way * ((strength + 0.5f) * step / way.magnitude));
		Run("wait 1");
	}

	/// <summary>The current player moves on that square, and the turn passes by a double tap.</summary>
	static void MoveAndEndTurn(SquareController s)
	{
		Tap(s);
		Run("wait 0.5");
		DoubleTap();
		Run("wait 1");
	}

	static bool Lit(SquareController s) { return s.m_movableOnImage.gameObject.activeSelf; }

	static bool Down(SquareController s) { return s.State == SquareController.eState.Down; }

	/// <summary>Frames until the local side may play or the duel is over, the AI's thread searching meanwhile.</summary>
	static void UntilLocalTurn()
	{
		for (int i = 0; i < 3600 && GameManager.IsPlayingPalace && !(Current.IsLocalPlayer && !GameManager.PalaceIsLocked); i++) {
			Engine.Frame();
			Thread.Sleep(1);
		}
		Run("wait 0.5");
	}

	// ---- A duel against the AI ----

	[Fact]
	public void TheMediumAIPlaysItsTurns()
	{
		if (!OwnProcess()) return;
		StartDuel(false, medium: true);
		Assert.False(GameManager.EasyModeAI);
		UntilLocalTurn();
		var ai = Palace.AllPlayers[1];
		for (int turn = 0; turn < 2; turn++) {
			var aiSquare = ai.currentOccupiedSquare;
			MoveAndEndTurn(Palace.Squares.Cast<SquareController>().First(Lit));
			Assert.False(Current.IsLocalPlayer);
			UntilLocalTurn();
			Assert.NotSame(aiSquare, ai.currentOccupiedSquare);
			Assert.True(Down(aiSquare));
		}
		Assert.Equal(new[] { false, false }, Palace.DeadPlayers);
	}

	/// <summary>
	/// An empty palace's starting squares are drawn for each duel, mirrored through its centre, where
	/// a vizir can stand: of ten AI duels in a row, not all start alike, the AI plays its first turn,
	/// and the duel left, the menu opens on the duel page.
	/// </summary>
	[Fact]
	public void EachDuelOnAnEmptyPalaceStartsOnSquaresDrawnForIt()
	{
		if (!OwnProcess()) return;
		// No square the draw can give (rows 1-4 and 7-10, columns 1-6) is a wall, a peak or a portal.
		foreach (var room in new[] { "empty_1", "empty_2" }) {
			var rows = Resources.Load<TextAsset>("Levels/Empty/" + room).text.Split('\n');
			foreach (var row in new[] { 1, 2, 3, 4, 7, 8, 9, 10 }) Assert.DoesNotMatch("[#po]", rows[row].Substring(1, 6));
		}
		var starts = new string[10];
		Run("tap DuelsButton", "wait 1");
		for (int duel = 0; duel < starts.Length; duel++) {
			Run("tap playButton", "wait 3");
			var squares = Palace.AllPlayers.Select(p => p.currentOccupiedSquare).ToArray();
			Assert.Equal(new[] { Palace.GridHeight - 1, Palace.GridLength - 1 }, new[] { squares[0].Height + squares[1].Height, squares[0].Length + squares[1].Length });
			starts[duel] = squares[0].ToStringLight() + squares[1].ToStringLight();
			Run("wait 3");
			UntilLocalTurn();
			MoveAndEndTurn(Palace.Squares.Cast<SquareController>().First(s => Lit(s) && s.Type == eType.Ground));
			UntilLocalTurn();
			Assert.NotSame(squares[1], Palace.AllPlayers[1].currentOccupiedSquare);
			Assert.Equal(new[] { false, false }, Palace.DeadPlayers);
			Run("tap OptionsButton", "wait 1", "tap Quit", "wait 6");
			Assert.True(MenuManager.UIMainController.m_duelMenuPage.gameObject.activeSelf);
		}
		Assert.NotEqual(1, starts.Distinct().Count());
	}

	/// <summary>
	/// Three AI duels on the "New" type, each played to its end: the game's two duel rooms, then,
	/// both played, a palace that the server holds certified.
	/// </summary>
	[Fact]
	public void ThreeNewDuelsEachStartOnAPalaceAndEnd()
	{
		if (!OwnProcess()) return;
		var played = new string[3];
		Run("tap DuelsButton", "wait 1", "tap Choices/New");
		for (int duel = 0; duel < played.Length; duel++) {
			Run("tap playButton", "wait 6");
			Assert.Equal(2, Palace.AllPlayers.Count(p => p.currentOccupiedSquare != null));
			played[duel] = PalaceController.CurrentLevelFile;
			for (UntilLocalTurn(); GameManager.IsPlayingPalace; UntilLocalTurn()) {
				var lit = Palace.Squares.Cast<SquareController>().FirstOrDefault(Lit);
				if (lit != null) MoveAndEndTurn(lit);
				else Run("wait 1");
			}
			Run("wait 5");
			if (MenuManager.InfoPanelIsActive()) Run("tap m_okButton");
			// A won duel's chest screen comes first.
			Run("hold continueAfterDuelEndButton 1", "wait 2");
			if (MenuManager.UIPalaceController != null && MenuManager.UIPalaceController.DuringChestScreen) Run("tap chest1");
			Run("wait 8");
			Assert.True(MenuManager.UIMainController.m_duelMenuPage.gameObject.activeSelf);
		}
		Assert.Equal(new[] { "cutoff", "default" }, played.Take(2).OrderBy(l => l));
		Assert.Contains(played[2], played.Take(2));
	}

	/// <summary>The AI's model of the ranges (AI.cs) against the game's: from an ankh no attack, on the first turn a move of 1, a handicapped AI on water no attack.</summary>
	[Fact]
	public void TheAIRangesAreTheGameRanges()
	{
		if (!OwnProcess()) return;
		System.Func<AI.Position> board = () => {
			var p = new AI.Position(5, 5, false) { playerTurn = 1 };
			for (int i = 0; i < 5; i++)
				for (int j = 0; j < 5; j++) p.squareTypes[i, j] = AIManager.GetAiType(eType.Ground);
			p.playerPosition[0] = new AI.Square(0, 0);
			p.playerPosition[1] = new AI.Square(2, 2);
			p.squareStates[0, 0] = p.squareStates[2, 2] = 2;
			p.squareTypes[2, 2] = AIManager.GetAiType(eType.Hill);
			return p;
		};
		// A search on the first turn of the game, by an AI with one attack less (the search ends
		// by emptying its position, so the rules are asked on another).
		AI.LaunchAiInMainThread(board(), 5, 5, 0, -1, true, false, null, false, false, true, false, false, new System.Collections.Generic.List<AI.DoorInfos>());
		AIManager.m_AiFinished = false;
		var position = board();
		var from = new AI.Square(2, 2);
		Assert.True(AI.IsSquareMovableOn(new AI.Square(2, 3), from, position, true));
		Assert.False(AI.IsSquareMovableOn(new AI.Square(2, 4), from, position, true));
		Assert.False(AI.IsSquareAttackableFrom(new AI.Square(2, 3), from, AIManager.GetAiType(eType.Ankh), true));
		Assert.False(AI.IsSquareAttackableFrom(new AI.Square(2, 3), from, AIManager.GetAiType(eType.Water), true));
		Assert.True(AI.IsSquareAttackableFrom(new AI.Square(2, 4), from, AIManager.GetAiType(eType.Hill), true));
	}

	// ---- A turn by touch ----

	const string Open = "........\n........\n........\n........\n........\n........\n........\n........\nspawnPlayer1|0,0\nspawnPlayer2|7,7";

	/// <summary>
	/// A tap on a lit square moves there; a slide aims and attacks, which ends the turn; a double
	/// tap just after a move skips the attack; the end turn button ends the turn.
	/// </summary>
	[Fact]
	public void AVizirMovesAimsAttacksSkipsAndEndsTurnsByTouch()
	{
		if (!OwnProcess()) return;
		StartDuel(true, Open);
		int first = Palace.CurrentPlayerIndex;
		Tap(Rel(1, 1));
		Run("wait 0.5");
		Assert.Same(Rel(1, 1), Current.currentOccupiedSquare);
		var target = Rel(3, 1);
		Slide(2, 0, 2);
		Assert.True(Down(target));
		Assert.NotEqual(first, Palace.CurrentPlayerIndex);

		Tap(Rel(1, 1));
		DoubleTap();
		Run("wait 1");
		Assert.Equal(first, Palace.CurrentPlayerIndex);
		Assert.Equal(3, Palace.Squares.Cast<SquareController>().Count(Down));

		Tap(Rel(1, 3));
		Run("wait 1", "tap m_endTurnButtonMatch", "wait 1");
		Assert.NotEqual(first, Palace.CurrentPlayerIndex);
		Assert.Equal(3, Palace.NbMoves);
	}

	/// <summary>
	/// The move range of the square under the vizir: 1 on the first turn of the game, 2 on ground,
	/// 3 on a hill, 1 on water, 4 on wings over a wall, 8 on a cart.
	/// </summary>
	[Fact]
	public void TheMoveRangeIsTheSquareUnderTheVizir()
	{
		if (!OwnProcess()) return;
		StartDuel(true, "h.......\n...w7...\n....#...\n........\n....8...\n........\n........\n...8....\n........\n...#....\n...7w...\n.......h\nspawnPlayer1|0,0\nspawnPlayer2|11,7");
		Assert.True(Lit(Rel(0, 1)));
		Assert.False(Lit(Rel(0, 2)));
		MoveAndEndTurn(Rel(1, 1));
		Assert.True(Lit(Rel(0, 3)));
		Assert.False(Lit(Rel(0, 4)));
		MoveAndEndTurn(Rel(1, 1));
		for (int turn = 0; turn < 2; turn++) {
			Assert.True(Lit(Rel(1, 3)));
			Assert.False(Lit(Rel(1, 4)));
			MoveAndEndTurn(Rel(1, 3));
		}
		for (int turn = 0; turn < 2; turn++) {
			Assert.True(Lit(Rel(1, 4)));
			Assert.False(Lit(Rel(1, 5)));
			MoveAndEndTurn(Rel(1, 4));
		}
		for (int turn = 0; turn < 2; turn++) {
			Assert.True(Lit(Rel(4, 4)) && Lit(Rel(5, 4)));
			Assert.False(Lit(Rel(6, 4)));
			MoveAndEndTurn(Rel(4, 4));
		}
		Assert.True(Lit(Rel(9, 4)));
	}

	/// <summary>
	/// A void starts fallen; no attack from an ankh; a cannon shoots 8 far once; a torch downs the
	/// line of 3 once; no move onto a peak; water attacks 1 far, a hill 3; a key can't be attacked;
	/// a portal takes the vizir to the other one and falls.
	/// </summary>
	[Fact]
	public void TheSquaresActAsTheirKind()
	{
		if (!OwnProcess()) return;
		StartDuel(true, "a.c.....\no....d..\n..t.....\nhwkp....\n....pkwh\n.....t..\n..d....o\n.....c.a\nspawnPlayer1|0,0\nspawnPlayer2|7,7");
		Assert.True(Down(Rel(1, 5)) && Down(Rel(6, 2)));
		for (int side = 0; side < 2; side++) {
			int down = Palace.Squares.Cast<SquareController>().Count(Down);
			Slide(0, 1, 2);
			Assert.Equal(down, Palace.Squares.Cast<SquareController>().Count(Down));
			Tap(Rel(0, 1));
			DoubleTap();
			Run("wait 1");
		}
		for (int side = 0; side < 2; side++) {
			SquareController cannon = Rel(0, 2), far = Rel(0, 7);
			Tap(cannon);
			Run("wait 0.5");
			Slide(0, 1, 5);
			Assert.True(Down(far));
			Assert.Equal(eType.UsedCannon, cannon.Type);
		}
		for (int side = 0; side < 2; side++) {
			SquareController torch = Rel(2, 2);
			var line = new[] { Rel(2, 3), Rel(2, 4), Rel(2, 5) };
			Tap(torch);
			Run("wait 0.5");
			Slide(0, 1, 1);
			Assert.True(line.All(Down));
			Assert.Equal(eType.UsedTorch, torch.Type);
		}
		for (int side = 0; side < 2; side++) {
			SquareController peak = Rel(3, 3), near = Rel(4, 1), beyond = Rel(5, 1);
			Tap(peak);
			Run("wait 0.5");
			Assert.NotSame(peak, Current.currentOccupiedSquare);
			Tap(Rel(3, 1));
			Run("wait 0.5");
			Slide(1, 0, 3);
			Assert.True(Down(near));
			Assert.False(Down(beyond));
		}
		for (int side = 0; side < 2; side++) {
			SquareController key = Rel(3, 2), far = Rel(0, 3);
			Tap(Rel(3, 0));
			Run("wait 0.5");
			Slide(0, 1, 2);
			Assert.False(Down(key));
			Slide(-1, 1, 3);
			Assert.True(Down(far));
		}
		SquareController portal = Rel(1, 0), other = Rel(6, 7);
		Tap(portal);
		Run("wait 2");
		Assert.Same(other, Current.currentOccupiedSquare);
		Assert.True(Down(portal));
	}

	/// <summary>
	/// A vizir that ends its turn without moving is asked first: answered No, the turn goes on;
	/// confirmed, it falls and its side loses.
	/// </summary>
	[Fact]
	public void AVizirThatDoesNotMoveFallsAndItsSideLoses()
	{
		if (!OwnProcess()) return;
		StartDuel(true, Open);
		int starter = Palace.CurrentPlayerIndex;
		DoubleTap();
		Run("wait 0.5");
		Assert.Contains("m_noImage/m_noText: \"No\"", Commands.Screen());
		Run("tap m_noImage", "wait 0.5");
		Assert.Equal(starter, Palace.CurrentPlayerIndex);
		Assert.DoesNotContain("m_choiceText", Commands.Screen());
		DoubleTap();
		Run("wait 0.5", "tap m_yesImage", "wait 2");
		Assert.True(Palace.DeadPlayers[starter]);
		Assert.False(GameManager.IsPlayingPalace);
		Assert.Equal(starter == 0 ? 1 : 0, SaveManager.StatsSaveInfo.localMatchesLost);
		Assert.Equal(starter == 0 ? 0 : 1, SaveManager.StatsSaveInfo.localMatchesWon);
	}

	/// <summary>Against the AI, a player who can't move any more falls when the turn ends, and the duel is lost.</summary>
	[Fact]
	public void AgainstTheAIATrappedPlayerLoses()
	{
		if (!OwnProcess()) return;
		StartDuel(false, ".x......\nxx......\n........\n........\n........\n........\nspawnPlayer1|0,0\nspawnPlayer2|5,7");
		UntilLocalTurn();
		Assert.DoesNotContain(Palace.Squares.Cast<SquareController>(), Lit);
		DoubleTap();
		Run("wait 2");
		Assert.True(Palace.DeadPlayers[0]);
		Assert.False(Palace.DeadPlayers[1]);
		Assert.Equal(1, SaveManager.StatsSaveInfo.easyAiMatchesLost);
	}

	// ---- Local and binary duels ----

	/// <summary>A binary duel on one device: a turn of 60 s, a tap on the partner hands it the turn, and the screen turns to the other side after the turn.</summary>
	[Fact]
	public void ALocalBinaryDuelSwitchesCharacterAndPassesTheDevice()
	{
		if (!OwnProcess()) return;
		StartDuel(true, binary: true);
		Assert.Equal(4, Palace.AllPlayers.Length);
		Assert.All(Palace.AllPlayers, p => Assert.True(p.IsLocalPlayer));
		Assert.InRange(int.Parse(MenuManager.UIPalaceController.m_countdownText.text.TrimEnd('s')), 31, 60);
		int first = Palace.CurrentPlayerIndex, partner = first ^ 1;
		bool spun = MenuManager.UIPalaceController.ScreenIsSpun;
		Tap(Palace.AllPlayers[partner].currentOccupiedSquare);
		Run("wait 1");
		Assert.Equal(partner, Palace.CurrentPlayerIndex);
		MoveAndEndTurn(Palace.Squares.Cast<SquareController>().First(Lit));
		Assert.Equal(first, Palace.CurrentPlayerIndex);
		MoveAndEndTurn(Palace.Squares.Cast<SquareController>().First(Lit));
		Assert.Equal(first / 2 == 0 ? 1 : 0, Current.Team);
		Assert.NotEqual(spun, MenuManager.UIPalaceController.ScreenIsSpun);
	}

	// ---- The turn timer and sudden death ----

	/// <summary>
	/// The timer ends a turn that runs out (the vizir that moved stays); on the default palace not
	/// played yet, the "New" type's, a wall cuts the players off, so the first move brings sudden
	/// death: a turn lasts 5 s, a vizir that lets it run out without moving falls, and the end
	/// panel explains sudden death.
	/// </summary>
	[Fact]
	public void TheTimerEndsTurnsAndSuddenDeathShortensThem()
	{
		if (!OwnProcess()) return;
		SaveManager.StatsSaveInfo.AddPalacePlayed("default");
		// The duel menu's palace type slider: its "New" type is chosen.
		Run("tap DuelsButton", "wait 1", "tap Choices/New");
		StartDuel(true);
		Assert.Equal("cutoff", PalaceController.CurrentLevelFile);
		int first = Palace.CurrentPlayerIndex;
		Tap(Palace.Squares.Cast<SquareController>().First(Lit));
		Run("wait 31");
		Assert.Equal(1 - first, Palace.CurrentPlayerIndex);
		Assert.False(Palace.DeadPlayers[first]);
		Assert.True(Palace.IsInSuddenDeath && MenuManager.UIPalaceController.suddenDeathFX.activeSelf);
		Assert.InRange(int.Parse(MenuManager.UIPalaceController.m_countdownText.text.TrimEnd('s')), 1, 5);
		Run("wait 8");
		Assert.True(Palace.DeadPlayers[1 - first]);
		Assert.False(GameManager.IsPlayingPalace);
		Assert.Contains("m_infoTitle: \"Sudden death\"", Commands.Screen());
	}

	// ---- The end of a duel ----

	/// <summary>
	/// A won duel against the medium AI on the cut-off room, a palace of the game's own: the results and the
	/// offer to make it a favourite, taken (it is then in the favourites list), the chest and its XP,
	/// then back to the main menu.
	/// </summary>
	[Fact]
	public void AWonDuelGivesResultsAChestAndXPThenTheMainMenu()
	{
		if (!OwnProcess()) return;
		SaveManager.StatsSaveInfo.AddPalacePlayed("default");
		Run("tap DuelsButton", "wait 1", "tap Choices/New");
		StartDuel(false, medium: true);
		Assert.Equal("cutoff", PalaceController.CurrentLevelFile);
		// Each side walks its own half, the player a square at a time through all of it; the AI,
		// trying its moves at random, runs out of moves first.
		foreach (var square in "0x1 0x2 0x3 0x4 0x5 0x6 1x7 1x6 1x5 1x4 1x3 1x2 2x1 1x0 2x0 3x0 3x1 2x2 2x3 2x4 2x5 2x6 2x7 3x7 4x7 4x6 3x6 3x5 4x5 4x4 3x4 3x3 4x3 4x2 3x2 4x1 4x0".Split(' ')) {
			UntilLocalTurn();
			if (!GameManager.IsPlayingPalace) break;
			var hl = square.Split('x');
			MoveAndEndTurn(Palace.Squares[int.Parse(hl[0]), int.Parse(hl[1])]);
		}
		Run("wait 5");
		Assert.True(Palace.DeadPlayers[1]);
		Assert.Equal(1, SaveManager.StatsSaveInfo.mediumAiMatchesWon);
		var screen = Commands.Screen();
		Assert.DoesNotContain("##LOCALIZED TEXT NOT FOUND##", screen);
		Assert.Contains("duelPanelEnd/winnerName: \"" + SaveManager.PlayerSaveInfo.pseudo + "\"", screen);
		Assert.Contains("duelPanelEnd/loserName: \"Palace AI\"", screen);
		// Sudden death's explanation comes with the results, the first time.
		if (MenuManager.InfoPanelIsActive()) Run("tap m_okButton");
		Run("tap favoriteButton", "wait 1");
		Assert.True(SaveManager.IsFavorite("cutoff"));
		// Its continue button is held: a tap doesn't continue.
		Run("tap continueAfterDuelEndButton", "wait 1");
		Assert.False(MenuManager.UIPalaceController.DuringChestScreen);
		Run("hold continueAfterDuelEndButton 1", "wait 2");
		// The chests are drawn in random bands; one off the screen's centre, where the info panel lies.
		Tap(MenuManager.UIPalaceController.chestTransforms.First(c => c.anchorMin.y != 1f / 3));
		Run("wait 1");
		// No ad was seen: the chest says nothing of one.
		var chest = Commands.Screen();
		Assert.Contains("xpText: \"", chest);
		Assert.DoesNotContain("adModifierText", chest);
		Assert.Contains("m_rewardUpText: \"Victory!\"", chest);
		Run("wait 5");
		Assert.InRange(SaveManager.PlayerSaveInfo.exp, 5, 10);
		Assert.Equal("Main", SceneManager.GetActiveScene().name);
		// Back on the duel page, whose XP bonus the balls rose from; the palaces' from the main page, with no XP bonus.
		Assert.True(MenuManager.UIMainController.m_duelMenuPage.gameObject.activeSelf);
		Assert.Contains("DuelMenuPage/xpBonus: \"+", Commands.Screen());
		Run("tap BackButton", "wait 1", "tap PalacesButton", "tap FavoritePalacesButton", "frames 3");
		Assert.Equal(new[] { "cutoff.bytes" }, MenuManager.UIMainController.m_pageCreation.palaisCreesContainer.GetComponentsInChildren<UI_CreatedPalace>().Select(e => e.Level.file));
		// Its entry shows its name and when the game certified it (its rooms are dated day first).
		var entry = Commands.Screen();
		Assert.DoesNotContain("\\nXP\"", entry);
		Assert.Contains("CreatedPalace(Clone)/Type: \"The Cut-off Room\"", entry);
		Assert.Matches("CreatedPalace\\(Clone\\)/m_dateText: \"Certified \\d+d \\d+h ago\"", entry);
	}

	// ---- Emotes ----

	/// <summary>
	/// An emote bought in the store, then played against the AI from the emote panel: the player's
	/// vizir plays it, it is counted, and the AI answers with one of its replies.
	/// </summary>
	[Fact]
	public void AnEmoteIsPlayedAndTheAIAnswers()
	{
		if (!OwnProcess()) return;
		SaveManager.PlayerSaveInfo.virtualMoney = 25;
		Run("tap StoreButton", "tap ShopRight", "tap 135 1660", "hold button_purchase 1", "tap BackButton", "wait 1", "tap BackButton", "wait 1");
		StartDuel(false);
		Run("tap emoteButton", "wait 1", "tap laugh", "wait 4");
		Assert.Equal(1, SaveManager.StatsSaveInfo.Emojis_Launched);
		Assert.True(Palace.AllPlayers[0].Animator.GetBool("0"));
		Assert.Contains(new[] { "5", "8", "0", "1" }, t => Palace.AllPlayers[1].Animator.GetBool(t));
	}
}
