/*
 * Describes one vizier as a component: its art (Skin), its lore (Story), its voice clips (Voice),
 * a set of flags, and its current equipment (orb, accessory and optional accessory). The same
 * class is used both for templates and for working slots that CloneFrom fills from a template.
 * Skin, Story and Voice are classes, so clones share those objects by reference. The sprite
 * getters turn the stored equipment numbers, or a forced number, into indexes into the skin
 * arrays.
 */
using System;
using UnityEngine;

using static CustomColors;
using System.Runtime.CompilerServices;
using URandom = UnityEngine.Random;

/// <summary>
/// Defines a Vizir object.
/// </summary>
public class Vizir : MonoBehaviour
{
	public int index;
	
	[Tooltip("The actual, unlocalized name of the Vizier. Used to identify them quickly and as a fallback should LocalizationManager be not instantiated.")]
	public string trueName;

	public Skin skin;
	public Story story;
	public Voice voice;
	public int price;
	private int orb;
	/// <summary>
	/// Accessory numbers are one-based (1 to 3), while optionnal uses 0 for nothing and 1 to 3 for
	/// a sprite.
	/// </summary>
	private int accessory = 1;
	private int optionnal;
	/// <summary>
	/// VizirManager treats -1 as purchasable and any other value as an unlock level.
	/// </summary>
	public int unlockLevel = -1;

	public bool invertAccessories = false;
	public bool eyesBelow = false;
	public bool eyesWithin = false;
	public bool enemy = false;
	public bool beast = false;
	public bool mummy = false;
	public bool shadow = false;
	public bool playableShadow;
	public bool hasAccessories = true;

	public bool hidden = false;

    public float extraEyesYOffset = 0;

	public bool isAvailable = true;

	#region Vizir properties

	public int Orb
	{
		get { return orb; }
		// Each setter re-validates all three equipment values through CheckValues, not only the
		// one written.
		set { orb = value; CheckValues(); }
	}

	public int Accessory
	{
		get { return accessory; }
		set { accessory = value; CheckValues(); }
	}

	public int Optionnal
	{
		get { return optionnal; }
		set { optionnal = value; CheckValues(); }
	}

	public string NameKey => story != null ? story.Name : string.Empty;

	public string Name
	{
		get
		{
			if (story == null) return "ERROR";

			// Falls back to trueName when no LocalizationManager exists or it lacks the key.
			return LocalizationManager.instanceExists ? LocalizationManager.HasKey(story.Name) ? LocalizationManager.GetLocalizedText(story.Name) : trueName : trueName;
		}
	}

	/// <summary>
	/// Unlike the property setters, this stores the values as given, with no range check.
	/// </summary>
	public void Equip(int acc, int opt)
	{
		accessory = acc;
		optionnal = opt;
	}

	#endregion

	/// <summary>
	/// Out-of-range values are reset to defaults rather than to the nearest bound: orb 0 to 11 else
	/// 0, accessory 1 to 3 else 1, optionnal 0 to 3 else 0; for example, setting Accessory to 5
	/// leaves 1.
	/// </summary>
	private void CheckValues()
	{
		orb = (orb >= 0 && orb < 12) ? orb : 0;
		accessory = (accessory >= 1 && accessory < 4) ? accessory : 1;
		optionnal = (optionnal >= 0 && optionnal < 4) ? optionnal : 0;
	}

	/// <summary>
	/// Returns what accessory should be on. This factors in accessory, and optionnal accessories.
	/// </summary>
	/// <returns>The accessory object.</returns>
	public Sprite GetAccessorySprite(int forced = -1) => GetAccessoryOrOptionnalSprite(true, forced);

	/// <summary>
	/// Returns what optionnal accessory should be on. This factors in accessory, and optionnal accessories.
	/// </summary>
	/// <returns>The accessory object.</returns>
	public Sprite GetOptionnalSprite(int forced = -1) => GetAccessoryOrOptionnalSprite(false, forced);

	/// <summary>
	/// Uses the one-based equipped accessory, or forced when it isn't -1; for example, forced 2
	/// reads closedEyesIfShadow[1].
	/// </summary>
	public Sprite GetClosedEyesIfShadow(int forced = -1) => skin.closedEyesIfShadow[forced == -1 ? accessory - 1 : forced - 1];

	/// <summary>
	/// For the accessory, a forced value of 1 or more overrides the equipped one. For the optional
	/// slot, a negative forced uses the equipped value, and a value of zero returns null. For
	/// example, forced -1 with optionnal 2 returns skin.optionnal[1].
	/// </summary>
	private Sprite GetAccessoryOrOptionnalSprite(bool acc, int forced)
	{
		if (enemy) return null;

		if (skin == null || Utils.IsNullOrEmpty(skin.accessories) || Utils.IsNullOrEmpty(skin.optionnal))
		{
			Debug.LogError($"Vizir {Name} doesn't have a skin set, or not enough accessories.");
			return null;
		}
		return acc ?
			skin.accessories[forced >= 1 ? forced - 1 : accessory - 1] :
			forced < 0 ?
				optionnal == 0 ? null : skin.optionnal[optionnal - 1] :
				forced == 0 ? null : skin.optionnal[forced - 1]
			;
	}

	/// <summary>
	/// Concatenates shopAccessory then shopOptionnal: with 3 and 2 entries, indexes 0 to 2 hold
	/// accessories and 3 to 4 hold optional items.
	/// </summary>
	public Sprite[] AllItems()
	{
		Sprite[] sprs = new Sprite[skin.shopAccessory.Length + skin.shopOptionnal.Length];

		for (int i = 0; i < sprs.Length; i++)
		{
			if (i < skin.shopAccessory.Length)
				sprs[i] = skin.shopAccessory[i];
			else
				sprs[i] = skin.shopOptionnal[i - skin.shopAccessory.Length];
		}

		return sprs;
	}

	/// <summary>
	/// Clone a vizir, with all values including equipment.
	/// </summary>
	/// <param name="vizir">A template Vizir.</param>
	public void CloneFrom(Vizir vizir)
	{
		if(vizir == null)
			return;

		index = vizir.index;
		trueName = vizir.trueName;
		skin = vizir.skin;
		voice = vizir.voice;
		story = vizir.story;

		// Reads the template's backing fields directly, so the values are copied without passing
		// through CheckValues.
		orb = vizir.orb;
		accessory = vizir.accessory;
		optionnal = vizir.optionnal;

		invertAccessories = vizir.invertAccessories;
		eyesBelow = vizir.eyesBelow;
		eyesWithin = vizir.eyesWithin;
		enemy = vizir.enemy;
		beast = vizir.beast;
		mummy = vizir.mummy;
		shadow = vizir.shadow;
		playableShadow = vizir.playableShadow;
		unlockLevel = vizir.unlockLevel;
		hidden = vizir.hidden;
		hasAccessories = vizir.hasAccessories;
		extraEyesYOffset = vizir.extraEyesYOffset;
		isAvailable = vizir.isAvailable;
	}

	/// <summary>
	/// Resetting gives accessory 1 and optional 0, the same defaults that CheckValues falls back
	/// to.
	/// </summary>
	public VizirManager.AbstractVizir MakeAbstract(bool resetAccessories = false) =>
		new VizirManager.AbstractVizir(index, resetAccessories ? 1 : accessory, resetAccessories ? 0 : optionnal);
	

	/// <summary>
	/// Only the references and the index are cleared; equipment and flags keep their last values.
	/// </summary>
	public void Reset()
	{
		skin = null;
		voice = null;
		story = null;
		index = 0;
	}

	[Serializable]
	public class Skin
	{
		public Sprite head;
		public Sprite shoulders;

		public Sprite eyesOpen;
		public Sprite eyesClosed;

		public Sprite mouthOpen;
		public Sprite mouthClosed;

		public Sprite[] accessories;
		public Sprite[] optionnal;

		public Sprite[] shopAccessory;
		public Sprite[] shopOptionnal;

		public Sprite[] closedEyesIfShadow;

		public Sprite enemySkin;
	}

	[Serializable]
	public class Story
	{
		[SerializeField, Tooltip("should be a localization key")]
		private string name;

		public int age;
		public string background;
		public string quote;
		public string causeOfImprisonment;
		public string accessory1Name;
		public string accessory2Name;

		public string Name => name;
	}

	[Serializable]
	public class Voice
	{
		/// <summary>
		/// These counters start at zero per Voice instance. Because Vizir copies Voice by
		/// reference, clones of one template advance the same counters.
		/// </summary>
		private int shortCycle;
		private int mediumCycle;
		private int longCycle;

		/// <summary>
		/// Holds three groups of three clips: 0 to 2 short, 3 to 5 medium, 6 to 8 long.
		/// </summary>
		public AudioClip[] voiceClips = new AudioClip[9];
		
		public AudioClip[] emotes = new AudioClip[12];

		/// <summary>
		/// The setters discard values, and each read advances a cycle, so reading shortClip twice
		/// returns two different clips.
		/// </summary>
		public AudioClip shortClip { get => GetShortClip(); set { } }
		public AudioClip mediumClip { get => GetMediumClip(); set { } }
		public AudioClip longClip { get => GetLongClip(); set { } }

        #region Audioclip gets
        private AudioClip GetShortClip()
		{
			// The read happens before the increment, and the modulo wraps 3 back to 0, so calls
			// return clips 0, 1, 2, 0 and so on.
			AudioClip clip = voiceClips[shortCycle++];
			shortCycle %= 3;
			return clip;
		}

		private AudioClip GetMediumClip()
		{
			AudioClip clip = voiceClips[mediumCycle++ + 3];
			mediumCycle %= 3;
			return clip;
		}

		private AudioClip GetLongClip()
		{
			AudioClip clip = voiceClips[longCycle++ + 6];
			longCycle %= 3;
			// A missing long clip falls back to the next medium clip, which also advances the
			// medium cycle.
			return clip ?? GetMediumClip(); ;
		}

		#endregion

		/// <summary>
		/// Each emote property maps an Emotes value to its slot in the twelve-element emotes array.
		/// </summary>
		public AudioClip laughing { get => emotes[(int)Emotes.Laughing]; set => emotes[(int)Emotes.Laughing] = value; }
		public AudioClip oops { get => emotes[(int)Emotes.Oops]; set => emotes[(int)Emotes.Oops] = value; }
		public AudioClip happy { get => emotes[(int)Emotes.Happy]; set => emotes[(int)Emotes.Happy] = value; }
		public AudioClip sad { get => emotes[(int)Emotes.Sad]; set => emotes[(int)Emotes.Sad] = value; }
		public AudioClip surprised { get => emotes[(int)Emotes.Surprised]; set => emotes[(int)Emotes.Surprised] = value; }
		public AudioClip angry { get => emotes[(int)Emotes.Angry]; set => emotes[(int)Emotes.Angry] = value; }
		public AudioClip humming { get => emotes[(int)Emotes.Humming]; set => emotes[(int)Emotes.Humming] = value; }
		public AudioClip bored { get => emotes[(int)Emotes.Bored]; set => emotes[(int)Emotes.Bored] = value; }
		public AudioClip mocking { get => emotes[(int)Emotes.Mocking]; set => emotes[(int)Emotes.Mocking] = value; }
		public AudioClip perplex { get => emotes[(int)Emotes.Perplex]; set => emotes[(int)Emotes.Perplex] = value; }
		public AudioClip kissing { get => emotes[(int)Emotes.Kissing]; set => emotes[(int)Emotes.Kissing] = value; }
		public AudioClip tribal { get => emotes[(int)Emotes.Tribal]; set => emotes[(int)Emotes.Tribal] = value; }
	}
}
