/*
 * Keeps the vizier templates (vizirs and enemies) and eight working Vizir slots that are filled by
 * cloning templates. Slot 0 is the main vizier, slot 1 the secondary, slots 2 and 3 the opponent
 * pair, and slots 4 onward the adventure viziers. On first load, the saved equipment is applied to
 * the templates before the main and secondary slots are cloned from them. NetworkSkin, its
 * eight-int array form and EmptySkin share one layout: index, accessory, optional and orb for each
 * of two viziers.
 */
using System;
using System.Collections.Generic;
using Global = Mellarel.Global;
using Random = UnityEngine.Random;

using static ItemSaveWrapper;

/// <summary>
/// The VizirManager handles most aspects of the vizirs, it also has a list of each vizir (7 at release).
/// </summary>
public class VizirManager : MonoSingleton<VizirManager>
{
	/// <summary>
	/// When set, this replaces both MainVizir and SecondaryVizir; assigning null restores the
	/// slots.
	/// </summary>
	private static Vizir overrideVizir;

	private Vizir[] vizirSlots;

	public List<Vizir> vizirs = new List<Vizir>();
	public List<Vizir> enemies = new List<Vizir>();

	////////////////Actual way to get vizirs informations: current vizirs + opponent + vizir used in adventure
	public static Vizir MainVizir => overrideVizir == null ? instance.vizirSlots[0] : overrideVizir;

	public static Vizir SecondaryVizir => overrideVizir == null ? instance.vizirSlots[1] : overrideVizir;

	public static Vizir OverrideVizir
	{
		set { overrideVizir = value; }
	}

	public static Vizir MainOpponent
	{
		get
		{
			// Re-clones slots 2 and 3 from the network data on every read, so direct changes to
			// those slots are overwritten while an opponent is present.
			if(GameManager.Opponent.IsHere)
				ParseOpponentSkins(GameManager.Opponent.Skin);
			return instance.vizirSlots[2];
		}
	}

	public static Vizir SecondaryOpponent
	{
		get
		{
			if (GameManager.Opponent.IsHere)
				ParseOpponentSkins(GameManager.Opponent.Skin);
			return instance.vizirSlots[3];
		}
	}

	public static List<Vizir> Vizirs => instance.vizirs;

	public static List<Vizir> Enemies => instance.enemies;

    public static Vizir Mummy
	{
		get
		{
			foreach (Vizir enemy in instance.enemies)
			{
				if (enemy.mummy) return enemy;
			}

			return null;
		}
	}

    public static Vizir Shadow
    {
        get
        {
            foreach (Vizir enemy in instance.enemies)
            {
                if (enemy.shadow) return enemy;
            }

            return null;
        }
    }

    public static UnityEngine.Sprite EmptySprite => instance.emptySprite;

	public static bool EquipmentLoaded => instance.equipmentLoaded;

	/// <summary>
	/// Returns a fresh array on each call: vizier 0 with accessory 1, optional 0 and orb 0, then
	/// vizier 1 with the same equipment.
	/// </summary>
	public static int[] EmptySkin => new int[] { 0, 1, 0, 0, 1, 1, 0, 0 };
	#region When starting game, setting vizirs and allies

	public UnityEngine.Sprite spriteConstruction0, spriteConstruction1;
	public UnityEngine.Sprite emptySprite;
	private bool equipmentLoaded;

	protected override void Awake()
	{
		base.Awake();

		// These are eight components on this GameObject; until a template is cloned in, Vizir's
		// field defaults give each one accessory 1.
		instance.vizirSlots = new Vizir[8];

		for (int i = 0; i < instance.vizirSlots.Length; i++)
		{
			instance.vizirSlots[i] = gameObject.AddComponent<Vizir>();
		}
	}

	private void Start()
	{
		if (!SaveManager.instanceExists) return;
		Global.Events.OnFirstLoad.Do(OnFirstLoad);
	}

	void OnFirstLoad()
	{
		// Equipment goes onto the templates first, so the clones made by SetMainVizir and
		// SetSecondaryVizir include it.
		foreach (Vizir vizir in vizirs)
		{
			vizir.Equip(
				SaveManager.PlayerSaveInfo.GetEquippedItem(vizir.index, true),
				SaveManager.PlayerSaveInfo.GetEquippedItem(vizir.index, false)
				);
		}

		SetMainVizir(SaveManager.PlayerSaveInfo.equipedSkin);
		SetSecondaryVizir(SaveManager.PlayerSaveInfo.equipedSkin_Sec);

		equipmentLoaded = true;
	}
	#endregion

	/// <summary>
	/// Returns a vizir based off their ID (their position in the array).
	/// Clone to avoid modifying the prototype of a vizir in the VizirManager!
	/// </summary>
	/// <param name="index">Index (negative for enemies).</param>
	/// <returns></returns>
	public static Vizir GetVizir(int index)
	{
		// Negative indexes address enemies: -1 gives enemies[0] and -2 gives enemies[1]. The
		// template itself is returned, not a copy.
		return index < 0 ? instance.enemies[-index - 1] : instance.vizirs[index];
	}

	public static AbstractVizir GetVizir(int[] infos)
	{
		return GetVizir(infos[0], infos[1], infos[2]);
	}

	public static AbstractVizir GetVizir(int index, int acc, int opt = 0)
	{
		return new AbstractVizir(index, acc, opt);
	}

	public static int EquipedStatus(int id)
	{
		// Slot 0 is checked first, so an id that matches both slots reports 1.
		if (id == instance.vizirSlots[0].index)
			return 1;
		if (id == instance.vizirSlots[1].index)
			return 2;
		return 0;
	}

	/// <summary>
	/// When a player login, first, check if they possess the first non-hidden vizirs. If not, it adds it.
	/// </summary>
	public static void CheckFirstUnlock()
	{
		// If vizier 0 or vizier 1 is not yet acquired, it is granted and put in the main slot or
		// the secondary slot respectively.
		for (int firstVizirID = 0; firstVizirID < 2; ++firstVizirID)
		{
			if (!HasAcquiredItem(eTypeItem.Vizir, firstVizirID))
			{
				AddItem(eTypeItem.Vizir, firstVizirID);
                SetVizir(firstVizirID == 0, firstVizirID);
            }
		}
	}

	/// <summary>
	/// For any vizier exactly one of these two is true, decided by whether unlockLevel is -1.
	/// </summary>
	public static bool IsUnlockable(int vizirID) => Vizirs[vizirID].unlockLevel == -1 ? false : true;

	public static bool IsPurchasable(int vizirID) => Vizirs[vizirID].unlockLevel == -1;

	public static bool IsOwned(int vizirID) => HasAcquiredItem(eTypeItem.Vizir, vizirID);

	public static bool IsHidden(int index) => instance.vizirs[index].hidden;

	public static bool IsEquiped(int vizirID) => EquipedStatus(vizirID) > 0;

	public static bool IsAvailable(int vizirID) => HasUnlockedItem(eTypeItem.Vizir, vizirID);

	public static bool IsBlockedInStore(int vizirID) => !IsOwned(vizirID) && !IsAvailable(vizirID) && !IsHiddenInStore(vizirID);

	/// <summary>
	/// IsVisibleInStore works out to "owned, available, or not hidden", so the only vizier it
	/// rejects is a hidden one that is neither owned nor available.
	/// </summary>
	public static bool IsHiddenInStore(int vizirID) => IsHidden(vizirID) && !IsOwned(vizirID) && !IsAvailable(vizirID);

	public static bool IsVisibleInStore(int vizirID) => IsOwned(vizirID) || IsAvailable(vizirID) || IsBlockedInStore(vizirID);

	/// <summary>
	/// Both orbs come from the single saved iOrbEquiped value.
	/// </summary>
	public static NetworkSkin GetNetworkSkins()
	{
		return new NetworkSkin
		{
			vizir1Index = MainVizir.index,
			vizir1Accessory1 = MainVizir.Accessory,
			vizir1Accessory2 = MainVizir.Optionnal,
			vizir1Orb = SaveManager.PlayerSaveInfo.iOrbEquiped,
			vizir2Index = SecondaryVizir.index,
			vizir2Accessory1 = SecondaryVizir.Accessory,
			vizir2Accessory2 = SecondaryVizir.Optionnal,
			vizir2Orb = SaveManager.PlayerSaveInfo.iOrbEquiped
		};
	}

	/// <summary>
	/// This might only have a few current implementations, but specific structures to handle them could be added later.
	/// </summary>
	[Serializable]
	public class NetworkSkin
	{
		public int vizir1Index;
		public int vizir1Accessory1;
		public int vizir1Accessory2;
		public int vizir1Orb;
		public int vizir2Index;
		public int vizir2Accessory1;
		public int vizir2Accessory2;
		public int vizir2Orb;

		public NetworkSkin SetVizir1(int vizir, int acc1, int acc2, int orb)
		{
			this.vizir1Index = vizir;
			this.vizir1Accessory1 = acc1;
			this.vizir1Accessory2 = acc2;
			this.vizir1Orb = orb;
			return this;
		}
		public NetworkSkin SetVizir2(int vizir, int acc1, int acc2, int orb)
		{
			this.vizir2Index = vizir;
			this.vizir2Accessory1 = acc1;
			this.vizir2Accessory2 = acc2;
			this.vizir2Orb = orb;
			return this;
		}
	}

	/// <summary>
	/// A structure to encompass a Vizir and its accessories with an index and two IDs.
	/// </summary>
	public class AbstractVizir
	{
		public int index;
		public int acc, opt;

		public AbstractVizir(int index, int acc, int opt)
		{
			this.index = index;
			this.acc = acc;
			this.opt = opt;
		}
	}

	public static void UpdateMainVizir()
	{
		// Re-clones the slot from its template using the slot's own index, which picks up template
		// changes such as equipment and rewrites the saved choice.
		SetMainVizir(instance.vizirSlots[0].index);
	}

	public static void UpdateSecondaryVizir()
	{
		SetSecondaryVizir(instance.vizirSlots[1].index);
	}

	public static void SetVizir(bool main, int id)
	{
		if (main) SetMainVizir(id);
		else SetSecondaryVizir(id);
	}

	/// <summary>
	/// Set the main vizir ingame. Also sets it in the save info.
	/// </summary>
	/// <param name="i">The ID of the vizir.</param>
	public static void SetMainVizir(int i)
	{
		instance.vizirSlots[0].CloneFrom(Vizirs[i]);
		if (SaveManager.instanceExists)
			SaveManager.PlayerSaveInfo.equipedSkin = i;
    }

	/// <summary>
	/// Set the secondary vizir ingame. Also sets it in the save info.
	/// </summary>
	/// <param name="i">The ID of the vizir.</param>
	public static void SetSecondaryVizir(int i)
	{
		instance.vizirSlots[1].CloneFrom(Vizirs[i]);
		if (SaveManager.instanceExists)
			SaveManager.PlayerSaveInfo.equipedSkin_Sec = i;
    }

	#region Skin set while in-game
	/// <summary>
	/// Prepares the opponent vizirs by filling their information from
	/// the vizirs array and the right accessories.
	/// </summary>
	/// <param name="skins">The opponent's vizirs, accessories and orbs.</param>
	private static void ParseOpponentSkins(NetworkSkin skins)
	{
		// The clone comes first because it overwrites equipment. The property setters then clamp
		// the network values through CheckValues, so an accessory of 7 becomes 1.
		instance.vizirSlots[2].CloneFrom(GetOpponentTemplate(skins.vizir1Index));
		instance.vizirSlots[2].Accessory = skins.vizir1Accessory1;
		instance.vizirSlots[2].Optionnal = skins.vizir1Accessory2;
		instance.vizirSlots[2].Orb = skins.vizir1Orb;

		instance.vizirSlots[3].CloneFrom(GetOpponentTemplate(skins.vizir2Index));
		instance.vizirSlots[3].Accessory = skins.vizir2Accessory1;
		instance.vizirSlots[3].Optionnal = skins.vizir2Accessory2;
		instance.vizirSlots[3].Orb = skins.vizir2Orb;
	}

	private static Vizir GetOpponentTemplate(int index)
	{
		// With 7 vizirs, an index of 7 or -1 falls back to vizirs[0]; opponents never select enemy
		// templates.
		return (index >= 0 && index < Vizirs.Count) ? Vizirs[index] : Vizirs[0];
	}

	public static void SetOpponents(Vizir[] viz, bool resetAccessories)
	{
		// viz needs at least two entries: viz[0] fills slot 2 and viz[1] fills slot 3.
		for (int i = 2; i <= 3; i++)
		{
			instance.vizirSlots[i].CloneFrom(viz[i - 2]);

			// The defaults are applied after the clone, which would otherwise overwrite them.
			if (resetAccessories)
			{
				instance.vizirSlots[i].Accessory = 1;
				instance.vizirSlots[i].Optionnal = 0;
			}
		}
	}

	public static void ResetOpponents()
	{
		instance.vizirSlots[2].Reset();
		instance.vizirSlots[3].Reset();
	}

	/// <summary>
	/// The slot is who + 4, so with eight slots who ranges from 0 to 3. infos holds index,
	/// accessory and optional, and a negative index selects an enemy; Equip stores the accessories
	/// unchecked.
	/// </summary>
	public static void SetAdventureVizir(int who, int[] infos)
	{
		if (infos == null) return;
		instance.vizirSlots[who + 4].CloneFrom(GetVizir(infos[0]));
		instance.vizirSlots[who + 4].Equip(infos[1], infos[2]);
	}

	public static Vizir GetAdventureVizir(int who) => instance.vizirSlots[who + 4];
	#endregion

	public static int[,] GetEmptyEquipmentArray()
	{
		// Has one row per template: column 0 is the accessory, set to 1, and column 1 is the
		// optional accessory, set to 0.
		int[,] emptyArray = new int[Vizirs.Count, 2]; //For setting equipment.
		for (int i = 0; i < Vizirs.Count; i++)
		{
			emptyArray[i, 0] = 1;
			emptyArray[i, 1] = 0; //Init skins.
		}

		return emptyArray;
	}

	public static void CheckNewVizirUnlockInSaveManager()
	{
		foreach (Vizir vizir in Vizirs)
		{
			if (vizir.index == 0 || vizir.index == 1)
			{
				if (!HasUnlockedOrAcquiredItem(eTypeItem.Vizir, vizir.index))
				{
					AddItem(eTypeItem.Vizir, vizir.index);
					SetVizir(vizir.index == 0, vizir.index);
                }
			}
			else
			{
				// Requires an exact match, so the vizier unlocks only if this runs while the
				// player is at that very level.
				if (vizir.unlockLevel == SaveManager.PlayerSaveInfo.playerLevel)
				{
					UnlockVizir(vizir.index);
                    if (MenuManager.UIMainController)
                    {
                        MenuManager.UIMainController.display_vizir.UpdateVizir(vizir.index);
                    }
                }
			}
		}
	}

	public static int[] NetworkSkinToArray(NetworkSkin skin)
	{
		// NetworkSkinFromArray reads this layout back, and the array it receives needs at least
		// eight entries.
		int[] array = new int[8];

		array[0] = skin.vizir1Index;
		array[1] = skin.vizir1Accessory1;
		array[2] = skin.vizir1Accessory2;
		array[3] = skin.vizir1Orb;
		array[4] = skin.vizir2Index;
		array[5] = skin.vizir2Accessory1;
		array[6] = skin.vizir2Accessory2;
		array[7] = skin.vizir2Orb;

		return array;
	}

	public static NetworkSkin NetworkSkinFromArray(int[] args)
	{
		return new NetworkSkin
		{
			vizir1Index = args[0],
			vizir1Accessory1 = args[1],
			vizir1Accessory2 = args[2],
			vizir1Orb = args[3],
			vizir2Index = args[4],
			vizir2Accessory1 = args[5],
			vizir2Accessory2 = args[6],
			vizir2Orb = args[7]
		};
	}
}
