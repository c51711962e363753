// Stand-in for Photon PUN classic (the client library's small classes): PunRPC, PhotonTargets,
// PhotonPlayer, Room, RoomOptions, TypedLobby, AuthenticationValues, PhotonStream,
// PhotonMessageInfo, Photon.MonoBehaviour and Photon.PunBehaviour. The room server they talk to is
// LocalRoomServer.cs; callbacks (OnJoinedRoom, ...) reach every MonoBehaviour by name, as PUN does.
using System;
using UnityEngine;

/// <summary>Marks a method that PhotonView.RPC may call by its name.</summary>
[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public enum PhotonTargets { All, Others }

/// <summary>A player of the room as one client sees it.</summary>
public class PhotonPlayer
{
	internal PhotonPlayer(int id, string userId, string nickName, bool isLocal)
	{
		ID = id;
		UserId = userId;
		NickName = nickName;
		IsLocal = isLocal;
	}

	public int ID { get; private set; }
	public string UserId { get; private set; }
	public string NickName { get; internal set; }
	public bool IsLocal { get; private set; }
	public bool IsInactive { get; internal set; }

	public override string ToString() { return "#" + ID + " '" + NickName + "'"; }
}

/// <summary>The room this client is in.</summary>
public class Room
{
	readonly ExitGames.Client.Photon.RoomClient m_client;

	internal Room(ExitGames.Client.Photon.RoomClient client) { m_client = client; }

	public int PlayerCount { get { return m_client.ActivePlayerCount; } }

	/// <summary>How long (ms) a player who lost the connection keeps a slot; -1 forever, 0 none.</summary>
	public int PlayerTtl
	{
		get { return ExitGames.Client.Photon.LocalRoomServer.GetPlayerTtl(m_client); }
		set { ExitGames.Client.Photon.LocalRoomServer.SetPlayerTtl(m_client, value); }
	}
}

public class RoomOptions
{
	public byte MaxPlayers;
	public int PlayerTtl;
	public bool PublishUserId;
}

public class TypedLobby
{
	public static readonly TypedLobby Default = new TypedLobby();
}

public class AuthenticationValues
{
	public AuthenticationValues(string userId) { UserId = userId; }

	public string UserId { get; set; }
}

/// <summary>Serialization stream of observed views; this stand-in synchronizes no view.</summary>
public class PhotonStream { }

/// <summary>Who sent an RPC; an RPC method may take it as its last parameter.</summary>
public struct PhotonMessageInfo
{
	public PhotonMessageInfo(PhotonPlayer player) { sender = player; }

	public readonly PhotonPlayer sender;
}

namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		PhotonView m_photonView;

		/// <summary>The PhotonView of this GameObject (the game's prefabs carry one; one is added where a scene builder left it out).</summary>
		public PhotonView photonView
		{
			get
			{
				if (m_photonView == null) m_photonView = PhotonView.Get(this);
				return m_photonView;
			}
		}
	}

	/// <summary>Base of networked behaviours; PUN's callbacks reach them by name like any MonoBehaviour.</summary>
	public class PunBehaviour : MonoBehaviour { }
}
