using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Buying and equipping, the bank, ads, XP and level-ups, the daily gifts,
/// successes and medals, badges and easter eggs, notifications and the bug report.
/// </summary>
public class StoreTests : GameTest
{
	static UI_MainController Main { get { return MenuManager.UIMainController; } }
	static SaveManager.PlayerInfo Player { get { return SaveManager.PlayerSaveInfo; } }
	static string Message { get { return UnityEngine.Object.FindObjectOfType<UI_InfoPanelController>().m_infoText.m_key; } }

	SaveManager.PlayerInfo Saved
	{
		get { return JsonUtility.FromJson<SaveManager.PlayerInfo>(File.ReadAllText(Path.Combine(DataDir, "Save", "player.json"))); }
		set { File.WriteAllText(Path.Combine(DataDir, "Save", "player.json"), JsonUtility.ToJson(value)); }
	}

	static void Tap(Component c) { Commands.Tap(Commands.ScreenPoint(c.gameObject)); }

	static Image Gauge { get { return (Image)typeof(UI_ProfilButton).GetField("xpFill", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Main.profilButton); } }

	/// <summary>The shop's vizirs: a vizir's row opens its panel, where the hold on the buy button buys it.</summary>
	static void BuyVizir(int number)
	{
		Run("tap \"Vizir_Prefab, Vizir " + number + "/largeButton/largeButtonImage\"", "frames 1", "hold purchaseButton 1", "wait 1");
	}

	static T Find<T>(Func<T, bool> which) where T : Component { return UnityEngine.Object.FindObjectsOfType<T>().First(which); }

	static Success SpentSuccess { get { return Success_Manager.instance.success_active_list.First(s => s.successEnum == eSuccess.AmethystsSpent); } }

	[Fact]
	public void OrbEmoteQuoteVizirAndAccessoryAreBoughtEquippedAndKept()
	{
		if (!OwnProcess()) return;
		Player.virtualMoney = 200;
		// Orb 5's row: a tap on the buy button buys nothing, a hold buys the orb (30), and the finger
		// lifted from the button, now in Equip, equips it.
		Run("tap StoreButton");
		Tap(Main.display_orbe.gOrbs_prefab[4].button);
		Run("tap button_purchase");
		Assert.Equal(200, Player.virtualMoney);
		Run("hold button_purchase 1");
		Assert.Equal(4, Player.iOrbEquiped);
		// Orb 1, owned: a tap at the screen's centre on the next page equips nothing, a tap on the button equips it.
		Tap(Main.display_orbe.gOrbs_prefab[0].button);
		Run("tap ShopRight", "tap 540 960");
		Assert.Equal(4, Player.iOrbEquiped);
		Run("tap ShopLeft", "tap button_purchase", "tap ShopRight");
		Assert.Equal(0, Player.iOrbEquiped);
		// An emote (25) and a random quote (5), each held.
		Tap(Main.display_emojis.gEmojis_prefab[6].button);
		Run("hold button_purchase 1", "tap ShopRight", "hold button_purchase 1", "frames 2");
		// The random quote (5) is equipped by a tap on its row.
		var row = Find<Devise_Prefab>(d => d.devise.Article_Owned && d.devise.Number != 0);
		int quote = row.devise.Number;
		Tap(row.equipButton_Button);
		// Vizir 8 (50) bought in its panel and made the main one by its row; its second accessory (20).
		Run("tap ShopRight");
		BuyVizir(9);
		Run("tap \"Vizir_Prefab, Vizir 9/dualButtons/setMain\"", "tap accessoriesParent/accessory1", "hold purchaseButton 1");
		Assert.Equal(200 - 30 - 25 - 5 - 50 - 20, Player.virtualMoney);

		Run("quit");
		var screen = RunProgram("tap StoreButton", "screen", "quit");
		Assert.Contains("ShopPage/Money_Bank: \"70\"", screen);
		Assert.Contains("title_orbe_selected: \"Orb 1\"", screen);
		var saved = Saved;
		Assert.Equal(new[] { "ORB_4", "EMOJI_6", "DEVISE_" + quote, "VIZIR_8" }, saved.allItems.Skip(4));
		Assert.Equal(new[] { 0, quote, 8, 2 }, new[] { saved.iOrbEquiped, saved.iQuoteEquiped, saved.equipedSkin, saved.GetEquippedItem(8, true) });
		Assert.Equal(new[] { 1 + 6 * 8 }, saved.Accessories_Vizir);
	}

	[Fact]
	public void WithoutEnoughAmethystsNothingIsBought()
	{
		if (!OwnProcess()) return;
		Player.virtualMoney = 4;
		Run("tap StoreButton");
		Tap(Main.display_orbe.gOrbs_prefab[4].button);
		Run("hold button_purchase 1", "frames 1");
		Assert.Equal("ERROR_NOT_ENOUGH_MONEY", Message);
		Run("tap m_okButton", "tap ShopRight", "tap ShopRight", "hold button_purchase 1", "frames 1", "tap m_okButton", "tap ShopRight");
		BuyVizir(9);
		Assert.Equal(4, Player.virtualMoney);
		Assert.Equal(new[] { "VIZIR_0", "VIZIR_1", "ORB_0", "DEVISE_0" }, Player.allItems);
		Assert.Equal("ERROR_NOT_ENOUGH_MONEY", Message);
	}

	[Fact]
	public void BuyingAmethystsOrNoAdsGoesToTheStoreWhichAnswersUnpaid()
	{
		if (!OwnProcess()) return;
		// The first pack, chosen at the start, then the no-ads card (the second row's second), each held.
		Run("tap ProfilButton", "tap ProfileRight");
		foreach (var card in new[] { "135 1660", "405 1460" }) {
			Run("tap " + card, "hold button_purchase 1", "frames 1");
			Assert.Equal("ERROR_SERVOR", Message);
			Run("tap m_okButton");
		}
		// Nor can the start reach what grants a bank article.
		Run("call IAPManager.OnBuyingConsumable Amethysts4 4", "call IAPManager.OnBuyingConsumable NoAds 5", "call ItemSaveWrapper.UnlockItem Bank 0", "call Bank_Article.On_click_purchase", "wait 5");
		Assert.Equal(0, Player.virtualMoney);
		Assert.False(Player.BoughtFirewallAmethyst);
	}

	[Fact]
	public void APaidPackAndAGiftedPackStreamTheirAmethystsIntoTheBank()
	{
		if (!OwnProcess()) return;
		// Only a test's own call pays: the pack of 150.
		Run("tap ProfilButton", "tap ProfileRight");
		UnityEngine.Purchasing.BillingStandIn.SetPaid("Amethysts1");
		Find<Bank_Article>(b => b.ID == 1).On_click_purchase();
		// A pack given by a badge is claimed without the store.
		ItemSaveWrapper.UnlockItem(ItemSaveWrapper.eTypeItem.Bank, 0);
		Find<Bank_Article>(b => b.ID == 0).On_click_purchase();
		// The balls fly at the game's speed, in the camera's world units, from each card to the bank's counter.
		Run("wait 5");
		Assert.Equal(200, Player.virtualMoney);
		Assert.Equal(200, Main.iapBank.Money);
		Assert.Empty(Player.allItemsUnlocked);
	}

	[Fact]
	public void AnAdWatchedForXPGivesItAndUsesOneOfTheHour()
	{
		if (!OwnProcess()) return;
		Assert.Equal(3, Player.nbAdsAutorised);
		Run("tap ProfilButton", "tap m_adButton", "wait 2");
		Assert.Equal(15, Player.exp);
		// Its balls have reached the profile button's gauge.
		Assert.Equal(0.82f * 15 / 100 + 0.09f, Gauge.fillAmount, 3);
		Assert.Equal(2, Player.nbAdsAutorised);
		Assert.False(Main.xpAnims.Busy);
		// While its balls fly, the screen is blocked: a second tap half a second later spends no ad.
		Run("tap m_adButton", "wait 0.5", "tap m_adButton", "wait 4");
		Assert.Equal(30, Player.exp);
		Assert.Equal(1, Player.nbAdsAutorised);
		// Once the hour's three are spent, the profile's ad button is hidden.
		Run("tap m_adButton", "wait 4");
		Assert.Equal(45, Player.exp);
		Assert.DoesNotContain("m_adButton", Commands.Screen());
	}

	[Fact]
	public void TheAdsAllowanceRunsOutAndOneComesBackEachHour()
	{
		if (!OwnProcess()) return;
		Player.nbAdsAutorised = 0;
		Run("frames 1");
		Assert.False(Main.Ad_Profile.activeSelf);
		Player.profileAdTimestamp -= 3600;
		Run("frames 2");
		Assert.Equal(1, Player.nbAdsAutorised);
		Assert.True(Main.Ad_Profile.activeSelf);
	}

	[Fact]
	public void TheAdOfferedAtADuelsEndIsWatchedAndTheChestsGiveDoubleXP()
	{
		if (!OwnProcess()) return;
		// Past level 2, ten minutes after the last ad, a duel won against the medium AI.
		SaveManager.ExperienceAdd(220);
		Player.endgameAdTimer = 700;
		Run("tap DuelsButton", "wait 1");
		SaveManager.SaveLevel("test", "", 0, "........\n........\n........\n........\n......xx\n......x.\nspawnPlayer1|1,1\nspawnPlayer2|5,7", maker: "bob", type: SaveManager.eLevelType.Certified);
		GameManager.TypeLevel = GameManager.eTypeLevel.Created;
		PalaceController.CurrentLevelFile = "test";
		Run("tap iaLevel", "tap playButton", "wait 6");
		var palace = GameManager.instance.PalaceController;
		for (int i = 0; i < 3600 && GameManager.IsPlayingPalace && !(palace.CurrentPlayer.IsLocalPlayer && !GameManager.PalaceIsLocked); i++) {
			Engine.Frame();
			Thread.Sleep(1);
		}
		Run("wait 0.5");
		if (GameManager.IsPlayingPalace) {
			Commands.Tap(Commands.ScreenPoint(palace.Squares.Cast<SquareController>().First(s => s.m_movableOnImage.gameObject.activeSelf).gameObject));
			Run("wait 0.5");
			for (int i = 0; i < 2; i++) Commands.Tap(Commands.ScreenPoint(palace.CurrentPlayer.currentOccupiedSquare.gameObject));
		}
		Run("wait 6", "hold continueAfterDuelEndButton 1", "wait 2");
		Assert.True(MenuManager.UIPalaceController.m_adPanel.contentPanel.activeSelf);
		int xp = MenuManager.GrantedXP;
		Run("tap seeAdYes", "wait 2");
		Assert.Equal(2 * xp, MenuManager.GrantedXP);
		// The sudden death's explanation, if the AI brought it, is closed first.
		if (MenuManager.InfoPanelIsActive()) Run("tap m_okButton");
		Run("tap chest1", "wait 1");
		Assert.Contains("chest1/xpModifiers/adModifierText: \"XP doubled by the ad\"", Commands.Screen());
	}

	[Fact]
	public void ALevelUpShowsItsUnlocksGivesItsAmethystsAndOpensLockedContent()
	{
		if (!OwnProcess()) return;
		Player.exp = 90;
		Run("tap ProfilButton", "tap m_adButton", "wait 4");
		var levelUp = Main.xpAnims.levelUp.GetComponent<LevelUpAnim>();
		Assert.Equal(new[] { 2, 5 }, new[] { Player.playerLevel, Player.exp });
		Assert.Equal(0.82f * 5 / 120 + 0.09f, Gauge.fillAmount, 3);
		Assert.True(levelUp.gameObject.activeSelf);
		Assert.Contains("LevelUp/levelText: \"Level 2\"", Commands.Screen());
		Assert.Equal(new[] { "LEVELUP_UNLOCK_ORB", "LEVELUP_UNLOCK_SECRET", "LEVELUP_UNLOCK_MODE_AI", "LEVELUP_REWARD_AMETHYSTS" },
			levelUp.unlockedParent.GetComponentsInChildren<UnlockableItem>().Select(i => i.text.m_key));
		// Each tap reveals the next item; the last shows the confirm button.
		for (int i = 0; i < 4; i++) Run("tap LevelUp", "wait 1");
		Run("tap LevelUp/confirmButton", "wait 3");
		Assert.False(levelUp.gameObject.activeSelf);
		Assert.Equal("10", Main.Money_Bank.text);
		// The profile page's level and its bar read the save, without a restart.
		var profile = Commands.Screen();
		Assert.Contains("m_playerLevelProfilMenu: \"Level 2\"", profile);
		Assert.Contains("m_playerLevelInBar: \"5 / 120 XP\"", profile);

		Assert.False(LockedContent.instance.duelLocal.GetComponent<Button>().interactable);
		SaveManager.ExperienceAdd(120);
		SceneManager.LoadScene(Scenes.Main);
		Run("wait 2");
		Assert.True(LockedContent.instance.duelLocal.GetComponent<Button>().interactable);
	}

	[Fact]
	public void TheDailyGiftMovesOnTheNextDayIsTakenAndResetsAfterAMissedDay()
	{
		if (!OwnProcess()) return;
		Func<int, string> daysAgo = days => {
			var d = NetworkManager.Now.Value.AddDays(-days);
			return d.Year + ":" + d.Month + ":" + d.Day + ":" + d.Hour + ":" + d.Minute + ":" + d.Second;
		};
		var player = Saved;
		player.lastLaunch = daysAgo(1);
		Saved = player;
		RunProgram("wait 1", "quit");
		Assert.Equal(new[] { 1, 0 }, new[] { Saved.loyaltyPending, Saved.loyaltyUnlocked });

		// The gift is taken once: its button goes with it.
		RunProgram("tap LoyaltyButton", "wait 1", "tap getRewardButton", "wait 5", "tap getRewardButton", "wait 5", "tap closeButton", "quit");
		Assert.Equal(new[] { 1, 1, 50 }, new[] { Saved.loyaltyPending, Saved.loyaltyUnlocked, Saved.exp });

		// The missed day shows on the button; the gifts start again when the panel opens.
		player = Saved;
		player.lastLaunch = daysAgo(3);
		Saved = player;
		Assert.Contains("LoyaltyButton/giftMarker: \"Lost!\"", RunProgram("wait 1", "screen", "tap LoyaltyButton", "wait 3", "quit"));
		Assert.Equal(new[] { 0, 0 }, new[] { Saved.loyaltyPending, Saved.loyaltyUnlocked });
	}

	[Fact]
	public void ASuccessReachesItsStepShowsAndItsXPIsTakenAndTheMedalsShow()
	{
		if (!OwnProcess()) return;
		// The first launch counts what a restart counts: the two vizirs given once, the default quote not at all.
		var successes = Success_Manager.instance.success_active_list;
		Assert.Equal(new[] { 2f, 0f }, new[] { eSuccess.NonHiddenVizirsUnlocked, eSuccess.DevisesUnlocked }.Select(e => successes.First(s => s.successEnum == e).iActual_total));
		Player.virtualMoney = 100;
		// The vizirs' list dragged to its end: vizir 20 (100), its story told in its panel.
		Run("tap StoreButton", "tap ShopRight", "tap ShopRight", "tap ShopRight", "drag 540 300 540 1800", "drag 540 300 540 1800");
		BuyVizir(20);
		var screen = Commands.Screen();
		Assert.Contains("VizirPanel/storyText: \"Vizir 20's story\"", screen);
		Assert.DoesNotContain("##LOCALIZED TEXT NOT FOUND##", screen);
		Assert.True(VizirManager.IsOwned(19));
		Run("wait 0.1");
		Assert.Equal(100, SpentSuccess.iActual_total);
		Assert.True(Main.successNotification.IsShowing);
		// Back to the main page, the successes' page: a row not reached gives nothing, the Spender's its XP.
		Run("tap BackButton", "wait 1", "tap BackButton", "wait 1", "tap SuccessesButton");
		var rows = Success_Manager.instance.list_prefab_success;
		Tap(rows[0].bGain_XP);
		Run("wait 4");
		Assert.Equal(0, Player.exp);
		Tap(rows[(int)eSuccess.AmethystsSpent].bGain_XP);
		Run("wait 4");
		Assert.Equal(50, Player.exp);
		Assert.Equal(2, SpentSuccess.inb_Palier);
		Assert.Equal(2, SaveManager.StatsSaveInfo.Paliers_Success[(int)eSuccess.AmethystsSpent]);

		// A gold medal (3rd of 40) won in a tournament shows in the medals' panel, right of the successes'.
		var player = Saved;
		player.Player_Medals.AddRange(new[] { "3", "40", "True", Utils.ConvertDateToString(new DateTime(2026, 1, 5), true), "7", "5", "2" });
		Saved = player;
		screen = RunProgram("tap SuccessesButton", "tap SuccessesRight", "screen", "quit");
		Assert.Contains("Medals/tNb_Medals_Gold: \"x1\"", screen);
		Assert.Contains("tmedal_period: \"Jan 2026\"", screen);
	}

	[Fact]
	public void AReservedPseudoClaimsItsBadgeAndItsRewardsOpen()
	{
		if (!OwnProcess()) return;
		Run("tap ProfilButton", "type m_pseudoInputField vip42master", "wait 3");
		Assert.Equal(SaveManager.DefaultPseudo, Player.pseudo);
		Assert.True(SaveManager.MoreData.PlayerOwnsBadge(NetworkManager.eBadge.VIP));
		Assert.Contains(1, Backend.Accounts[NetworkManager.PlayerSaveId].Badges);
		Assert.True(Player.BoughtFirewallAmethyst);
		Assert.Equal(new[] { "BANK_3" }, Player.allItemsUnlocked);
		var panel = Main.m_RewardPanel;
		Assert.Equal(new[] { "REWARD_XP_100", "REWARD_SHIELD", "REWARD_PALACE", "REWARD_VIP_GRADE" },
			panel.GetComponentsInChildren<UnlockableItem>().Select(i => i.text.m_key));
		for (int i = 0; i < 4; i++) Run("tap RewardPanel", "wait 1");
		Run("tap RewardPanel/confirmButton", "wait 5");
		Assert.Equal(new[] { 2, 0 }, new[] { Player.playerLevel, Player.exp });
		Assert.DoesNotContain("RewardPanel/", Commands.Screen());
	}

	static bool Launched(EasterEggsManager.EasterEggType type) { return UnityEngine.Object.FindObjectsOfType<EasterEgg>().Any(e => e.type == type); }

	/// <summary>The first beetle (not one crushed already) that walks where asked, waited for.</summary>
	static ScarabeeController Beetle(Func<ScarabeeController, bool> where, System.Collections.Generic.List<ScarabeeController> crushed)
	{
		for (int i = 0; i < 10800; i++, Engine.Frame())
			foreach (var b in UnityEngine.Object.FindObjectsOfType<ScarabeeController>())
				if (!crushed.Contains(b) && where(b)) { crushed.Add(b); return b; }
		throw new Exception("no beetle there");
	}

	[Fact]
	public void TheEasterEggsTouchesFireThemAndTheSecretVizirsTapsUnlockHim()
	{
		if (!OwnProcess()) return;
		// The illuminati's triangle drawn in one touch over the main page.
		Run("drag Illuminati/lead Illuminati/platinum Illuminati/eye Illuminati/lead");
		Assert.True(Launched(EasterEggsManager.EasterEggType.illuminati) && MenuManager.IlluminatiMode);
		// Music, music, music, sounds, sounds, music in the options.
		Run("tap OptionsButton", "wait 1", "tap Music", "tap Music", "tap Music", "tap Sounds", "tap Sounds", "tap Music", "tap OptionsButton", "wait 1");
		Assert.True(EasterEggsManager.IsVintageEffectOn && Launched(EasterEggsManager.EasterEggType.vintage));
		// Four times back and forth over the successes' header while held, begun 2 s after a short touch
		// let go, before that touch's 3 s timer would have run out.
		Run("tap SuccessesButton", "wait 1.5", "drag 540 1680 600 1680", "wait 2", "drag 540 1680 200 1680 880 1680 200 1680 880 1680 200 1680 880 1680 200 1680 880 1680");
		Assert.True(BeetleSpawner.ActiveSpawer.BeetleCount >= 12);
		// Three beetles crushed by a tap where they walk, on the screen below its header; the first,
		// with no other beetle near, tapped again at once counts once.
		var crushed = new System.Collections.Generic.List<ScarabeeController>();
		Func<ScarabeeController, bool> alone = b => UnityEngine.Object.FindObjectsOfType<ScarabeeController>().All(o => o == b || Vector2.Distance(Commands.ScreenPoint(o.gameObject), Commands.ScreenPoint(b.gameObject)) > 250f);
		for (int i = 0; i < 3; i++) {
			var beetle = Beetle(b => new Rect(100f, 100f, 880f, 1500f).Contains(Commands.ScreenPoint(b.gameObject)) && (i > 0 || alone(b)), crushed);
			Tap(beetle);
			if (i == 0) Tap(beetle);
		}
		Assert.Equal(3, Success_Manager.instance.success_active_list.First(s => s.successEnum == eSuccess.BeetlesCrushed).iActual_total);
		// A beetle crushed on the Level success's star; once it has gone, three taps on the star (when no beetle is over it).
		var star = Success_Manager.instance.list_prefab_success[EasterEggsManager.satanSuccess].image_success;
		Func<ScarabeeController, float> fromStar = b => Vector3.Distance(b.transform.position, star.transform.position);
		Tap(Beetle(b => fromStar(b) < 0.55f, crushed));
		Run("wait 2.1");
		for (int i = 0; i < 3; i++) {
			for (int f = 0; f < 600 && UnityEngine.Object.FindObjectsOfType<ScarabeeController>().Any(b => fromStar(b) < 0.7f); f++) Engine.Frame();
			Tap(star);
		}
		Assert.True(Launched(EasterEggsManager.EasterEggType.satan));

		Run("tap BackButton", "wait 1", "tap BackButton", "wait 1", "tap FabouTrigger", "tap FabouTrigger", "tap FabouTrigger", "tap FabouTrigger", "tap FabouTrigger", "frames 2");
		Assert.True(VizirManager.IsAvailable(25));
		// His banner shows his name, then goes.
		Run("wait 0.5");
		Assert.Contains("UnlockedSecretVizir/container/topText: \"Vizir 26\"", Commands.Screen());
		Run("wait 2");
		Assert.DoesNotContain("topText", Commands.Screen());
		// Mocking, perplexed, three times over, on the store's emotes.
		Run("tap StoreButton", "tap ShopRight", "tap 135 1260", "tap 405 1260", "tap 135 1260", "tap 405 1260", "tap 135 1260", "tap 405 1260");
		Assert.True(Launched(EasterEggsManager.EasterEggType.barrelroll));
		// His row is the list's last.
		Run("tap ShopRight", "tap ShopRight", "drag 540 300 540 1800", "drag 540 300 540 1800", "tap \"Vizir_Prefab, Vizir 26/largeButton/largeButtonImage\"", "frames 1", "hold purchaseButton 1");
		Assert.True(VizirManager.IsOwned(25));
		Assert.Single(SaveManager.PlayerSaveInfo.AllHiddenAcquiredVizir);
	}

	/// <summary>The badges count what waits; after a profile ad, the notification panel's XP is counted once.</summary>
	[Fact]
	public void TheBadgesCountWhatWaitsAndTheNotificationPanelGivesItsXP()
	{
		if (!OwnProcess()) return;
		Run("tap ProfilButton", "tap m_adButton", "wait 4", "tap BackButton", "wait 1");
		ItemSaveWrapper.UnlockItem(ItemSaveWrapper.eTypeItem.Bank, 2);
		StoreManager.GrantNewQuote();
		Run("frames 1");
		Assert.True(Main.Nb_Notif_Store.activeSelf);
		Assert.Equal("2", Main.Nb_Notif_Store.GetComponentInChildren<Text>().text);
		Assert.False(Main.Nb_Notif_Stats_Success.activeSelf);
		// The profile button's badge counts the bank's gift, until the profile is opened.
		Assert.Contains("ProfilButton/notifications/Nb_Notif_Profile/count: \"1\"", Commands.Screen());
		Run("tap ProfilButton", "wait 1", "tap BackButton", "wait 1");
		Assert.DoesNotContain("Nb_Notif_Profile", Commands.Screen());

		// The reminders set when quitting; one is tapped on the phone.
		Run("call NotificationManager.SetNotifications");
		UTNotifications.Manager.Instance.Click(1);
		Assert.True(NotificationManager.instance.ShowNotificationPanelAfterLoading);
		Run("call NotificationManager.ShowNotificationPanel", "frames 1", "tap rewardButton", "wait 4");
		Assert.Equal(30, Player.exp);
		// The panel has closed: its XP is given once.
		Assert.DoesNotContain("NotificationPanel/wholePanel/rewardButton", Commands.Screen());
	}

	[Fact]
	public void ABugReportReachesTheServer()
	{
		if (!OwnProcess()) return;
		Run("tap OptionsButton", "wait 1", "type reportDescriptionInputField \"The orb froze\"",
			"tap reportTypeSelector", "tap \"Item 1: Bug\"", "tap sendReportButton", "frames 1");
		Assert.Equal("REPORTPANEL_THANKS_TEXT", Message);
		var report = Backend.Reports.Single();
		Assert.Equal(NetworkManager.PlayerSaveId, report.PlayerId);
		Assert.Equal("Bug", report.Type);
		Assert.Contains("DESCRIPTION:\n\tThe orb froze", report.Content);
	}

	[Fact]
	public void AReportWithoutACategoryIsRefused()
	{
		if (!OwnProcess()) return;
		Run("tap OptionsButton", "wait 1", "type reportDescriptionInputField \"The orb froze\"", "tap sendReportButton", "frames 1");
		Assert.Equal("REPORTPANEL_ERROR_CATEGORY", Message);
		Assert.Empty(Backend.Reports);
	}
}
