/// <summary>
/// A player of an online duel as shown to the other: pseudo, badges, elo and tournament rank (0 when
/// unranked) of the duel's mode, and latest tournament medal of each mode.
/// </summary>
public class NetworkedNecroPlayer
{
	public string Pseudo { get; set; }
	public int Elo { get; set; }
	public int Rank { get; set; }
	public bool IsMellarel { get; set; }
	public bool IsVIP { get; set; }
	public Medal.Medal_Type SimpleMedal { get; set; }
	public Medal.Medal_Type BinaryMedal { get; set; }

	/// <summary>The latest medal of the mode being played.</summary>
	public Medal.Medal_Type LastMedal { get { return GameManager.BinaryMode ? BinaryMedal : SimpleMedal; } }
}
