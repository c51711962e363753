// Stand-in for Photon PUN classic's PhotonNetwork: the game's own client of the room server in
// LocalRoomServer.cs. Its events (joins, RPCs, instantiations, callbacks) wait in a queue that a
// hidden "PhotonMono" object reads each frame while isMessageQueueRunning; callbacks such as
// OnJoinedRoom are sent by name to every active MonoBehaviour, as PUN does. Networked prefabs come
// from PrefabCache, else Resources. Leaving the room keeps the networked objects; losing the
// connection (Disconnect) destroys them, as PUN's cleanup does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;
using Object = UnityEngine.Object;

public static class PhotonNetwork
{
	internal sealed class Spawn
	{
		public int ViewID;
		public object[] Data;
		public bool Taken;
	}

	sealed class GameEvents : RoomClient.IEvents
	{
		public void Joined() { SendMonoMessage("OnJoinedRoom"); }
		public void JoinFailed(short code, string message) { SendMonoMessage("OnPhotonJoinRoomFailed", (object)new object[] { code, message }); }
		public void PlayerEntered(PhotonPlayer player) { SendMonoMessage("OnPhotonPlayerConnected", player); }
		public void PlayerLeft(PhotonPlayer player) { SendMonoMessage("OnPhotonPlayerDisconnected", player); }
		public void MasterSwitched(PhotonPlayer player) { }

		public void Rpc(PhotonPlayer sender, int viewId, string method, object[] args)
		{
			PhotonView view;
			if (s_views.TryGetValue(viewId, out view) && view != null) view.Execute(method, args, sender);
			else Debug.LogWarning("Received RPC \"" + method + "\" for viewID " + viewId + " but this PhotonView does not exist!");
		}

		public void Instantiated(PhotonPlayer sender, string prefab, int viewId, object[] data, Vector3 position, Quaternion rotation)
		{
			DoInstantiate(prefab, viewId, data, position, rotation);
		}
	}

	static RoomClient s_client = new RoomClient(true, new GameEvents());
	static readonly Dictionary<int, PhotonView> s_views = new Dictionary<int, PhotonView>();
	internal static readonly List<GameObject> s_instantiated = new List<GameObject>();
	static GameObject s_handler;

	/// <summary>Networked prefabs by name, used before Resources.</summary>
	public static Dictionary<string, GameObject> PrefabCache = new Dictionary<string, GameObject>();

	public static AuthenticationValues AuthValues { get; set; }

	public static string playerName
	{
		get { return s_client.NickName; }
		set { s_client.NickName = s_client.Local.NickName = value; }
	}

	public static bool isMessageQueueRunning { get; set; } = true;

	public static bool connected { get { return s_client.Connected; } }

	public static bool inRoom { get { return s_client.RoomName != null; } }

	public static bool isMasterClient { get { return inRoom && s_client.MasterActor == s_client.Local.ID; } }

	public static PhotonPlayer player { get { return s_client.Local; } }

	public static PhotonPlayer[] otherPlayers { get { return s_client.Others; } }

	public static Room room { get { return inRoom ? s_client.Room : null; } }

	public static bool ConnectUsingSettings(string gameVersion)
	{
		if (connected) return false;
		if (s_handler == null) {
			s_handler = new GameObject("PhotonMono", typeof(PhotonHandler));
			Object.DontDestroyOnLoad(s_handler);
		}
		s_client.UserId = AuthValues != null && !string.IsNullOrEmpty(AuthValues.UserId) ? AuthValues.UserId : s_client.UserId ?? LocalRoomServer.NewUserId();
		AuthValues = new AuthenticationValues(s_client.UserId);
		s_client.Connected = true;
		s_client.Post(() => SendMonoMessage("OnConnectedToMaster"));
		return true;
	}

	/// <summary>Ends the connection; in a room the player becomes inactive (it may rejoin while PlayerTtl allows) and the networked objects are destroyed.</summary>
	public static void Disconnect()
	{
		if (!connected) return;
		if (inRoom) {
			LocalRoomServer.Leave(s_client, true);
			foreach (var go in s_instantiated) if (go != null) Object.Destroy(go);
			LeftRoom();
		}
		s_client.Connected = false;
	}

	public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
	{
		if (!connected || inRoom) {
			Debug.LogError("JoinOrCreateRoom failed. Client is " + (connected ? "already in a room." : "not connected."));
			return false;
		}
		LocalRoomServer.Join(s_client, roomName, roomOptions, false);
		return true;
	}

	public static bool ReJoinRoom(string roomName)
	{
		if (!connected || inRoom) return false;
		LocalRoomServer.Join(s_client, roomName, null, true);
		return true;
	}

	/// <summary>Leaves the room for good and returns to the master server (OnConnectedToMaster).</summary>
	public static bool LeaveRoom()
	{
		if (!inRoom) return false;
		LocalRoomServer.Leave(s_client, false);
		LeftRoom();
		s_client.Post(() => SendMonoMessage("OnConnectedToMaster"));
		return true;
	}

	static void LeftRoom()
	{
		s_client.Exit();
		s_instantiated.Clear();
	}

	public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
	{
		if (!isMasterClient || masterClientPlayer == null) return false;
		LocalRoomServer.SetMaster(s_client, masterClientPlayer.ID);
		return true;
	}

	/// <summary>Instantiates the prefab here and on the others (and for those who join later); each gets the same view id and data.</summary>
	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
	{
		if (!inRoom) {
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room.");
			return null;
		}
		int viewId = s_client.AllocateViewId();
		LocalRoomServer.Spawn(s_client, prefabName, viewId, data, position, rotation);
		return DoInstantiate(prefabName, viewId, data, position, rotation);
	}

	static GameObject DoInstantiate(string prefabName, int viewId, object[] data, Vector3 position, Quaternion rotation)
	{
		GameObject prefab;
		if (!PrefabCache.TryGetValue(prefabName, out prefab) || prefab == null) {
			prefab = Resources.Load<GameObject>(prefabName);
			if (prefab != null) PrefabCache[prefabName] = prefab;
		}
		if (prefab == null) {
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder (and not in a subfolder)");
			return null;
		}
		var spawn = new Spawn { ViewID = viewId, Data = data };
		PhotonView.s_pending = spawn;
		try {
			var go = Object.Instantiate(prefab, position, rotation);
			if (!spawn.Taken) PhotonView.Get(go.transform).TakePending();
			return go;
		} finally {
			PhotonView.s_pending = null;
		}
	}

	internal static void SendRpc(PhotonView view, string method, PhotonTargets target, object[] args)
	{
		if (target == PhotonTargets.All) view.Execute(method, args, player);
		if (inRoom) LocalRoomServer.Send(s_client, view.viewID, method, args);
		else Debug.LogWarning("RPC \"" + method + "\" not sent: the client is not in a room.");
	}

	internal static void RegisterView(PhotonView view, int id)
	{
		if (id != 0) s_views[id] = view;
	}

	internal static void UnregisterView(PhotonView view, int id)
	{
		PhotonView known;
		if (s_views.TryGetValue(id, out known) && known == view) s_views.Remove(id);
	}

	/// <summary>The id of a live view whose GameObject has a [PunRPC] method of that name, else 0.</summary>
	internal static int FindViewWithRpc(string method)
	{
		foreach (var pair in s_views.OrderBy(p => p.Key)) {
			if (pair.Value == null) continue;
			foreach (var b in pair.Value.GetComponents<MonoBehaviour>())
				for (var t = b.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					if (t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Any(m => m.Name == method && m.IsDefined(typeof(PunRPC), true)))
						return pair.Key;
		}
		return 0;
	}

	/// <summary>Calls the method of that name, if any, on every active MonoBehaviour.</summary>
	static void SendMonoMessage(string name, params object[] args)
	{
		foreach (var mb in Object.FindObjectsOfType<MonoBehaviour>()) {
			for (var t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
				if (m == null) continue;
				try {
					m.Invoke(mb, args);
				} catch (TargetInvocationException e) {
					Debug.LogException(e.InnerException);
				}
				break;
			}
		}
	}

	/// <summary>Reads the queued events, in order, while the queue runs.</summary>
	internal static void Pump()
	{
		while (isMessageQueueRunning && s_client.Inbox.Count > 0) s_client.Inbox.Dequeue()();
	}

	internal static void ResetClient()
	{
		s_client = new RoomClient(true, new GameEvents());
		s_views.Clear();
		s_instantiated.Clear();
		AuthValues = null;
		isMessageQueueRunning = true;
	}

	sealed class PhotonHandler : MonoBehaviour
	{
		void Update() { Pump(); }
	}
}
