// The store's, the profile's and the rewards' part of the Main scene: the vizirs' values, the
// store's lists (orbs, emotes, quotes, vizirs, bank), the vizir panel, XP and level-up, loyalty,
// successes and medals, badges, easter eggs, secret vizirs, notifications and the bug report's
// fields. Slots the game reads parts from (a label's LocalizedText, a row's children) are built;
// the rest is left to the placeholder rule.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static partial class Scenes
{
	static partial void WireStore(UI_MainController main)
	{
		var managers = Object.FindObjectOfType<SingletonInstantiator>();
		Shop.Vizirs(managers.m_vizirManagerPrefab);
		var vizirs = managers.m_vizirManagerPrefab.vizirs;

		var shop = main.m_shopPage = Shop.Child(main.transform, "ShopPage");
		main.display_orbe = Shop.Orbs(shop);
		main.display_emojis = Shop.Emotes(shop);
		main.storeEmotesVizirPreview = Shop.EmotePreview(shop);
		main.displayDevises = Shop.Quotes(shop);
		main.display_vizir = Shop.VizirList(shop);
		main.iapBank = Shop.Bank(shop);
		main.m_amethystButton = main.iapBank.button_purchase;
		// Each tab's buy button is held: its event trigger tells the menu, which fills the image over it.
		main.fill_orbe_progression = Held(main.display_orbe.button_purchase, main, "Waiting_To_Buy_Orbs", "fill_orbe_progression");
		main.fill_emote_progression = Held(main.display_emojis.button_purchase, main, "Waiting_To_Buy_Emoji", "fill_emote_progression");
		main.fill_devise_progression = Held(main.displayDevises.button_purchase, main, "Waiting_To_Buy_Devise", "fill_devise_progression");
		main.fill_amethyste_progression = Held(main.iapBank.button_purchase, main, "Waiting_To_Buy_Amethyste", "fill_amethyste_progression");
		main.profilPanel = Shop.VizirPanel(main);
		main.Money_Bank = Shop.Child(shop, "Money_Bank", typeof(Text)).GetComponent<Text>();
		main.Money_Bank_Profile = Shop.Child(main.m_profilPage.transform, "Money_Bank_Profile", typeof(Text)).GetComponent<Text>();
		// The profile's ad button, which AdsManager hides once the hour's ads are spent.
		var ad = main.m_profilPage.m_adButton = Tappable("m_adButton", main.m_profilPage.transform, main, "Play_Pub_Volontary");
		ad.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -500f);
		main.Ad_Profile = ad.gameObject;
		main.m_playerExpBarImage = new Image[1];

		// The menu's tutorial bubbles (none are shown here) and the XP, level-up and reward panels.
		var tutorial = Add<TutorialBubbles>("TutorialBubbles", main.transform);
		tutorial.gameObject.AddComponent<Image>();
		tutorial.bubbles = new List<TutorialBubbles.TutorialHelpBubble>();
		main.profilButton = Shop.Child(main.transform, "ProfilButton", typeof(UI_ProfilButton)).GetComponent<UI_ProfilButton>();
		// Its level texts, and its badge: the bank's gifts waiting (the bank is the profile's), hidden once the profile is opened.
		foreach (var level in new[] { "levelText", "levelTextNotButton" })
			Shop.Set(main.profilButton, level, Text(level, main.profilButton.transform, "LEVEL_X_SHORT").GetComponent<Text>());
		var profileBadge = Shop.Slot(main.profilButton, "notifications").GetComponent<CompoundNotificationListener>();
		Shop.Badge(profileBadge, "Nb_Notif_Profile", "BANK_");
		profileBadge.listenTo = "BANK_";
		profileBadge.HideOnNotified = true;
		main.xpAnims = Shop.XP(main, tutorial);
		main.m_RewardPanel = Shop.Rewards(main.transform);

		// Successes, medals, the secret vizirs' triggers, the easter eggs.
		main.successNotification = Shop.Child(main.transform, "SuccessGranted", typeof(Animator), typeof(UI_SuccessGranted)).GetComponent<UI_SuccessGranted>();
		main.successNotification.gameObject.SetActive(false);
		main.m_successMedalsPage = Shop.Child(main.transform, "SuccessMedalsPage", typeof(Animator), typeof(UI_SuccesMedalsMenu)).GetComponent<UI_SuccesMedalsMenu>();
		var medals = Shop.Child(main.m_successMedalsPage.transform, "Medals", typeof(Display_Medals)).GetComponent<Display_Medals>();
		// A medal card's period: its month and year.
		WhenBuilt(() => medals.medals_Prefab.tmedal_period.GetComponent<LocalizedText>().m_key = "PANTHEON_PERIOD");
		var success = managers.m_SuccessManagerPrefab.gPrefab_Success = UIPrefab<Success_Prefab>("gPrefab_Success");
		Shop.RowButton(() => success, r => r.bGain_XP, "Gain_XP");
		main.evvivelTrigger = Shop.SecretTrigger(main.transform, "EvvivelTrigger", vizirs[26]);
		main.fabouTrigger = (FabouTrigger)Shop.SecretTrigger(main.transform, "FabouTrigger", vizirs[25]);
		// Fabou's in the main page's top right corner, under the profile button.
		PlaceRect(main.fabouTrigger.transform, new Vector2(1f, 1f), new Vector2(200f, 200f), new Vector2(-40f, -200f));
		Shop.EasterEggs(main);

		// The daily gifts, the notifications and their badges.
		Shop.Loyalty(main.transform, vizirs);
		Shop.Notifications(main);
		// The palace reward panel, hidden until its animator's "On".
		var palaceReward = main.m_palaceRewardPanel = Shop.Child(main.transform, "m_palaceRewardPanel", typeof(Animator), typeof(UI_PalaceRewardPanel)).GetComponent<UI_PalaceRewardPanel>();
		palaceReward.m_myAnimator = palaceReward.GetComponent<Animator>();
		palaceReward.gameObject.SetActive(false);

		// The bug report's description field on the options panel, its text shown by its label.
		var options = main.optionMenuPanel.GetComponent<UI_OptionPanel>();
		options.reportDescriptionInputField = Shop.Child(options.transform, "reportDescriptionInputField", typeof(Image), typeof(InputField)).GetComponent<InputField>();
		options.reportDescriptionInputField.textComponent = options.reportDescriptionInputFieldText = Shop.Child(options.reportDescriptionInputField.transform, "Text", typeof(Text)).GetComponent<Text>();
		// Its category: a dropdown above it, the placeholder option that the report refuses first,
		// then the report types, its caption the label the report reads; the send button below.
		var selector = Shop.Child(options.transform, "reportTypeSelector", typeof(Image), typeof(Dropdown));
		selector.anchoredPosition = new Vector2(0f, 700f);
		var types = selector.GetComponent<Dropdown>();
		types.options.Add(new Dropdown.OptionData("Sélectionner une catégorie"));
		foreach (var type in Enum.GetNames(typeof(eTypeReport))) types.options.Add(new Dropdown.OptionData(type));
		types.captionText = options.reportTypeSelectorLabelText = Shop.Child(selector, "Label", typeof(Text)).GetComponent<Text>();
		((RectTransform)Tappable("sendReportButton", options.transform, options, "OnClickSendReport").transform).anchoredPosition = new Vector2(0f, -700f);

		Shop.RegisterClips();
	}

	/// <summary>The store builder's helpers.</summary>
	static class Shop
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		public static RectTransform Child(Transform parent, string name, params Type[] parts)
		{
			var types = new List<Type> { typeof(RectTransform) };
			types.AddRange(parts);
			return (RectTransform)Obj(name, parent, types.ToArray()).transform;
		}

		/// <summary>A child named after the owner's field, carrying the field's type and the given parts, put in the field.</summary>
		public static RectTransform Slot(Component owner, string field, params Type[] parts)
		{
			var f = FieldOf(owner.GetType(), field);
			var types = new List<Type>();
			if (f.FieldType != typeof(GameObject) && f.FieldType != typeof(RectTransform)) types.Add(f.FieldType);
			types.AddRange(parts);
			var rt = Child(owner.transform, field, types.ToArray());
			f.SetValue(owner, f.FieldType == typeof(GameObject) ? rt.gameObject : f.FieldType == typeof(RectTransform) ? rt : (object)rt.GetComponent(f.FieldType));
			return rt;
		}

		public static void Set(object owner, string field, object value) { FieldOf(owner.GetType(), field).SetValue(owner, value); }

		/// <summary>
		/// A list of rows that its display makes in itself, in the upper part of the screen: a grid
		/// gives each row its place; the display's other parts, there before the rows, keep theirs.
		/// </summary>
		static void Grid(Component display)
		{
			var grid = display.gameObject.AddComponent<GridLayoutGroup>();
			grid.cellSize = new Vector2(270f, 200f);
			grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
			grid.constraintCount = 4;
			var rt = (RectTransform)display.transform;
			rt.anchoredPosition = new Vector2(0f, 400f);
			rt.sizeDelta = new Vector2(1080f, 800f);
			WhenBuilt(() => { foreach (Transform part in display.transform) part.gameObject.AddComponent<LayoutElement>().ignoreLayout = true; });
		}

		/// <summary>
		/// A list whose display places its rows itself, from the top of the view it lies in: the view
		/// fills the screen at that scale (the quotes' at half size, so that their rows all fit); a row
		/// stands from the view's left.
		/// </summary>
		static void View(Component display, string view, Func<RectTransform> row, float scale)
		{
			var rt = Child(display.transform.parent, view);
			rt.sizeDelta = new Vector2(1080f / scale, 1920f / scale);
			rt.localScale = Vector3.one * scale;
			display.transform.SetParent(rt, false);
			var list = (RectTransform)display.transform;
			list.anchorMin = new Vector2(0f, 1f);
			list.anchorMax = list.pivot = new Vector2(1f, 1f);
			list.sizeDelta = Vector2.zero;
			WhenBuilt(() => {
				row().anchorMin = row().anchorMax = new Vector2(0f, 1f);
				row().sizeDelta = new Vector2(1000f / scale, 180f);
			});
		}

		/// <summary>Once the row prefab's slots are filled, its button calls the row's own method.</summary>
		public static void RowButton<T>(Func<T> row, Func<T, Button> button, string method, params object[] args) where T : Component
		{
			WhenBuilt(() => {
				var b = button(row());
				if (b.GetComponent<Graphic>() == null) b.gameObject.AddComponent<Image>();
				b.onClick.AddPersistentCall(row(), method, args);
			});
		}

		static FieldInfo FieldOf(Type type, string field)
		{
			for (var t = type; t != null; t = t.BaseType) {
				var f = t.GetField(field, Fields | BindingFlags.DeclaredOnly);
				if (f != null) return f;
			}
			throw new MissingFieldException(type.Name, field);
		}

		static JObject Data(string name) { return JObject.Parse(Resources.Load<TextAsset>("Prefabs/" + name).text); }

		/// <summary>
		/// The vizirs (one prefab each, in VizirManager's order) and the enemies, with the values
		/// of Prefabs/Vizirs.json: 35 vizirs (0 and 1 given at the start, 2-7 opened by level,
		/// 8-19 sold, 20-34 hidden: the story's, the badge's and the secret ones) and the enemies
		/// (the mummy, the shadow).
		/// Each skin has its three accessories and three optional items.
		/// </summary>
		public static void Vizirs(VizirManager manager)
		{
			var data = Data("Vizirs");
			Fill(manager.vizirs, (JArray)data["vizirs"], false);
			Fill(manager.enemies, (JArray)data["enemies"], true);
		}

		static void Fill(List<Vizir> list, JArray values, bool enemies)
		{
			for (int i = 0; i < values.Count; i++) {
				if (i == list.Count) list.Add(Engine.CreatePrefab("Vizir", typeof(Vizir)).GetComponent<Vizir>());
				var v = list[i];
				v.index = enemies ? -i - 1 : i;
				v.skin = new Vizir.Skin { accessories = new Sprite[3], optionnal = new Sprite[3], shopAccessory = new Sprite[3], shopOptionnal = new Sprite[3], closedEyesIfShadow = new Sprite[3] };
				JsonUtility.FromJsonOverwrite(values[i].ToString(), v);
				v.name = v.trueName;
			}
		}

		/// <summary>The clips these panels wait on.</summary>
		public static void RegisterClips()
		{
			// The vizir panel and the palace reward panel show on "On" and go on "Off".
			Clips.ShowHide<UI_ProfilPanel>();
			Clips.ShowHide<UI_PalaceRewardPanel>();
			// The loyalty panel stays awake for the button's daily check: its content shows on "On" and goes on "Off".
			Clips.On<LoyaltyPanel>("On", panel => panel.rewardGrid.transform.parent.gameObject.SetActive(true));
			Clips.On<LoyaltyPanel>("Off", panel => panel.rewardGrid.transform.parent.gameObject.SetActive(false));
			Clips.On<BigLoyaltyGiftPanel>("Close", panel => Clips.Events(panel, 0.5f, "OnClose"));
			// A reward ball's clips: it is born, and goes once it has reached its target.
			Clips.On<XPBall>("Live", ball => Clips.Events(ball, 0f, "OnBirth"));
			Clips.On<XPBall>("LiveAmethyst", ball => Clips.Events(ball, 0f, "OnBirth"));
			Clips.On<XPBall>("Die", ball => Clips.Events(ball, 0.25f, "OnDeath"));
			// The level-up panel's closing spawns its amethysts and ends it; an unlocked item's
			// reveal hands the tap on to the next one.
			Clips.On<LevelUpAnim>("close", panel => Clips.Events(panel, 0.5f, "SpawnAmethysts", "OnAnimationEnd"));
			Clips.On<UnlockableItem>("UserClick", item => Clips.Events(item, 0.5f, "OnRevealEnd"));
			// The reward panel's clips: it comes over the menu and takes the taps, then goes whole once
			// its XP has sprung from its button.
			Clips.On<RewardPanel>("On", panel => {
				panel.gameObject.SetActive(true);
				panel.GetComponent<Image>().enabled = true;
				panel.transform.SetAsLastSibling();
			});
			Clips.On<RewardPanel>("Off", panel => {
				panel.GetComponent<Image>().enabled = false;
				Utils.WaitAndMakeAction(0.5f, () => panel.gameObject.SetActive(false));
			});
			// The secret vizir's reveal shows its banner (the vizir's name over him) for two seconds.
			Clips.On<UnlockedSecretVizir>("unlock", secret => {
				secret.container.SetActive(true);
				Utils.WaitAndMakeAction(2f, () => secret.container.SetActive(false));
			});
			// The notification panel's clips show and hide its content.
			Clips.On<NotificationPanel>("On", panel => panel.wholePanel.SetActive(true));
			Clips.On<NotificationPanel>("Off", panel => panel.wholePanel.SetActive(false));
			// A crushed beetle leaves nothing to tap.
			Clips.On<ScarabeeController>("Die", crushed => crushed.transform.Find("body").gameObject.SetActive(false));
		}

		/// <summary>The store's orbs: a row (its arrow for each orb) and the orbs' animation with its particles.</summary>
		public static Display_Orbes Orbs(Transform shop)
		{
			var d = Child(shop, "Orbs", typeof(Display_Orbes)).GetComponent<Display_Orbes>();
			d.prefab_Orbe = UIPrefab<Orbe_Prefab>("Orbe_Prefab");
			d.prefab_Orbe.arrow_orbe = new Sprite[12];
			var orb = UIPrefab<OrbsIdentifier>("Orb");
			foreach (var layer in new[] { "layer001", "layer002", "particles", "arrow", "canonball" }) Child(orb.transform, layer);
			orb.transform.GetChild(2).gameObject.AddComponent<ParticleSystem>();
			orb.layer001 = orb.transform.GetChild(0).gameObject;
			orb.layer002 = orb.transform.GetChild(1).gameObject;
			orb.arrow = orb.transform.GetChild(3).gameObject;
			orb.canonball = orb.transform.GetChild(4).gameObject;
			d.prefab_anim_orbe = new OrbsIdentifier[12];
			for (int i = 0; i < 12; i++) d.prefab_anim_orbe[i] = orb;
			PurchaseButton(d, 960f, 1f);
			Grid(d);
			RowButton(() => d.prefab_Orbe, r => r.button, "OnClick_Orbe", true);
			return d;
		}

		/// <summary>
		/// The hold-to-buy button of a store tab, its label first: each tab's in the same place, low in
		/// the middle of the screen, below the lists (the display's bottom lies at that height on the
		/// screen, and is drawn at that scale).
		/// </summary>
		static void PurchaseButton(Component display, float bottom, float scale)
		{
			var button = Slot(display, "button_purchase", typeof(Image), typeof(UI_EventAllButtons));
			Set(display, "text_purchase", Child(button, "text_purchase", typeof(Text), typeof(LocalizedText), typeof(Shadow), typeof(CanvasGroup)).GetComponent<Text>());
			PlaceRect(button, new Vector2(0.5f, 0f), new Vector2(500f / scale, 140f / scale), new Vector2(0f, (450f - bottom) / scale));
		}

		/// <summary>The store's emotes.</summary>
		public static Display_Emojis Emotes(Transform shop)
		{
			var d = Child(shop, "Emotes", typeof(Display_Emojis)).GetComponent<Display_Emojis>();
			PurchaseButton(d, 960f, 1f);
			Grid(d);
			RowButton(() => d.prefab_Orbe, r => r.button, "OnClick_Emoji");
			// Hidden until the store shows it: its first enable selects the first emote, once Init_Boutique has made the cells.
			d.gameObject.SetActive(false);
			// Its image, where the barrel roll's trigger lies, is the button's own.
			WhenBuilt(() => d.prefab_Orbe.i_possession = d.prefab_Orbe.button.GetComponent<Image>());
			return d;
		}

		/// <summary>The emotes' preview: a vizir's piece (a preview, not a duel's player) and the model it is remade from.</summary>
		public static EmotePreviewHandler EmotePreview(Transform shop)
		{
			var preview = Child(shop, "EmotePreview", typeof(EmotePreviewHandler)).GetComponent<EmotePreviewHandler>();
			preview.playerController = Piece(Child(preview.transform, "PlayerPiece", typeof(Animator), typeof(PlayerController)).GetComponent<PlayerController>());
			preview.playerPiece = preview.playerController.gameObject;
			preview.playerPieceModel = Piece(UIPrefab<PlayerController>("PlayerPiece", typeof(Animator))).gameObject;
			return preview;
		}

		static PlayerController Piece(PlayerController piece)
		{
			piece.isPreview = true;
			piece.m_rectTransform = (RectTransform)piece.transform;
			return piece;
		}

		/// <summary>The store's quotes: the free quotes' counter shows its number on its first child.</summary>
		public static Display_Devises Quotes(Transform shop)
		{
			var d = Child(shop, "Quotes", typeof(Display_Devises)).GetComponent<Display_Devises>();
			PurchaseButton(d, 0f, 0.5f);
			Child(Slot(d, "notif_gratis_quotes"), "count", typeof(Text));
			View(d, "QuotesView", () => (RectTransform)d.Quotes_Prefab.transform, 0.5f);
			RowButton(() => d.Quotes_Prefab, r => r.equipButton_Button, "OnClick_Devise");
			return d;
		}

		/// <summary>The store's vizirs: a row with its avatar, its number's label, its two equip buttons and its unlock light.</summary>
		public static Display_Vizir VizirList(Transform shop)
		{
			var d = Child(shop, "Vizirs", typeof(Display_Vizir)).GetComponent<Display_Vizir>();
			var row = UIPrefab<Vizir_Prefab>("Vizir_Prefab", typeof(CanvasGroup));
			Set(d, "vizir_Prefab", row);
			Set(row, "vizirAvatarPrefab", Child(row.transform, "avatar", typeof(Animator), typeof(VizirAvatarController)));
			Set(row, "vizirNumber", Text("vizirNumber", row.transform, "VIZIR_NUMBER").transform);
			var large = Child(Slot(row, "largeButton"), "largeButtonImage", typeof(Image), typeof(Button));
			Set(row, "largeButtonImage", large.GetComponent<Image>());
			large.GetComponent<Button>().onClick.AddPersistentCall(row, "OnClick_Vizir");
			var dual = Slot(row, "dualButtons", typeof(HorizontalLayoutGroup));
			dual.sizeDelta = new Vector2(400f, 100f);
			foreach (var b in new[] { "setMain", "setSecondary" })
				Child(dual, b, typeof(Image), typeof(Button)).GetComponent<Button>().onClick.AddPersistentCall(row, "Equip_Vizir", b == "setMain");
			var anim = UIPrefab<Image>("unlockAnim");
			Child(anim.transform, "light", typeof(Image));
			Set(row, "unlockAnim_Prefab", anim.gameObject);
			View(d, "VizirsView", () => (RectTransform)row.transform, 1f);
			// A drag scrolls the list in its view, as the palaces' list does: the rows that leave the screen come back at its other end.
			var view = d.transform.parent.gameObject;
			view.AddComponent<Image>();
			var scroll = view.AddComponent<ScrollRect>();
			scroll.horizontal = false;
			scroll.content = (RectTransform)d.transform;
			// The row's large button over its blank parts, which the scroll would let take the touch.
			WhenBuilt(() => large.parent.SetAsLastSibling());
			return d;
		}

		/// <summary>
		/// The vizir panel: hidden until its animator's "On"; its six accessory slots in a row below
		/// the vizirs' rows (a slot's frame, its image first), each a button that selects its
		/// accessory; the buy button lower, between the main page's buttons and the store's buy
		/// buttons, held to buy, its fill over it.
		/// </summary>
		public static UI_ProfilPanel VizirPanel(UI_MainController main)
		{
			var p = Child(main.transform, "VizirPanel", typeof(Animator), typeof(UI_ProfilPanel)).GetComponent<UI_ProfilPanel>();
			p.gameObject.SetActive(false);
			Set(p, "vizirPanel", p.GetComponent<Animator>());
			Set(p, "displayVizir", main.display_vizir);
			var slots = Slot(p, "accessoriesParent", typeof(HorizontalLayoutGroup));
			PlaceRect(slots, new Vector2(0.5f, 0.5f), new Vector2(1080f, 180f), new Vector2(0f, -350f));
			var images = new Image[6];
			for (int i = 0; i < 6; i++) {
				var slot = Child(slots, "accessory" + i, typeof(Image), typeof(Animator), typeof(Button));
				slot.GetComponent<Button>().onClick.AddPersistentCall(p, "OnClick_Accessory", i);
				images[i] = Child(slot, "item", typeof(Image)).GetComponent<Image>();
			}
			Set(p, "accessoriesImage", images);
			var buy = Slot(p, "purchaseButton", typeof(Image)).GetComponent<Button>();
			buy.targetGraphic = buy.GetComponent<Image>();
			PlaceRect(buy.transform, new Vector2(0.5f, 0.5f), new Vector2(500f, 90f), new Vector2(0f, -630f));
			Set(p, "vizirFillProgression", Held(buy, p, "WaitingToBuyVizir", "vizirFillProgression"));
			// Its close button at the top right sets its animator's "Off".
			PlaceRect(Tappable("closeButton", p.transform, p.GetComponent<Animator>(), "SetTrigger", "Off").transform, new Vector2(0.5f, 0.5f), new Vector2(140f, 140f), new Vector2(400f, 600f));
			return p;
		}

		/// <summary>
		/// The bank: its six articles (a card: the amount and its icon, the image, the title's
		/// label, then its buy and unlock buttons over it, which choose it), in a grid as the store's
		/// orbs, and the header whose fourth child shows the chosen article (its title row with the
		/// amounts, its subtitle, description and image).
		/// </summary>
		public static Display_Bank_Amethystes Bank(Transform shop)
		{
			var d = Child(shop, "Bank", typeof(Display_Bank_Amethystes)).GetComponent<Display_Bank_Amethystes>();
			var card = UIPrefab<Bank_Article>("Bank_Article", typeof(Canvas));
			card.bank_Amethystes = d;
			var amount = Child(card.transform, "amount");
			Child(amount, "quantity", typeof(Text));
			Child(amount, "icon", typeof(Image));
			Child(card.transform, "image", typeof(Image));
			Child(card.transform, "title", typeof(Text), typeof(LocalizedText));
			foreach (var button in new[] { "m_buyButton On_click_descriptionButton buttonBuyImage", "m_unlockButton OnClickUnlock buttonUnlockImage" }) {
				var parts = button.Split(' ');
				var rt = Slot(card, parts[0], typeof(Image));
				Stretch(rt);
				rt.GetComponent<Button>().onClick.AddPersistentCall(card, parts[1]);
				Set(card, parts[2], rt.GetComponent<Image>());
			}
			Set(d, "prefab_bank_amethystes", card.gameObject);
			var header = Slot(d, "amethysteBoutiqueHeader");
			for (int i = 0; i < 3; i++) Child(header, "part" + i);
			var chosen = Child(header, "article");
			var title = Child(chosen, "titleRow");
			Child(title, "title", typeof(Text), typeof(LocalizedText));
			for (int i = 1; i < 4; i++) Child(title, "amount" + i, typeof(Text));
			Child(chosen, "subtitle", typeof(Text), typeof(LocalizedText));
			Child(chosen, "description", typeof(Text), typeof(LocalizedText));
			Child(chosen, "image", typeof(Image));
			PurchaseButton(d, 960f, 1f);
			Grid(d);
			return d;
		}

		/// <summary>
		/// The XP balls' animations: the screen blocker (up while balls fly, over the whole screen), the
		/// duel page's XP bonus text that balls rise from after a duel, the ball, the level-up
		/// panel (hidden until a level is reached; its opening ends after a second), the secret
		/// vizir's reveal (its banner in its container, hidden until shown).
		/// </summary>
		public static XPAnims XP(UI_MainController main, TutorialBubbles tutorial)
		{
			var xp = Child(main.transform, "XPAnims", typeof(XPAnims)).GetComponent<XPAnims>();
			xp.screenBlocker = Slot(xp, "screenBlocker", typeof(Image)).gameObject;
			((RectTransform)xp.screenBlocker.transform).sizeDelta = new Vector2(1080f, 1920f);
			xp.screenBlocker.SetActive(false);
			xp.duelEmitter = main.duelMenuPanel.xpBonus.gameObject;
			xp.profileButton = main.profilButton;
			xp.target = xp.targetAds = main.profilButton.transform; // the XP balls fly to the profile button
			xp.profilePage = main.m_profilPage.gameObject;
			xp.profileAmethystText = main.Money_Bank_Profile;
			var ball = UIPrefab<XPBall>("XPBall", typeof(Animator), typeof(Canvas));
			ball.xpAnims = xp;
			xp.xpBallModel = ball.gameObject;
			var secret = xp.unlockedSecretVizir = Child(xp.transform, "UnlockedSecretVizir", typeof(Animator), typeof(UnlockedSecretVizir)).GetComponent<UnlockedSecretVizir>();
			var container = Slot(secret, "container");
			secret.topText = Child(container, "topText", typeof(Text)).GetComponent<Text>();
			container.gameObject.SetActive(false);

			var levelUp = Child(xp.transform, "LevelUp", typeof(Animator), typeof(LevelUpAnim), typeof(OnTop)).GetComponent<LevelUpAnim>();
			levelUp.confirmButton = TapsOverTheScreen(levelUp, "OnClickOk");
			levelUp.levelText = Text("levelText", levelUp.transform, "MAINPROFILE_LEVEL");
			levelUp.xpAnims = xp;
			levelUp.tutorialBubbles = tutorial;
			levelUp.unlockablePrefab = UnlockablePrefab();
			var opening = levelUp.gameObject.AddComponent<EnableClip>();
			opening.length = 1f;
			opening.end = levelUp.SetUnlock01Finished;
			xp.levelUp = levelUp.gameObject;
			levelUp.gameObject.SetActive(false);
			return xp;
		}

		static UnlockableItem s_unlockable;

		/// <summary>An unlocked item of the level-up and reward panels, revealed by its animator.</summary>
		static UnlockableItem UnlockablePrefab()
		{
			return s_unlockable = s_unlockable ?? UIPrefab<UnlockableItem>("UnlockableItem", typeof(Animator));
		}

		/// <summary>
		/// A panel that reveals its rewards on a tap anywhere: a raycast graphic over the screen (on
		/// top while shown), and its confirm button at the bottom.
		/// </summary>
		static GameObject TapsOverTheScreen(Component panel, string confirm)
		{
			var rt = (RectTransform)panel.transform;
			rt.sizeDelta = new Vector2(1080f, 1920f);
			panel.gameObject.AddComponent<Image>();
			var button = Tappable("confirmButton", rt, panel, confirm);
			((RectTransform)button.transform).anchoredPosition = new Vector2(0f, -700f);
			return button.gameObject;
		}

		/// <summary>The badges' reward panel and its three badges (Prefabs/Badges.json).</summary>
		public static RewardPanel Rewards(Transform parent)
		{
			var panel = Child(parent, "RewardPanel", typeof(Animator), typeof(RewardPanel)).GetComponent<RewardPanel>();
			// Its confirm button is where the XP balls spring from (an animator and a text), near
			// their target in the middle, over the rewards.
			var confirm = TapsOverTheScreen(panel, "OnClickOk");
			Set(panel, "confirmButton", confirm);
			confirm.AddComponent<Animator>();
			confirm.AddComponent<Text>();
			((RectTransform)confirm.transform).anchoredPosition = Vector2.zero;
			WhenBuilt(() => confirm.transform.SetAsLastSibling());
			confirm.SetActive(false);
			panel.GetComponent<Image>().enabled = false;
			Set(panel, "unlockableItem_Prefab", UnlockablePrefab());
			foreach (var badge in Data("Badges").Properties()) {
				var b = ScriptableObject.CreateInstance<Badge>();
				b.name = badge.Name;
				JsonUtility.FromJsonOverwrite(badge.Value.ToString(), b);
				Set(panel, badge.Name, b);
			}
			return panel;
		}

		/// <summary>A secret vizir's trigger: an image that counts the taps on it and unlocks its vizir.</summary>
		public static SecretVizirTrigger SecretTrigger(Transform parent, string name, Vizir vizir)
		{
			var trigger = Child(parent, name, typeof(Image), typeof(FabouTrigger)).GetComponent<FabouTrigger>();
			trigger.unlockable = vizir;
			return trigger;
		}

		/// <summary>
		/// The easter eggs' manager and its effects, each hidden until launched and gone at its clip's end (the
		/// vintage filter when launched again), and their triggers: the options' music, sounds and voices buttons
		/// (the vintage filter's sequence); the beetles' spawner over the successes' page (a beetle tapped is
		/// crushed) and, in its header, a band that a finger held goes back and forth over; the illuminati's three zones over the main page,
		/// inside their confirmer.
		/// </summary>
		public static void EasterEggs(UI_MainController main)
		{
			var manager = Child(main.transform, "EasterEggs", typeof(EasterEggsManager));
			foreach (EasterEggsManager.EasterEggType type in Enum.GetValues(typeof(EasterEggsManager.EasterEggType))) {
				var egg = Child(manager, type.ToString(), typeof(Animator), type == EasterEggsManager.EasterEggType.vintage ? typeof(EasterEggVintage) : typeof(EasterEgg)).GetComponent<EasterEgg>();
				egg.type = type;
				egg.gameObject.SetActive(false);
				if (type == EasterEggsManager.EasterEggType.vintage) continue;
				var clip = egg.gameObject.AddComponent<EnableClip>();
				clip.length = 2f;
				clip.end = egg.OnAnimationEnd;
			}
			var settings = main.optionMenuPanel.transform.Find("Settings");
			var options = new[] { "Music", "Sounds", "Voices" };
			for (int i = 0; i < options.Length; i++)
				settings.Find(options[i]).gameObject.AddComponent<EasterEggOptionTrigger>().type = (EasterEggOptionTrigger.EasterEggOptionType)i;

			var page = main.m_successMedalsPage.transform;
			var spawner = Child(page, "Beetles", typeof(BeetleSpawner));
			Stretch(spawner);
			var spawns = spawner.GetComponent<BeetleSpawner>();
			var beetle = spawns.beetleModel = UIPrefab<ScarabeeController>("Beetle", typeof(Animator));
			// Its spawner is the page's (a blank one in its slot would spawn beetles of its own).
			beetle.spawner = spawns;
			// A beetle's body is a button that crushes it; a death tells the easter eggs (the satan egg's beetle on the star).
			Stretch((RectTransform)Tappable("body", beetle.transform, beetle, "Kill").transform);
			spawns.onBeetleDeath = new UnityEngine.Events.UnityEvent();
			spawns.onBeetleDeath.AddPersistentCall(manager.GetComponent<EasterEggsManager>(), "KillBeetle");
			// It wakes with its page, which the canvas's entry hides first (Scenes.Menu.cs); its beetles walk over the page's successes.
			spawner.gameObject.SetActive(false);
			WhenBuilt(() => spawner.SetAsLastSibling());
			var beetles = Child(page, "BeetlesTrigger", typeof(Image), typeof(EasterBeetlesTrigger));
			PlaceRect(beetles, new Vector2(0.5f, 1f), new Vector2(800f, 140f), new Vector2(0f, -170f));
			Set(beetles.GetComponent<EasterBeetlesTrigger>(), "leftThreshold", 340);
			Set(beetles.GetComponent<EasterBeetlesTrigger>(), "rightThreshold", 740);

			// The zones in the order they are drawn from: lead (left), platinum (right), the eye (above).
			var confirmer = Child(main.transform, "Illuminati", typeof(EasterEggIlluminatiConfirmed));
			PlaceRect(confirmer, new Vector2(0.5f, 0.5f), new Vector2(1080f, 800f), new Vector2(0f, 250f));
			var corners = new[] { new Vector2(-300f, -200f), new Vector2(300f, -200f), new Vector2(0f, 250f) };
			for (int i = 0; i < corners.Length; i++) {
				var zone = Child(confirmer, ((EasterIlluminatiTrigger.EasterIlluminatiTriggerType)i).ToString(), typeof(EasterIlluminatiTrigger)).GetComponent<EasterIlluminatiTrigger>();
				zone.triggerType = (EasterIlluminatiTrigger.EasterIlluminatiTriggerType)i;
				zone.illuminatiConfirmer = confirmer.GetComponent<EasterEggIlluminatiConfirmed>();
				PlaceRect(zone.transform, new Vector2(0.5f, 0.5f), new Vector2(200f, 200f), corners[i]);
			}
		}

		/// <summary>
		/// The loyalty button (the main page's top left corner), which opens its panel, and the panel: the
		/// grid of the 30 days' gifts (Prefabs/LoyaltyRewardGrid.json; a day's cell:
		/// Prefabs/LoyaltyRewardGridCell.json) and the vizirs a vizir gift gives, in order; the take button
		/// below, the close button at the right, the countdown's text, the gift panel (its big gift hidden
		/// until a gift shows it) and the flash of a reset, all in its content, hidden until its "On" clip.
		/// </summary>
		public static void Loyalty(Transform parent, List<Vizir> vizirs)
		{
			var button = Child(parent, "LoyaltyButton", typeof(Image), typeof(Button), typeof(Animator), typeof(LoyaltyButton)).GetComponent<LoyaltyButton>();
			PlaceRect(button.transform, new Vector2(0f, 1f), new Vector2(200f, 200f), new Vector2(40f, -200f));
			var panel = button.panel = Child(parent, "LoyaltyPanel", typeof(Animator), typeof(LoyaltyPanel)).GetComponent<LoyaltyPanel>();
			button.GetComponent<Button>().onClick.AddPersistentCall(panel, "Open");
			var content = Child(panel.transform, "content");
			PlaceRect(content, new Vector2(0.5f, 0.5f), new Vector2(1080f, 1920f), Vector2.zero);
			content.gameObject.SetActive(false);
			var grid = panel.rewardGrid = Child(content, "rewardGrid", typeof(LoyaltyRewardGrid)).GetComponent<LoyaltyRewardGrid>();
			grid.cellModel = UIPrefab<LoyaltyRewardGridCell>("LoyaltyRewardGridCell", typeof(Animator));
			grid.earlyVizirs = vizirs.GetRange(8, 12).ToArray();
			panel.getRewardButton = PlaceRect(Tappable("getRewardButton", content, panel, "OnTakeReward").transform, new Vector2(0.5f, 0f), new Vector2(400f, 150f), new Vector2(0f, 400f)).gameObject;
			PlaceRect(Tappable("closeButton", content, panel, "OnClickClose").transform, new Vector2(1f, 1f), new Vector2(160f, 160f), new Vector2(-40f, -400f));
			panel.rewardText = Child(content, "rewardText", typeof(Text), typeof(LocalizedText), typeof(Animator)).GetComponent<LocalizedText>();
			panel.flashImage = Child(content, "flashImage", typeof(Image)).GetComponent<Image>();
			var gift = panel.giftPanel = Child(content, "giftPanel", typeof(Animator), typeof(LoyaltyGift)).GetComponent<LoyaltyGift>();
			// A quote's or a vizir's gift: shown over the panel, its opening shows the gift, a tap closes it.
			var big = Slot(gift, "bigGiftPanel", typeof(Animator), typeof(Image), typeof(Button)).GetComponent<BigLoyaltyGiftPanel>();
			((RectTransform)big.transform).sizeDelta = new Vector2(1080f, 1920f);
			big.GetComponent<Button>().onClick.AddPersistentCall(big, "OnClick");
			var opening = big.gameObject.AddComponent<EnableClip>();
			opening.length = 1f;
			opening.end = big.OnOpen;
			big.gameObject.SetActive(false);
		}

		/// <summary>
		/// The notification panel (shown when the game is opened from a reminder) and the menu's
		/// badges: the store's counts the unlocked items and free quotes waiting, the successes'
		/// the successes whose XP waits.
		/// </summary>
		public static void Notifications(UI_MainController main)
		{
			var notification = Child(main.transform, "NotificationPanel", typeof(Animator), typeof(NotificationPanel)).GetComponent<NotificationPanel>();
			main.m_NotificationPanel = notification.gameObject;
			// Its content: the button that gives the reminder's XP, below the screen's middle.
			var reward = Tappable("rewardButton", Slot(notification, "wholePanel"), notification, "OnClickButtonNotificationXP");
			notification.rewardButton = reward.gameObject;
			((RectTransform)reward.transform).anchoredPosition = new Vector2(0f, -300f);
			main.m_NotificationPanel.SetActive(false);
			var store = Child(main.transform, "StoreButton", typeof(Image), typeof(Button), typeof(CompoundNotificationListener)).GetComponent<CompoundNotificationListener>();
			main.Nb_Notif_Store = Badge(store, "Nb_Notif_Store", "ORB_", "EMOJI_", "VIZIR_", "BANK_", "");
			store.listenTo = "_";
			store.listenToQuotes = true;
			var successes = Child(main.transform, "SuccessesButton", typeof(Image), typeof(Button), typeof(NotificationListener)).GetComponent<NotificationListener>();
			main.Nb_Notif_Stats_Success = successes.notificationObject = Child(successes.transform, "Nb_Notif_Stats_Success", typeof(Image)).gameObject;
			successes.notificationText = Child(successes.notificationObject.transform, "count", typeof(Text)).GetComponent<Text>();
			successes.listenToSuccess = true;
		}

		/// <summary>
		/// A compound listener's badge, its count inside, and the listeners it sums (items of a prefix, or
		/// the free quotes for ""), inside the badge, each showing its own count only while it counts.
		/// </summary>
		public static GameObject Badge(CompoundNotificationListener badge, string name, params string[] prefixes)
		{
			badge.notificationObject = Child(badge.transform, name, typeof(Image)).gameObject;
			badge.notificationText = Child(badge.notificationObject.transform, "count", typeof(Text)).GetComponent<Text>();
			badge.compound = new List<NotificationListener>();
			foreach (var prefix in prefixes) {
				var listener = Child(badge.notificationObject.transform, prefix == "" ? "quotes" : prefix, typeof(NotificationListener)).GetComponent<NotificationListener>();
				listener.listenTo = prefix;
				listener.listenToQuotes = prefix == "";
				listener.notificationText = Child(Slot(listener, "notificationObject"), "count", typeof(Text)).GetComponent<Text>();
				badge.compound.Add(listener);
			}
			return badge.notificationObject;
		}
	}
}

/// <summary>A panel that lies over the rest of the menu while it is shown, as its canvas's sorting order would put it.</summary>
class OnTop : MonoBehaviour
{
	void OnEnable()
	{
		for (var t = transform; t.parent != null && t.parent.parent != null; t = t.parent) t.SetAsLastSibling();
	}
}
