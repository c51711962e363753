/*
 * Drives the running game through command scripts and taps to check player-made palaces end to
 * end: the created and favourite lists, choosing a duel palace, a certification in evaluation, the
 * quest editor's painting and file writing, and clue recording in a played room. Each test first
 * saves levels through SaveManager with Save. It then passes command strings to Run and taps
 * components at their screen points with Tap. Finally it reads state back from the managers, scene
 * objects, Backend or files under DataDir. Entries reads a list in its children's order, so
 * expected orders are display orders. Every test body runs only when OwnProcess() gives true.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static SaveManager.eLevelType;

/// <summary>Palaces made by players, their certification, the quest editor and clue recording.</summary>
public class PalacesTests : GameTest
{
	/// <summary>
	/// Saves the default duel room under the given file with that type, favourite flag, maker and
	/// date string. The tests expect newer dates to be listed first.
	/// </summary>
	static void Save(string file, SaveManager.eLevelType type, string date, bool favorite = false, string maker = null)
	{
		SaveManager.SaveLevel(file, "", 0, Resources.Load<TextAsset>("Levels/DuelRooms/default").text, false, maker, type, favorite, date);
	}

	/// <summary>
	/// Keeps only the children that carry a UI_CreatedPalace, in sibling order, so other children
	/// of the container don't shift the indices the tests use.
	/// </summary>
	static List<UI_CreatedPalace> Entries(Transform parent)
	{
		return parent.Cast<Transform>().Select(t => t.GetComponent<UI_CreatedPalace>()).Where(e => e != null).ToList();
	}

	static List<UI_CreatedPalace> ListEntries() { return Entries(MenuManager.UIMainController.m_pageCreation.palaisCreesContainer); }

	static void Tap(Component c) { Commands.Tap(Commands.ScreenPoint(c.gameObject)); }

	[Fact]
	public void ASavedPalaceIsListedWithItsThumbnailAndPlayedLocally()
	{
		if (!OwnProcess()) return;
		Save("draft", Draft, "2020:02:01:10:00:00");
		Save("mine", Certified, "2020:03:01:10:00:00");
		Run("tap PalacesButton", "tap CreatedPalacesButton", "frames 3");
		var entries = ListEntries();
		// "mine", dated in March, comes before "draft", dated in February: newest first.
		Assert.Equal(new[] { "mine", "draft" }, entries.Select(e => e.Level.file));
		// The default room has water on row 2, column 5, and ground on row 1, column 0.
		var thumbnail = entries[0].MyMiniPalace.skinImage.overrideSprite.texture;
		Assert.Equal(new[] { 128, 192 }, new[] { thumbnail.width, thumbnail.height });
		// Tiles are 16 pixels, so 128×192 is 8 columns by 12 rows, and +8 reaches a tile's centre.
		// Texture rows count from the bottom, so row 2 is pixel row 9 (y = 152) and row 1 is pixel
		// row 10 (y = 168), at x = 88 for column 5 and x = 8 for column 0. Only the red channels
		// are compared.
		Assert.NotEqual(thumbnail.GetPixels(5 * 16 + 8, 9 * 16 + 8, 1, 1)[0].r, thumbnail.GetPixels(8, 10 * 16 + 8, 1, 1)[0].r);

		Tap(entries[0].MyMiniPalace);
		Assert.Contains("CreatedPalacesPage/CreatedPalaceSelectedPage/m_title: \"Your palace\"", Commands.Screen());
		// The panel lies in the list's page: back on the palaces' page, it goes with the list.
		Run("tap BackButton", "wait 1");
		Assert.DoesNotContain("playLocalButton", Commands.Screen());
		Run("tap CreatedPalacesButton", "frames 3");
		Tap(ListEntries()[0].MyMiniPalace);
		// Play from the selected panel loads the Palace scene with that file and not against the
		// AI.
		Run("tap playLocalButton", "wait 2");
		Assert.Equal("Palace", SceneManager.GetActiveScene().name);
		Assert.Equal("mine", LevelManager.CurrentLevelFile);
		Assert.False(GameManager.VsAI);
	}

	[Fact]
	public void ADeletedDraftAndARemovedFavouriteLeaveTheListAndTheSaveAlike()
	{
		if (!OwnProcess()) return;
		Save("draft", Draft, "2020:02:01:10:00:00");
		Save("mine", Draft, "2020:03:01:10:00:00");
		Save("liked", Certified, "2020:04:01:10:00:00", true, "bob");
		var errors = new List<string>();
		// Log text naming UI_CreationController is gathered, and none may appear after both
		// deletions.
		Application.logMessageReceived += (text, stack, type) => { if (text.Contains("UI_CreationController")) errors.Add(text); };
		Run("tap PalacesButton", "tap CreatedPalacesButton", "frames 3");
		// Index 1 is the draft, as the final list of "mine" alone shows; the favourite made by
		// another player is not in this list.
		Tap(ListEntries()[1].m_deleteButton);
		Run("tap m_yesImage", "frames 1");
		var view = Commands.ScreenPoint(MenuManager.UIMainController.m_pageCreation.m_scrollRect.gameObject);
		Commands.Drag(view, view - new Vector2(0f, 200f));
		Assert.Equal(new[] { "mine" }, ListEntries().Select(e => e.Level.file));

		Run("tap BackButton", "tap FavoritePalacesButton", "frames 3");
		Tap(ListEntries()[0].MyMiniPalace);
		// Holding deleteButton for one second removes the selected favourite.
		Run("hold deleteButton 1", "frames 1");
		Assert.Empty(ListEntries());
		Assert.Empty(errors);

		// A new run of the program reads the saves back: its screen dumps show exactly one created
		// palace, of type Draft, so both deletions reached the saved data.
		var screen = RunProgram("tap PalacesButton", "tap CreatedPalacesButton", "frames 3", "screen", "tap BackButton", "tap FavoritePalacesButton", "frames 3", "screen", "quit");
		// The created list holds the draft left, the favourites list nothing.
		Assert.Single(screen.Split('\n'), l => l.EndsWith("Palaces/CreatedPalace(Clone)/MiniPalaceParent/MiniPalace(Clone) [button]"));
		Assert.Contains("Palaces/CreatedPalace(Clone)/Type: \"Draft\"", screen);
	}

	[Fact]
	public void APalaceIsChosenForADuelAmongTheFavourites()
	{
		if (!OwnProcess()) return;
		Save("first", Certified, "2020:02:01:10:00:00", true, "bob");
		Save("second", Certified, "2020:03:01:10:00:00", true, "alice");
		// The palace type slider offers the favourites; the preview of the palace chosen opens the chooser.
		Run("tap DuelsButton", "wait 1", "tap Choices/Favorite", "tap m_miniPalaceParent", "wait 1.2");
		var preview = MenuManager.UIMainController.duelMenuPanel.m_miniPalaceParent.GetComponentInChildren<UI_MiniPalace>();
		var choices = MenuManager.UIMainController.choosePalace.palacesToChooseParent.GetComponentsInChildren<UI_CreatedPalace>();
		// Favourites are listed newest first: "second" (March) before "first" (February).
		Assert.Equal(new[] { "second", "first" }, choices.Select(e => e.Level.file));
		// Whichever palace is not the current one is chosen, so the test holds whichever palace
		// the chooser had selected.
		var other = choices.First(e => e.Level.file != PalaceController.CurrentLevelFile);
		Tap(other.MyMiniPalace);
		Assert.Equal(other.Level.file, PalaceController.CurrentLevelFile);
		Assert.Equal(other.Level.file, preview.LevelFileName);
		Assert.False(MenuManager.UIMainController.choosePalace.IsOpen());
	}

	[Fact]
	public void APalaceInEvaluationShowsItsProgressAndItsCertificationIsCancelledToADraft()
	{
		if (!OwnProcess()) return;
		Save("mine", Evaluating, "2020:02:01:10:00:00");
		Save("other", Certified, "2020:03:01:10:00:00");
		NetworkManager.CheckMellarelConnectionAndMakeAction(null, true);
		Backend.SubmitPalace(NetworkManager.PlayerSaveId, "mine", "", System.DateTime.Now);
		// Four voters give the 40% that the next checks expect, both in the label and as a 0.4
		// fill.
		Backend.Levels["mine"].Voters = 4;
		// The created palaces page builds the palace in evaluation each time it opens.
		var page = MenuManager.UIMainController.m_pageCreation;
		Run("tap PalacesButton", "tap CreatedPalacesButton", "frames 3");
		var evaluating = Entries(page.m_evaluatingMiniPalaceParent).Single();
		Assert.Equal("4 evaluations (40%)", evaluating.m_totalMatches.Text.text);

		Tap(evaluating.MyMiniPalace);
		Assert.Equal(0.4f, MenuManager.UIMainController.m_progressionBar.fillAmount, 3);
		Assert.Contains("CreatedPalacesPage/m_certificationInProgressPanel/ProgressionText: \"40% evaluated\"", Commands.Screen());
		// Another palace selected, the one in evaluation is tapped again in its middle: the certification's cancel lies elsewhere.
		Tap(ListEntries()[0].MyMiniPalace);
		// The second tap keeps the evaluating palace selected with its type still Evaluating; only
		// a one-second hold on cancelCertificationButton cancels.
		Tap(evaluating.MyMiniPalace);
		Assert.Equal(new object[] { "mine", Evaluating }, new object[] { page.SelectedPalace.Level.file, SaveManager.GetLevelInfo("mine").type });
		Run("hold cancelCertificationButton 1", "frames 1");
		Assert.DoesNotContain("ProgressionText", Commands.Screen());
		Assert.Equal(Draft, SaveManager.GetLevelInfo("mine").type);
		// Cancelling also withdraws the submission from Backend and empties the evaluating slot.
		Assert.False(Backend.Levels.ContainsKey("mine"));
		Assert.Empty(Entries(page.m_evaluatingMiniPalaceParent));
	}

	[Fact]
	public void TheQuestEditorPaintsARoomSetsAVizirAndADialogWritesTheQuestBackAndReadsItAtItsNextStart()
	{
		if (!OwnProcess()) return;
		// The editor's own start.
		Engine.Reset();
		Scenes.Start(true);
		// Quest 2's room painted and the quest written first: quest 1, not edited, stays readable.
		Run("tap lvl2", "tap Room", "frames 2");
		var room = Object.FindObjectOfType<PalaceGenerator>();
		var palette = Object.FindObjectOfType<TileButtonInstantiator>().GetComponentsInChildren<TileButton>();
		Tap(palette.First(b => b.info.character == 'w'));
		Tap(room.GetTileAt(1, 1));
		// Quest 2 is written before quest 1 is opened; quest 1 still lists its two rooms, and its
		// first room keeps its 's' at (3,2).
		Run("wait 0.5", "call CurrentEditedQuest.SaveAllToFiles", "tap lvl1", "frames 2");
		var rooms = Object.FindObjectOfType<QuestViewBuilder>().buttonsParent.GetComponentsInChildren<TriButton>();
		Assert.Equal(2, rooms.Length);
		Tap(rooms[0].button1);
		Assert.Equal(new[] { 8, 12 }, new[] { room.Width, room.Height });
		Assert.Equal('s', room.GetTileAt(3, 2).CurrentTile.character);

		Tap(palette.First(b => b.info.character == 'w'));
		Tap(room.GetTileAt(1, 1));
		Run("wait 0.5");
		Assert.Equal('w', room.GetTileAt(1, 1).CurrentTile.character);
		// A drag paints the tiles that the finger enters after the one it went down on.
		Tap(palette.First(b => b.info.character == 'h'));
		Commands.Drag(Commands.ScreenPoint(room.GetTileAt(0, 4).gameObject), Commands.ScreenPoint(room.GetTileAt(7, 4).gameObject));
		// Tiles 1 to 7 of row 4 turn 'h', and tile 0, where the finger went down, is left alone.
		// The ?? 'x' reads an empty tile as 'x', so this string cannot tell an empty tile from an
		// 'x' one.
		Assert.Equal("xhhhhhhh", new string(Enumerable.Range(0, 8).Select(x => room.GetTileAt(x, 4).CurrentTile?.character ?? 'x').ToArray()));
		// A double click empties a tile.
		Tap(room.GetTileAt(2, 1));
		// Two taps on (2,1) before the wait empty it, and in the written row 1 below that tile
		// shows as 'x'.
		Tap(room.GetTileAt(2, 1));
		Run("wait 0.5");
		Assert.Null(room.GetTileAt(2, 1).CurrentTile);

		Run("tap Vizirs", "frames 1", "tap Slot0", "frames 1", "tap <Scory>", "frames 1");
		Tap(room.GetTileAt(2, 3));
		Run("wait 0.5");
		Assert.Equal((int)Vizirs.VIZIRS.SCORY, room.GetTileAt(2, 3).Vizir.index);

		Run("tap Dialogs", "frames 1");
		Tap(room.GetTileAt(4, 6));
		Run("wait 0.5", "type DialogEditorPanel/InputField \"Hello there\"");
		// The dialog set on tile (4,6) is exported as "6,4", row before column.
		Assert.Equal("slabText|6,4|[/center/left/0/0] Hello there\n", Object.FindObjectOfType<DialogEditorPanel>().ExportDialogs());

		// Another room opened, a room after the second, the second deleted, the quest written back.
		Tap(rooms[1].button1);
		var empty = Resources.Load<TextAsset>("Levels/Empty/empty_1").text;
		CurrentEditedQuest.AddRoomAt("UnlocalizedLevels/lvl1_2", empty, true);
		Run("call CurrentEditedQuest.DeleteRoomAt UnlocalizedLevels/lvl1_2", "call CurrentEditedQuest.SaveAllToFiles");
		var folder = Path.Combine(DataDir, "UnlocalizedLevels");
		Assert.Equal(new[] { "lvl1_1.bytes", "lvl1_2.bytes", "lvl2_1.bytes" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f, System.StringComparer.Ordinal));
		var first = File.ReadAllLines(Path.Combine(folder, "lvl1_1.bytes"));
		// The file holds the 12 rows first, row y on line y, then one command per line. The check
		// takes rows 1, 2 and 4, where tiles were painted or emptied, and every line from 12 on,
		// which carries the dialog and ends with fadein and questName.
		Assert.Equal(new[] { "xwx....x", "x..s...x", "xhhhhhhh", "spawnPlayer1|3,2", "slabText|6,4|[/center/left/0/0] Hello there", "fadein", "questName|MAINADVENTURE_LEVELNAME_1_SIMPLE" }, first.Skip(1).Take(2).Concat(first.Skip(4).Take(1)).Concat(first.Skip(12)));
		var second = File.ReadAllLines(Path.Combine(folder, "lvl1_2.bytes"));
		// The written lvl1_2 is the empty room's non-blank lines, trimmed, followed by fadeout.
		Assert.Equal(empty.Split('\n').Where(l => l.Trim() != "").Select(l => l.Trim()).Concat(new[] { "fadeout" }), second);

		// A second start of the editor reads back the quests it wrote: quest 1 without its deleted room, quest 2's room painted.
		Engine.Reset();
		// The second reset and start must read back the files written above.
		Scenes.Start(true);
		Run("tap lvl1", "frames 2");
		Tap(Object.FindObjectOfType<QuestViewBuilder>().buttonsParent.GetComponentsInChildren<TriButton>()[0].button1);
		room = Object.FindObjectOfType<PalaceGenerator>();
		Assert.Equal(new[] { 'w', 'h', 's' }, new[] { room.GetTileAt(1, 1).CurrentTile.character, room.GetTileAt(7, 4).CurrentTile.character, room.GetTileAt(3, 2).CurrentTile.character });
		Assert.Contains("slabText|6,4|[/center/left/0/0] Hello there", CurrentEditedQuest.AllRooms["UnlocalizedLevels/lvl1_1"]);
		Assert.Equal(second, CurrentEditedQuest.AllRooms["UnlocalizedLevels/lvl1_2"].Split('\n').Select(l => l.Trim()).Where(l => l != "").ToArray());
		Run("tap lvl2", "tap Room", "frames 2");
		Assert.Equal('w', room.GetTileAt(1, 1).CurrentTile.character);
	}

	[Fact]
	public void SavingAQuestReplacesItsOldRoomFilesAndWritesVariationsWithoutTheQuestCommands()
	{
		if (!OwnProcess()) return;
		Engine.Reset();
		Scenes.Start(true);
		// The quest saved before with a third room and its variations; the third room is deleted.
		var folder = Path.Combine(DataDir, "UnlocalizedLevels");
		// lvl1_1 and lvl1_2 are copied from the UnlocalizedLevels resources beside the test
		// binaries, then a stale third room and two variations are added, each holding just the
		// text "old".
		foreach (var room in new[] { "lvl1_1", "lvl1_2" }) File.Copy(Path.Combine(System.AppContext.BaseDirectory, "Resources", "UnlocalizedLevels", room + ".bytes"), Path.Combine(folder, room + ".bytes"));
		foreach (var old in new[] { "lvl1_3", "lvl1_3_a", "lvl1_3_b" }) File.WriteAllText(Path.Combine(folder, old + ".bytes"), "old");
		Run("tap lvl1", "call CurrentEditedQuest.DeleteRoomAt UnlocalizedLevels/lvl1_3", "call CurrentEditedQuest.CreateVariationsIfNeeded UnlocalizedLevels/lvl1_1", "call CurrentEditedQuest.SaveAllToFiles");
		// All three lvl1_3 files are gone after the save, and the variations written are lvl1_2_a
		// and lvl1_2_b.
		Assert.Equal(new[] { "lvl1_1.bytes", "lvl1_2.bytes", "lvl1_2_a.bytes", "lvl1_2_b.bytes" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f, System.StringComparer.Ordinal));
		Assert.Equal("fadeout", File.ReadAllLines(Path.Combine(folder, "lvl1_2.bytes")).Last());
		var variation = File.ReadAllLines(Path.Combine(folder, "lvl1_2_a.bytes"));
		Assert.Equal(new[] { "x.s....x", "variation" }, new[] { variation[2], variation.Last() });
		// The room ends with fadeout; its variation ends with "variation" and carries no fadeout.
		Assert.DoesNotContain("fadeout", variation);
	}

	[Fact]
	public void AClueIsRecordedWhileARoomIsPlayedItsBoundsAreSetAndItIsSavedAndPlayedBack()
	{
		if (!OwnProcess()) return;
		// The story is off, so that the room's dialogs don't hold the moves.
		Run("tap OptionsButton", "wait 1", "call UI_OptionPanel.ChangeDialogsButton", "tap OptionsButton", "wait 1",
			"tap AdventureButton", "wait 2", "tap m_adventureSimpleContent/QuestButton(Clone)/thisLevelPanel/buttonImage", "wait 6", "tap 20 20", "wait 1", "call ClueSystemPanel.OnClickCreation", "frames 1", "tap recButton", "wait 1");
		// The taps on squares [1,2] and [1,3], each followed by six seconds, end in lvl1_2. The
		// recording for lvl1_1 holds three ';'-separated events.
		Tap(GameManager.instance.PalaceController.Squares[1, 2]);
		Run("wait 6");
		Tap(GameManager.instance.PalaceController.Squares[1, 3]);
		Run("wait 6");
		Assert.Equal("lvl1_2", LevelManager.CurrentLevelFile);
		var recordings = MenuManager.UIPalaceController.cluePanel.creator.allRecordings;
		Assert.Equal("0,1,1,1;0,1,2,1;0,1,3,1", recordings.Get("lvl1_1"));
		// Six bounds, a start and an end for each of three clues: with events 0 to 2, every clue
		// first spans all of them.
		Assert.Equal(new[] { 0, 2, 0, 2, 0, 2 }, recordings.FindEntry("lvl1_1").clueBounds);

		// Back in the room, drags on the creator's sliders end the first clue at the second move and start the second clue at the third.
		Run("tap m_previousLevelButton", "wait 6", "call ClueSystemPanel.OnClickCreation", "frames 1");
		var creator = MenuManager.UIPalaceController.cluePanel.creator;
		var right = creator.cluePlayer.clueSetter.clueSetter1.sliderRight;
		var left = creator.cluePlayer.clueSetter.clueSetter2.sliderLeft;
		// The stub Slider sets its value from the finger's place over the handle's parent, clamped
		// to the ends. The bounds below expect the right handle at its slider's centre to end clue
		// one at 1, and the left handle 450 pixels right of centre to start clue two at 2.
		Commands.Drag(Commands.ScreenPoint(right.handleRect.gameObject), Commands.ScreenPoint(right.gameObject));
		Commands.Drag(Commands.ScreenPoint(left.handleRect.gameObject), Commands.ScreenPoint(left.gameObject) + new Vector2(450f, 0f));
		Run("call ClueSystemPanel.OnClickLeaveCreation");
		Assert.Equal(new[] { 0, 1, 2, 2, 0, 2 }, recordings.FindEntry("lvl1_1").clueBounds);

		// Played back from the first event, the event slider's handle taken to its left end.
		Run("call ClueSystemPanel.OnClickCreation", "frames 1");
		var events = creator.cluePlayer.slider;
		// A drag 450 pixels left of centre clamps the handle to the left end, value 0.
		Commands.Drag(Commands.ScreenPoint(events.handleRect.gameObject), Commands.ScreenPoint(events.gameObject) - new Vector2(450f, 0f));
		Assert.Equal(0f, events.value);
		Run("tap playButton", "wait 1.2");
		Assert.NotNull(Object.FindObjectOfType<ClueSystemGhost>());
		// After 1.2 seconds playback is at event 1, a ClueSystemGhost is in the scene and play is
		// disabled. After five more seconds it is at event 2, the ghost is gone and play is
		// enabled again.
		Assert.Equal(1f, creator.cluePlayer.slider.value);
		Assert.False(creator.playButton.interactable);
		Run("wait 5");
		Assert.Equal(2f, creator.cluePlayer.slider.value);
		Assert.True(creator.playButton.interactable);
		Assert.Null(Object.FindObjectOfType<ClueSystemGhost>());
	}
}
