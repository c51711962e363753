/*
 * Drives the built game through text commands given to Run, such as tap, wait, call and type, and
 * then checks live objects and the text tree that Commands.Screen returns. Each test returns at
 * once unless OwnProcess holds. Several tests end their session with quit and then call
 * RunProgram, whose returned screen text shows what was kept from the session before.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The start, the options, the languages and the profile's pseudo.</summary>
public class StartTests : GameTest
{
	[Fact]
	public void TheStartLoadsANewSaveAndShowsTheMainMenu()
	{
		if (!OwnProcess()) return;
		Assert.True(SaveManager.FirstLoadIsDone);
		Assert.Null(Object.FindObjectOfType<MainLoader>());
		Assert.False(MenuManager.UIMainController.m_loadingPanel.gameObject.activeSelf);
		// A fresh save starts with the default pseudo, before anything is typed into the profile.
		Assert.Equal(SaveManager.DefaultPseudo, SaveManager.PlayerSaveInfo.pseudo);
		// The main page alone, its buttons leading to the pages.
		var screen = Commands.Screen();
		Assert.Contains("MainPage/Buttons/DuelsButton [button]", screen);
		Assert.Contains("ProfilButton/levelText: \"Lvl 1\"", screen);
		// Catches any key on the main page that had no localized text.
		Assert.DoesNotContain("##LOCALIZED TEXT NOT FOUND##", screen);
		Assert.DoesNotContain("DuelMenuPage/", screen);
		// Tapping the duels button swaps the main page for the duel page.
		Run("tap DuelsButton");
		Assert.Contains("DuelMenuPage/iaLevel: \"Easy\"", Commands.Screen());
		Assert.False(MenuManager.UIMainController.m_mainMenuPage.gameObject.activeSelf);
	}

	[Fact]
	public void OptionsAndLanguageHoldAfterQuittingFromTheMenu()
	{
		if (!OwnProcess()) return;
		// Opened at level 1, then at level 2, the options show the story's toggle.
		Run("tap OptionsButton", "wait 1", "tap OptionsButton", "wait 1", "call SaveManager.ExperienceAdd 100", "wait 3", "tap OptionsButton", "wait 1", "tap Sounds", "tap Music", "tap Voices", "tap Story",
			"call LocalizationManager.SwitchLanguage french", "tap OptionsButton", "wait 1", "tap DuelsButton");
		// The Sounds tap above turned sounds off, and that was before the switch to French.
		Assert.False(SoundManager.useSounds);
		// The French switch reaches the duel page, which now shows Facile.
		Assert.Contains("iaLevel: \"Facile\"", Commands.Screen());
		// The options' quit leads from the duel page to the main page and shuts them; there it asks, and No keeps the game.
		var options = MenuManager.UIMainController.optionMenuPanel;
		Run("tap OptionsButton", "wait 1", "tap Quit", "wait 1");
		Assert.True(MenuManager.UIMainController.m_mainMenuPage.gameObject.activeSelf);
		Assert.False(options.activeSelf);
		// From the main page the same quit only opens the yes/no prompt.
		Run("tap OptionsButton", "wait 1", "tap Quit", "wait 1");
		Assert.Contains("m_yesImage/m_yesText: \"Oui\"", Commands.Screen());
		Assert.False(options.activeSelf);
		Run("tap m_noImage", "wait 1");
		Assert.False(Engine.QuitRequested);
		// Yes on the prompt is what raises Engine.QuitRequested.
		Run("tap OptionsButton", "wait 1", "tap Quit", "frames 2", "tap m_yesImage", "wait 1");
		Assert.True(Engine.QuitRequested);

		// All four toggles were tapped off in the first session, and the new session still shows
		// them off, in French.
		var screen = RunProgram("tap OptionsButton", "wait 1", "screen", "quit");
		Assert.Contains("m_soundsText: \"Sons<color=#00000000>.</color>: coupés\"", screen);
		Assert.Contains("m_musicText: \"Musique<color=#00000000>.</color>: coupée\"", screen);
		Assert.Contains("m_voiceText: \"Voix<color=#00000000>.</color>: coupées\"", screen);
		Assert.Contains("m_dialogsText: \"Histoire<color=#00000000>.</color>: coupée\"", screen);
	}

	[Fact]
	public void ANewPseudoIsKeptWithinTheRules()
	{
		if (!OwnProcess()) return;
		Run("tap ProfilButton", "type m_pseudoInputField Bob");
		Assert.Equal("Bob", SaveManager.PlayerSaveInfo.pseudo);
		Run("type m_pseudoInputField ThisNameIsFarTooLong");
		// A long pseudo is cut to its first 15 characters, so ThisNameIsFarTooLong becomes
		// ThisNameIsFarTo.
		Assert.Equal("ThisNameIsFarTo", SaveManager.PlayerSaveInfo.pseudo);
		Run("type m_pseudoInputField TheMellarelFan");
		// This name is refused, so the pseudo stays as it was.
		Assert.Equal("ThisNameIsFarTo", SaveManager.PlayerSaveInfo.pseudo);
		Run("type m_pseudoInputField \"\"");
		// An empty pseudo falls back to SaveManager.DefaultPseudo.
		Assert.Equal(SaveManager.DefaultPseudo, SaveManager.PlayerSaveInfo.pseudo);
		Run("type m_pseudoInputField Bob", "quit");

		Assert.Contains("m_pseudoInputField: \"Bob\"", RunProgram("tap ProfilButton", "screen", "quit"));
	}

	/// <summary>The profile: level, stats (the time played kept after a restart) and quote.</summary>
	[Fact]
	public void TheProfileShowsLevelStatsAndTheEquippedQuote()
	{
		if (!OwnProcess()) return;
		Run("tap ProfilButton", "wait 2");
		var screen = Commands.Screen();
		Assert.Contains("ProfilePage/m_playerLevelProfilMenu: \"Level 1\"", screen);
		Assert.Contains("ProfilePage/Stats: \"Time played: 0s\\nLocal duels: 0", screen);
		var bubble = MenuManager.UIMainController.m_profilPage.GetComponentInChildren<ProfileBubble>();
		// The bubble's localization key must match the id of the active quote.
		Assert.Equal(StoreManager.ActiveQuote.Id, bubble.GetComponent<LocalizedText>().m_key);
		// After 61 seconds of play, the restarted profile shows at least one minute.
		Run("wait 61", "quit");

		Assert.Contains("ProfilePage/Stats: \"Time played: 1m ", RunProgram("tap ProfilButton", "wait 2", "screen", "quit"));
	}
}
