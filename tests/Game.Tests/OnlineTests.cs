using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Online duels against a second client typed for (the host's "peer"), ranked play, reconnection, the level upload test.</summary>
public class OnlineTests : GameTest
{
	/// <summary>What the other player's client sends on joining: pseudo, skins, badges, medals, quote, elo, rank, binary, answer.</summary>
	const string BobInfo = "peer rpc RpcPlayerInfo Bob 2,1,0,0,3,1,0,0 false false 0 0 DEVISE_1 1000 0 false false";

	static string[] Received { get { return Commands.Peer.Received.ToArray(); } }

	/// <summary>The server's clock says Thursday noon of this week, whatever the machine's says.</summary>
	static OnlineTests()
	{
		var now = DateTime.UtcNow;
		Backend.ClockOffset = now.Date.AddDays(3.5 - ((int)now.DayOfWeek + 6) % 7) - now;
	}

	/// <summary>The player is at level 5 (friend and ranked tabs open) and its duel menu shows the tab.</summary>
	static void OpenDuelTab(string tab)
	{
		Run("call SaveManager.ExperienceAdd 3000", "call LockedContent.Poll", "tap DuelsButton", "tap " + tab, "wait 1");
	}

	/// <summary>From the friend tab, the lobby of ROOM1 with Bob in it, both allowed to be ready.</summary>
	static UI_NecroLobby LobbyWithBob()
	{
		Run("type roomName ROOM1", "tap playButton", "wait 3",
			"peer join ROOM1 Bob", BobInfo, "peer rpc RpcRequestInfoToInitNecroLobby", "wait 2", "peer rpc RpcAuthorizeToggleReady", "frames 2");
		return MenuManager.UIMainController.m_necroLobby;
	}

	[Fact]
	public void AFriendDuelByRoomNameGoesFromTheLobbyToTheBoard()
	{
		if (!OwnProcess()) return;
		OpenDuelTab("duelOnline");
		var lobby = LobbyWithBob();
		Assert.True(lobby.gameObject.activeInHierarchy);
		Assert.Equal("Bob", lobby.m_opponentName.text);
		Assert.True(lobby.m_readyImageButton.GetComponent<UnityEngine.UI.Button>().interactable);
		Assert.Contains("rpc 2 RpcPlayerInfo \"Vizir\" 0,1,0,0,1,1,0,0 False False 0 0 \"DEVISE_0\" 1000 0 False True", Received);

		// The mode (by its arrow) and the palace type go each way, and so do chat messages (typed on the
		// phone's keyboard that the chat button opens).
		Run("tap ModeLeft", "tap NecroLobby/SliderParent/TypeSlider(Clone)/Choices/New", "tap ChatButton", "type keyboard \"Hello Bob\"");
		Assert.Equal(new[] { "rpc 2 RpcBinaryChange True", "rpc 2 RpcTypeLevelChange 3", "rpc 2 RpcChatMessage \"Vizir\" \"Hello Bob\"" }, Received.Where(r => r.Contains("Change ") || r.Contains("Chat")));
		Run("peer rpc RpcBinaryChange false", "peer rpc RpcTypeLevelChange 0", "peer rpc RpcChatMessage Bob \"Hi there\"", "wait 1");
		Assert.False(GameManager.BinaryMode);
		Assert.Contains("m_duelModeAnimator/Simple: \"Simple\"", Commands.Screen());
		Assert.Equal(GameManager.eTypeLevel.Empty, GameManager.TypeLevel);
		var chat = Commands.Screen();
		Assert.Contains("m_message: \"<b>Vizir</b> : Hello Bob\"", chat);
		Assert.Contains("m_message: \"<b>Bob</b> : Hi there\"", chat);

		// Both ready: the master (the game, first in the room) starts with its level and starting player.
		Run("tap m_readyImageButton", "peer rpc RpcToggleReady true", "wait 6");
		var start = Received.Single(r => r.Contains("RpcStartGame"));
		Assert.StartsWith("rpc 2 RpcStartGame \"" + PalaceController.CurrentLevelFile + "\"", start);
		Assert.Contains("instantiate PalaceController 1001 12 8 False", Received);
		Assert.True(GameManager.Online);
		var palace = GameManager.instance.PalaceController;
		var words = start.Split(' ');
		Assert.Equal(words[words.Length - 2] == "1" ? 0 : 1, palace.GetPalaceState().CurrentTeam);
		AssertTurnNamed(palace);

		// The vizirs start on the squares the master sent; Bob (team 0) and the game (team 1, by touch)
		// each move a square sideways and attack 2 squares ahead, in turn.
		var spawns = Squares(palace.GetPalaceState());
		Assert.Equal(Squares(words[5].Split(',').Select(int.Parse).ToArray(), words[6].Split(',').Select(int.Parse).ToArray()), spawns);
		var moved = PlayBothTurns();
		Assert.Contains("rpc 1 RpcMoveOnClients " + spawns[1].Replace(",", " ") + " " + moved[1].Replace(",", " ") + " 1", Received);
		Assert.Contains("rpc 1 RpcRequestAttack " + (Ahead(spawns, 1) < 0 ? "Top" : "Bottom") + " 2 1", Received);
		var state = palace.GetPalaceState();
		Assert.Equal(moved, Squares(state));
		Assert.Subset(Squares(state.CurrentDownCasesHeight, state.CurrentDownCasesLength).ToHashSet(), spawns.Concat(moved.Select((m, i) => Offset(m, Ahead(spawns, i), 0))).ToHashSet());

		// The game gives up from the options, asked first: Bob is told.
		Run("tap OptionsButton", "wait 1", "tap Quit", "frames 2");
		var question = Commands.Screen();
		Assert.Contains("m_choiceTitle: \"Give up?\"", question);
		Assert.Contains("m_choiceText: \"Your friend wins the duel if you leave now.\"", question);
		Run("tap m_yesImage", "wait 3");
		Assert.Contains("rpc 1 RpcAbandon", Received);
	}

	/// <summary>The turn's name panel names whose turn it is: the game's (team 1, as the master made it) or Bob's.</summary>
	static void AssertTurnNamed(PalaceController palace)
	{
		Assert.Contains("playerNamePanel/playerNameText: \"" + (palace.GetPalaceState().CurrentTeam == 1 ? "Vizir" : "Bob") + "\"", Commands.Screen());
	}

	static string[] Squares(int[] heights, int[] lengths) { return heights.Select((h, i) => h + "," + lengths[i]).ToArray(); }

	static string[] Squares(PalaceController.PalaceState s) { return Squares(s.CurrentPlayersPositionsHeight, s.CurrentPlayersPositionsLength); }

	static string Offset(string square, int height, int length)
	{
		var hl = square.Split(',').Select(int.Parse).ToArray();
		return (hl[0] + height) + "," + (hl[1] + length);
	}

	static SquareController At(string square)
	{
		return UnityEngine.Object.FindObjectsOfType<SquareController>().FirstOrDefault(s => s.Height + "," + s.Length == square);
	}

	static Vector2 Square(string square) { return Commands.ScreenPoint(At(square).gameObject); }

	/// <summary>The ground square beside this one, towards the middle column if it can, with a square to attack that many rows ahead.</summary>
	static string Beside(string square, int ahead)
	{
		int towards = int.Parse(square.Split(',')[1]) < 4 ? 1 : -1;
		return new[] { towards, -towards }.Select(d => Offset(square, 0, d)).First(s => At(s) != null && At(s).Type == SquareController.eType.Ground
			&& !new[] { SquareController.eType.Empty, SquareController.eType.Wall, SquareController.eType.Ankh }.Contains(At(Offset(s, ahead, 0)).Type));
	}

	/// <summary>The rows from a team's vizir to the square it attacks 2 squares towards the other's: down from the upper one, up from the lower.</summary>
	static int Ahead(string[] squares, int team) { return int.Parse(squares[team].Split(',')[0]) < int.Parse(squares[1 - team].Split(',')[0]) ? 2 : -2; }

	/// <summary>
	/// Whoever starts, on either empty palace and either side: Bob moves a square sideways onto ground and attacks 2 squares
	/// towards the game; the game does the same by a tap and a slide 2 squares towards Bob. Returns where they stand.
	/// </summary>
	static string[] PlayBothTurns()
	{
		var state = GameManager.instance.PalaceController.GetPalaceState();
		var from = Squares(state);
		var to = from.Select((square, team) => Beside(square, Ahead(from, team))).ToArray();
		for (int turn = 0; turn < 2; turn++) {
			if ((state.CurrentTeam == 0) == (turn == 0)) {
				Run("peer rpc 1 RpcMoveOnClients " + from[0].Replace(",", " ") + " " + to[0].Replace(",", " ") + " 0", "wait 2", "peer rpc 1 RpcRequestAttack " + (Ahead(from, 0) > 0 ? "Bottom" : "Top") + " 2 0", "wait 3");
			} else {
				Commands.Tap(Square(to[1]));
				Run("wait 2");
				Commands.Drag(Square(to[1]), Square(Offset(to[1], Ahead(from, 1), 0)));
				Run("wait 3");
			}
		}
		return to;
	}

	[Fact]
	public void APlayerBackInARunningDuelGetsItsStateBack()
	{
		if (!OwnProcess()) return;
		OpenDuelTab("duelOnline");
		LobbyWithBob();
		Run("tap m_readyImageButton", "peer rpc RpcToggleReady true", "wait 6");
		PlayBothTurns();
		var palace = GameManager.instance.PalaceController;
		var before = palace.GetPalaceState();

		// Bob loses his connection, comes back and asks: the game sends him the board.
		Run("peer leave lost", "peer join ROOM1", "peer rpc RpcRequestPalaceState", "frames 2");
		var state = Received.Last(r => r.Contains("RpcSetPalaceState"));
		Assert.StartsWith("rpc 1 RpcSetPalaceState " + before.CurrentTeam + " 0 False,False False,False False,False", state);

		// The game loses its own: its board goes, it rejoins the room, gets a new board and asks Bob,
		// who answers with the board as he has it.
		Run("call PhotonNetwork.Disconnect", "wait 2");
		Assert.True(palace == null && NetworkManager.IAmRequestingPalaceState && PhotonNetwork.inRoom && !PhotonNetwork.isMasterClient);
		Assert.Equal("rpc 2 RpcRequestPalaceState", Received.Last());
		palace = GameManager.instance.PalaceController;
		Assert.NotEqual(Squares(before), Squares(palace.GetPalaceState()));
		// Until the state comes, a tap beside the game's vizir on this board sends nothing.
		int sent = Received.Length;
		Commands.Tap(Square("1,2"));
		Run("wait 1");
		Assert.Equal(sent, Received.Length);
		Run("peer " + state, "wait 2");
		AssertTurnNamed(palace);
		var after = palace.GetPalaceState();
		Assert.False(NetworkManager.IAmRequestingPalaceState);
		Assert.Equal(Squares(before), Squares(after));
		Assert.Equal(Squares(before), palace.AllPlayers.Select(p => p.currentOccupiedSquare.Height + "," + p.currentOccupiedSquare.Length));
		Assert.Equal(Squares(before.CurrentDownCasesHeight, before.CurrentDownCasesLength), Squares(after.CurrentDownCasesHeight, after.CurrentDownCasesLength));
		Assert.Equal(new[] { before.CurrentTeam, before.NbMoves }, new[] { after.CurrentTeam, after.NbMoves });
	}

	[Fact]
	public void AnEmptyRoomNameJoinsNothingAndAnOpponentLeavingTheLobbyIsToldOf()
	{
		if (!OwnProcess()) return;
		OpenDuelTab("duelOnline");
		Run("type roomName \"\"", "tap playButton", "wait 1");
		Assert.Contains("m_infoText: \"Type the name of a palace to meet your friend.\"", Commands.Screen());
		Assert.False(PhotonNetwork.inRoom);

		var lobby = LobbyWithBob();
		Run("peer leave", "frames 2");
		Assert.Equal("Waiting...", lobby.m_opponentName.text);
		Assert.False(lobby.m_readyImageButton.GetComponent<UnityEngine.UI.Button>().interactable);
		Assert.Contains("m_message: \"Bob left the palace\"", Commands.Screen());

		// The lobby's quit leaves the room, back to the duel menu.
		Run("tap QuitButton", "wait 2");
		Assert.False(PhotonNetwork.inRoom);
		Assert.True(MenuManager.UIMainController.m_duelMenuPage.gameObject.activeSelf && !lobby.gameObject.activeSelf);

		// In a room that Bob holds, the game asks for his lobby's settings and takes his mode.
		Run("peer join ROOM2 Bob", "type roomName ROOM2", "tap playButton", "wait 3", "peer rpc RpcInitNecroLobby true 0", "wait 1");
		Assert.Contains("rpc 2 RpcRequestInfoToInitNecroLobby", Received);
		Assert.True(GameManager.BinaryMode);
		Assert.Contains("m_duelModeAnimator/Binary: \"Binary\"", Commands.Screen());
	}

	[Fact]
	public void AGameThatCannotGetBackToTheServerLeavesTheDuelAndSaysSo()
	{
		if (!OwnProcess()) return;
		OpenDuelTab("duelOnline");
		LobbyWithBob();
		Run("tap m_readyImageButton", "peer rpc RpcToggleReady true", "wait 6");
		Backend.Reachable = false;
		Run("call PhotonNetwork.Disconnect", "wait 6");
		Assert.Equal("Main", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.False(PhotonNetwork.inRoom || GameManager.Online);
		Assert.Contains("m_infoText: \"The connection to your opponent was lost.\"", Commands.Screen());
	}

	[Fact]
	public void ARankedSearchIsCancelledAndAWonDuelUploadsItsResult()
	{
		if (!OwnProcess()) return;
		// A past tournament's winner and a player of the running one, on the server.
		Backend.Accounts["A1"] = new Backend.Account { Id = "A1", Pseudo = "Anna", Won = new[] { 3, 0 }, Elo = new[] { 1100, 1000 } };
		Backend.EndTournament();
		Backend.Accounts["B1"] = new Backend.Account { Id = "B1", Pseudo = "Bea", Won = new[] { 1, 0 }, Elo = new[] { 1050, 1000 } };
		OpenDuelTab("duelRanked");
		// The tournament ends next Monday at 00:00, by the server's clock.
		var clock = MenuManager.UIMainController.duelMenuPanel.tournamentCountdown;
		for (var t = DateTime.UtcNow; !clock.text.Contains("3d 11h 59m") && DateTime.UtcNow - t < TimeSpan.FromSeconds(3); ) Run("frames 1");
		Assert.Contains("3d 11h 59m", clock.text);
		var ranks = MenuManager.UIMainController.duelMenuPanel.rankPanel;
		Run("tap playButton", "frames 1");
		Assert.Equal("Bea", ranks.simpleRanksElements[0].playerName.text);
		Assert.Equal("1050", ranks.simpleRanksElements[0].playerElo.text);
		Assert.Equal("Anna", ranks.waitPanel.bestPlayerName.text);
		Assert.Equal("Tournament " + Backend.Tournament, ranks.waitPanel.title.text);
		Assert.True(NetworkManager.IsSeakingRanked && PhotonNetwork.inRoom);

		Run("tap cancelButton", "frames 1");
		Assert.False(NetworkManager.IsSeakingRanked || PhotonNetwork.inRoom);
		Assert.False(ranks.waitPanel.gameObject.activeSelf);

		// The next search waits in a new room, where Bob comes; the game, master, starts; Bob gives up.
		Run("tap playButton", "frames 1", "peer join RANKED_2 Bob", BobInfo, "wait 8", "peer rpc 1 RpcAbandon", "wait 8");
		Assert.Equal(1016, NetworkManager.MyElo[true]);
		Assert.Equal(new[] { 1016, 984 }, new[] { Backend.Accounts["P1"].Elo[0], Backend.Accounts[Commands.Peer.UserId].Elo[0] });
		Assert.Contains("duelPanelEnd/winnerElo: \"1016★\"", Commands.Screen());

		// The week ends on the server: Bea first, twenty players after her, then the player (22nd solo; 21st
		// in binary, by a lost duel there). Back in the menu, its two bronze medals show one after the other,
		// their button taking their amethyst and closing them.
		for (int i = 0; i < 20; i++)
			Backend.Accounts["Z" + i] = new Backend.Account { Id = "Z" + i, Pseudo = "Zed", Won = new[] { 1, 1 }, Elo = new[] { 1040, 1040 } };
		Backend.Accounts["P1"].Lost[1] = 1;
		Backend.EndTournament();
		Run("hold continueAfterDuelEndButton 1", "wait 3", "tap chest1", "wait 8");
		int amethysts = SaveManager.PlayerSaveInfo.virtualMoney;
		foreach (var medal in new[] { "Solo 22", "Duo 21" }) {
			var screen = Commands.Screen();
			Assert.Contains("EndTournamentPanel/m_title: \"" + medal.Split(' ')[0] + " tournament", screen);
			Assert.Contains("EndTournamentPanel/m_rank: \"Rank " + medal.Split(' ')[1] + "\"", screen);
			Assert.Contains("EndTournamentPanel/m_ankh: \"Bronze ankh\"", screen);
			Run("tap takeRewardButton", "wait 3");
		}
		Assert.Equal(amethysts + 2, SaveManager.PlayerSaveInfo.virtualMoney);
		Assert.False(MenuManager.UIMainController.m_endTournamentPanel.gameObject.activeInHierarchy);

		// The pantheon shows on its own panel of the successes page, the third, by its arrow: not on the
		// duel page, where the duel led back, nor on the main page.
		Assert.DoesNotContain("Pantheon", Commands.Screen());
		Run("tap BackButton", "wait 1");
		Assert.DoesNotContain("Pantheon", Commands.Screen());
		Run("tap SuccessesButton", "wait 1", "tap SuccessesRight", "wait 1");
		Assert.DoesNotContain("Pantheon", Commands.Screen());
		Run("tap SuccessesRight", "wait 1");
		var pantheon = Commands.Screen();
		Assert.Contains("SuccessMedalsPage/Pantheon/PantheonEntry(Clone)/Entry/SoloWinner: \"Bea\"", pantheon);
		Assert.Contains("SuccessMedalsPage/Pantheon/PantheonEntry(Clone)/Entry/SoloWinner: \"Anna\"", pantheon);
		Assert.DoesNotContain("Container_Success", pantheon);
	}

	/// <summary>
	/// Three ranked duels that Bob gives up: the game's two duel rooms, then a palace that the server
	/// holds certified; the week's end then gives the player the first place's medal.
	/// </summary>
	[Fact]
	public void ThreeRankedDuelsOnPalacesThenAPlatinumMedal()
	{
		if (!OwnProcess()) return;
		OpenDuelTab("duelRanked");
		var played = new string[3];
		for (int duel = 0; duel < played.Length; duel++) {
			// Bob seeks nowhere, so the server keeps the game waiting in its first room.
			Run("tap playButton", "frames 1", "peer join RANKED_1 Bob", BobInfo, "wait 8");
			played[duel] = PalaceController.CurrentLevelFile;
			Assert.StartsWith("rpc 2 RpcStartGame \"" + played[duel] + "\"", Received.Where(r => r.Contains("RpcStartGame")).ElementAt(duel));
			Assert.Equal(2, GameManager.instance.PalaceController.AllPlayers.Count(p => p.currentOccupiedSquare != null));
			Run("peer rpc 1 RpcAbandon", "wait 8", "peer leave");
			// After the third, the week ends on the server, the player first in solo.
			if (duel == 2) Backend.EndTournament();
			Run("hold continueAfterDuelEndButton 1", "wait 3", "tap chest1", "wait 8");
		}
		Assert.Equal(new[] { "cutoff", "default" }, played.Take(2).OrderBy(l => l));
		Assert.Contains(played[2], played.Take(2));
		// The first place's medal says what it wins, in each language.
		var screen = Commands.Screen();
		Assert.Contains("EndTournamentPanel/m_ankh: \"Platinum ankh\"", screen);
		Assert.Contains("EndTournamentPanel/m_top1Reward: \"Your name in the pantheon\"", screen);
		Assert.DoesNotContain("##LOCALIZED TEXT NOT FOUND##", screen);
		Run("call LocalizationManager.SwitchLanguage french", "frames 1");
		Assert.Contains("EndTournamentPanel/m_top1Reward: \"Votre nom au panthéon\"", Commands.Screen());
	}

	[Fact]
	public void TheLevelUploadTestPostsARoomAndReadsItBack()
	{
		if (!OwnProcess()) return;
		// Its GUI button, the first in the top left corner.
		Run("add LevelUploader", "frames 1", "tap 40 1905", "wait 16");
		var level = Backend.Levels.Values.Single(l => !l.Certified);
		Assert.Equal("test", level.Maker);
		Assert.Equal(Resources.Load<TextAsset>("Levels/Aventure/lvl1_2").text, level.Content);
	}
}
