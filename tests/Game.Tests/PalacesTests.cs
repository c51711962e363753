using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static SaveManager.eLevelType;

/// <summary>Jobs 27 to 30: palaces made by players, their certification, the quest editor and clue recording.</summary>
public class PalacesTests : GameTest
{
	static void Save(string file, SaveManager.eLevelType type, string date, bool favorite = false, string maker = null)
	{
		SaveManager.SaveLevel(file, "", 0, Resources.Load<TextAsset>("Levels/DuelRooms/default").text, false, maker, type, favorite, date);
	}

	static List<UI_CreatedPalace> Entries(Transform parent)
	{
		return parent.Cast<Transform>().Select(t => t.GetComponent<UI_CreatedPalace>()).Where(e => e != null).ToList();
	}

	static List<UI_CreatedPalace> ListEntries() { return Entries(MenuManager.UIMainController.m_pageCreation.palaisCreesContainer); }

	static void Tap(Component c) { Commands.Tap(Commands.ScreenPoint(c.gameObject)); }

	[Fact]
	public void ASavedPalaceIsListedWithItsThumbnailAndPlayedAgainstTheAI() { PlayAPalaceOfTheList(false); }

	[Fact]
	public void ASavedPalaceIsListedWithItsThumbnailAndPlayedLocally() { PlayAPalaceOfTheList(true); }

	void PlayAPalaceOfTheList(bool local, [System.Runtime.CompilerServices.CallerMemberName] string test = null)
	{
		if (!OwnProcess(test)) return;
		Save("draft", Draft, "2020:02:01:10:00:00");
		Save("mine", Certified, "2020:03:01:10:00:00");
		Run("call UI_MainController.OnClickCreatedPalacesPage", "frames 3");
		var entries = ListEntries();
		Assert.Equal(new[] { "mine", "draft" }, entries.Select(e => e.Level.file));
		// The default room has water on row 2, column 5, and ground on row 1, column 0.
		var thumbnail = entries[0].MyMiniPalace.skinImage.overrideSprite.texture;
		Assert.Equal(new[] { 128, 192 }, new[] { thumbnail.width, thumbnail.height });
		Assert.NotEqual(thumbnail.GetPixels(5 * 16 + 8, 9 * 16 + 8, 1, 1)[0].r, thumbnail.GetPixels(8, 10 * 16 + 8, 1, 1)[0].r);

		Tap(entries[0].MyMiniPalace);
		Assert.Contains("CreatedPalaceSelectedPage/m_title: \"Your palace\"", Commands.Screen());
		Run("call UI_PF_CreatedPalace." + (local ? "OnClickStartLocal" : "OnClickStartVsAI"), "wait 2");
		Assert.Equal("Palace", SceneManager.GetActiveScene().name);
		Assert.Equal("mine", LevelManager.CurrentLevelFile);
		Assert.Equal(!local, GameManager.VsAI);
	}

	[Fact]
	public void ADeletedDraftAndARemovedFavouriteLeaveTheListAndTheSaveAlike()
	{
		if (!OwnProcess()) return;
		Save("draft", Draft, "2020:02:01:10:00:00");
		Save("mine", Draft, "2020:03:01:10:00:00");
		Save("liked", Certified, "2020:04:01:10:00:00", true, "bob");
		var errors = new List<string>();
		Application.logMessageReceived += (text, stack, type) => { if (text.Contains("UI_CreationController")) errors.Add(text); };
		Run("call UI_MainController.OnClickCreatedPalacesPage", "frames 3");
		Tap(ListEntries()[1].m_deleteButton);
		Run("call UI_InfoPanelController.OnClickChoiceYes", "frames 1");
		var view = Commands.ScreenPoint(MenuManager.UIMainController.m_pageCreation.m_scrollRect.gameObject);
		Commands.Drag(view, view - new Vector2(0f, 200f));
		Assert.Equal(new[] { "mine" }, ListEntries().Select(e => e.Level.file));

		Run("call UI_MainController.OnClickFavoritePalacesPage", "frames 3");
		Tap(ListEntries()[0].MyMiniPalace);
		var panel = MenuManager.UIMainController.m_PFcreatedPalace;
		Run("call UI_PF_CreatedPalace.WaitingToRemovePalaisCreated true");
		Input.SetTouches(new Touch { position = Commands.ScreenPoint(panel.deletePalaceProgression.gameObject), phase = TouchPhase.Stationary });
		Run("wait 1");
		Input.SetTouches();
		Run("frames 1");
		Assert.Empty(ListEntries());
		Assert.Empty(errors);

		var screen = RunProgram("call UI_MainController.OnClickCreatedPalacesPage", "frames 3", "screen", "call UI_MainController.OnClickFavoritePalacesPage", "frames 3", "screen", "quit");
		Assert.Single(screen.Split('\n'), l => l.EndsWith("/Type: \"Draft\""));
		Assert.DoesNotContain("/Type: \"bob\"", screen);
	}

	[Fact]
	public void APalaceIsChosenForADuelAmongTheFavourites()
	{
		if (!OwnProcess()) return;
		Save("first", Certified, "2020:02:01:10:00:00", true, "bob");
		Save("second", Certified, "2020:03:01:10:00:00", true, "alice");
		var duels = MenuManager.UIMainController.duelMenuPanel;
		// The duel menu's clip shows the palace type slider.
		duels.m_sliderParent.GetChild(0).gameObject.SetActive(true);
		Run("frames 2");
		duels.m_sliderParent.GetComponentsInChildren<UI_SliderChoice>().First(c => c.m_toCast == (int)GameManager.eTypeLevel.Favorite).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		var preview = duels.m_miniPalaceParent.GetComponentInChildren<UI_MiniPalace>();
		preview.m_button.onClick.Invoke();
		Run("wait 1.2");
		var choices = MenuManager.UIMainController.choosePalace.palacesToChooseParent.GetComponentsInChildren<UI_CreatedPalace>();
		Assert.Equal(new[] { "second", "first" }, choices.Select(e => e.Level.file));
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
		NetworkManager.CheckMellarelConnectionAndMakeAction(null, true);
		Backend.SubmitPalace(NetworkManager.PlayerSaveId, "mine", "", System.DateTime.Now);
		Backend.Levels["mine"].Voters = 4;
		// The created palaces page builds the palace in evaluation each time it opens.
		var page = MenuManager.UIMainController.m_pageCreation;
		page.gameObject.SetActive(false);
		page.gameObject.SetActive(true);
		Run("frames 3");
		var evaluating = Entries(page.m_evaluatingMiniPalaceParent).Single();
		Assert.Equal("4 evaluations (40%)", evaluating.m_totalMatches.Text.text);

		Tap(evaluating.MyMiniPalace);
		Assert.Equal(0.4f, MenuManager.UIMainController.m_progressionBar.fillAmount, 3);
		Assert.Equal("40% evaluated", MenuManager.UIMainController.m_progessionText.text);
		Run("call UI_MainController.CancelCertification", "frames 1");
		Assert.Equal(Draft, SaveManager.GetLevelInfo("mine").type);
		Assert.False(Backend.Levels.ContainsKey("mine"));
		Assert.Empty(Entries(page.m_evaluatingMiniPalaceParent));
	}
}
