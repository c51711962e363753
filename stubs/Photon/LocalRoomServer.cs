// Stand-in for the Photon Cloud room server, in-process, and for a second client of it.
//
// LocalRoomServer: rooms by name, join-or-create (RoomOptions.MaxPlayers), unique user ids, master
// client = the first joiner (passed on to the next active player when it leaves), a player who
// loses the connection (PhotonNetwork.Disconnect, LocalPeer.Leave(true)) keeps its slot while
// PlayerTtl is -1 and rejoins with the same user id, instantiations are cached and replayed to a
// (re)joiner, RPCs are relayed by view id and method name to the others, in the order sent.
// LocalRoomServer.Reset() forgets every room and drops every client (for tests).
//
// LocalPeer: the second player, driven from outside Unity (the host's "peer" commands, tests).
//   var peer = new LocalPeer("Bob");      // connects with its own user id (peer.UserId) and nick name
//   string error = peer.Join("ROOM");     // join or create the room by name (rejoins if it left as
//                                         // inactive); null when joined, else the reason
//   peer.Rpc("RpcToggleReady", true);     // RPC to the others, on the game's view that has a [PunRPC]
//                                         // method of that name (NetworkManager's, the board's id 1)
//   peer.Rpc(1, "RpcEndTurnOnClients", 0);                  // the same on a given view id
//   peer.Instantiate("PalaceController", 12, 8, false);     // a networked prefab, as a master would
//   peer.Leave();                         // leaves for good; peer.Leave(true) drops the connection
//   peer.Received                         // what it received, one line each, in order:
//                                         // "rpc <view> <Method> <args...>", "instantiate <prefab> <view> <data...>",
//                                         // "joined <nick>", "left <nick>", "master <nick>"
//   peer.IsMasterClient, peer.InRoom, peer.Players (nick names in the room)
// Arguments may be typed: numbers, true/false, enum names and "1,2,3" for arrays are converted to
// the receiving method's parameter types.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace ExitGames.Client.Photon
{
	/// <summary>One client's view of the server: its identity, its room and the players in it.</summary>
	internal sealed class RoomClient
	{
		internal interface IEvents
		{
			void Joined();
			void JoinFailed(short code, string message);
			void PlayerEntered(PhotonPlayer player);
			void PlayerLeft(PhotonPlayer player);
			void MasterSwitched(PhotonPlayer player);
			void Rpc(PhotonPlayer sender, int viewId, string method, object[] args);
			void Instantiated(PhotonPlayer sender, string prefab, int viewId, object[] data, Vector3 position, Quaternion rotation);
		}

		readonly bool m_queued;
		int m_viewIds;

		internal RoomClient(bool queued, IEvents events)
		{
			m_queued = queued;
			Events = events;
			Room = new Room(this);
		}

		internal readonly IEvents Events;
		internal readonly Queue<Action> Inbox = new Queue<Action>();
		internal readonly SortedDictionary<int, PhotonPlayer> Players = new SortedDictionary<int, PhotonPlayer>();
		internal readonly Room Room;
		internal string UserId, NickName, RoomName;
		internal bool Connected;
		internal int MasterActor;
		PhotonPlayer m_local;

		/// <summary>The game's client reads its events once a frame; a peer gets them at once.</summary>
		internal void Post(Action action)
		{
			if (m_queued) Inbox.Enqueue(action);
			else action();
		}

		/// <summary>This client's player: outside a room it has no number (-1).</summary>
		internal PhotonPlayer Local
		{
			get
			{
				if (m_local == null || (RoomName == null && m_local.UserId != UserId)) m_local = new PhotonPlayer(-1, UserId, NickName, true);
				return m_local;
			}
		}

		internal PhotonPlayer[] Others { get { return Players.Values.Where(p => !p.IsLocal).ToArray(); } }

		internal int ActivePlayerCount { get { return Players.Values.Count(p => !p.IsInactive); } }

		internal int AllocateViewId() { return Local.ID * 1000 + ++m_viewIds; }

		internal PhotonPlayer Player(int actor)
		{
			PhotonPlayer p;
			return Players.TryGetValue(actor, out p) ? p : null;
		}

		internal void Enter(string room, int actor, int master, IEnumerable<LocalRoomServer.Member> members)
		{
			Players.Clear();
			m_local = new PhotonPlayer(actor, UserId, NickName, true);
			foreach (var m in members)
				Players[m.Actor] = m.Actor == actor ? m_local : new PhotonPlayer(m.Actor, m.UserId, m.NickName, false) { IsInactive = m.Inactive };
			RoomName = room;
			MasterActor = master;
		}

		internal void Exit()
		{
			Inbox.Clear();
			Players.Clear();
			RoomName = null;
			MasterActor = 0;
			m_local = null;
		}
	}

	/// <summary>The in-process room server (see the top of this file).</summary>
	public static class LocalRoomServer
	{
		internal sealed class Member
		{
			public RoomClient Client;
			public int Actor;
			public string UserId, NickName;
			public bool Inactive;
		}

		sealed class ServerRoom
		{
			public string Name;
			public int MaxPlayers, PlayerTtl, Master, NextActor = 1;
			public readonly List<Member> Members = new List<Member>();
			public readonly List<Action<RoomClient>> Spawns = new List<Action<RoomClient>>();
		}

		static readonly Dictionary<string, ServerRoom> s_rooms = new Dictionary<string, ServerRoom>();
		static int s_users;

		/// <summary>Forgets every room and drops every client, the game's one included.</summary>
		public static void Reset()
		{
			s_rooms.Clear();
			PhotonNetwork.ResetClient();
		}

		internal static string NewUserId() { return "user" + (++s_users).ToString(CultureInfo.InvariantCulture); }

		static ServerRoom RoomOf(RoomClient c, out Member member)
		{
			ServerRoom room = null;
			member = null;
			if (c.RoomName != null && s_rooms.TryGetValue(c.RoomName, out room))
				member = room.Members.Find(m => m.Client == c);
			return member != null ? room : null;
		}

		static IEnumerable<Member> Active(ServerRoom room, Member except = null)
		{
			return room.Members.Where(m => !m.Inactive && m != except).ToArray();
		}

		/// <summary>Joins (or creates, unless rejoin) the room; a rejoin needs this user id to be inactive there.</summary>
		internal static void Join(RoomClient c, string name, RoomOptions options, bool rejoin)
		{
			ServerRoom room;
			s_rooms.TryGetValue(name, out room);
			var me = room == null ? null : room.Members.Find(m => m.UserId == c.UserId);
			string error = null;
			short code = 0;
			if (rejoin && (me == null || !me.Inactive)) { error = "Rejoin failed: no inactive player with this user id in '" + name + "'."; code = 32748; }
			else if (me != null && !me.Inactive) { error = "This user id is already in '" + name + "'."; code = 32746; }
			else if (me == null && room != null && room.MaxPlayers > 0 && room.Members.Count >= room.MaxPlayers) { error = "Game full"; code = 32765; }
			if (error != null) {
				c.Post(() => c.Events.JoinFailed(code, error));
				return;
			}
			if (room == null) {
				room = new ServerRoom { Name = name, MaxPlayers = options != null ? options.MaxPlayers : 0, PlayerTtl = options != null ? options.PlayerTtl : 0 };
				s_rooms[name] = room;
			}
			bool newcomer = me == null;
			if (newcomer) {
				me = new Member { Actor = room.NextActor++, UserId = c.UserId };
				room.Members.Add(me);
			}
			me.Client = c;
			me.NickName = c.NickName;
			me.Inactive = false;
			if (!Active(room, me).Any(m => m.Actor == room.Master)) room.Master = me.Actor;
			var members = room.Members.Select(m => new Member { Actor = m.Actor, UserId = m.UserId, NickName = m.NickName, Inactive = m.Inactive }).ToArray();
			int actor = me.Actor, master = room.Master;
			c.Post(() => {
				c.Enter(name, actor, master, members);
				c.Events.Joined();
			});
			foreach (var spawn in room.Spawns) spawn(c);
			string userId = me.UserId, nick = me.NickName;
			foreach (var other in Active(room, me)) {
				var oc = other.Client;
				oc.Post(() => {
					var p = oc.Player(actor) ?? (oc.Players[actor] = new PhotonPlayer(actor, userId, nick, false));
					p.IsInactive = false;
					p.NickName = nick;
					oc.Events.PlayerEntered(p);
				});
			}
		}

		/// <summary>Leaves the room; one who loses the connection keeps its slot while the room's PlayerTtl allows.</summary>
		internal static void Leave(RoomClient c, bool lostConnection)
		{
			Member me;
			var room = RoomOf(c, out me);
			if (room == null) return;
			bool inactive = lostConnection && room.PlayerTtl != 0;
			if (inactive) {
				me.Inactive = true;
				me.Client = null;
			} else {
				room.Members.Remove(me);
			}
			int actor = me.Actor;
			foreach (var other in Active(room)) {
				var oc = other.Client;
				oc.Post(() => {
					var p = oc.Player(actor);
					if (p == null) return;
					if (inactive) p.IsInactive = true;
					else oc.Players.Remove(actor);
					oc.Events.PlayerLeft(p);
				});
			}
			if (room.Master == actor) {
				var next = Active(room).FirstOrDefault();
				room.Master = next != null ? next.Actor : 0;
				if (next != null) SwitchMaster(room);
			}
			if (room.Members.Count == 0) s_rooms.Remove(room.Name);
		}

		static void SwitchMaster(ServerRoom room)
		{
			int master = room.Master;
			foreach (var other in Active(room)) {
				var oc = other.Client;
				oc.Post(() => {
					oc.MasterActor = master;
					oc.Events.MasterSwitched(oc.Player(master));
				});
			}
		}

		internal static void SetMaster(RoomClient c, int actor)
		{
			Member me;
			var room = RoomOf(c, out me);
			if (room == null || room.Master != me.Actor || !Active(room).Any(m => m.Actor == actor)) return;
			room.Master = actor;
			SwitchMaster(room);
		}

		/// <summary>Relays an RPC to the room's other active players.</summary>
		internal static void Send(RoomClient c, int viewId, string method, object[] args)
		{
			Member me;
			var room = RoomOf(c, out me);
			if (room == null) return;
			int actor = me.Actor;
			foreach (var other in Active(room, me)) {
				var oc = other.Client;
				oc.Post(() => oc.Events.Rpc(oc.Player(actor), viewId, method, args));
			}
		}

		/// <summary>Relays an instantiation to the others and keeps it for those who join later.</summary>
		internal static void Spawn(RoomClient c, string prefab, int viewId, object[] data, Vector3 position, Quaternion rotation)
		{
			Member me;
			var room = RoomOf(c, out me);
			if (room == null) return;
			int actor = me.Actor;
			Action<RoomClient> spawn = oc => oc.Post(() => oc.Events.Instantiated(oc.Player(actor), prefab, viewId, data, position, rotation));
			room.Spawns.Add(spawn);
			foreach (var other in Active(room, me)) spawn(other.Client);
		}

		internal static int GetPlayerTtl(RoomClient c)
		{
			Member me;
			var room = RoomOf(c, out me);
			return room != null ? room.PlayerTtl : 0;
		}

		internal static void SetPlayerTtl(RoomClient c, int ttl)
		{
			Member me;
			var room = RoomOf(c, out me);
			if (room != null) room.PlayerTtl = ttl;
		}
	}

	/// <summary>A second player: a client of the same server, outside Unity (see the top of this file).</summary>
	public sealed class LocalPeer : RoomClient.IEvents
	{
		readonly RoomClient m_client;
		string m_joinError;

		public LocalPeer(string nickName, string userId = null)
		{
			m_client = new RoomClient(false, this) { NickName = nickName, UserId = userId ?? LocalRoomServer.NewUserId(), Connected = true };
		}

		public string UserId { get { return m_client.UserId; } }
		public string NickName { get { return m_client.NickName; } }
		public bool InRoom { get { return m_client.RoomName != null; } }
		public bool IsMasterClient { get { return InRoom && m_client.MasterActor == m_client.Local.ID; } }
		public IEnumerable<string> Players { get { return m_client.Players.Values.Select(p => p.NickName); } }
		public readonly List<string> Received = new List<string>();

		/// <summary>Joins or creates the room (a rejoin if this user id left it as inactive); null when joined, else why not.</summary>
		public string Join(string roomName)
		{
			if (InRoom) return "already in room '" + m_client.RoomName + "'";
			m_joinError = null;
			LocalRoomServer.Join(m_client, roomName, new RoomOptions { MaxPlayers = 2 }, false);
			return m_joinError;
		}

		public void Leave(bool lostConnection = false)
		{
			LocalRoomServer.Leave(m_client, lostConnection);
			m_client.Exit();
		}

		/// <summary>An RPC to the others on the game's view that has a [PunRPC] method of that name.</summary>
		public void Rpc(string method, params object[] args)
		{
			int viewId = PhotonNetwork.FindViewWithRpc(method);
			if (viewId == 0) throw new ArgumentException("No PhotonView of the game has a [PunRPC] method named " + method);
			Rpc(viewId, method, args);
		}

		public void Rpc(int viewId, string method, params object[] args)
		{
			if (!InRoom) throw new InvalidOperationException("The peer is not in a room.");
			LocalRoomServer.Send(m_client, viewId, method, args ?? new object[0]);
		}

		public void Instantiate(string prefabName, params object[] data)
		{
			if (!InRoom) throw new InvalidOperationException("The peer is not in a room.");
			LocalRoomServer.Spawn(m_client, prefabName, m_client.AllocateViewId(), data, Vector3.zero, Quaternion.identity);
		}

		static string Text(object[] values)
		{
			return string.Join(" ", (values ?? new object[0]).Select(v => v is Array a && !(v is string) ? string.Join(",", a.Cast<object>().Select(Text1)) : Text1(v)));
		}

		static string Text1(object v)
		{
			return v == null ? "null" : v is string s ? "\"" + s + "\"" : Convert.ToString(v, CultureInfo.InvariantCulture);
		}

		void RoomClient.IEvents.Joined() { Received.Add("joined " + NickName); }
		void RoomClient.IEvents.JoinFailed(short code, string message) { m_joinError = message; }
		void RoomClient.IEvents.PlayerEntered(PhotonPlayer player) { Received.Add("joined " + player.NickName); }
		void RoomClient.IEvents.PlayerLeft(PhotonPlayer player) { Received.Add("left " + player.NickName); }
		void RoomClient.IEvents.MasterSwitched(PhotonPlayer player) { Received.Add("master " + player.NickName); }

		void RoomClient.IEvents.Rpc(PhotonPlayer sender, int viewId, string method, object[] args)
		{
			Received.Add(("rpc " + viewId + " " + method + " " + Text(args)).TrimEnd());
		}

		void RoomClient.IEvents.Instantiated(PhotonPlayer sender, string prefab, int viewId, object[] data, Vector3 position, Quaternion rotation)
		{
			Received.Add(("instantiate " + prefab + " " + viewId + " " + Text(data)).TrimEnd());
		}
	}
}
