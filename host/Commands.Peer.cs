// The host's "peer" commands: a second client of the Photon stand-in (LocalPeer), the other player
// of an online duel, doing what is typed for it.
using System;
using System.Linq;
using ExitGames.Client.Photon;

public static partial class Commands
{
	/// <summary>The second client; the first "peer join" makes it.</summary>
	public static LocalPeer Peer;
	static int s_peerShown;

	static void AddPeerCommands()
	{
		s_commands["peer"] = a => PeerCommand(a[0], a.Skip(1).ToArray());
	}

	static void PeerCommand(string verb, string[] a)
	{
		if (verb == "join") {
			if (Peer == null) Peer = new LocalPeer(a.Length > 1 ? a[1] : "Peer");
			Console.WriteLine("peer: " + (Peer.Join(a[0]) ?? "joined " + a[0] + (Peer.IsMasterClient ? " as master" : "")));
			return;
		}
		if (Peer == null) throw new InvalidOperationException("no peer: peer join ROOM first");
		int view;
		switch (verb) {
		case "rpc":
			if (int.TryParse(a[0], out view)) Peer.Rpc(view, a[1], a.Skip(2).ToArray<object>());
			else Peer.Rpc(a[0], a.Skip(1).ToArray<object>());
			break;
		case "instantiate":
			Peer.Instantiate(a[0], a.Skip(1).Select(Typed).ToArray());
			break;
		case "leave":
			Peer.Leave(a.Length > 0 && a[0] == "lost");
			break;
		case "received":
			foreach (var line in Peer.Received.Skip(s_peerShown)) Console.WriteLine("peer< " + line);
			s_peerShown = Peer.Received.Count;
			break;
		default:
			throw new ArgumentException("peer join ROOM [NICK] | rpc [VIEW] METHOD ARGS | instantiate PREFAB DATA | leave [lost] | received");
		}
	}

	/// <summary>Instantiation data is read as sent: a whole number, true/false, else the word.</summary>
	static object Typed(string word)
	{
		int i;
		bool b;
		return int.TryParse(word, out i) ? i : bool.TryParse(word, out b) ? (object)b : word;
	}
}
