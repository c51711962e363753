/*
 * Holds the state of one turn-based match on a grid of squares and drives its timing. Awake places
 * the object under the scene object tagged PalaceParent and, when online, saves room info. Start
 * registers it with the GameManager, takes grid dimensions from level infos offline or from Photon
 * instantiation data online, and calls InitGrid at once or after the level loads. Players are
 * addressed by a flat index built from team and slot, shared by the per-player arrays and square
 * lookups. Update counts down each Duel turn and, on expiry, starts a coroutine that ends the turn
 * once pending network actions, moves and attacks have finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class PalaceController : Photon.PunBehaviour {
    public PlayerController m_playerPrefab;
    public SquareController m_squarePrefab;
    public HopCoroutines m_hopCoroutines;
    public RectTransform m_squaresParent;
    public RectTransform m_menParent;
    public RectTransform m_wallDecoparent;
    public RectTransform m_arrowImage;
    public Image[] text_arrow = new Image[6];
    public Sprite[] arrow_orbs = new Sprite[12];
	public GridLayoutGroup m_gridLayoutGroup;

    /// <summary>
    /// Indexed [team, slot in team], as read by m_currentOrb, not by the flat player index.
    /// </summary>
    private OrbsIdentifier[,] m_allOrbs;

    public Color m_attackColor;

    public float m_moveSpeed;
    public float m_attackSpeed;

    public float m_snapMultiplicator;

    public UI_AttackImageOnClick m_attackImageOnClickPrefab;
    public List<OrbsIdentifier> orbPrefabs;
    public GameObject Orb_Parent;

    private float m_cellSize;
    private bool m_gridInitialized;
    /// <summary>
    /// Static, so the value outlives this instance; Start passes the online or offline one to
    /// MenuManager.ActivateRandomPanel in Duel mode.
    /// </summary>
    private static int m_onlineDuelStartingPlayer;
    private static int m_offlineStartingPlayer;
    private int m_nbTeams;
    private bool m_binaryMode;
    private bool m_hasOpponent;
    private int m_nbPlayersPerTeam;
    private int m_currentTeam;
    private int m_currentPlayerNbInTeam;
    [SerializeField]
    private Image squareWallImage;
    private SquareController[,] m_squares;
    private int m_gridHeight;
    private int m_gridLength;
    /// <summary>
    /// These per-player arrays are indexed by m_currentPlayerIndex, or by m_parterPlayerIndex for
    /// the partner accessors.
    /// </summary>
    private bool[] m_hasMoved;
    private bool[] m_hasAttacked;
    private bool m_attackLocked;
    private bool[] m_isDead;
    private int m_nbMoves;
    private int m_nbActions;
    private int m_limitTurn;
    private int m_nbTurnsText;
    private string[] m_turnsText;
    private float m_timer;
    private float m_countDown;
    private bool suddenDeath;
    private bool m_triggerSuddenDeath;
    private bool m_lateSkipAttack;
    private bool ignoreDeath;
    private bool waitBeforeDeath;
    private bool overrideTileDown;
    private bool blockPalaceBeforeIntro;
    private bool isGlitching;
    private int[] m_toUsePlayerBinary;
    private bool m_playerHaswon;
    private bool solo1v2;
    private UI_AttackImageOnClick m_currentAttackImage;
    private PlayerController m_playerToStart;
    private PlayerController[] m_allPlayersController;
    private TutorialTargets tutoTargets;
    private SquareController[] m_allStartingSquares;
    private SquareController[] m_allPlayersSquares;
    private SquareController m_currentPreviousSquare;
    private SquareController m_unlockAttack;
    private Coroutine m_currentSnapCoroutine;
    private DelegateMove NetworkedMove;
    private DelegateAttack NetworkedAttack;
    private DelegateEndTurn NetworkedEndTurn;
    private DelegateAimSquare NetworkedAimSquare;
    private DelegateSwitchCharacter NetworkedSwitchCharacter;
    private DelegateSkipAttack NetworkedSkipAttack;
    public static bool tempDebug;
    private bool m_waitingForEndTurn;
    private bool hasDeathDialog;
    private bool attackingWithTorch;
    private bool m_firstMoveIsFinished;
    private bool m_nextSwitchIsAI;
    private bool m_constructionAIIsPlaying;
    private GameState m_currentState;
    private eDirection m_lastDirectionRequest;
    private bool m_madeASlightSlide;
    private bool m_hasSkippedAttack;
    private SquareController m_clickedOn;
    private bool m_possibleSkip;
    private int m_currentPossibleSkipAction;
    private int m_currentPlayerIndexAbleToSkip;
    private bool m_playerHasAbandoned;
    
	private Dictionary<SquareController.eUnlockItem, int> m_nbUnlockItem = new Dictionary<SquareController.eUnlockItem, int>();
    private Dictionary<SquareController.eUnlockItem, int> m_nbUnlockItemDown = new Dictionary<SquareController.eUnlockItem, int>();

	/// <summary>
	/// A field initializer cannot read instance members, so m_basicTimerPerTurn must be static or
	/// const.
	/// </summary>
	private float m_timePerTurn = m_basicTimerPerTurn;
    private bool firstTimeSuddenDeath = true;
    private bool updateGaugeOnTheFirstTime = true;
	private string m_debugText = string.Empty;
    private List<int> attributedSkins = new List<int>();
    [HideInInspector]
	public List<PlayerController> m_localPlayer = new List<PlayerController>();
	private List<SquareController> m_stair = new List<SquareController>();
    /// <summary>
    /// WaitForEndActionToEndTurnByChronoCR will not end a turn while this queue still holds
    /// actions.
    /// </summary>
    private Queue<Action> networkActions = new Queue<Action>();
    private Stack<GameState> m_previousStates = new Stack<GameState>();

    private int m_lastStrengthRequest = -1;
    private bool m_delayClickIsAuthorized = true;

    public static int iOrbe_Player=0 ;
    int iOrbe_Enemy;


    public PalaceController()
    {

    }

    public bool GridInitialized {
		get {
			return m_gridInitialized;
		}
	}

	 public static int OnlineStartingPlayer {
		get {
			return m_onlineDuelStartingPlayer;
		}

		set	{
			m_onlineDuelStartingPlayer = value;
		}
	}

	public static int OfflineStartingPlayer {
		get {

			return m_offlineStartingPlayer;
		}
	
		set	{
			m_offlineStartingPlayer = value;
		}
	}

	public int NumberOfTeams {
		get {
			return m_nbTeams;
		}
	}

	public SquareController[,] Squares {
		get {
			return m_squares;
		}
	}

	public int GridHeight {
		get {
			return m_gridHeight;
		}
	}

	public int GridLength {
		get {
			return m_gridLength;
		}
	}

	public bool[] HasAttacked {
		get {
			return m_hasAttacked;
		}

		set {
			m_hasAttacked = value;
		}
	}

	public bool[] DeadPlayers {
		get {
			return m_isDead;
		}
	}

	/// <summary>
	/// Counts actions, not turns: one player per side gives a first turn up to m_nbActions 1, while
	/// binary mode has four players, so m_nbActions 3 still counts as the first turn and 4 does
	/// not.
	/// </summary>
	private bool m_isFirstTurnOfGame {
		get {
			return !m_binaryMode ? m_nbActions <= 1 : m_nbActions <= 3;
		}
	}

	public int NbMoves {
		get {
			// While the turn is being closed, the move in progress is added, so a count of 2 reads
			// as 3.
			return WaitingForEndTurn ? m_nbMoves + 1 : m_nbMoves;
		}
	}

	public int NbActions {
		get {
			return m_nbActions;
		}
	}

	public int LimitTurn {
		get {
			return m_limitTurn;
		}
	}

	public float Timer {
		get {
			return m_timer;
		}
		set {
			m_timer = value;
		}
	}

	private bool TimerStart {
		get;
		set;
	}
		
	public  bool IsInSuddenDeath {
		get {
			return suddenDeath;
		}
	}

	public bool HasSeenSuddenDeath
	{
		get;
		private set;
	}

	public bool IsBlockingPalaceBeforeIntro {
		get {
			return blockPalaceBeforeIntro;
		}
	}

	public bool IsGlitching {
		get {
			return isGlitching;
		}
	}

    public static bool DuringMove {
        get;
        private set;
    }

    public static  bool DuringAttack {
        get;
        private set;
    }

    public bool PlayerHasWon {
		get {
			return m_playerHaswon;
		}
		set {
			m_playerHaswon = value;
		}
	}

    private bool m_duringAction {
		get {
			return DuringAttack || DuringMove;
		}
	}

	public bool Solo1v2 {
		get {
			return solo1v2;
		}
	}

	/// <summary>
	/// Flat index, e.g. team 1, slot 0 with 2 players per team gives 1 * 2 + 0 = 2.
	/// </summary>
	private int m_currentPlayerIndex {
		get {
			return m_currentTeam * m_nbPlayersPerTeam + m_currentPlayerNbInTeam;
		}
	}

	public int CurrentPlayerIndex {
		get {
			return m_currentPlayerIndex;
		}
	}

	/// <summary>
	/// Pairs even and odd indices, so 0 and 1 are partners, as are 2 and 3. Outside binary mode it
	/// only logs a warning and still returns the paired index.
	/// </summary>
	private int m_parterPlayerIndex {
		get {
			if(!m_binaryMode)
				Debug.LogWarning("Not pertinent to call it in non-binary mode");
			return m_currentPlayerIndex % 2 == 0 ?  m_currentPlayerIndex + 1 : m_currentPlayerIndex - 1;	
		}
	}

	public PlayerController[] AllPlayers {
		get {
			return m_allPlayersController;
		}
	}

	/// <summary>
	/// Returns null, with an error log, when players are not set up yet or the flat index is past
	/// the array end.
	/// </summary>
	public PlayerController CurrentPlayer {
		get {
			if(m_allPlayersController != null)
			{
				if(m_currentPlayerIndex >= m_allPlayersController.Length)
				{
					Debug.LogError("Requested player: " + m_currentPlayerIndex + " when there are only " + m_allPlayersController.Length);
					return null;
				}
				return (m_allPlayersController[m_currentPlayerIndex]);
			}
			else
			{
				Debug.LogError("There are no players (yet?) present in game. Call to CurrentPlayer before init?");
				return null;
			}
		}
	}

	public PlayerController PartnerPlayer {
		get {
			if(!m_binaryMode)
				Debug.LogWarning("Not pertinent to call it in non-binary mode");
			return m_allPlayersController[m_parterPlayerIndex];
		}
	}

	/// <summary>
	/// Setting this moves the current player's entry in m_allPlayersSquares, which CurrentMoveRange
	/// and CurrentAttackRange read through the square's Type.
	/// </summary>
	private SquareController m_currentPlayerSquare {
		get {
			return (m_allPlayersSquares [m_currentPlayerIndex]);
		}

		set {
			m_allPlayersSquares [m_currentPlayerIndex] = value;
		}
	}

	private SquareController m_partnerPlayerSquare {
		get {
			if(!m_binaryMode)
				Debug.LogWarning("Not pertinent to call it in non-binary mode");
			return (m_allPlayersSquares [m_parterPlayerIndex]);
		}
	}

	public List<SquareController> Stair {
		get {
			return m_stair;
		}
	}

	/// <summary>
	/// Counts only stairs whose FakeWin is false; three stairs with one fake give 2.
	/// </summary>
	public int RealStairCount {
		get {
			int count = 0;
			foreach (SquareController stair in m_stair) {
				count += stair.FakeWin ? 0 : 1;
			}
			return count;
		}
	}

	/// <summary>
	/// Skips null slots and returns true on the first player whose VizirIndex matches.
	/// </summary>
	public bool IsPlayerOnBoard(int index) {
        foreach(PlayerController player in AllPlayers.ToList().Where(x => x != null)) {
            if (player.VizirIndex == index) {
                return true;
            }
        }
        return false;
    }

	/// <summary>
	/// True only before sudden death has begun, and only in Duel or in an Adventure level whose
	/// infos mark a duel room.
	/// </summary>
	public  bool ShouldTestSuddenDeath {
		get {
			return !suddenDeath && ((GameManager.GameMode == GameManager.eGameMode.Duel) ||
			      (GameManager.GameMode == GameManager.eGameMode.Adventure && LevelManager.LevelInfos.duelRoom));
		}
	}

	public  bool WaitingForEndTurn {
		get;
		private set;
	}

    public  bool TriggerForceWin {
        get;
        private set;
    }

    /// <summary>
    /// Set when an enemy lands on the key or the sapphire, which loses the room.
    /// </summary>
    public bool EnnemyStoleKey { get; set; }

    public bool EnnemyStoleAmethyst { get; set; }

	#region MovementPrivateAccessors

	private bool m_currentPlayerHasMoved {
		get {
			return m_hasMoved [m_currentPlayerIndex];
		} set {
			m_hasMoved [m_currentPlayerIndex] = value;
		}
	}

	private bool m_currentPlayerHasAttacked {
		get {
			return m_hasAttacked [m_currentPlayerIndex];
		} set {
			m_hasAttacked [m_currentPlayerIndex] = value;
		}
	}

	private bool m_partnerPlayerHasMoved {
		get {
			if(!m_binaryMode)
				Debug.LogWarning("Not pertinent to call it in non-binary mode");
			return m_hasMoved [m_parterPlayerIndex];
		}
	}

	private bool m_partnerPlayerHasAttacked {
		get {
			if(!m_binaryMode)
				Debug.LogWarning("Not pertinent to call it in non-binary mode");
			return m_hasAttacked [m_parterPlayerIndex];
		}
	}

	private bool m_partnerIsDead {
		get {
			if(!m_binaryMode)
				Debug.LogWarning("Not pertinent to call it in non-binary mode");
			return m_isDead [m_parterPlayerIndex];
		}
	}

	public int CurrentMoveRange {
		get {
			return (SquareController.GetMoveRange (m_currentPlayerSquare.Type));
		}
	}

	/// <summary>
	/// Reports 0 while m_attackLocked is set, whatever the square type allows.
	/// </summary>
	public int CurrentAttackRange {
		get {
            if (!m_attackLocked) {
                return (SquareController.GetAttackRange(m_currentPlayerSquare.Type));
            }
            return 0;
		}
	}

	/// <summary>
	/// With one player per team the AI is index 1; in binary mode it is indices 2 and 3, the second
	/// team.
	/// </summary>
	private bool m_currentPlayerIsAI {
		get {
			return !m_binaryMode ? m_currentPlayerIndex == 1 : (m_currentPlayerIndex == 2 || m_currentPlayerIndex == 3);
		}
	}

	private bool m_currentPlayerIsMainPlayer {
		get {
			return IndexIsPlayer (m_currentPlayerIndex);
		}
	}

	private	 OrbsIdentifier m_currentOrb {
		get {
			return(m_allOrbs[m_currentTeam ,m_currentPlayerNbInTeam]);
		}
	}

	public bool MyTurn {
		get {
			return (CurrentPlayer.IsMine);
		}
	}

	public static string CurrentLevelFile {
		get;
		set;
	}

	public static string CurrentLevelContent {
		get;
		set;
	}

	#endregion //MovementPrivateAccessors

	void Awake()
	{
		// Set only in Adventure level 9, from room 11 on, and only in binary mode.
		GameManager.ForceSoloMode = GameManager.GameMode == GameManager.eGameMode.Adventure
			&& LevelManager.CurrentLevelNumber == 9 && LevelManager.CurrentRoomNumber >= 11
			&& GameManager.BinaryMode;

		GameManager.ForceLockPalace = false;

        // A fixed view ID gives the controller on every client the same ID, which Photon uses to
        // route calls between them.
        photonView.viewID = 1;
		ReinitMoveImage ();

		GameObject gm = GameObject.FindWithTag ("PalaceParent");
        tutoTargets = GetComponent<TutorialTargets>();

        if (gm != null) {
			transform.SetParent(gm.transform, false);
		} else {
			Debug.LogWarning("Can not set transform of PalaceController");
		}

        if (GameManager.Online) {
            // In Photon a TTL of -1 keeps a player's slot in the room with no time limit after a
            // disconnect.
            PhotonNetwork.room.PlayerTtl = -1;
            SaveManager.SaveRoomInfo(new SaveManager.RoomInfo(NetworkManager.RoomName, NetworkManager.Ranked, CurrentLevelFile, Utils.ConvertDateToString(NetworkManager.Now, false), new int[] { NetworkManager.MyElo[true], NetworkManager.MyElo[false] }, new int[] { NetworkManager.MyRank[true], NetworkManager.MyRank[false] }, false, m_onlineDuelStartingPlayer));
        }
    }

	private void Start()
	{
        NetworkManager.WasIMasterClient = PhotonNetwork.isMasterClient;
        if (GameManager.Online) {
            Debug.Log(("Am I MASTER client ? " + PhotonNetwork.isMasterClient).ToUpper());
        }
        TimerStart = false;
        // Registers this instance as the GameManager's controller when none is set or another one
        // is.
        if (MonoSingleton<GameManager>.instance.PalaceController == null || MonoSingleton<GameManager>.instance.PalaceController != this)
			MonoSingleton<GameManager>.instance.PalaceController = this;

        int height, length;

        if (!GameManager.Online) {
            // Falls back to a 12 by 8 grid with an opponent so play can still start when level
            // infos are missing.
            if (LevelManager.LevelInfos == null)
            {
                Debug.LogError("Level Infos null");
                m_hasOpponent = true;
                height = 12;
                length = 8;
            }
            else
            {
                // The opponent exists only if the level defines a spawn for the second player.
                m_hasOpponent = LevelManager.LevelInfos.spawnPlayers[1] != null;
                height = LevelManager.LevelInfos.height;
                length = LevelManager.LevelInfos.length;
            }
        } else {
            if (GameManager.Online) {
                // Expects exactly height, length and the binary flag; otherwise it returns before
                // the grid is built.
                if (photonView.instantiationData == null || photonView.instantiationData.Length != 3) {
                    Debug.LogError("Instantiation Data problem");
                    return;
                }
            }
            m_hasOpponent = true;
            height = (int)photonView.instantiationData[0];
            length = (int)photonView.instantiationData[1];
            GameManager.BinaryMode = (bool)photonView.instantiationData[2];
        }

        // Offline play and the client flagged by JoinOrCreate build the grid at once; any other
        // client first loads the level file by name and builds it once LevelManager reports the
        // load is done.
        if (!GameManager.Online || NetworkManager.JoinOrCreate) {
			InitGrid(height, length);

            if(GameManager.GameMode == GameManager.eGameMode.Duel)
            {
                MenuManager.SetBonusXpEmote();
                tempDebug = true;
				int num = GameManager.Online ? OnlineStartingPlayer : OfflineStartingPlayer;
                MenuManager.ActivateRandomPanel(num);
			}
            else if (MenuManager.UIPalaceController != null) {
				MenuManager.UIPalaceController.randomPanelGo.gameObject.SetActive(false);
			}
		} else {
			LevelManager.LoadLevelByName(CurrentLevelFile, true);
            StartCoroutine(WaitForLevelToLoadCR(height, length));
        }
    }
    /// <summary>
    /// Polls once per frame until the level is loaded, then builds the grid with the dimensions
    /// Start read.
    /// </summary>
    IEnumerator WaitForLevelToLoadCR(int height, int length) {
        while (!LevelManager.LevelIsLoaded) {
            yield return null;
        }
        InitGrid(height, length);
    }

    /// <summary>
    /// The outer loop re-checks after the two spare frames, since an action may start during them;
    /// the turn ends only after the queue and the move or attack flags stay clear.
    /// </summary>
    IEnumerator WaitForEndActionToEndTurnByChronoCR(int teamWhoEndedChrono) {
        yield return new WaitForSeconds(0.2f);
	    do {
		    while(networkActions.Count != 0 || m_duringAction)
			    yield return null;
		    yield return null;    // We need 2 more frames to be sure that all coroutine or process are
		    yield return null;    // completed
	    } while(networkActions.Count != 0 || m_duringAction);

	    // m_waitingForEndTurn can be cleared while the coroutine waits, in which case nothing
	    // happens here.
	    if (m_waitingForEndTurn) {
		    if(teamWhoEndedChrono != m_currentTeam) // If the team that ended the chrono is not the current team, it means that we already ended our turn
			    yield break;

			Debug.Log("Fin de tour par chrono. Frame " + Time.frameCount);

			// Sends -1 as the countdown so the display shows the time as used up.
			MenuManager.UpdateCountDown(-1f, m_timePerTurn, CurrentPlayer.IsLocalPlayer);
			// An active arrow means a drag is in progress, so it is cancelled and input waits for
			// the touch to end.
			if(m_arrowImage.gameObject.activeSelf) {
				InputManager.WaitingForEndTouch = true;
				ReinitMoveImage();
			}
            // If a team is already dead the match is over, so no end-turn call is made.
            if (!OneTeamIsDead())
            {
                NetworkedEndTurn();
            }
        }
	}
    void Update() {
        // Logs every frame while the countdown is at or below zero, including the frames after
        // expiry.
        if (m_countDown <= 0) {
            Debug.LogWarning("CountDown negative ! m_countDown : " + m_countDown + ". Frame : " + Time.frameCount);
        }
        if(GameManager.GameMode == GameManager.eGameMode.Duel && GameManager.Online)
            UpdateQueuingNetworkActions();

        if(GameManager.GameMode == GameManager.eGameMode.Duel)
        {
			if (GameManager.IsPlayingPalace)
            {
				// The countdown shown is refreshed every frame while the palace is in play, even
				// when it is paused.
				MenuManager.UpdateCountDown(m_countDown, m_timePerTurn, CurrentPlayer.IsLocalPlayer);

                if (!UI_PalaceController.debugPauseTime &&( MenuManager.UIPalaceController == null || !MenuManager.UIPalaceController.gameHasEnded))
                {
                    // The countdown only runs once TimerStart is set, and not in debug pause or
                    // after the game has ended.
                    if (TimerStart)
                    {
                        m_countDown -= Time.deltaTime;
                    }
                }
            }

            // Setting m_waitingForEndTurn makes this fire once per expiry; nothing fires while the
            // client is requesting the palace state.
            if (m_countDown <= 0 && !m_waitingForEndTurn && !NetworkManager.IAmRequestingPalaceState)
            {
                if (!GameManager.Online  // If in mode offline, always call
                        || m_localPlayer.Exists(x => x == CurrentPlayer) // If part of the current team, always call
                        || m_countDown <= - 3f) // If too late (server did not respond), then the teammate can call it. Need to make sure the this time (3sec) ==  time of palace check on server
                {
                    m_waitingForEndTurn = true;
                    StartCoroutine(WaitForEndActionToEndTurnByChronoCR(m_currentTeam));
                }
            }
        }

        // The match timer keeps running during a pause in Duel and Construction modes. In
        // other modes a pause stops it.
        if (!GameManager.IsPausing || GameManager.GameMode == GameManager.eGameMode.Duel || GameManager.GameMode == GameManager.eGameMode.Construction)
        {
			if(TimerStart) {
				m_timer += Time.deltaTime;
			}
		}

        if(GameManager.GameMode == GameManager.eGameMode.Duel && GameManager.Online)
            MenuManager.WaitForEmoteMenu();

		// Every left click is forwarded in world coordinates along with whether the current player
		// is local.
		if (Input.GetMouseButtonDown(0)) {
			MenuManager.OnClickGameBoard(CurrentPlayer.IsLocalPlayer, Camera.main.ScreenToWorldPoint(InputManager.GetTouchPosition()));
		}

        // The time adds up across tries in both the save data and the analytics counter, each kept
        // apart for binary and normal mode.
        if (LevelManager.PlayerIsCurrentlyInHisLastRoom())
        {
            SaveManager.AdventureSaveInfo.SetTotalSecondsLastRoom(GameManager.BinaryMode, SaveManager.AdventureSaveInfo.GetTotalSecondsLastRoom(GameManager.BinaryMode) + Time.deltaTime);
            U_Analytics.SetLastTrySecondsLastRoom(GameManager.BinaryMode, U_Analytics.GetLastTrySecondsLastRoom(GameManager.BinaryMode) + Time.deltaTime);
        }

        // Reapplied every frame, so lock and pause cannot be lifted elsewhere while this flag is
        // set.
        if (blockPalaceBeforeIntro) {
            GameManager.PalaceIsLocked = true;
            GameManager.IsPausing = true;
        }
    }

    /// <summary>
    /// Passed as the success callback to CheckInternetConnexion in OnDestroy; rejoins the same
    /// named room with the same ranked setting.
    /// </summary>
    void OnSucceedToReconnectToGame() {
        NetworkManager.ConnectPhotonAndJoinRoom(false, NetworkManager.RoomName, NetworkManager.Ranked);
    }

    /// <summary>
    /// The failure callback leaves the game first, then shows the connection lost message after 1.5
    /// seconds.
    /// </summary>
    void OnFailedToReconnectToGame() {
        MenuManager.UIPalaceController.LeaveDuringGame();
        Utils.WaitAndMakeAction(1.5f, () => {
            MenuManager.DisplayMessage("NETWORK_ERROR_CONNECTIONLOST", "ERROR_DEFAULT_TITLE");
        });
    }

    private void OnDestroy() {
        // Acts only when the controller is destroyed mid-game while online and no longer
        // connected, with both managers still present.
        if (!MenuManager.UIPalaceController.gameHasEnded && NetworkManager.instanceExists && MonoSingleton<GameManager>.instanceExists && GameManager.Online && !PhotonNetwork.connected) {
            Debug.LogWarning("Lost internet connection ?");
            MenuManager.ActivateWaitPanel("SERVOR_DIFFICULTIES");
            NetworkManager.CheckInternetConnexion(3, OnSucceedToReconnectToGame, OnFailedToReconnectToGame);
        }
        
    }
}
