/*
 * Keeps game-wide session state in static fields (online, AI, game mode, binary mode, locks, story
 * options) and starts, joins and leaves palace games. Every Start*Game entry point funnels into
 * StartPalaceGame, which sets the mode flags, requests the Palace scene, loads the level, and then
 * starts WaitForPalaceScene. That coroutine polls the scene-loaded flag set by OnSceneLoaded and
 * LevelManager.LevelIsLoaded before it creates the palace or the networked grid. A non-master
 * online client instead waits in WaitToGetMasterClientInfo until SetParametersFromMasterClient has
 * filled in the level and raised a handshake flag. The class also looks up square animation
 * prefabs and picks a fresh duel level through a chain of fallbacks.
 */
using System.Collections;
using System.Collections.Generic;
using Mellarel.Global;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoSingleton<GameManager> {
	#region Inspector

	public PalaceController m_palaceControllerPrefab;

	/// <summary>
	/// Maps each of the five wall decoration types to an integer, numbered 0 to 4 in declaration
	/// order.
	/// </summary>
	public Dictionary<SquareController.Decoration_Wall, int> wallPrefabsDic = new Dictionary<SquareController.Decoration_Wall, int>() { { SquareController.Decoration_Wall.Wall_Type_1, 0 }, { SquareController.Decoration_Wall.Wall_Type_2, 1 }, { SquareController.Decoration_Wall.Wall_Type_3, 2 }, { SquareController.Decoration_Wall.Wall_Type_4, 3 }, { SquareController.Decoration_Wall.Wall_Type_5, 4 } };
	/// <summary>
	/// Scanned by the GetSquareAnim overloads, each of which matches on one field only and takes
	/// the first hit. Field values left at their default in an entry therefore also match lookups
	/// for that default value.
	/// </summary>
	public List<SquareAnim> m_lSquareAnim = new List<SquareAnim>();

	public ConstructionController m_constructionControllerPrefab;
	/// <summary>
	/// Assigned only by WaitForConstructionScene, once the construction scene flag is up.
	/// </summary>
	private ConstructionController m_constructionController;

	#endregion


	#region Static

	/// <summary>
	/// These flags are static, so they survive scene loads until ResetParameters or
	/// DefineParameters overwrites them.
	/// </summary>
	private static bool m_isPausing = false;
	public static bool IsPausing { get { return m_isPausing; } set { m_isPausing = value; } }

	private static bool m_palaceSceneIsLoaded;
	public static bool PalaceSceneIsLoaded { get { return m_palaceSceneIsLoaded; } set { m_palaceSceneIsLoaded = value; } }

	private static bool m_constructionSceneIsLoaded;

	/// <summary>
	/// Handshake flag: SetParametersFromMasterClient raises it last, and WaitToGetMasterClientInfo
	/// clears it after it has seen it.
	/// </summary>
	private static bool m_masterClientInfoGet = false;

	#endregion


	#region Static

	private static bool m_online;
	public static bool Online { get { return m_online; } set { m_online = value; } }

	private static bool m_ai;
	public static bool VsAI { get { return m_ai; } }
	public static bool EasyModeAI { get { return SaveManager.SettingsSaveInfo.AiType == SaveManager.AIType.Easy; } }
	/// <summary>
	/// True only when the game is neither against the AI nor online. For example, StartLocalGame
	/// sets both to false, so Local reads true.
	/// </summary>
	public static bool Local { get { return !VsAI && !Online; } }

	public enum eGameMode {
		Duel, Adventure, Construction, Secret
	}
	private static eGameMode m_gameMode;
	public static eGameMode GameMode { get { return m_gameMode; } }

	/// <summary>
	/// Requires both the network-side ranked flag and an online game, so an offline game never
	/// counts as ranked.
	/// </summary>
	public static bool Ranked { get { return NetworkManager.Ranked && Online; } }

	private static bool m_binaryMode;
	/// <summary>
	/// Reads false whenever ForceSoloMode is set, but the setter still stores the value, so
	/// clearing ForceSoloMode brings back the stored mode. Several methods here write m_binaryMode
	/// directly and bypass this setter.
	/// </summary>
	public static bool BinaryMode { get { return (ForceSoloMode ? false : m_binaryMode); } set { m_binaryMode = value; } }
	public static bool ForceSoloMode { get; set; }

	public enum eTypeLevel {
		Empty,
		Favorite,
		Created,
		New
	}
	private static eTypeLevel m_typeLevel;
	public static eTypeLevel TypeLevel { get { return m_typeLevel; } set { m_typeLevel = value; } }

	private static bool m_isPlayingPalace;
	public static bool IsPlayingPalace { get { return m_isPlayingPalace; } set { m_isPlayingPalace = value; } }

	private static bool m_palaceIsLocked;
	/// <summary>
	/// A set ForceLockPalace overrides the stored lock and makes the palace read as locked. Its
	/// getter is private, so only this class can read the override.
	/// </summary>
	public static bool PalaceIsLocked { get { return (ForceLockPalace ? ForceLockPalace : m_palaceIsLocked); } set { m_palaceIsLocked = value; } }
    public static bool ForceLockPalace { private get; set; }

    private static bool m_isEditing;
	public static bool IsEditing { get { return m_isEditing; } set { m_isEditing = value; } }
	private static bool m_isVoting;
	public static bool IsVoting { get { return m_isVoting; } }
	private static float m_startTimeEvaluation;
	public static float StartTimeEvaluation { get { return m_startTimeEvaluation; } }

    private static bool ignoreStory = false;
    /// <summary>
    /// Precedence is ForceIgnoreStory, then ForceStory, then the stored value, so when both force
    /// flags are set the story is ignored.
    /// </summary>
    public static bool IgnoreStory
    {
        get
        {
            if (ForceIgnoreStory) return true;
            if (ForceStory) return false;
            return ignoreStory;
        }
        set
        {
            ignoreStory = value;
        }
    }
    public static bool ForceStory { get; set; }
    public static bool ForceIgnoreStory { get; set; }

    public static bool IgnoreOpening { get; set; }

    public static bool ShowTurnLimit { get; set; }
    public static bool JumpToEnd { get; set; }

    public static bool WinOnDeath { get; set; }

    private static List<string> alreadySeenDialogs;
    /// <summary>
    /// The getter never returns null. If null is assigned, the next read replaces it with a new
    /// empty list.
    /// </summary>
    public static List<string> AlreadySeenDialogs
    {
        get
        {
            if (alreadySeenDialogs == null) alreadySeenDialogs = new List<string>();
            return alreadySeenDialogs;
        }
        set
        {
            alreadySeenDialogs = value;
        }
    }

    private static bool hideDialogsOnRetry = true;
    public static bool HideDialogsOnRetry
    {
        get
        {
            return hideDialogsOnRetry;
        }
        set
        {
            hideDialogsOnRetry = value;
        }
    }

    private static Opponent opponent;
    /// <summary>
    /// Created lazily on first access and then kept for the rest of the session, across scenes.
    /// Myself below works the same way.
    /// </summary>
    public static Opponent Opponent { get { if (opponent == null) opponent = new Opponent(); return opponent; } }

    private static NetworkedNecroPlayer myself;
	public static NetworkedNecroPlayer Myself { get { if (myself == null) myself = new NetworkedNecroPlayer(); return myself; } }

    public static eTypeLevel LastFriendGameLevelType { get; set; }
    public static bool LastFriendGameWasBinary { get; set; }
    public static string LastFriendGameFavoriteLevel { get; set; }

	public static bool TutorialMode { get { return SaveManager.MoreData.TutorialMode; } set { SaveManager.MoreData.TutorialMode = value; } }

	public static RenderTexture BufferTexture { get; set; }

	public ConstructionController ConstructionController { get { return m_constructionController; } }

	#endregion



	[System.Serializable]
	public struct SquareAnim {
		public SquareController.eType type;
		public SquareController.eItem item;
		public SquareController.eDoor door;
		public SquareController.Decoration_Case case_deco;
		public SquareController.eUnlockItem unlockItem;
		public GameObject squareAnim;
	}


	// Construction, Evaluation
	public Sprite[] m_allLinesSprites;
	/// <summary>
	/// This and the other static accessors below read fields of the singleton instance, so they
	/// need a GameManager in the scene.
	/// </summary>
	public static Sprite[] AllLinesSprites { get { return MonoSingleton<GameManager>.instance.m_allLinesSprites; } }



	#region Cheats / Debug

	public WallDeco[] wallPrefab;

	public static bool DevMode { get { return false; } set { } }

	[HideInInspector] public bool m_networkIsActivated = false;
	public static bool NetworkIsActivated { get { return MonoSingleton<GameManager>.instance.m_networkIsActivated; } }

	[HideInInspector] public bool m_cheatIsEnabled = false;
	public static bool CheatIsEnabled { get { return MonoSingleton<GameManager>.instance.m_cheatIsEnabled; } }

	[HideInInspector] public bool m_questIsBlocked;
	public static bool QuestIsBlocked { get { return MonoSingleton<GameManager>.instance.m_questIsBlocked; } }
	[HideInInspector] public int m_questBlockedOver;
	/// <summary>
	/// Still returns the stored number when quests are not blocked; it only logs a warning in that
	/// case.
	/// </summary>
	public static int QuestBlockedOver { get { if (!QuestIsBlocked) Debug.LogWarning("Trying to get which level is blocked but adventure is not blocked at all"); return MonoSingleton<GameManager>.instance.m_questBlockedOver; } }

	[HideInInspector] public int m_subVersion;
	public static int SubVersion { get { return MonoSingleton<GameManager>.instance.m_subVersion; } }
	[HideInInspector] public float m_mainVersion;
	public static float MainVersion { get { return MonoSingleton<GameManager>.instance.m_mainVersion; } }

	[HideInInspector] public bool m_displayRoomNumber;
	public static bool DisplayRoomNumber { get { return MonoSingleton<GameManager>.instance.m_displayRoomNumber; } }

	[HideInInspector] public bool m_secretAutoAccessToDialogs;
	public static bool SecretAutoAccessToDialogs { get { return MonoSingleton<GameManager>.instance.m_secretAutoAccessToDialogs; } }

	[HideInInspector] public bool m_lockSensitiveLogs;
	public static bool LockSensitiveLogs { get { return MonoSingleton<GameManager>.instance.m_lockSensitiveLogs; } }

	[HideInInspector] public bool m_logUnityEvents;
	public static bool LogUnityEvents { get { return MonoSingleton<GameManager>.instance.m_logUnityEvents; } }

	[HideInInspector] public bool m_alwaysDisplayOptimalPath;
	public static bool AlwaysDisplayOptimalPath { get { return MonoSingleton<GameManager>.instance.m_alwaysDisplayOptimalPath; } }

	[HideInInspector] public bool m_deleteAllPlayerPrefs = false;
	public static bool DeleteAllPlayerPrefs { get { return MonoSingleton<GameManager>.instance.m_deleteAllPlayerPrefs; } }

	#endregion

	/// <summary>
	/// Restores the per-game flags to their defaults and stops the looping sound-effect source. It
	/// does not touch ForceSoloMode, ForceLockPalace, the story options, AlreadySeenDialogs,
	/// Opponent or Myself. It sets the lock through the PalaceIsLocked setter, so a set
	/// ForceLockPalace still makes the palace read as locked.
	/// </summary>
	public static void ResetParameters() {
		m_online = false;
		m_ai = false;
		m_gameMode = eGameMode.Duel;
		m_binaryMode = false;
		m_typeLevel = eTypeLevel.Empty;
		m_isPlayingPalace = false;
		PalaceIsLocked = false;
		m_isPausing = false;
		m_isEditing = false;
        m_isVoting = false;
		m_palaceSceneIsLoaded = false;
		m_constructionSceneIsLoaded = false;
		SoundManager.StopSound(TypeAudioSource.SFXLoop);
	}

	/// <summary>
	/// base.Awake runs before anything else here. Frame rate is capped at 30, and the online flag
	/// is cleared at startup.
	/// </summary>
	protected override void Awake() {
		base.Awake();
		m_online = false;
		Application.targetFrameRate = 30;

		if (CheatIsEnabled) {
			Debug.LogWarning("CAUTION : CHEAT MODE IS ENABLED !!");
		}
		// While this inspector flag is set, every launch wipes all PlayerPrefs before anything
		// else can read them.
		if (DeleteAllPlayerPrefs) {
			PlayerPrefs.DeleteAll();
			Debug.LogWarning("All player prefs are deleted ! Remember it is only a dev option !!");
		}
	}

	void Start() {
		if (m_questIsBlocked) {
			Debug.LogWarning("Quests are blocked after quest "+ m_questBlockedOver +" . It's ok for alpha/beta/commercial version");
		}


		RuntimePlayerSettings rps = FindObjectOfType<RuntimePlayerSettings>();
		if (rps != null) {
			Debug.Log("Editor/PC Version : " + Application.version + ", CustomMainVersion : "+ Utils.GetLocalMainVersion() + ", bundleVersion : " + rps.bundleVersion);
			Debug.Log("Android Bundle Version code : " + rps.androidBundleVersionCode);
		}


		// Only a warning is logged, one second after start; nothing else is changed.
		if (m_cheatIsEnabled) {
			// Anti-cheat, ne pas supprimer :
			Utils.WaitAndMakeAction(1f, delegate {
				Debug.LogWarning("You tried to activate cheat, but this is a version with cheat unauthorized. If you really want to cheat, make a non-beta and non-release version");
			});
		}
	}

	/// <summary>
	/// Subscription is paired with the removal in OnDisable, so a disabled manager receives no
	/// scene callbacks.
	/// </summary>
	void OnEnable() {
		SceneManager.sceneLoaded += OnSceneLoaded;
	}
	void OnDisable() {
		SceneManager.sceneLoaded -= OnSceneLoaded;
	}

	void Update() {
		// Events is pumped once per frame from this object.
		Events.Update();
	}

	protected override void OnApplicationQuit() {
		base.OnApplicationQuit();
	}
	/// <summary>
	/// Sets the palace flag that WaitForPalaceScene polls and clears the construction flag on every
	/// load. Any scene other than Palace empties the network user id list. A non-master online
	/// client that joined or created a room starts waiting for the master client's level data.
	/// </summary>
	void OnSceneLoaded(Scene scene, LoadSceneMode mode) {
		m_palaceSceneIsLoaded = (scene.buildIndex == Utils.GetSceneNumber(Utils.eScene.Palace));
		m_constructionSceneIsLoaded = false;
		if (scene.buildIndex != Utils.GetSceneNumber(Utils.eScene.Palace)) NetworkManager.UserIdList.Clear();
		if (Online && !PhotonNetwork.isMasterClient && NetworkManager.JoinOrCreate) {
			StartCoroutine(WaitToGetMasterClientInfo());
		}
	}

	public PalaceController PalaceController { get; set; }

	/// <summary>
	/// Destroys any existing controller immediately, not at the end of the frame, so the old object
	/// is already gone when the new one is created and at most one controller is held here.
	/// </summary>
	void InstantiatePalace() {
		if (PalaceController != null) {
			Debug.LogWarning("Avoided weird palace bug ?");
			DestroyImmediate(PalaceController.gameObject);
		}
		PalaceController = Instantiate(m_palaceControllerPrefab);
	}

	/// <summary>
	/// Lance une partie solo contre l'AI
	/// </summary>
	public void StartAiGame(string level) {
		StartPalaceGame(false, true, eGameMode.Duel, level, true);
	}

	public void StartLocalGame(string levelFile) {
		StartPalaceGame(false, false, eGameMode.Duel, levelFile, true);
	}


	#region Secrets

	/// <summary>
	/// Sets binary mode and the secret numbers before the game starts. The level name is built from
	/// the room, so room 3 gives "secret_3". The analytics event is sent only while that secret is
	/// not yet finished.
	/// </summary>
	public void StartSecretGame(bool binary, int nbSecret, int roomNumber) {
		m_binaryMode = binary;
		LevelManager.CurrentSecretNumber = nbSecret;
		LevelManager.CurrentSecretRoom = roomNumber;

		StartPalaceGame(false, true, eGameMode.Secret, "secret_" + roomNumber, true);

		if (!SaveManager.PlayerSaveInfo.HasFinishedSecret(nbSecret)) {
			U_Analytics.LaunchEnigme(nbSecret);
		}
	}

	#endregion



	#region Adventure

	/// <summary>
	/// Quest and room numbers are zero-based; the log shows them plus one. Quest index 9 is the
	/// tenth quest, for which the ending-path flag is logged.
	/// </summary>
	public void StartAdventure(bool binary, int levelNumber, int roomNumber, bool playMusicStartQuest, bool loadScene = true) {
		Debug.Log("Starting adventure : quest " + (levelNumber + 1) + " room " + (roomNumber + 1));
		if (levelNumber == 9) Debug.Log("Are we following the good ending path? " + (BinaryMode ? SaveManager.AdventureSaveInfo.endGameBinary : SaveManager.AdventureSaveInfo.endGameSimple));
		
		// Room 0 means the quest starts from its beginning: both ending flags are cleared, the
		// first-level event is sent, and the start music plays if asked for.
		if (roomNumber == 0) {
			SaveManager.AdventureSaveInfo.endGameSimple = false;
			SaveManager.AdventureSaveInfo.endGameBinary = false;
			U_Analytics.SendStartFirstLevelEvent();
			if (playMusicStartQuest) {
				SoundManager.PlayClip(SoundManager.Music_startQuest);
			}
		}

		U_Analytics.SetLastTryMovesLastRoom(BinaryMode, 0);
		U_Analytics.SetLastTrySecondsLastRoom(BinaryMode, 0f);

		// Must be set before the room count and GetLevelName are read, because both depend on
		// binary mode.
		m_binaryMode = binary;
        LevelManager.ForceQuestOpening = false;

        // With story ignored, leading corridor rooms are skipped but never past the last room.
        // Example: five rooms whose first two are corridors makes the loop stop at index 2, and
        // ForceQuestOpening becomes true once at least one room has been skipped.
        if (roomNumber == 0)
        {
            int nbRoomsInLevel = m_binaryMode ? LevelManager.NbRoomsPerBinaryLevels[levelNumber] : LevelManager.NbRoomsPerSimpleLevels[levelNumber];
            while (IgnoreStory && LevelManager.IsLevelCorridor(GetLevelName(levelNumber, roomNumber)) && nbRoomsInLevel - 1 > roomNumber)
            {
                roomNumber++;
                LevelManager.ForceQuestOpening = true;
            }
        }

        LevelManager.CurrentLevelNumber = levelNumber;
		LevelManager.CurrentRoomNumber = roomNumber;

		StartPalaceGame(false, true, eGameMode.Adventure, GetLevelName(levelNumber, roomNumber), true);
	}


	/// <summary>
	/// Uses the current binary flag, not an argument. Quest 2, room 0 gives "lvlB3_1" in binary
	/// mode and "lvl3_1" otherwise.
	/// </summary>
	public string GetLevelName(int questNumber, int roomNumber) {
		return "lvl" + (m_binaryMode ? "B" : "") + (questNumber + 1).ToString() + "_" + (roomNumber + 1).ToString();
	}

	#endregion



	#region Online

	/// <summary>
	/// The level is loaded from the given content rather than by name, and no scene load is
	/// requested here.
	/// </summary>
	public void StartOnlineGame(string level, string content) {
		StartPalaceGame(true, false, eGameMode.Duel, level, false, content);
	}

	#endregion



	/// <summary>
	/// An offline duel with an Empty level type replaces the requested level with a random basic
	/// level. SceneManager.LoadScene takes effect on the next frame, so the level is loaded now and
	/// the palace is built later by WaitForPalaceScene. For an online non-master client, only the
	/// online, AI and mode flags are set before it returns.
	/// </summary>
	void StartPalaceGame(bool online, bool ai, eGameMode mode, string level, bool loadScene, string content = null) {
		m_online = online;
		m_ai = ai;
		m_gameMode = mode;

		if (m_gameMode == eGameMode.Duel && m_typeLevel == eTypeLevel.Empty && !m_online) {
			level = LevelManager.GetRandomStringBasicLevel();
		}
		Debug.Log("Starting level : " + level);

		if (loadScene) {
			SceneManager.LoadScene(Utils.GetSceneNumber(Utils.eScene.Palace));
		}

		if (m_online && !PhotonNetwork.isMasterClient) {
			Debug.LogError("Should not start palace game in online mode and non master client");
			return;
		}

		m_isPlayingPalace = true;
		AIManager.ResetParameters();
		AI.ResetDebug();

		// Content, when given, wins over the level name.
		if (content != null) LevelManager.LoadLevel(content, false);
		else LevelManager.LoadLevelByName(level, true);
	
		// The file name and content are stored on PalaceController after the level load.
		PalaceController.CurrentLevelFile = level;
		PalaceController.CurrentLevelContent = content;

		StartCoroutine(WaitForPalaceScene());
		if (mode == eGameMode.Adventure && !LevelManager.LevelInfos.corridor)
			Debug.Log("Room actual number (for analytics) : " + LevelManager.LevelInfos.actualRoomNumber);
	}

	/// <summary>
	/// Polls once per frame until both the Palace scene and the level are loaded. Online games then
	/// have the network manager create the grid and players; otherwise a local palace controller is
	/// created.
	/// </summary>
	IEnumerator WaitForPalaceScene() {
        if (Online && !PhotonNetwork.isMasterClient) {
			Debug.LogError("This button should not be active in non-master client");
			yield break;
		}
		while (!m_palaceSceneIsLoaded || !LevelManager.LevelIsLoaded) {
			yield return null;
		}

		if (Online) {
            NetworkManager.instance.InstantiateGridAndPlayers();
        }
		else {
			InstantiatePalace();
		}
		
	}

	/// <summary>
	/// The reset runs before the requested Main scene actually loads on the next frame.
	/// OnSceneLoaded then clears the palace flag again for the new scene.
	/// </summary>
	public static void LeavePalaceGame() {
        SceneManager.LoadScene(Utils.GetSceneNumber(Utils.eScene.Main));
		ResetParameters();
	}

	public static void LeaveConstruction() {
		SceneManager.LoadScene(Utils.GetSceneNumber(Utils.eScene.Main));
		ResetParameters();
	}


	/// <summary>
	/// Returns the first matching prefab, or null with a warning when no entry matches. The
	/// overloads below follow the same pattern.
	/// </summary>
	public static GameObject GetSquareAnim(SquareController.eDoor door) {
		int index = MonoSingleton<GameManager>.instance.m_lSquareAnim.FindIndex(x => x.door == door);
		if (index == -1) {
			Debug.LogWarning("No Square anim defined for type : " + door);
			return null;
		}
		return MonoSingleton<GameManager>.instance.m_lSquareAnim[index].squareAnim;
	}
	public static GameObject GetSquareAnim(SquareController.eUnlockItem unlockItem) {
		int index = MonoSingleton<GameManager>.instance.m_lSquareAnim.FindIndex(x => x.unlockItem == unlockItem);
		if (index == -1) {
			Debug.LogWarning("No Square anim defined for type : " + unlockItem);
			return null;
		}
		return MonoSingleton<GameManager>.instance.m_lSquareAnim[index].squareAnim;
	}
	public static GameObject GetSquareAnim(SquareController.eItem item) {
		int index = MonoSingleton<GameManager>.instance.m_lSquareAnim.FindIndex(x => x.item == item);
		if (index == -1) {
			Debug.LogWarning("No Square anim defined for type : " + item);
			return null;
		}
		return MonoSingleton<GameManager>.instance.m_lSquareAnim[index].squareAnim;
	}
	public static GameObject GetSquareAnim(SquareController.eType type) {
		int index = MonoSingleton<GameManager>.instance.m_lSquareAnim.FindIndex(x => x.type == type);
		if (index == -1) {
			// Plain ground, and Decoration_Case.None below, have no animation by design, so a missing entry
			// for them is not logged.
			if (type != SquareController.eType.Ground) Debug.LogWarning("No Square anim defined for type : " + type);
			return null;
		}
		return MonoSingleton<GameManager>.instance.m_lSquareAnim[index].squareAnim;
	}
	public static GameObject GetSquareAnimDeco(SquareController.Decoration_Case type_deco) {
		int index = MonoSingleton<GameManager>.instance.m_lSquareAnim.FindIndex(x => x.case_deco == type_deco);
		if (index == -1) {
			if (type_deco!=SquareController.Decoration_Case.None) Debug.LogWarning("No Square anim defined for type : " + type_deco);
			return null;
		}
		return MonoSingleton<GameManager>.instance.m_lSquareAnim[index].squareAnim;
	}



	#region Construction



	static void StartConstruction() {
		Debug.LogError("Construction scene should be disabled !");
	}

	public static void StartNewConstruction() {
		StartConstruction();
		MonoSingleton<GameManager>.instance.StartCoroutine(MonoSingleton<GameManager>.instance.WaitForConstructionScene());
	}
	public static void StartConstruction(string name, string content) {
		StartConstruction();
		LevelManager.LoadLevel(content, true);
		MonoSingleton<GameManager>.instance.StartCoroutine(MonoSingleton<GameManager>.instance.WaitForConstructionScene(name, content));
	}



	public static void StartEvaluation(bool modeSolo, string levelContent, float seconds) {
		Debug.LogError("Construction (and evaluation) should be disabled !");
	}

	#region Waiting

	IEnumerator WaitForConstructionScene() {
		while (!m_constructionSceneIsLoaded) {
			yield return null;
		}

		m_constructionController = Instantiate(MonoSingleton<GameManager>.instance.m_constructionControllerPrefab);
	}

	/// <summary>
	/// yield return on the inner coroutine makes sure the controller exists before its file name
	/// and content are set.
	/// </summary>
	IEnumerator WaitForConstructionScene(string name, string content) {
		yield return StartCoroutine(WaitForConstructionScene());

		m_constructionController.FileName = name;
		m_constructionController.Content = content;
	}

	#endregion

	#endregion



	#region Roulette

	/// <summary>
	/// The palace is created by the parameterless overload before the level content is loaded.
	/// </summary>
	public static void StartTestConstructionGame(string levelContent) {
		StartTestConstructionGame();
		LevelManager.LoadLevel(levelContent, true);
	}

	/// <summary>
	/// Switches to construction mode with palace play on and keeps the current binary and voting
	/// flags. It loads no scene and creates the palace at once in the current scene.
	/// </summary>
	public static void StartTestConstructionGame() {
		DefineParameters(false, false, eGameMode.Construction, true, false, false, false, m_binaryMode, m_isVoting);
		AIManager.ResetParameters();
		AI.ResetDebug();
		MonoSingleton<GameManager>.instance.InstantiatePalace();
	}

	#endregion



	/// <summary>
	/// Sets all nine session flags in one call. The lock goes through its setter, so
	/// ForceLockPalace can still override it.
	/// </summary>
	static void DefineParameters(bool online, bool ai, eGameMode mode, bool isPlayingPalace, bool palaceIsLocked, bool isPausing, bool isEditing, bool binaryMode, bool isVoting) {
		m_online = online;
		m_ai = ai;
		m_gameMode = mode;
		m_isPlayingPalace = isPlayingPalace;
		PalaceIsLocked = palaceIsLocked;
		m_isPausing = isPausing;
		m_isEditing = isEditing;
		m_binaryMode = binaryMode;
		m_isVoting = isVoting;
	}

	/// <summary>
	/// Runs only on an online non-master client and logs an error and returns otherwise. Random
	/// positions mark an Empty level type; without them the type is Created.
	/// </summary>
	public static void SetParametersFromMasterClient(string level, string content, LevelManager.Square[] randomPositions, int startingPlayer, bool binary) {
		if (!Online) {
			Debug.LogError("Not supposed to be called on offline mode");
			return;
		}
		
		if (PhotonNetwork.isMasterClient) {
			Debug.LogError("Not supposed to be called on master client");
			return;
		}

		BinaryMode = binary;
		m_online = true;
		m_ai = false;
		m_gameMode = eGameMode.Duel;
		m_typeLevel = (randomPositions != null ? eTypeLevel.Empty : eTypeLevel.Created); 
		m_isPlayingPalace = true;
		PalaceIsLocked = false;
		m_isPausing = false;
		m_isEditing = false;
		PalaceController.CurrentLevelFile = level;
		PalaceController.CurrentLevelContent = content;
		// The master's starting player index is mapped to the other one: 0 becomes 1 and 1 becomes
		// 0.
		PalaceController.OnlineStartingPlayer = (startingPlayer + 1) % 2;
		LevelManager.OnlineRandomPositions = randomPositions;

		// Raised last so the waiting coroutine only ever sees the full state.
		m_masterClientInfoGet = true;
	}

	IEnumerator WaitToGetMasterClientInfo() {
		while (!m_masterClientInfoGet) {
			yield return null;
		}
		// Cleared so the next game waits for fresh data. Content that is null or empty falls back
		// to loading the level by name.
		m_masterClientInfoGet = false;
		if (!string.IsNullOrEmpty(PalaceController.CurrentLevelContent)) {
			LevelManager.LoadLevel(PalaceController.CurrentLevelContent, true);
		} else {
			LevelManager.LoadLevelByName(PalaceController.CurrentLevelFile, true);
		}
	}

	/// <summary>
	/// Clears the stored level file, content and lobby selection.
	/// </summary>
	public static void ReinitialiseLevelMemory() {
		PalaceController.CurrentLevelFile = null;
		PalaceController.CurrentLevelContent = null;
		UI_NecroLobby.SelectedLevel = null;
	}


	/// <summary>
	/// Tries four sources in order: an unplayed default level, then a random default level when not
	/// authenticated, then an unplayed server level, then a random certified level. The first two
	/// call the callback at once; the last two call it later, from network callbacks.
	/// </summary>
	public static void GetNewLevelIfPossible(System.Action<string> callback) {
		if (callback == null) {
			Debug.LogError("No callback set");
			return;
		}

		// First, we check in unplayed default levels
		if (SaveManager.StatsSaveInfo.ItExistsAtLeastOneDefaultMellarelDuelLevelNeverPlayed()) {
			callback(SaveManager.StatsSaveInfo.GetRandomDefaultMellarelDuelLevelNeverPlayed());
		}
		// Second, we check if player has an internet connection and if he's logged to Photon
		else if (!NetworkManager.IsAuthenticated) {
			callback(Utils.GetRandomElementOfList(MonoSingleton<LevelManager>.instance.defaultMellarelLevel).name);
		} else {
			GetNewLevels((List<string> newLevels) => {
				// Third, we choose an unplayed online level
				if (newLevels != null && newLevels.Count > 0) {
					callback(Utils.GetRandomElementOfList(newLevels));
				}
				// Fourth, if no new level were find, we take a played level
				else {
					NetworkManager.GetRandomCertifiedLevelName(callback);
				}
			});
		}
	}

	/// <summary>
	/// The server's new-level list is filtered through the saved stats before it is passed to the
	/// callback. This only happens inside the connection check's action.
	/// </summary>
	public static void GetNewLevels(System.Action<List<string>> callback) {
		NetworkManager.CheckMellarelConnectionAndMakeAction(delegate {
			NetworkManager.GetServerNewLevels(delegate (List<string> serverNewLevels) {
				callback(SaveManager.StatsSaveInfo.GetNewLevelsAmongst(serverNewLevels));
			});
		}, true);
	}
}
