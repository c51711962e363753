/// <summary>
/// Holds one leaderboard identifier as a compile-time string constant.
/// </summary>
public static class GPGSIds
{
    public const string leaderboard_test = "YOUR_LEADERBOARD_ID";
}
