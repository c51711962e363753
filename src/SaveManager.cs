using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// The player's save: one JsonUtility file per part under persistentDataPath/Save (player,
/// settings, stats, adventure, moredata, globalstats, levels, and room while an online duel
/// runs). Awake loads it, a new save where a file is missing; Start runs the login checks and
/// fires OnFirstLoad.
/// </summary>
public class SaveManager : MonoSingleton<SaveManager>
{
	const int k_maxLevel = 100;
	const int k_nbQuests = 10;

	/// <summary>Amethysts given on reaching each level (Inspector values).</summary>
	public int[] m_moneyRewardByLevel = new int[k_maxLevel + 1];

	public const int CharPseudoLimit = 15;
	public const string DefaultPseudo = "Vizir";
	public const string ForbiddenPseudo = "Vizir";

	public static PlayerInfo PlayerSaveInfo = new PlayerInfo();
	public static SettingsInfo SettingsSaveInfo = new SettingsInfo();
	public static StatsInfo StatsSaveInfo = new StatsInfo();
	public static AdventureInfo AdventureSaveInfo = new AdventureInfo();
	public static GlobalStatsInfo GlobalStatsSaveInfo = new GlobalStatsInfo();
	public static MoreDataInfo MoreData = new MoreDataInfo();
	static LevelList m_levels = new LevelList();

	public static bool FirstLoadIsDone { get; private set; }

	/// <summary>Menu state kept for the session only.</summary>
	public static float BinaryScrollPos, SimpleScrollPos, SecretScrollPos;
	public static string[] TwoLastsTextsMainMenu = new string[2];

	float m_playTimeToCount;

	#region Types
	public enum eLevelType { Normal, AlreadyRefused, Draft, Evaluating, Certified, Refused }

	public static class AIType
	{
		public const int Easy = 0;
	}

	[Serializable]
	public class PlayerInfo
	{
		public string pseudo = DefaultPseudo;
		public int playerLevel = 1, exp, virtualMoney;
		/// <summary>Owned items and unlocked ones not yet claimed, as ItemSaveWrapper writes them ("ORB_3").</summary>
		public List<string> allItems = new List<string>(), allItemsUnlocked = new List<string>();
		/// <summary>Bought accessories, slot + 6 * vizir.</summary>
		public List<int> Accessories_Vizir = new List<int>();
		public List<string> Player_Medals = new List<string>();
		public List<int> AllSecretsFinished = new List<int>();
		public int equipedSkin, equipedSkin_Sec = 1, iOrbEquiped, iQuoteEquiped, nb_devises_to_unlock;
		public bool BoughtFirewallAmethyst, Ad_Forced;
		public float endgameAdTimer;
		public int nbAdsAutorised, profileAdTimestamp, loyaltyPending, loyaltyUnlocked;
		public string lastLaunch = string.Empty;
		/// <summary>Accessory then optional item of vizir 0, then of vizir 1, ...</summary>
		[SerializeField] List<int> m_equipment = new List<int>();

		public List<string> AllAcquiredVizirs => allItems.FindAll(x => x.StartsWith("VIZIR_"));
		public List<string> AllUnlockedVizirs => allItemsUnlocked.FindAll(x => x.StartsWith("VIZIR_"));
		public List<string> AllHiddenAcquiredVizir => AllAcquiredVizirs.FindAll(x => VizirManager.IsHidden(Id(x)));
		public List<string> AllNonHiddenAcquiredVizir => AllAcquiredVizirs.FindAll(x => !VizirManager.IsHidden(Id(x)));
		public List<string> AllAcquiredEmojis => allItems.FindAll(x => x.StartsWith("EMOJI_"));
		public List<string> AllAcquiredQuotes => allItems.FindAll(x => x.StartsWith("DEVISE_"));
		public int nbSecretsFinished => AllSecretsFinished.Count;

		static int Id(string item) => int.Parse(item.Substring(item.IndexOf('_') + 1));

		public void BuyFireWallAmethyst()
		{
			BoughtFirewallAmethyst = true;
			SavePlayerInfo();
		}

		/// <summary>A positive count grants free quotes; no argument spends one.</summary>
		public void UnlockNewDevises(int count = -1) => nb_devises_to_unlock += count;

		public bool HasFinishedSecret(int secretIndex) => AllSecretsFinished.Contains(secretIndex);

		public void FinishSecret(int secretIndex)
		{
			if (!HasFinishedSecret(secretIndex))
				AllSecretsFinished.Add(secretIndex);
		}

		public Medal.Medal_Type GetLatestMedalType(bool simpleMode)
		{
			var medals = Utils.ConvertStringToMedalList(Player_Medals).FindAll(m => m.simpleMode == simpleMode);
			return medals.Count == 0 ? Medal.Medal_Type.None : medals.OrderBy(m => m.beginningDate).Last().GetMedal_Type();
		}

		/// <summary>A vizir never equipped wears accessory 1 and no optional item.</summary>
		public int GetEquippedItem(int vizirIndex, bool mainAccessory)
		{
			int i = 2 * vizirIndex + (mainAccessory ? 0 : 1);
			return i < m_equipment.Count ? m_equipment[i] : mainAccessory ? 1 : 0;
		}

		/// <summary>Slots 0-2 are accessories 1-3, slots 3-5 optional items 1-3.</summary>
		public void EquipItem(int vizirId, int slot)
		{
			SetEquipment(vizirId, slot < 3 ? slot + 1 : GetEquippedItem(vizirId, true), slot < 3 ? GetEquippedItem(vizirId, false) : slot - 2);
		}

		public void UnequipItem(int vizirId) => SetEquipment(vizirId, GetEquippedItem(vizirId, true), 0);

		void SetEquipment(int vizirId, int accessory, int optional)
		{
			while (m_equipment.Count < 2 * vizirId + 2)
				m_equipment.Add(m_equipment.Count % 2 == 0 ? 1 : 0);
			m_equipment[2 * vizirId] = accessory;
			m_equipment[2 * vizirId + 1] = optional;
			// The vizir itself wears it at once, as VizirManager does from the save at load.
			VizirManager.GetVizir(vizirId).Equip(accessory, optional);
		}
	}

	[Serializable]
	public class SettingsInfo
	{
		public string language, friendRoomName = string.Empty, opponentName = string.Empty;
		public bool useSounds = true, useMusics = true, solo = true, questSolo = true, hasRatedGame;
		public bool HasSeenSimpleAdventureLevels, HasSeenBinaryAdventureLevels;
		public int AiType, duelType, opponentSkin = -1;
		public GameManager.eTypeLevel typeLevel;
		public List<string> menuHelpBubbleRead = new List<string>();
	}

	[Serializable]
	public class StatsInfo
	{
		public int easyAiMatchesWon, easyAiMatchesLost, mediumAiMatchesWon, mediumAiMatchesLost;
		public int localMatchesWon, localMatchesLost, friendMatchesWon, friendMatchesLost, rankedMatchesWon, rankedMatchesLost;
		public int rankedMatchesWonThisTournamentSimple, rankedMatchesWonThisTournamentBinary;
		public int secondsInGame, sumCrushedBeetles, Emojis_Launched, Money_Spent, nbPalaceEvaluated;
		/// <summary>-2 until the duel success panel first opens, -1 for no palier.</summary>
		public int currentPalierDuelSuccess = -2;
		/// <summary>Palier (1 to 4) of each of Success_Manager's 19 successes.</summary>
		public int[] Paliers_Success = Enumerable.Repeat(1, 19).ToArray();
		public bool HasSeenDialogPrompt, HasSeenSuddenDeath, ignoreStory;

		public int localMatchesFinished => localMatchesWon + localMatchesLost;
		public int friendMatchesFinished => friendMatchesWon + friendMatchesLost;
		public int rankedMatchesFinished => rankedMatchesWon + rankedMatchesLost;
		public int rankedMatchesWonThisTournament => rankedMatchesWonThisTournamentSimple + rankedMatchesWonThisTournamentBinary;
		public int nbPalaceCertified => CreatedLevels.Count(x => x.type == eLevelType.Certified);

		/// <summary>Percentage of ranked matches won.</summary>
		public int Update_Ranked_Rate() => rankedMatchesFinished == 0 ? 0 : 100 * rankedMatchesWon / rankedMatchesFinished;

		public void AddPalacePlayed(string levelFile)
		{
			var played = MoreData.PlayedPalaces.Find(x => x.level == levelFile);
			if (played == null)
				MoreData.PlayedPalaces.Add(played = new PlayedPalace { level = levelFile });
			played.timesPlayed++;
		}

		public List<string> GetNewLevelsAmongst(List<string> levels) => levels.FindAll(l => !MoreData.PlayedPalaces.Exists(x => x.level == l));

		List<string> DefaultLevelsNeverPlayed => GetNewLevelsAmongst(MonoSingleton<LevelManager>.instance.defaultMellarelLevel.ConvertAll(x => x.name));

		public bool ItExistsAtLeastOneDefaultMellarelDuelLevelNeverPlayed() => DefaultLevelsNeverPlayed.Count > 0;

		public string GetRandomDefaultMellarelDuelLevelNeverPlayed() => Utils.GetRandomElementOfList(DefaultLevelsNeverPlayed);
	}

	/// <summary>
	/// Adventure progress per quest, simple and binary. A quest's row of the progress table holds
	/// 0 the room reached, 1 the turn-medal eligibility, 2 the beetle, 3 the timer, 4 the fragment.
	/// </summary>
	[Serializable]
	public class AdventureInfo
	{
		public int[] adventureSimpleProgress = new int[k_nbQuests], adventureBinaryProgress = new int[k_nbQuests];
		public bool[] adventureSimpleBeetleMedal = new bool[k_nbQuests], adventureBinaryBeetleMedal = new bool[k_nbQuests];
		public bool[] adventureSimpleTurnMedal = new bool[k_nbQuests], adventureBinaryTurnMedal = new bool[k_nbQuests];
		public bool[] simpleFragmentCollected = new bool[k_nbQuests], binaryFragmentCollected = new bool[k_nbQuests];
		public bool endGameSimple, endGameBinary;
		[NonSerialized] public int[,] adventureSimpleSaveLevelProgress = Table(null), adventureBinarySaveLevelProgress = Table(null);
		/// <summary>The two tables row by row, as JsonUtility keeps no two-dimensional array.</summary>
		[SerializeField] internal int[] m_simpleRooms, m_binaryRooms;
		/// <summary>Counters of the last room reached, [0] simple and [1] binary.</summary>
		[SerializeField] int[] m_nbTries = { 1, 1 }, m_totalMoves = new int[2];
		[SerializeField] float[] m_totalSeconds = new float[2];

		public int[] GetProgress(bool binary) => binary ? adventureBinaryProgress : adventureSimpleProgress;
		public int[,] GetSaveLevelProgress(bool binary) => binary ? adventureBinarySaveLevelProgress : adventureSimpleSaveLevelProgress;
		public bool[] GetBeetleMedal(bool binary) => binary ? adventureBinaryBeetleMedal : adventureSimpleBeetleMedal;
		public bool[] GetTurnMedal(bool binary) => binary ? adventureBinaryTurnMedal : adventureSimpleTurnMedal;
		public bool[] GetFragmentCollected(bool binary) => binary ? binaryFragmentCollected : simpleFragmentCollected;
		public int GetNbTriesLastRoom(bool binary) => m_nbTries[binary ? 1 : 0];
		public void SetNbTriesLastRoom(bool binary, int value) => m_nbTries[binary ? 1 : 0] = value;
		public int GetTotalMovesLastRoom(bool binary) => m_totalMoves[binary ? 1 : 0];
		public void SetTotalMovesLastRoom(bool binary, int value) => m_totalMoves[binary ? 1 : 0] = value;
		public float GetTotalSecondsLastRoom(bool binary) => m_totalSeconds[binary ? 1 : 0];
		public void SetTotalSecondsLastRoom(bool binary, float value) => m_totalSeconds[binary ? 1 : 0] = value;
	}

	/// <summary>Averages over every player's palaces.</summary>
	[Serializable]
	public class GlobalStatsInfo
	{
		public int nbCertified, nbToCertify, averageSecondsToFinish, averageNbTurnsToFinish, soloPercent;
	}

	[Serializable]
	public class PlayedPalace
	{
		public string level;
		public int timesPlayed;
	}

	[Serializable]
	public class MoreDataInfo
	{
		public bool TutorialMode = true, UseVoice = true;
		public float DuelSuccessProgress;
		public List<ClueSystemSaver.IDedSavedClue> Clues = new List<ClueSystemSaver.IDedSavedClue>();
		public List<ClueSystemSaver.IDedUnlockableClue> UnlockableClues = new List<ClueSystemSaver.IDedUnlockableClue>();
		/// <summary>Palaces played, and favourites changes, for the server (RequestCompressor).</summary>
		public List<PlayedPalace> PlayedPalaces = new List<PlayedPalace>();
		public List<string> Favorites = new List<string>(), Unfavorites = new List<string>();
		[SerializeField] List<NetworkManager.eBadge> m_badges = new List<NetworkManager.eBadge>();

		public bool PlayerOwnsBadge(NetworkManager.eBadge badge) => m_badges.Contains(badge);

		public void SetBadgeOwnership(NetworkManager.eBadge badge, bool owns)
		{
			m_badges.Remove(badge);
			if (owns)
				m_badges.Add(badge);
		}
	}

	/// <summary>A palace the player knows: the default ones (maker "mellarel"), downloaded ones, and the player's own (no maker).</summary>
	[Serializable]
	public class LevelInfo
	{
		public string file, nameKey, content, maker, creationDate;
		public int numberKey, favoritePercent, nbTotalRankedMatches, averageSecondsToFinish, averageNbTurnsToFinish, soloPercent;
		public eLevelType type;
		public bool isFavorite;

		public string GetMakerPseudo() => maker;
		public bool IsMellarelLevel() => maker == "mellarel";
	}

	[Serializable]
	class LevelList
	{
		public List<LevelInfo> levels = new List<LevelInfo>();
	}

	/// <summary>The online duel being played, kept so a restarted app can find it again.</summary>
	[Serializable]
	public class RoomInfo
	{
		public string roomName, levelFile, date;
		public bool ranked, hasUpdatedStats, receivedCongratulations;
		public int[] elos, ranks;
		public int startingPlayer;

		public RoomInfo(string roomName, bool ranked, string levelFile, string date, int[] elos, int[] ranks, bool hasUpdatedStats, int startingPlayer)
		{
			this.roomName = roomName;
			this.ranked = ranked;
			this.levelFile = levelFile;
			this.date = date;
			this.elos = elos;
			this.ranks = ranks;
			this.hasUpdatedStats = hasUpdatedStats;
			this.startingPlayer = startingPlayer;
		}
	}
	#endregion

	#region Load and quit
	protected override void Awake()
	{
		base.Awake();
		PlayerSaveInfo = Read<PlayerInfo>("player");
		SettingsSaveInfo = Read<SettingsInfo>("settings");
		StatsSaveInfo = Read<StatsInfo>("stats");
		AdventureSaveInfo = Read<AdventureInfo>("adventure");
		AdventureSaveInfo.adventureSimpleSaveLevelProgress = Table(AdventureSaveInfo.m_simpleRooms);
		AdventureSaveInfo.adventureBinarySaveLevelProgress = Table(AdventureSaveInfo.m_binaryRooms);
		GlobalStatsSaveInfo = Read<GlobalStatsInfo>("globalstats");
		MoreData = Read<MoreDataInfo>("moredata");
		m_levels = Read<LevelList>("levels");
	}

	/// <summary>The login checks need the other managers, which exist once every Awake has run.</summary>
	void Start()
	{
		if (string.IsNullOrEmpty(SettingsSaveInfo.language))
			SettingsSaveInfo.language = LocalizationManager.instance[Application.systemLanguage];
		if (VizirManager.instanceExists)
		{
			CheckData();
			VizirManager.CheckFirstUnlock();
		}
		FirstLoadIsDone = true;
		Mellarel.Global.Events.OnFirstLoad.SetEventReady();
	}

	/// <summary>Counts play time in whole seconds.</summary>
	void Update()
	{
		m_playTimeToCount += Time.unscaledDeltaTime;
		for (; m_playTimeToCount >= 1f; m_playTimeToCount--)
			StatsSaveInfo.secondsInGame++;
	}

	protected override void OnApplicationQuit()
	{
		base.OnApplicationQuit();
		SaveEverything();
	}

	static string PathOf(string part)
	{
		string folder = Path.Combine(Application.persistentDataPath, "Save");
		Directory.CreateDirectory(folder);
		return Path.Combine(folder, part + ".json");
	}

	static T Read<T>(string part) where T : new()
	{
		return File.Exists(PathOf(part)) ? JsonUtility.FromJson<T>(File.ReadAllText(PathOf(part))) : new T();
	}

	static void Write(string part, object data)
	{
		File.WriteAllText(PathOf(part), JsonUtility.ToJson(data));
	}

	/// <summary>A progress table from its rows; a quest not begun can still earn its turn medal, as after LevelManager.ResetQuestProgress.</summary>
	static int[,] Table(int[] rows)
	{
		var table = new int[k_nbQuests, 5];
		for (int quest = 0; quest < k_nbQuests; quest++)
			table[quest, 1] = 1;
		if (rows != null)
			Buffer.BlockCopy(rows, 0, table, 0, Math.Min(rows.Length, table.Length) * sizeof(int));
		return table;
	}

	static int[] Rows(int[,] table)
	{
		var rows = new int[table.Length];
		Buffer.BlockCopy(table, 0, rows, 0, rows.Length * sizeof(int));
		return rows;
	}
	#endregion

	#region Saving
	/// <summary>Every part is written at once; the flag some callers pass changes nothing here.</summary>
	public static void SaveEverything(bool immediately = true)
	{
		SavePlayerInfo();
		SaveSettingsInfo(immediately);
		SaveAdventureInfo();
		Write("stats", StatsSaveInfo);
		Write("globalstats", GlobalStatsSaveInfo);
		Write("levels", m_levels);
	}

	public static void SavePlayerInfo() => Write("player", PlayerSaveInfo);

	public static void SaveSettingsInfo(bool immediately) => Write("settings", SettingsSaveInfo);

	/// <summary>Also writes MoreData, which holds the clues.</summary>
	public static void SaveAdventureInfo()
	{
		AdventureSaveInfo.m_simpleRooms = Rows(AdventureSaveInfo.adventureSimpleSaveLevelProgress);
		AdventureSaveInfo.m_binaryRooms = Rows(AdventureSaveInfo.adventureBinarySaveLevelProgress);
		Write("adventure", AdventureSaveInfo);
		Write("moredata", MoreData);
	}

	/// <summary>The game's own repair of the item lists, run after each change to them.</summary>
	public static void CheckData()
	{
		DataIntegrityChecker.CheckStoreData(ref PlayerSaveInfo.allItems, ref PlayerSaveInfo.allItemsUnlocked);
		DataIntegrityChecker.CheckUnavailableVizirs(ref PlayerSaveInfo.allItems, ref PlayerSaveInfo.allItemsUnlocked);
	}
	#endregion

	#region Experience
	public static int GetMaxXPByLevel(int level) => 80 + 20 * level;

	/// <summary>The XP that the current level needs.</summary>
	public static int StepLevelUp => GetMaxXPByLevel(PlayerSaveInfo.playerLevel);

	/// <summary>Each level reached gives its amethysts, bank item and vizir unlocks, which the level-up panel then shows.</summary>
	public static void ExperienceAdd(int xp)
	{
		PlayerSaveInfo.exp += xp;
		while (PlayerSaveInfo.playerLevel < k_maxLevel && PlayerSaveInfo.exp >= StepLevelUp)
		{
			PlayerSaveInfo.exp -= StepLevelUp;
			PlayerSaveInfo.playerLevel++;
			PlayerSaveInfo.virtualMoney += instance.m_moneyRewardByLevel[PlayerSaveInfo.playerLevel];
			ItemSaveWrapper.UpdateBankItems();
			VizirManager.CheckNewVizirUnlockInSaveManager();
		}
		SavePlayerInfo();
	}

	public static int AdventureSumProgress => AdventureSaveInfo.adventureSimpleProgress.Sum() + AdventureSaveInfo.adventureBinaryProgress.Sum();
	#endregion

	#region Levels
	public static List<LevelInfo> CreatedLevels => m_levels.levels.FindAll(x => string.IsNullOrEmpty(x.maker));
	public static List<LevelInfo> FavoriteLevels => m_levels.levels.FindAll(x => x.isFavorite);
	public static LevelInfo MyEvaluating => CreatedLevels.Find(x => x.type == eLevelType.Evaluating);

	/// <summary>A level's name matches with or without ".bytes", as LevelManager.LoadLevelByName takes it.</summary>
	public static LevelInfo GetLevelInfo(string file) => m_levels.levels.Find(x => x.file?.Replace(".bytes", "") == file?.Replace(".bytes", ""));
	public static bool PlayerKnowsLevel(string file) => GetLevelInfo(file) != null;
	public static bool IsFavorite(string file) => PlayerKnowsLevel(file) && GetLevelInfo(file).isFavorite;
	public static bool IsCreated(string file) => CreatedLevels.Exists(x => x.file == file);
	public static bool ExistAndIsEvaluating(string file) => PlayerKnowsLevel(file) && GetLevelInfo(file).type == eLevelType.Evaluating;
	public static string LoadLevel(string file, string playerSaveId) => PlayerKnowsLevel(file) ? GetLevelInfo(file).content : null;

	/// <summary>
	/// Adds or replaces the level. A level sent to evaluation comes as Normal or AlreadyRefused
	/// (refused before) and is kept as Evaluating.
	/// </summary>
	public static LevelInfo SaveLevel(string file, string nameKey, int numberKey, string content, bool evaluating = false, string maker = null,
		eLevelType type = eLevelType.Draft, bool isFavorite = false, string creationDate = null, int favoritePercent = 0, int nbTotalRankedMatches = 0,
		int averageSecondsToFinish = 0, int averageNbTurnsToFinish = 0, int soloPercent = 0, string playerSaveId = null, bool fromCloud = false)
	{
		return SaveLevel(new LevelInfo {
			file = file, nameKey = nameKey, numberKey = numberKey, content = content, maker = maker,
			type = evaluating && type < eLevelType.Draft ? eLevelType.Evaluating : type,
			isFavorite = isFavorite, creationDate = creationDate, favoritePercent = favoritePercent, nbTotalRankedMatches = nbTotalRankedMatches,
			averageSecondsToFinish = averageSecondsToFinish, averageNbTurnsToFinish = averageNbTurnsToFinish, soloPercent = soloPercent
		});
	}

	public static LevelInfo SaveLevel(LevelInfo level)
	{
		int index = m_levels.levels.FindIndex(x => x.file == level.file);
		if (index < 0)
			m_levels.levels.Add(level);
		else
			m_levels.levels[index] = level;
		Write("levels", m_levels);
		return level;
	}

	public static void DeleteLevel(string file, string playerSaveId)
	{
		m_levels.levels.RemoveAll(x => x.file == file);
		Write("levels", m_levels);
	}

	public static void MakePalaceFavorite(string file) => SetFavorite(file, true);

	public static void UnfavoriteLevel(string file, string playerSaveId) => SetFavorite(file, false);

	/// <summary>The change is also queued in MoreData for the server.</summary>
	static void SetFavorite(string file, bool favorite)
	{
		GetLevelInfo(file).isFavorite = favorite;
		MoreData.Favorites.Remove(file);
		MoreData.Unfavorites.Remove(file);
		(favorite ? MoreData.Favorites : MoreData.Unfavorites).Add(file);
		Write("levels", m_levels);
		Write("moredata", MoreData);
	}
	#endregion

	#region Online duel
	public static void SaveRoomInfo(RoomInfo roomInfo) => Write("room", roomInfo);

	/// <summary>Null when no online duel is running.</summary>
	public static RoomInfo LoadRoomInfo() => File.Exists(PathOf("room")) ? JsonUtility.FromJson<RoomInfo>(File.ReadAllText(PathOf("room"))) : null;

	public static void FlushRoomInfo() => File.Delete(PathOf("room"));

	public static void SaveCongratsReceived()
	{
		var roomInfo = LoadRoomInfo();
		if (roomInfo != null)
		{
			roomInfo.receivedCongratulations = true;
			SaveRoomInfo(roomInfo);
		}
	}
	#endregion
}
