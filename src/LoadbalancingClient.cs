using System;
using ExitGames.Client.Photon;
using UnityEngine;

/// <summary>
/// Provides access to the state of a no of players participating in a room. Keeps track of user-ids, names, online-state, properties of players not in the room etc.
/// </summary>
public class FriendInfo
{
    /// <summary>[Deprecated] The name contains an identifier (prefix/domain) if player names are not unique.</summary>
    /// \deprecation Use UserId
    [Obsolete("Use UserId.")]
    public string Name { get { return this.UserId; } }

    /// <summary>Unique UserId of this player you can use as Identifier if PlayerNames are not unique.</summary>
    public string UserId { get; protected internal set; }

    /// <summary>If true, this player is online</summary>
    public bool IsOnline { get; protected internal set; }

    /// <summary>The room this player is in. Null if unknown, "" if not in a room.</summary>
    public string Room { get; protected internal set; }

    /// <summary>
    /// True if this player is online and currently in a room.
    /// </summary>
    public bool IsInRoom
    {
        // Null and "" both count as not in a room, so an online player whose room is unknown is
        // reported as not in one.
        get { return this.IsOnline && !String.IsNullOrEmpty(this.Room); }
    }

    public override string ToString()
    {
        // Tab-separated; "on master" covers any online player without a known room, including a
        // null Room.
        return String.Format("{0}\t is: {1}", this.UserId, !this.IsOnline ? "offline" : (this.IsInRoom ? "playing" : "on master"));
    }
}


/// <summary>
/// Provides basic extensions for Unity's GameObject.
/// </summary>
public static class GameObjectExtensions
{
    /// <summary>
    /// Returns the activeInHierarchy property of a GameObject.
    /// </summary>
    /// <param name="target">Target.</param>
    public static bool GetActive(this GameObject target)
    {
        // Unlike activeSelf, this is false when any parent is inactive.
        return target.activeInHierarchy;
    }

}
