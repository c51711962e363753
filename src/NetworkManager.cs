using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The game's link to its two servers, kept across scenes. The Photon room server carries the
/// friend lobby, the ranked matches and the moves of an online duel (the lobby's messages and the
/// duel's emotes and congratulations travel on this object's PhotonView). The game's backend gives
/// the server time, the account, rankings and tournament, palace certification, levels, badges and
/// takes the reports.
/// </summary>
public class NetworkManager : MonoSingleton<NetworkManager>
{
	public enum eBadge { Mellarel, VIP, BetaTester }

	public class RankingInfo
	{
		public int position, vizirIndex, acc1, acc2, elo;
		public string id, pseudo;
		public bool isMellarelPlayer, isVIP, isBetaPlayer;
	}

	public class BestPlayerRankInfo
	{
		/// <summary>Two '|'-separated accessories per vizir index.</summary>
		public string equipment, pseudo, quote;
		public int vizir, elo;
		public bool isMellarelPlayer, isVIP;
	}

	public class PantheonInfo
	{
		public int number;
		public DateTime period;
		public string soloWinner, binaryWinner;
	}

	const int k_viewID = 2;
	const byte k_roomSize = 2;
	const float k_joinTimeout = 10f;
	const string k_palacePrefab = "PalaceController", k_playerPrefab = "PlayerController", k_playerSaveIdKey = "PlayerSaveId";

	static TimeSpan? s_clockOffset;
	static bool s_joinPending, s_joining;
	static string s_opponentUserId, s_evaluatedPalace;

	#region Properties
	public static bool Ranked { get; private set; }
	public static bool IsAuthenticated { get; private set; }
	/// <summary>True when the room was joined or created, false when it was rejoined to resume a running duel.</summary>
	public static bool JoinOrCreate { get; private set; } = true;
	public static bool WasIMasterClient { get; set; }
	/// <summary>True from a rejoin until the opponent's RpcSetPalaceState arrives.</summary>
	public static bool IAmRequestingPalaceState { get; set; }
	public static bool RejoiningRoom { get; set; }
	public static bool IsSeakingRanked { get; set; }
	public static bool IsForbiddenToChangePseudo { get; private set; }
	public static bool GetRankingRequestHasBeenMade { get; set; }
	/// <summary>Set when the account has been synchronized with the server; its reader clears it.</summary>
	public static bool EndSynchro { get; set; }
	public static bool JoiningNecroLobbyFromMainMenu { get; set; }
	public static bool IsBanned { get; private set; }
	public static bool LocalFireWall { get; set; }
	public static bool DistantFireWall { get; set; }
	/// <summary>Seconds spent joining the room; the join is given up after k_joinTimeout.</summary>
	public static float joinFriendRoomTime;
	public static string RoomName { get; private set; }
	public static string PlayerSaveId { get { return PlayerPrefs.GetString(k_playerSaveIdKey, null); } private set { PlayerPrefs.SetString(k_playerSaveIdKey, value); } }
	/// <summary>The server's time, once it has been asked.</summary>
	public static DateTime? Now { get { return s_clockOffset.HasValue ? DateTime.UtcNow + s_clockOffset.Value : (DateTime?)null; } }
	/// <summary>Elo and tournament rank (0 unranked) by mode: true simple, false binary.</summary>
	public static readonly Dictionary<bool, int> MyElo = new Dictionary<bool, int> { { true, Backend.DefaultElo }, { false, Backend.DefaultElo } };
	public static readonly Dictionary<bool, int> MyRank = new Dictionary<bool, int> { { true, 0 }, { false, 0 } };
	/// <summary>The user ids of the duel's players, one per PlayerController.</summary>
	public static readonly List<string> UserIdList = new List<string>();

	PhotonView m_photonView;
	public PhotonView photonView
	{
		get
		{
			if (m_photonView == null) m_photonView = GetComponent<PhotonView>();
			if (m_photonView == null) m_photonView = gameObject.AddComponent<PhotonView>();
			return m_photonView;
		}
	}

	static UI_NecroLobby NecroLobby { get { return MenuManager.UIMainController != null ? MenuManager.UIMainController.m_necroLobby : null; } }
	#endregion

	#region Unity
	protected override void Awake()
	{
		base.Awake();
		if (instance == this) photonView.viewID = k_viewID;
	}

	void OnEnable() { SceneManager.sceneLoaded += OnSceneLoaded; }

	void OnDisable() { SceneManager.sceneLoaded -= OnSceneLoaded; }

	/// <summary>The room's messages wait while a duel's scene loads.</summary>
	void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		// The duel's networked prefabs are the board and the player pieces of the offline duel, as the loaded scene has them.
		if (GameManager.instanceExists) {
			var palace = MonoSingleton<GameManager>.instance.m_palaceControllerPrefab;
			PhotonNetwork.PrefabCache[k_palacePrefab] = palace.gameObject;
			PhotonNetwork.PrefabCache[k_playerPrefab] = palace.m_playerPrefab.gameObject;
		}
		PhotonNetwork.isMessageQueueRunning = true;
	}

	void Start()
	{
		StartCoroutine(ConnectOnFirstLoadCR());
	}

	IEnumerator ConnectOnFirstLoadCR()
	{
		while (!SaveManager.FirstLoadIsDone) yield return null;
		CheckMellarelConnectionAndMakeAction(null, true);
	}

	void Update()
	{
		if (!s_joining) return;
		joinFriendRoomTime += Time.deltaTime;
		if (joinFriendRoomTime < k_joinTimeout) return;
		s_joining = s_joinPending = false;
		MenuManager.DeactivateWaitPanel();
		MenuManager.DisplayMessage("ERROR_SERVOR");
	}
	#endregion

	#region Backend
	/// <summary>Runs the action once the game's server has authenticated the player; silent: no message if it can't be reached.</summary>
	public static void CheckMellarelConnectionAndMakeAction(Action action, bool silent = false)
	{
		if (!(IsAuthenticated && Backend.Ping()) && !Authenticate()) {
			if (!silent) MenuManager.DisplayMessage("ERROR_SERVOR");
			Debug.LogWarning("The game's server can't be reached");
			return;
		}
		if (action != null) action();
	}

	static bool Authenticate()
	{
		var account = Backend.Authenticate(PlayerSaveId, SaveManager.PlayerSaveInfo.pseudo);
		IsAuthenticated = account != null;
		if (account == null) return false;
		PlayerSaveId = account.Id;
		IsBanned = account.Banned;
		IsForbiddenToChangePseudo = account.ForbiddenPseudo;
		if (IsForbiddenToChangePseudo) SaveManager.PlayerSaveInfo.pseudo = SaveManager.ForbiddenPseudo;
		GetTime(false, null);
		for (int mode = 0; mode < 2; mode++) {
			MyElo[mode == 0] = account.Elo[mode];
			MyRank[mode == 0] = Backend.GetRank(account.Id, mode);
		}
		ReceiveMedals();
		EndSynchro = true;
		return true;
	}

	/// <summary>Medals of the tournaments that ended are saved and shown on the main menu.</summary>
	static void ReceiveMedals()
	{
		var medals = Backend.TakeMedals(PlayerSaveId);
		if (medals.Count == 0) return;
		var queue = new Queue<Medal>();
		foreach (var m in medals) {
			string period = Utils.ConvertDateToString(m.Period, true);
			SaveManager.PlayerSaveInfo.Player_Medals.AddRange(new[] { m.Rank.ToString(), m.Participants.ToString(), m.Simple.ToString(), period, m.Tournament.ToString(), m.Won.ToString(), m.Lost.ToString() });
			queue.Enqueue(new Medal(m.Rank, m.Participants, m.Simple, period, m.Tournament, m.Won, m.Lost, false));
		}
		SaveManager.SavePlayerInfo();
		MenuManager.RegisterMedalsEndTournamentPanel(queue);
	}

	/// <summary>The server's time (also kept for Now); localIfOffline: the device's time when the server can't be reached, else null.</summary>
	public static void GetTime(bool localIfOffline, Action<DateTime?> callback)
	{
		DateTime? now = null;
		if (Backend.Ping()) {
			now = Backend.Now;
			s_clockOffset = now.Value - DateTime.UtcNow;
		} else if (localIfOffline) {
			now = DateTime.UtcNow;
		}
		if (callback != null) callback(now);
	}

	public static void SendNewPseudo(string pseudo)
	{
		if (IsAuthenticated) Backend.SetPseudo(PlayerSaveId, pseudo);
	}

	public static void SendNewLastLaunch(string lastLaunch)
	{
		if (IsAuthenticated) Backend.SetLastLaunch(PlayerSaveId, lastLaunch);
	}

	/// <summary>Sends the profile and the played and favourite palaces; connectIfNeeded: authenticate first when not yet.</summary>
	public static void SendData(bool connectIfNeeded)
	{
		Action send = () => Backend.SendData(PlayerSaveId, SaveManager.PlayerSaveInfo.pseudo, SaveManager.PlayerSaveInfo.playerLevel, VizirManager.MainVizir.index,
			VizirManager.MainVizir.Accessory, VizirManager.MainVizir.Optionnal, StoreManager.ActiveQuote.Id, RequestCompressor.GetCompressedPlayedPalace(), RequestCompressor.GetCompressedFavoritePalace(null));
		if (IsAuthenticated) send();
		else if (connectIfNeeded) CheckMellarelConnectionAndMakeAction(send, true);
	}

	public static void ClaimBadge(eBadge badge)
	{
		if (Backend.ClaimBadge(PlayerSaveId, (int)badge)) EasterEggsManager.SetBadge(badge);
		else MenuManager.DisplayMessage("ERROR_SERVOR");
	}

	public static void ReportBug(string content, eTypeReport type, int tries)
	{
		while (tries-- > 0)
			if (Backend.ReportBug(PlayerSaveId, type.ToString(), content)) return;
		Debug.LogWarning("The report could not be sent");
	}

	public static void ReportEndGameIssue(bool first, bool second, bool third)
	{
		Backend.ReportMatchIssue(PlayerSaveId, RoomName, first, second, third);
	}

	public static string GetStoreURL() { return Backend.StoreUrl; }
	#endregion

	#region Palaces
	public static void SubmitPalace(string fileName, string content, DateTime? date, int tries)
	{
		bool sent = false;
		while (!sent && tries-- > 0) sent = Backend.SubmitPalace(PlayerSaveId, fileName, content, date ?? Backend.Now);
		MenuManager.DeactivateWaitPanel();
		if (!sent) MenuManager.DisplayMessage("ERROR_SERVOR");
		else if (MenuManager.UIConstructionController != null) MenuManager.UIConstructionController.OnPalaceSubmited();
	}

	public static void CancelSubmitPalace(string fileName, Action onCanceled = null)
	{
		if (!Backend.CancelSubmit(PlayerSaveId, fileName)) MenuManager.DisplayMessage("ERROR_SERVOR");
		else if (onCanceled != null) onCanceled();
	}

	/// <summary>The callback gets the evaluations made and the number needed for the certification.</summary>
	public static void GetEvaluationProgression(string fileName, Action<int, int> callback)
	{
		int voters, needed;
		if (Backend.GetEvaluationProgress(fileName, out voters, out needed)) callback(voters, needed);
		else MenuManager.DisplayMessage("ERROR_SERVOR");
	}

	public static void GetPalaceToEvaluate(bool solo)
	{
		var level = Backend.GetPalaceToEvaluate(PlayerSaveId);
		if (level == null) {
			Debug.LogWarning("No palace to evaluate");
			return;
		}
		s_evaluatedPalace = level.File;
		GameManager.StartEvaluation(solo, level.Content, 0f);
	}

	public static void EvaluatePalace(bool solo, int first, int second, int third)
	{
		if (Backend.EvaluatePalace(PlayerSaveId, s_evaluatedPalace, solo, first, second, third)) SaveManager.StatsSaveInfo.nbPalaceEvaluated++;
	}

	public static void DownloadLevel(string fileName, Action<SaveManager.LevelInfo> callback)
	{
		var level = Backend.Download(fileName);
		if (level == null) {
			Debug.LogError("Level " + fileName + " can't be downloaded");
			return;
		}
		callback(new SaveManager.LevelInfo { file = level.File, content = level.Content, maker = level.Maker, creationDate = Utils.ConvertDateToString(level.Date, false),
			type = level.Certified ? SaveManager.eLevelType.Certified : SaveManager.eLevelType.Normal });
	}

	/// <summary>The certified levels of the server.</summary>
	public static void GetServerNewLevels(Action<List<string>> callback)
	{
		callback(Backend.GetCertifiedLevels() ?? new List<string>());
	}

	public static void GetRandomCertifiedLevelName(Action<string> callback)
	{
		callback(Backend.GetRandomCertifiedLevel());
	}
	#endregion

	#region Tournament
	public static void GetBothRankings(Action<List<RankingInfo>> simpleRanks, Action<List<RankingInfo>> binaryRanks, Action<int> averageWaitSimple, Action<int> averageWaitBinary,
		Action<BestPlayerRankInfo, bool> bestPlayer, Action<int> tournamentNumber, bool searchRankedAfter)
	{
		Backend.Rankings rankings = null;
		CheckMellarelConnectionAndMakeAction(() => rankings = Backend.GetRankings(PlayerSaveId), true);
		if (rankings == null) {
			simpleRanks(null);
			binaryRanks(null);
			tournamentNumber(-1);
			return;
		}
		ReceiveMedals();
		for (int mode = 0; mode < 2; mode++) {
			bool simple = mode == 0;
			var me = rankings.Ranks[mode].Last();
			MyElo[simple] = me.Elo;
			MyRank[simple] = me.Position;
			(simple ? simpleRanks : binaryRanks)(rankings.Ranks[mode].Select(e => new RankingInfo { position = e.Position, vizirIndex = e.Vizir, acc1 = e.Acc1, acc2 = e.Acc2, elo = e.Elo,
				id = e.Id, pseudo = e.Pseudo, isMellarelPlayer = e.Mellarel, isVIP = e.VIP, isBetaPlayer = e.Beta }).ToList());
			(simple ? averageWaitSimple : averageWaitBinary)(rankings.AverageWaitSeconds[mode]);
			var best = rankings.Best[mode];
			bestPlayer(best == null ? null : new BestPlayerRankInfo { pseudo = best.Pseudo, quote = best.Quote, vizir = best.Vizir, elo = best.Elo, isMellarelPlayer = best.Mellarel, isVIP = best.VIP,
				equipment = string.Join("|", Enumerable.Range(0, best.Vizir * 2 + 2).Select(i => i == best.Vizir * 2 ? best.Acc1 : i == best.Vizir * 2 + 1 ? best.Acc2 : 0)) }, !simple);
		}
		tournamentNumber(rankings.Tournament);
		GetRankingRequestHasBeenMade = true;
		if (searchRankedAfter && MenuManager.UIMainController != null) MenuManager.UIMainController.SearchForRankedGame();
	}

	public static void GetPantheon(Action<List<PantheonInfo>> callback)
	{
		var pantheon = Backend.GetPantheon();
		if (pantheon == null) Debug.LogWarning("The pantheon can't be had");
		else callback(pantheon.Select(p => new PantheonInfo { number = p.Number, period = p.Period, soloWinner = p.SoloWinner, binaryWinner = p.BinaryWinner }).ToList());
	}

	/// <summary>At a new tournament every player starts again unranked.</summary>
	public static void ReinitElosValues()
	{
		MyElo[true] = MyElo[false] = Backend.DefaultElo;
		MyRank[true] = MyRank[false] = 0;
	}

	/// <summary>The server gives a room where a player of the same mode waits, or where to wait for one.</summary>
	public static void CheckSeakRanked()
	{
		if (!IsSeakingRanked) return;
		string room = Backend.SeekRanked(PlayerSaveId, GameManager.BinaryMode);
		if (room != null) ConnectPhotonAndJoinRoom(true, room, true);
		else MenuManager.DisplayMessage("ERROR_SERVOR");
	}

	public static void CancelSeakRanked()
	{
		Backend.CancelSeek(PlayerSaveId);
		s_joinPending = s_joining = false;
		if (Ranked && PhotonNetwork.inRoom && PhotonNetwork.room.PlayerCount < k_roomSize) LeaveRoom(true);
	}

	/// <summary>Sends a ranked duel's result; the end panel shows both new elos.</summary>
	public static void UploadResults(bool won, int seconds, int nbMoves, string levelFile, bool simple, bool iStarted)
	{
		var result = Backend.UploadResult(PlayerSaveId, s_opponentUserId, RoomName, won, simple);
		if (result == null) {
			Debug.LogError("The result could not be sent");
			result = new Backend.MatchResult { MyElo = MyElo[simple], MyRank = MyRank[simple], OpponentElo = GameManager.Opponent.Elo };
		}
		MyElo[simple] = result.MyElo;
		MyRank[simple] = result.MyRank;
		if (MenuManager.UIPalaceController == null) return;
		var endPanel = MenuManager.UIPalaceController.duelPanelEnd.GetComponent<UI_DuelEndPanelController>();
		if (won) endPanel.SetPlayerElos(result.MyElo, result.MyDelta, result.OpponentElo, result.OpponentDelta);
		else endPanel.SetPlayerElos(result.OpponentElo, result.OpponentDelta, result.MyElo, result.MyDelta);
	}
	#endregion

	#region Rooms
	/// <summary>joinOrCreate: join the room or create it; else rejoin it to resume its running duel.</summary>
	public static void ConnectPhotonAndJoinRoom(bool joinOrCreate, string roomName, bool ranked = false)
	{
		JoinOrCreate = joinOrCreate;
		RoomName = roomName;
		Ranked = ranked;
		s_joinPending = s_joining = true;
		joinFriendRoomTime = 0f;
		PhotonNetwork.playerName = SaveManager.PlayerSaveInfo.pseudo;
		if (!PhotonNetwork.connected) {
			PhotonNetwork.AuthValues = new AuthenticationValues(PlayerSaveId);
			PhotonNetwork.ConnectUsingSettings(Application.version);
		} else if (PhotonNetwork.inRoom) {
			PhotonNetwork.LeaveRoom();
		} else {
			JoinPendingRoom();
		}
	}

	static void JoinPendingRoom()
	{
		s_joinPending = false;
		if (JoinOrCreate) PhotonNetwork.JoinOrCreateRoom(RoomName, new RoomOptions { MaxPlayers = k_roomSize, PublishUserId = true }, TypedLobby.Default);
		else PhotonNetwork.ReJoinRoom(RoomName);
	}

	/// <summary>Checks the connection up to tries times, a second apart.</summary>
	public static void CheckInternetConnexion(int tries, Action onSuccess, Action onFail)
	{
		instance.StartCoroutine(CheckInternetConnexionCR(tries, onSuccess, onFail));
	}

	static IEnumerator CheckInternetConnexionCR(int tries, Action onSuccess, Action onFail)
	{
		for (int i = 0; i < tries; i++) {
			if (Backend.Ping()) {
				onSuccess();
				yield break;
			}
			yield return new WaitForSeconds(1f);
		}
		onFail();
	}

	/// <summary>stayConnected: keep the connection to the server for the next room.</summary>
	public static void LeaveRoom(bool stayConnected = false)
	{
		PhotonNetwork.LeaveRoom();
		if (!stayConnected) PhotonNetwork.Disconnect();
	}

	public static void LeaveNecroLobby()
	{
		GameManager.Opponent.IsHere = false;
		GameManager.Online = false;
		s_joinPending = s_joining = false;
		LeaveRoom(true);
	}

	public static void LeavePalaceGame()
	{
		GameManager.Opponent.IsHere = false;
		PhotonNetwork.LeaveRoom();
		GameManager.LeavePalaceGame();
	}

	void OnConnectedToMaster()
	{
		if (s_joinPending) JoinPendingRoom();
	}

	void OnJoinedRoom()
	{
		s_joining = false;
		if (!JoinOrCreate) {
			// Back in a running duel: the board comes back with the room's instantiations, its state from the opponent.
			RejoiningRoom = IAmRequestingPalaceState = true;
			MenuManager.DeactivateWaitPanel();
			photonView.RPC("RpcRequestPalaceState", PhotonTargets.Others);
			return;
		}
		if (!Ranked && NecroLobby != null) NecroLobby.OnPlayerJoinedNecroLobby(RoomName, SaveManager.PlayerSaveInfo.pseudo, JoiningNecroLobbyFromMainMenu);
		if (PhotonNetwork.room.PlayerCount > 1) SendMyInfo(false);
	}

	void OnPhotonJoinRoomFailed(object[] codeAndMsg)
	{
		s_joining = false;
		Debug.LogWarning("Joining room " + RoomName + " failed: " + codeAndMsg[1]);
		MenuManager.DeactivateWaitPanel();
		if (!JoinOrCreate && MenuManager.UIPalaceController != null) MenuManager.UIPalaceController.LeaveDuringGame();
		MenuManager.DisplayMessage(JoinOrCreate ? "ERROR_SERVOR" : "NETWORK_ERROR_CONNECTIONLOST");
	}

	void OnPhotonPlayerConnected(PhotonPlayer player)
	{
		if (!Ranked && JoinOrCreate && NecroLobby != null) NecroLobby.OnOpponentJoinedNecroLobby(player.NickName);
	}

	void OnPhotonPlayerDisconnected(PhotonPlayer player)
	{
		// During a duel, an opponent who lost the connection is noticed by the pings.
		if (MenuManager.UIPalaceController != null) {
			if (MenuManager.UIPalaceController.gameHasEnded) MenuManager.UIPalaceController.duelPanelEnd.GetComponent<UI_DuelEndPanelController>().OnOpponentLeftOnDuelEndPanel();
			return;
		}
		if (!GameManager.Opponent.IsHere) return;
		GameManager.Opponent.IsHere = false;
		if (!Ranked && NecroLobby != null) NecroLobby.OnOpponentLeftNecroLobby(player.NickName);
	}

	static void Send(string method, params object[] args)
	{
		instance.photonView.RPC(method, PhotonTargets.Others, args);
	}

	/// <summary>Tells the opponent who the local player is; answer: in reply to the opponent's own.</summary>
	void SendMyInfo(bool answer)
	{
		var me = GameManager.Myself;
		bool simple = !GameManager.BinaryMode;
		me.Pseudo = SaveManager.PlayerSaveInfo.pseudo;
		me.Elo = MyElo[simple];
		me.Rank = MyRank[simple];
		me.IsMellarel = SaveManager.MoreData.PlayerOwnsBadge(eBadge.Mellarel);
		me.IsVIP = SaveManager.MoreData.PlayerOwnsBadge(eBadge.VIP);
		me.SimpleMedal = SaveManager.PlayerSaveInfo.GetLatestMedalType(true);
		me.BinaryMedal = SaveManager.PlayerSaveInfo.GetLatestMedalType(false);
		Send("RpcPlayerInfo", me.Pseudo, VizirManager.NetworkSkinToArray(VizirManager.GetNetworkSkins()), me.IsMellarel, me.IsVIP, (int)me.SimpleMedal, (int)me.BinaryMedal,
			StoreManager.ActiveQuote.Id, me.Elo, me.Rank, GameManager.BinaryMode, answer);
	}

	[PunRPC]
	void RpcPlayerInfo(string pseudo, int[] skin, bool isMellarel, bool isVIP, int simpleMedal, int binaryMedal, string quoteKey, int elo, int rank, bool binary, bool answer, PhotonMessageInfo info)
	{
		var opponent = GameManager.Opponent;
		opponent.Pseudo = pseudo;
		opponent.Skin = VizirManager.NetworkSkinFromArray(skin);
		opponent.IsMellarel = isMellarel;
		opponent.IsVIP = isVIP;
		opponent.SimpleMedal = (Medal.Medal_Type)simpleMedal;
		opponent.BinaryMedal = (Medal.Medal_Type)binaryMedal;
		opponent.QuoteKey = quoteKey;
		opponent.Elo = elo;
		opponent.Rank = rank;
		opponent.IsHere = true;
		s_opponentUserId = info.sender.UserId;
		if (!answer) SendMyInfo(true);
		if (Ranked) {
			// Both players are here: the master client chooses the level and starts.
			if (!answer && PhotonNetwork.isMasterClient) {
				IsSeakingRanked = false;
				GameManager.TypeLevel = GameManager.eTypeLevel.New;
				GameManager.GetNewLevelIfPossible(level => StartFriendGame(!GameManager.BinaryMode, level, null));
			}
			return;
		}
		var lobby = NecroLobby;
		if (lobby == null) return;
		if (!answer) lobby.OnOpponentHere(pseudo, false);
		else if (lobby.gameObject.activeInHierarchy) {
			lobby.OnOpponentHere(pseudo, true);
			lobby.VisualChangeMode(binary);
		} else {
			lobby.WaitAndSetInfos(pseudo, binary);
		}
	}
	#endregion

	#region Friend lobby
	public static void RequestInfoToInitNecroLobby() { Send("RpcRequestInfoToInitNecroLobby"); }

	[PunRPC]
	void RpcRequestInfoToInitNecroLobby() { if (NecroLobby != null) NecroLobby.GiveInfoToInitNecroLobby(); }

	public static void RequestInitNecroLobby(bool binary, int typeLevel) { Send("RpcInitNecroLobby", binary, typeLevel); }

	[PunRPC]
	void RpcInitNecroLobby(bool binary, int typeLevel) { if (NecroLobby != null) NecroLobby.InitNecroLobby(binary, (GameManager.eTypeLevel)typeLevel); }

	public static void RequestLevelFromOpponent() { Send("RpcRequestLevel"); }

	[PunRPC]
	void RpcRequestLevel() { if (UI_NecroLobby.SelectedLevel != null) GiveLevelToOpponent(UI_NecroLobby.SelectedLevel); }

	public static void GiveLevelToOpponent(SaveManager.LevelInfo level) { Send("RpcGiveLevel", level.content, level.file, (int)level.type); }

	/// <summary>The level the opponent chose is the one to play.</summary>
	[PunRPC]
	void RpcGiveLevel(string content, string fileName, int levelType)
	{
		PalaceController.CurrentLevelFile = fileName;
		PalaceController.CurrentLevelContent = content;
		if (NecroLobby != null) NecroLobby.SetMiniPalaceFromNetwork(content, fileName, (SaveManager.eLevelType)levelType);
	}

	public static void RequestBinaryChange(bool binary) { Send("RpcBinaryChange", binary); }

	[PunRPC]
	void RpcBinaryChange(bool binary) { if (NecroLobby != null) NecroLobby.BinaryChange(binary); }

	public static void RequestTypeLevelChange(GameManager.eTypeLevel typeLevel) { Send("RpcTypeLevelChange", (int)typeLevel); }

	/// <summary>A created or favourite level comes from the opponent just before its type, so only the other types forget the level.</summary>
	[PunRPC]
	void RpcTypeLevelChange(int typeLevel)
	{
		var type = (GameManager.eTypeLevel)typeLevel;
		if (NecroLobby != null) NecroLobby.TypeLevelChange(type, false, type == GameManager.eTypeLevel.Empty || type == GameManager.eTypeLevel.New);
	}

	/// <summary>Sent to all: on each side the second player ready may start the duel.</summary>
	public static void RequestToggleReady(bool ready) { instance.photonView.RPC("RpcToggleReady", PhotonTargets.All, ready); }

	[PunRPC]
	void RpcToggleReady(bool ready, PhotonMessageInfo info) { if (NecroLobby != null) NecroLobby.ToggleReady(info.sender.IsLocal, ready, true); }

	public static void AuthorizeToggleReadyToOpponent() { Send("RpcAuthorizeToggleReady"); }

	[PunRPC]
	void RpcAuthorizeToggleReady() { if (NecroLobby != null) NecroLobby.OpponentCanToggleReady(); }

	public static void RequestSendChatMessage(string message) { instance.photonView.RPC("RpcChatMessage", PhotonTargets.All, SaveManager.PlayerSaveInfo.pseudo, message); }

	[PunRPC]
	void RpcChatMessage(string pseudo, string message, PhotonMessageInfo info) { if (NecroLobby != null) NecroLobby.DisplayChatMessage(pseudo, message, info.sender.IsLocal); }

	[PunRPC]
	void ChangeVirtualKeyboardState(bool local, bool open) { if (NecroLobby != null) NecroLobby.ChangeVirtualKeyboardState(local, open); }

	public static void RequestOpponentNewLevels() { Send("RpcRequestNewLevels"); }

	[PunRPC]
	void RpcRequestNewLevels() { GameManager.GetNewLevels(levels => Send("RpcGiveNewLevels", (object)levels.ToArray())); }

	[PunRPC]
	void RpcGiveNewLevels(string[] levels) { if (NecroLobby != null) NecroLobby.CrossNewLevelsListAndStartGame(levels.ToList()); }

	/// <summary>Keeps the settings of the friend duel about to start, for the lobby reopened after it.</summary>
	public static void RecordFriendGame()
	{
		GameManager.LastFriendGameLevelType = GameManager.TypeLevel;
		GameManager.LastFriendGameWasBinary = GameManager.BinaryMode;
		GameManager.LastFriendGameFavoriteLevel = GameManager.TypeLevel == GameManager.eTypeLevel.Favorite && UI_NecroLobby.SelectedLevel != null ? UI_NecroLobby.SelectedLevel.file : null;
	}
	#endregion

	#region Duel
	/// <summary>On the master client: tells the opponent the level, start positions and starting player, then both load the duel.</summary>
	public static void StartFriendGame(bool solo, string levelFile, string levelContent)
	{
		int startingPlayer = UnityEngine.Random.Range(0, 2);
		// Only a basic (empty) level gets random start positions.
		var positions = GameManager.TypeLevel == GameManager.eTypeLevel.Empty ? LevelManager.GetRandomPositions(!solo) : null;
		Send("RpcStartGame", levelFile, levelContent, positions == null ? null : positions.Select(s => s.height).ToArray(), positions == null ? null : positions.Select(s => s.length).ToArray(), startingPlayer, !solo);
		GameManager.BinaryMode = !solo;
		PalaceController.OnlineStartingPlayer = startingPlayer;
		LevelManager.OnlineRandomPositions = positions;
		LoadPalaceScene();
		MonoSingleton<GameManager>.instance.StartOnlineGame(levelFile, levelContent);
	}

	[PunRPC]
	void RpcStartGame(string levelFile, string levelContent, int[] heights, int[] lengths, int startingPlayer, bool binary)
	{
		IsSeakingRanked = false;
		GameManager.Online = true;
		var positions = heights == null ? null : heights.Select((h, i) => new LevelManager.Square(h, lengths[i])).ToArray();
		GameManager.SetParametersFromMasterClient(levelFile, levelContent, positions, startingPlayer, binary);
		LoadPalaceScene();
	}

	static void LoadPalaceScene()
	{
		PhotonNetwork.isMessageQueueRunning = false;
		SceneManager.LoadScene(Utils.GetSceneNumber(Utils.eScene.Palace));
	}

	/// <summary>On the master client: the board (height, length, binary) and the players (user id, team, number in team); team 0 is the other player's.</summary>
	public void InstantiateGridAndPlayers()
	{
		PhotonNetwork.Instantiate(k_palacePrefab, Vector3.zero, Quaternion.identity, 0, new object[] { LevelManager.LevelInfos.height, LevelManager.LevelInfos.length, GameManager.BinaryMode });
		int perTeam = GameManager.BinaryMode ? 2 : 1;
		for (int team = 0; team < 2; team++)
			for (int nb = 0; nb < perTeam; nb++)
				PhotonNetwork.Instantiate(k_playerPrefab, Vector3.zero, Quaternion.identity, 0, new object[] { team == 0 ? PhotonNetwork.otherPlayers[0].UserId : PhotonNetwork.player.UserId, team, nb });
	}

	/// <summary>A player back in the duel asks for its state; the master client role goes back to the one who had it.</summary>
	[PunRPC]
	void RpcRequestPalaceState(PhotonMessageInfo info)
	{
		var palace = GameManager.instanceExists ? MonoSingleton<GameManager>.instance.PalaceController : null;
		var ui = MenuManager.UIPalaceController;
		if (palace == null || ui == null) return;
		var s = palace.GetPalaceState();
		var endPanel = ui.duelPanelEnd.GetComponent<UI_DuelEndPanelController>();
		bool giveBackMasterClient = PhotonNetwork.isMasterClient && !WasIMasterClient;
		if (giveBackMasterClient) PhotonNetwork.SetMasterClient(info.sender);
		palace.photonView.RPC("RpcSetPalaceState", PhotonTargets.Others, s.CurrentTeam, s.CurrentPlayerNbOfTeam, s.PlayerHasMoved, s.PlayerHasAttacked, s.PlayerIsDead, s.NbActions,
			s.CurrentPlayersPositionsHeight, s.CurrentPlayersPositionsLength, s.CurrentDownCasesHeight, s.CurrentDownCasesLength, s.PreviousSquareHeight, s.PreviousSquareLength,
			s.NbMoves, s.Timer, s.CountDown, ui.gameHasEnded, giveBackMasterClient, palace.PlayerWon(), endPanel.HasCongratulatedOpponent, endPanel.HasBeenCongratulated);
	}

	[PunRPC]
	void RpcSendCongrats() { if (MenuManager.UIPalaceController != null) MenuManager.UIPalaceController.ReceiveCongrats(); }

	[PunRPC]
	void RpcSendEmote(int emoteTrigger, bool local, bool firstVizir) { if (MenuManager.UIPalaceController != null) MenuManager.UIPalaceController.emotes.PlayEmote(emoteTrigger, local, firstVizir); }
	#endregion
}
