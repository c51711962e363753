// The store's, the profile's and the rewards' part of the Main scene: the vizirs' values, the
// store's lists (orbs, emotes, quotes, vizirs, bank), the vizir panel, XP and level-up, loyalty,
// successes, badges, secret vizirs and notifications. Slots the game reads parts from (a label's
// LocalizedText, a row's children) are built; the rest is left to the placeholder rule.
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

		// images_bank: the store's button and icon sprites, read by index up to 17.
		main.images_bank = new Sprite[20];
		var shop = main.m_shopPage = Shop.Child(main.transform, "ShopPage");
		main.display_orbe = Shop.Orbs(shop);
		main.display_emojis = Shop.Emotes(shop);
		main.displayDevises = Shop.Quotes(shop);
		main.display_vizir = Shop.VizirList(shop);
		main.profilPanel = Shop.VizirPanel(main);
		main.iapBank = Shop.Bank(shop);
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
			object value = f.FieldType == typeof(GameObject) ? rt.gameObject : f.FieldType == typeof(RectTransform) ? rt : (object)rt.GetComponent(f.FieldType);
			f.SetValue(owner, value);
			return rt;
		}

		/// <summary>Localized labels: the owner's Text fields, each on a child with its LocalizedText (and a Shadow where the code reads one).</summary>
		public static void Labels(Component owner, params string[] fields)
		{
			foreach (var field in fields) Slot(owner, field, typeof(LocalizedText), typeof(Shadow));
		}

		public static void Set(object owner, string field, object value) { FieldOf(owner.GetType(), field).SetValue(owner, value); }

		static FieldInfo FieldOf(Type type, string field)
		{
			for (var t = type; t != null; t = t.BaseType) {
				var f = t.GetField(field, Fields | BindingFlags.DeclaredOnly);
				if (f != null) return f;
			}
			throw new MissingFieldException(type.Name, field);
		}

		public static T UIPrefab<T>(string name, params Type[] parts) where T : Component
		{
			var types = new List<Type> { typeof(RectTransform), typeof(T) };
			types.AddRange(parts);
			return Engine.CreatePrefab(name, types.ToArray()).GetComponent<T>();
		}

		/// <summary>
		/// The vizirs (one prefab each, in VizirManager's order) and the enemies, with the values
		/// of Prefabs/Vizirs.json: 35 vizirs (0 and 1 given at the start, 2-7 opened by level,
		/// 8-19 sold, 20-34 hidden: the story's, the badge's and the secret ones) and the enemies.
		/// Each skin has its three accessories and three optional items.
		/// </summary>
		public static void Vizirs(VizirManager manager)
		{
			var data = JObject.Parse(Resources.Load<TextAsset>("Prefabs/Vizirs").text);
			Fill(manager.vizirs, (JArray)data["vizirs"], 0);
			Fill(manager.enemies, (JArray)data["enemies"], -1);
		}

		static void Fill(List<Vizir> list, JArray values, int sign)
		{
			for (int i = 0; i < values.Count; i++) {
				if (i == list.Count) list.Add(Engine.CreatePrefab("Vizir", typeof(Vizir)).GetComponent<Vizir>());
				var v = list[i];
				v.index = sign < 0 ? -i - 1 : i;
				v.skin = new Vizir.Skin { accessories = new Sprite[3], optionnal = new Sprite[3], shopAccessory = new Sprite[3], shopOptionnal = new Sprite[3], closedEyesIfShadow = new Sprite[3] };
				JsonUtility.FromJsonOverwrite(values[i].ToString(), v);
				v.name = v.trueName;
			}
		}

		/// <summary>The store's orbs: a row (its name's label, then the orb's holder) and the orbs' animation with its particles.</summary>
		public static Display_Orbes Orbs(Transform shop)
		{
			var d = Child(shop, "Orbs", typeof(Display_Orbes)).GetComponent<Display_Orbes>();
			var row = d.prefab_Orbe = UIPrefab<Orbe_Prefab>("Orbe_Prefab");
			Labels(row, "orbName");
			Child(row.transform, "orb");
			row.arrow_orbe = new Sprite[12];
			var orb = UIPrefab<OrbsIdentifier>("Orb");
			foreach (var layer in new[] { "layer001", "layer002", "particles", "arrow", "canonball" }) Child(orb.transform, layer);
			orb.transform.GetChild(2).gameObject.AddComponent<ParticleSystem>();
			orb.layer001 = orb.transform.GetChild(0).gameObject;
			orb.layer002 = orb.transform.GetChild(1).gameObject;
			orb.arrow = orb.transform.GetChild(3).gameObject;
			orb.canonball = orb.transform.GetChild(4).gameObject;
			d.prefab_anim_orbe = new OrbsIdentifier[12];
			for (int i = 0; i < 12; i++) d.prefab_anim_orbe[i] = orb;
			PurchaseButton(d);
			Labels(d, "dispo_to_purchase", "title_orbe_selected", "description_orbe_selected");
			return d;
		}

		/// <summary>The hold-to-buy button of a store tab, its label first.</summary>
		static void PurchaseButton(Component display)
		{
			var button = Slot(display, "button_purchase", typeof(Image), typeof(UI_EventAllButtons));
			Set(display, "text_purchase", Child(button.transform, "text_purchase", typeof(Text), typeof(LocalizedText), typeof(Shadow), typeof(CanvasGroup)).GetComponent<Text>());
		}

		/// <summary>The store's emotes: a cell (its name's label, the possession icon that takes the barrel roll's taps, the emote).</summary>
		public static Display_Emojis Emotes(Transform shop)
		{
			var d = Child(shop, "Emotes", typeof(Display_Emojis)).GetComponent<Display_Emojis>();
			var cell = d.prefab_Orbe = UIPrefab<Emoji_Prefab>("Emoji_Prefab");
			Labels(cell, "emoteName");
			Slot(cell, "i_possession", typeof(EasterEggEmoteTrigger));
			PurchaseButton(d);
			Labels(d, "dispo_to_purchase", "title_emoji_selected", "description_emoji_selected");
			// Its first enable selects the first emote, which exists once Init_Boutique has made the cells.
			d.RefreshOnLoad = false;
			return d;
		}

		/// <summary>The store's quotes: a row with its title's label; the free quotes' counter shows its number on its first child.</summary>
		public static Display_Devises Quotes(Transform shop)
		{
			var d = Child(shop, "Quotes", typeof(Display_Devises)).GetComponent<Display_Devises>();
			var row = d.Quotes_Prefab = UIPrefab<Devise_Prefab>("Devise_Prefab");
			Labels(row, "titleQuote");
			PurchaseButton(d);
			Child(Slot(d, "notif_gratis_quotes"), "count", typeof(Text));
			return d;
		}

		/// <summary>The store's vizirs: a row with its avatar, name and number labels and its two equip buttons.</summary>
		public static Display_Vizir VizirList(Transform shop)
		{
			var d = Child(shop, "Vizirs", typeof(Display_Vizir)).GetComponent<Display_Vizir>();
			var row = UIPrefab<Vizir_Prefab>("Vizir_Prefab", typeof(CanvasGroup));
			Set(d, "vizir_Prefab", row);
			Set(row, "vizirAvatarPrefab", Child(row.transform, "avatar", typeof(Animator), typeof(VizirAvatarController)));
			Set(row, "vizirName", Child(row.transform, "name", typeof(Text), typeof(LocalizedText)));
			Set(row, "vizirNumber", Child(row.transform, "number", typeof(Text), typeof(LocalizedText)));
			var dual = Slot(row, "dualButtons");
			foreach (var b in new[] { "setMain", "setSecondary" }) Child(dual, b, typeof(Image), typeof(Button));
			var anim = UIPrefab<Image>("unlockAnim");
			Child(anim.transform, "light", typeof(Image));
			Set(row, "unlockAnim_Prefab", anim.gameObject);
			return d;
		}

		/// <summary>
		/// The vizir panel: hidden until its animator's "On" shows it; its six accessory slots (the
		/// slot's frame, its image first); the labels and the buy button the code reads.
		/// </summary>
		public static UI_ProfilPanel VizirPanel(UI_MainController main)
		{
			var holder = Child(main.transform, "VizirPanel", typeof(Animator), typeof(AnimatorClips));
			holder.GetComponent<AnimatorClips>().Add("On", 0f, "ShowChildren").Add("Off", 0.5f, "HideChildren");
			var p = Child(holder, "ProfilPanel", typeof(UI_ProfilPanel)).GetComponent<UI_ProfilPanel>();
			p.gameObject.SetActive(false);
			Set(p, "vizirPanel", holder.GetComponent<Animator>());
			Set(p, "displayVizir", main.display_vizir);
			var slots = Slot(p, "accessoriesParent");
			var images = new Image[6];
			for (int i = 0; i < 6; i++)
				images[i] = Child(Child(slots, "accessory" + i, typeof(Image), typeof(Animator), typeof(Button)), "item", typeof(Image)).GetComponent<Image>();
			Set(p, "accessoriesImage", images);
			Slot(p, "purchaseOrUnlockableText", typeof(Text), typeof(LocalizedText));
			var buy = (Button)Slot(p, "purchaseButton", typeof(Image)).GetComponent<Button>();
			buy.targetGraphic = buy.GetComponent<Image>();
			Labels(p, "titleButtonText");
			return p;
		}

		/// <summary>
		/// The bank: its six articles (a card: the amount and its icon, the image, the title's
		/// label) and the header whose fourth child shows the chosen article (its title row with
		/// the amount, its subtitle, description and image).
		/// </summary>
		public static Display_Bank_Amethystes Bank(Transform shop)
		{
			var d = Child(shop, "Bank", typeof(Display_Bank_Amethystes)).GetComponent<Display_Bank_Amethystes>();
			var card = UIPrefab<Bank_Article>("Bank_Article", typeof(Canvas));
			var amount = Child(card.transform, "amount");
			Child(amount, "quantity", typeof(Text));
			Child(amount, "icon", typeof(Image));
			Child(card.transform, "image", typeof(Image));
			Child(card.transform, "title", typeof(Text), typeof(LocalizedText));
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
			PurchaseButton(d);
			return d;
		}
	}
}

/// <summary>
/// Stands for an Animator's clips where a job waits on them (the engine stand-in plays none):
/// when a clip's trigger is set, the clip's animation events are sent to the object after its
/// length; a clip without a trigger plays each time the object is enabled. ShowChildren and
/// HideChildren are the events of the clips that show or hide a panel.
/// </summary>
public class AnimatorClips : MonoBehaviour
{
	[Serializable]
	public class Clip
	{
		public string trigger;
		public float length;
		public string[] events;
	}

	public List<Clip> clips = new List<Clip>();

	public AnimatorClips Add(string trigger, float length, params string[] events)
	{
		clips.Add(new Clip { trigger = trigger, length = length, events = events });
		return this;
	}

	void OnEnable()
	{
		foreach (var clip in clips)
			if (string.IsNullOrEmpty(clip.trigger)) StartCoroutine(Play(clip));
	}

	void Update()
	{
		var animator = GetComponent<Animator>();
		foreach (var clip in clips)
			if (!string.IsNullOrEmpty(clip.trigger) && animator.GetBool(clip.trigger)) {
				animator.ResetTrigger(clip.trigger);
				StartCoroutine(Play(clip));
			}
	}

	System.Collections.IEnumerator Play(Clip clip)
	{
		if (clip.length > 0) yield return new WaitForSeconds(clip.length);
		foreach (var e in clip.events) SendMessage(e);
	}

	void ShowChildren() { foreach (Transform child in transform) child.gameObject.SetActive(true); }

	void HideChildren() { foreach (Transform child in transform) child.gameObject.SetActive(false); }
}
