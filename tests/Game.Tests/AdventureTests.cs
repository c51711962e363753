using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The adventure's quests, their dialogs and clues, and the secret rooms.</summary>
public class AdventureTests : GameTest
{
	static int[,] Rooms { get { return SaveManager.AdventureSaveInfo.GetSaveLevelProgress(false); } }

	static QuestAnimations Quest { get { return MenuManager.UIPalaceController.dialogs.questAnims; } }

	/// <summary>The first open quest's button: quest 1's on a first launch.</summary>
	const string QuestOne = "tap m_adventureSimpleContent/QuestButton(Clone)/thisLevelPanel/buttonImage";

	/// <summary>Four quick taps over the board.</summary>
	static readonly string[] FourTaps = { "tap 540 1650", "tap 540 1650", "tap 540 1650", "tap 540 1650" };

	/// <summary>Opens quest 1 and reads its intro, keeping the story at its prompt; the tutorial's bubble that follows is closed.</summary>
	static void OpenQuestOne()
	{
		Run("tap AdventureButton", "wait 2", QuestOne, "wait 6", "tap skipButton", "wait 2", "tap keepStoryButton", "wait 2",
			"tap skipButton", "wait 3", "tap 20 20", "wait 1");
	}

	/// <summary>Room 1: the beetle, its text, then the stairs to room 2 and its intro.</summary>
	static void CrossRoomOne()
	{
		Run("tap \"Square 1x2\"", "wait 3", "tap skipButton", "wait 2", "tap \"Square 1x3\"", "wait 8",
			"tap skipButton", "wait 3");
	}

	[Fact]
	public void AQuestIsPlayedRoomByRoomWithItsMedalsRecordsGameOverAndRetry()
	{
		if (!OwnProcess()) return;
		OpenQuestOne();
		CrossRoomOne();
		Assert.Equal("lvl1_2", LevelManager.CurrentLevelFile);
		Assert.Equal(1, Rooms[0, 2]);
		// Room 2 allows one turn: a turn spent elsewhere than on the stairs loses it.
		Run("tap \"Square 2x1\"", "wait 2", "tap skipButton", "wait 5");
		Assert.True(Quest.gameOver.activeSelf);
		Run("tap restartButton", "wait 4", "tap \"Square 1x2\"", "wait 8");
		Assert.Equal(1, SaveManager.AdventureSaveInfo.GetProgress(false)[0]);
		Assert.True(SaveManager.AdventureSaveInfo.GetBeetleMedal(false)[0]);
		Assert.True(SaveManager.AdventureSaveInfo.GetTurnMedal(false)[0]);
		Assert.Equal(0, Rooms[0, 0]);
		// The chests' screen: the quest's heading and reward, no ad's line (no ad was seen).
		Run("wait 3");
		var chests = Commands.Screen();
		Assert.Contains("m_uiReward/m_rewardUpText: \"Quest 1\"", chests);
		Assert.Contains("m_uiReward/m_rewardText: \"Your reward: ", chests);
		Assert.DoesNotContain("m_rewardAdText", chests);
		Assert.DoesNotContain("##LOCALIZED TEXT NOT FOUND##", chests);
		Run("tap chest0", "wait 6");
		Assert.Equal("Main", SceneManager.GetActiveScene().name);
		// Back on the menu's adventure page, the quest's XP has flown to the profile button untouched,
		// and quest 2's button opens, then takes to its first room.
		Assert.True(MenuManager.UIMainController.m_adventureMenuPage.gameObject.activeSelf);
		Assert.False(MenuManager.UIMainController.xpAnims.Busy);
		Run("wait 2");
		Commands.Tap(Commands.ScreenPoint(MenuManager.UIMainController.m_adventureSimpleLevelsScripts[1].buttonImage.gameObject));
		Run("wait 2");
		Assert.Equal("lvl2_1", LevelManager.CurrentLevelFile);
		Run("quit");

		var records = File.ReadAllText(Path.Combine(DataDir, "records.txt"));
		Assert.Contains("S;1;1;2;lvl1_1", records);
		Assert.Contains("S;1;2;1;lvl1_2", records);
		// At the next start quest 1, done once, gives less XP, and it and quest 2 stay open.
		var menu = RunProgram("tap AdventureButton", "screen", "quit");
		Assert.Contains("m_adventureSimpleContent/QuestButton(Clone)/thisLeveltXp: \"+10\\nXP\"", menu);
		Assert.Contains("thisLevelPanel/thisLevelQuestNumber: \"Quest 2\"", menu);
		Assert.DoesNotContain("lockedQuestNumber: \"Quest 1\"", menu);
	}

	[Fact]
	public void AQuestLeftMidwayResumesInItsRoomUntilItIsRestarted()
	{
		if (!OwnProcess()) return;
		OpenQuestOne();
		CrossRoomOne();
		// Left by the options' button, which says it saves.
		Run("tap OptionsButton", "wait 1");
		Assert.Contains("Quit/m_quitLocalizedText: \"Save and quit\"", Commands.Screen());
		Run("tap Quit", "wait 4");
		Assert.Equal(1, Rooms[0, 0]);
		// Back on the adventure page: the quest's room gauge and its restart, answered No, then Yes.
		Run("wait 2", "tap restartButton", "frames 2", "tap m_noImage", "wait 1");
		Assert.Equal(1, Rooms[0, 0]);
		Run("tap restartButton", "frames 2", "tap m_yesImage", "wait 1");
		Assert.Equal(0, Rooms[0, 0]);
		Run(QuestOne, "wait 2");
		Assert.Equal("lvl1_1", LevelManager.CurrentLevelFile);
	}

	[Fact]
	public void TheLastQuestEndsWithTheEpilogue()
	{
		if (!OwnProcess()) return;
		Run("tap AdventureButton");
		MenuManager.UIMainController.m_adventureSimpleLevelsScripts[9].OnClickAdventureLevel();
		Run("wait 5");
		Assert.Contains("m_adventureOptimalTurn: \"1 turns for the medal\"", Commands.Screen());
		Run("tap 20 20", "wait 1", "tap \"Square 1x2\"", "wait 10");
		var text = Object.FindObjectOfType<EpilogueText>();
		Assert.Equal("The palace fell silent behind her.", text.text1.GetComponent<UnityEngine.UI.Text>().text);
		Assert.Equal("And the sand covered its last stair.", text.text2.GetComponent<UnityEngine.UI.Text>().text);
		Run("wait 6");
		Assert.Null(Object.FindObjectOfType<EpilogueManager>());
		Assert.True(Quest.closing.activeInHierarchy);
		Assert.Equal(1, SaveManager.AdventureSaveInfo.GetProgress(false)[9]);
	}

	[Fact]
	public void TheRoomsDialogsTutorialBubbleAndTargetShow()
	{
		if (!OwnProcess()) return;
		Run("tap AdventureButton", "wait 2", QuestOne, "wait 6");
		// Four quick taps skip the story only once its prompt has been answered.
		Run(FourTaps);
		Assert.Contains("bubble/bubbleText: \"So this is the palace.", Commands.Screen());
		Run("tap skipButton", "wait 2", "tap keepStoryButton", "wait 2");
		Assert.True(SaveManager.StatsSaveInfo.HasSeenDialogPrompt);
		Assert.Contains("bubble/bubbleText: \"The stairs lead further in.", Commands.Screen());
		Run("tap skipButton", "wait 3");
		var screen = Commands.Screen();
		Assert.DoesNotContain("The stairs lead further in.", screen);
		Assert.Contains("TutorialBubbles/bubble/bubbleText: \"Tap a lit square to move there.\"", screen);
		// The tutorial's target: only the square it marks can be moved on.
		Assert.NotNull(GameObject.Find("Square 1x2").transform.Find("moveTargetPrefab(Clone)"));
		Run("tap 20 20", "wait 1", "tap \"Square 2x1\"", "wait 2");
		Assert.Equal(0, GameManager.instance.PalaceController.NbMoves);
		Run("tap \"Square 1x2\"", "wait 3");
		Assert.Contains("bubble/bubbleText: \"A golden beetle!", Commands.Screen());
		Run(FourTaps);
		Run("wait 1");
		Assert.False(MenuManager.UIPalaceController.dialogs.DialogActive);
		Assert.DoesNotContain("A golden beetle!", Commands.Screen());
	}

	[Fact]
	public void WithoutTheStoryTheRoomOpensWithoutItsDialogs()
	{
		if (!OwnProcess()) return;
		Run("tap OptionsButton", "wait 1", "call UI_OptionPanel.ChangeDialogsButton",
			"tap AdventureButton", "wait 2", QuestOne, "wait 6");
		Assert.True(GameManager.IgnoreStory);
		Assert.False(MenuManager.UIPalaceController.dialogs.DialogActive);
		Run("tap 20 20", "wait 1", "tap \"Square 1x2\"", "wait 3");
		Assert.Equal(1, GameManager.instance.PalaceController.NbMoves);
		Assert.DoesNotContain("A golden beetle!", Commands.Screen());
	}

	[Fact]
	public void AClueUnlocksInTimeIsBoughtWithAnAdAndPlayedOnTheBoard()
	{
		if (!OwnProcess()) return;
		OpenQuestOne();
		var clues = MenuManager.UIPalaceController.cluePanel;
		Run("wait 100");
		Assert.False(clues.dialogGUI.buyButton.activeSelf);
		// Ready, the clue is offered once the clue button opens the dialog.
		Run("wait 20");
		Assert.DoesNotContain("buyButton", Commands.Screen());
		Run("tap clueButton", "wait 1");
		Assert.True(clues.dialogGUI.buyButton.activeInHierarchy);
		Run("tap buyButton", "wait 0.5");
		Assert.Equal(1, ClueSystemPlayerInterface.CluesAvailable);
		Assert.Equal(1, ClueSystemSaver.GetDataFor("lvl1_1"));
		// The recorded clue plays: a ghost of the player goes over the board, then goes.
		var display = clues.creator.cluePlayer.clueDisplay;
		Assert.Equal("ghostPrefab(Clone)", display.transform.GetChild(0).name);
		Run("wait 3");
		Assert.Equal(0, display.transform.childCount);
		// Seen again from its button.
		Run("tap clueButton", "wait 1", "tap seeButton", "wait 0.5");
		Assert.Equal("ghostPrefab(Clone)", display.transform.GetChild(0).name);
	}

	[Fact]
	public void ASecretRoomOpensAtItsLevelIsFinishedRetriedAndJumpedToItsEnd()
	{
		if (!OwnProcess()) return;
		// Locked, it shows no jump to its end.
		Run("tap SecretsButton", "tap SecretItem(Clone)/button", "wait 2");
		Assert.Equal("Main", SceneManager.GetActiveScene().name);
		Assert.DoesNotContain("jumpToEndButton", Commands.Screen());
		SaveManager.PlayerSaveInfo.playerLevel = 2;
		Run("call UI_SecretsItem.Update_Secret", "tap SecretItem(Clone)/button", "wait 4");
		Assert.Equal(GameManager.eGameMode.Secret, GameManager.GameMode);
		Run("tap skipButton", "wait 2", "tap \"Square 2x1\"", "wait 2", "tap m_restartLevelButton", "wait 4");
		Assert.Equal(0, GameManager.instance.PalaceController.NbMoves);
		Run("tap \"Square 1x2\"", "wait 5");
		Assert.Contains("bubble/bubbleText: \"The secret is mine.", Commands.Screen());
		Run("tap skipButton", "wait 4");
		Assert.True(SaveManager.PlayerSaveInfo.HasFinishedSecret(0));
		Run("tap chest0", "wait 6");
		Assert.True(MenuManager.UIMainController.m_SecretsMenu.gameObject.activeSelf);
		Run("tap jumpToEndButton", "wait 5");
		Assert.Equal(GameManager.eGameMode.Secret, GameManager.GameMode);
		Assert.True(MenuManager.UIPalaceController.dialogs.DialogActive);
	}
}
