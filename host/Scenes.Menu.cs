// The Main scene's pages, as its canvas held them: the main page with a button for each page it
// reaches, the back and profile buttons over the pages, and the clips of the canvas's animator,
// which show one page at a time: a trigger shows only the page it leads to (the code's own trigger
// names, the host's for a page that the code never names). The carousels' clips show one part at a
// time; the canvas's entry shows the main page and each carousel's first part.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static readonly Func<UI_MainController, Component>[] s_pages = {
		m => m.m_mainMenuPage, m => m.m_adventureMenuPage, m => m.m_duelMenuPage, m => m.m_simpleDuelPage, m => m.m_SecretsMenu,
		m => m.m_profilPage, m => m.m_bankPage, m => m.m_shopPage, m => m.m_successMedalsPage, m => m.m_constructionPage,
		m => m.m_constructionPalaisCreatedPage,
	};

	/// <summary>The triggers whose clips show each page, in the pages' order (a skip target's "R": the way back from a room).</summary>
	static readonly string[] s_pageTriggers = {
		"toMain adventureBackToMain dualsBackToMain secretsBackToMain profileBackToMain succesBackToMain shopBackToMain creationBackToMain",
		"toAdventure skipToAdventureR", "toDuals rankedBackToDuals fromSimpleDual skipToDuelsR skipToDuels_lobbyR", "toSimpleDual reopenLobby", "toSecrets skipToSecretsR",
		"toProfile shopBackToProfile succesMedaillesBackToProfile", "", "toShop", "toSuccesMedailles", "toCreation palaceCreatedBackToCreation skipToCreationR",
		"toCreatedPalaces",
	};

	static partial void WireMenu(UI_MainController main)
	{
		var animator = main.canvasAnimator = main.m_transitionAnimator = Add<Animator>("m_transitionAnimator", main.transform);
		main.m_mainMenuPage = Page(main, "MainPage", typeof(MusicMenu));
		main.m_adventureMenuPage = Page(main, "AdventurePage");
		main.m_bankPage = Page(main, "BankPage");
		main.m_constructionPage = Page(main, "CreationPage");
		main.m_constructionPalaisCreatedPage = (RectTransform)main.m_pageCreation.transform;
		foreach (var page in s_pages) Page(page(main).transform);
		main.iapBank.transform.SetParent(main.m_bankPage, false);

		// The main page's buttons in a row at the bottom: the store's and the successes' carry their badges.
		var row = UI<HorizontalLayoutGroup>("Buttons", main.m_mainMenuPage);
		PlaceRect(row.transform, new Vector2(0.5f, 0f), new Vector2(1080f, 180f), new Vector2(0f, 100f));
		MenuButton(animator, row.transform, "AdventureButton", "fromMain", "toAdventure");
		MenuButton(animator, row.transform, "DuelsButton", "fromMain", "toDuals");
		MenuButton(animator, row.transform, "SecretsButton", "fromMain", "toSecrets");
		MenuButton(animator, row.transform, main.Nb_Notif_Store.transform.parent.name, "fromMain", "toShop");
		MenuButton(animator, row.transform, main.Nb_Notif_Stats_Success.transform.parent.name, "fromMain", "toSuccesMedailles");
		MenuButton(animator, row.transform, "PalacesButton", "fromMain", "toCreation");
		// The main page's own parts that the store's builder made: the loyalty button, Fabou's trigger, the illuminati's zones.
		foreach (var part in new[] { "LoyaltyButton", "FabouTrigger", "Illuminati" }) main.transform.Find(part).SetParent(main.m_mainMenuPage, false);
		// The palaces' page: the created and the favourite palaces, each opening the list.
		var palaces = UI<HorizontalLayoutGroup>("Buttons", main.m_constructionPage);
		PlaceRect(palaces.transform, new Vector2(0.5f, 0.5f), new Vector2(1080f, 300f), new Vector2(0f, 400f));
		MenuButton(animator, palaces.transform, "CreatedPalacesButton", "fromCreation", "toCreatedPalaces").onClick.AddPersistentCall(main, "OnClickCreatedPalacesPage");
		MenuButton(animator, palaces.transform, "FavoritePalacesButton", "fromCreation", "toCreatedPalaces").onClick.AddPersistentCall(main, "OnClickFavoritePalacesPage");

		// The lists: the quests, the successes and the secrets, each row in its own place.
		main.m_adventureSimpleContent = UI<VerticalLayoutGroup>("m_adventureSimpleContent", main.m_adventureMenuPage).GetComponent<RectTransform>();
		main.m_adventureBinaryContent = UI<VerticalLayoutGroup>("m_adventureBinaryContent", main.m_adventureMenuPage).GetComponent<RectTransform>();
		foreach (var quests in new[] { main.m_adventureSimpleContent, main.m_adventureBinaryContent })
			PlaceRect(quests, new Vector2(0.5f, 0.5f), new Vector2(1080f, 1500f), new Vector2(0f, -60f));
		var successes = UI<GridLayoutGroup>("Container_Success", main.m_successMedalsPage.transform);
		main.Container_Success = successes.gameObject;
		PlaceRect(successes.transform, new Vector2(0.5f, 0f), new Vector2(1080f, 1540f), new Vector2(0f, 60f));
		successes.cellSize = new Vector2(360f, 220f);
		successes.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
		successes.constraintCount = 3;
		var secrets = main.Container_Prefab_Secrets.gameObject.AddComponent<VerticalLayoutGroup>();
		PlaceRect(secrets.transform, new Vector2(0.5f, 1f), new Vector2(1080f, 400f), new Vector2(0f, -250f));

		// Over the pages: the back button (top left), the options' (top centre, over their panel)
		// and the profile's (top right).
		PlaceRect(Tappable("BackButton", main.transform, main, "OnClickReturnMainMenu").transform, new Vector2(0f, 1f), new Vector2(160f, 160f), Vector2.zero);
		PlaceRect(Tappable("OptionsButton", main.transform.parent, main, "OnClickOptionMenuButton", false).transform, new Vector2(0.5f, 1f), new Vector2(160f, 160f), Vector2.zero);
		var profile = main.profilButton.gameObject;
		profile.AddComponent<Image>();
		profile.AddComponent<Button>().onClick.AddPersistentCall(main, "OnClickProfilWindow");
		PlaceRect(profile.transform, new Vector2(1f, 1f), new Vector2(160f, 160f), Vector2.zero);
		profile.transform.SetAsLastSibling();

		// The carousels' arrows at the bottom corners: the shop's parts; the profile's right leads to the bank.
		Arrow(main, main.m_shopPage, "ShopLeft", "OnClickChangeBoutique", false);
		Arrow(main, main.m_shopPage, "ShopRight", "OnClickChangeBoutique", true);
		Arrow(main, main.m_profilPage.transform, "ProfileRight", "OnClickChangeProfil", true);
		for (int i = 0; i < s_pages.Length; i++)
			foreach (var trigger in s_pageTriggers[i].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) {
				int page = i;
				Clips.On("m_transitionAnimator", trigger, a => ShowPage(MenuManager.UIMainController, page));
			}
		Carousel("m_boutiqueAnim", m => m.display_orbe, m => m.display_emojis, m => m.displayDevises.transform.parent, m => m.display_vizir.transform.parent);
		Carousel("m_profilAnim", m => m.m_profilPage, m => m.m_bankPage);
		// The entry shows the main page, then the page of the way back whose trigger the game set as the scene woke.
		OnEnableClip(animator.gameObject, 0f, () => {
			ShowPage(main, 0);
			int back = Array.FindIndex(s_pageTriggers, t => t.Split(' ').Any(n => n.StartsWith("skipTo") && animator.GetBool(n)));
			if (back > 0) ShowPage(main, back);
			main.m_adventureBinaryContent.gameObject.SetActive(false);
			foreach (var part in new Component[] { main.display_emojis, main.displayDevises.transform.parent, main.display_vizir.transform.parent })
				part.gameObject.SetActive(false);
			main.m_successMedalsPage.GetComponentInChildren<BeetleSpawner>(true).gameObject.SetActive(true);
		});
	}

	static RectTransform Page(UI_MainController main, string name, params Type[] parts)
	{
		var page = (RectTransform)Obj(name, main.transform, typeof(RectTransform)).transform;
		foreach (var part in parts) page.gameObject.AddComponent(part);
		return page;
	}

	/// <summary>A page fills the screen, behind what lies over the pages (after LockedContent, which the pages ask as they wake).</summary>
	static void Page(Transform page)
	{
		PlaceRect(page, new Vector2(0.5f, 0.5f), new Vector2(1080f, 1920f), Vector2.zero);
		page.SetSiblingIndex(1);
	}

	/// <summary>A button in that row (the menu's own, or made) that sets the canvas animator's triggers.</summary>
	static Button MenuButton(Animator animator, Transform parent, string name, params string[] triggers)
	{
		var existing = animator.transform.parent.Find(name);
		var button = existing != null ? existing.GetComponent<Button>() : UI<Button>(name, parent);
		button.transform.SetParent(parent, false);
		if (button.GetComponent<Image>() == null) button.gameObject.AddComponent<Image>();
		foreach (var trigger in triggers) button.onClick.AddPersistentCall(animator, "SetTrigger", trigger);
		return button;
	}

	static void Arrow(UI_MainController main, Transform page, string name, string method, bool right)
	{
		PlaceRect(Tappable(name, page, main, method, right).transform, new Vector2(right ? 1f : 0f, 0f), new Vector2(160f, 160f), Vector2.zero);
	}

	/// <summary>
	/// Shows only that page; the main page's clip shows the profile button again, which the
	/// profile page hides; the profile's shows its quote bubble; the adventure's its quests' room
	/// gauges.
	/// </summary>
	static void ShowPage(UI_MainController main, int index)
	{
		for (int i = 0; i < s_pages.Length; i++)
			if (i != index) s_pages[i](main).gameObject.SetActive(false);
		var page = s_pages[index](main);
		page.gameObject.SetActive(true);
		if (index == 0) main.profilButton.gameObject.SetActive(true);
		if (page == main.m_profilPage) page.GetComponentInChildren<ProfileBubble>(true).gameObject.SetActive(true);
		if (page == main.m_adventureMenuPage) main.UpdateAdventureJauges();
	}

	/// <summary>The Left and Right clips of a carousel's animator show the part before or after the one shown.</summary>
	static void Carousel(string animator, params Func<UI_MainController, Component>[] parts)
	{
		foreach (var step in new[] { -1, 1 })
			Clips.On(animator, step < 0 ? "Left" : "Right", a => {
				var main = MenuManager.UIMainController;
				int shown = Array.FindIndex(parts, p => p(main).gameObject.activeSelf), next = shown + step;
				if (shown < 0 || next < 0 || next >= parts.Length) return;
				parts[shown](main).gameObject.SetActive(false);
				parts[next](main).gameObject.SetActive(true);
			});
	}
}
