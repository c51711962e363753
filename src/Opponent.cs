/// <summary>
/// The other player of an online duel, as its client described itself on joining the room.
/// </summary>
public class Opponent : NetworkedNecroPlayer
{
	/// <summary>True while the opponent is in the room.</summary>
	public bool IsHere { get; set; }
	public VizirManager.NetworkSkin Skin { get; set; }
	public string QuoteKey { get; set; }
}
