using System;
using System.Collections.Generic;
using System.Text;

public static class RequestCompressor
{
	/// <summary>
	/// 50 is the cap because the server is limited to 7000 characters by post request
	/// Each palace in 'PlayedPalaces' adds about 30-ish characters that need to be sent,
	/// So the cap guarantess the request won't be to big for the server
	/// Note: Playedpalaces only count palaces that the player has played once or more
	/// this means that the highest progression in the palaces will count towards the cap regardless
	/// of level. This is due to the fact that any palace level =< to the highest played will be sent,
	/// Even if it wasn't played.
	/// </summary>
	public const int SentPalaceCap = 50;

	/// <summary>
	/// Puts times played & level into a compact string.
	/// </summary>
	/// <returns>The compressed played palace.</returns>
	public static string GetCompressedPlayedPalace()
	{
		var info = SaveManager.MoreData.PlayedPalaces;

		StringBuilder sb = new StringBuilder();

		for(int i = 0; i < SentPalaceCap; i++) {
			if(i < info.Count) {
				// Replace acts on the whole builder, not just this level. Output looks like
				// "a:3|b:1".
				sb.Append(info[i].level).Replace(".bytes", string.Empty).Append(':').Append(info[i].timesPlayed);
				if(i < info.Count - 1)
					sb.Append('|');
			} else
				break;
		}
		return sb.ToString();
	}

	/// <summary>
	/// Puts lists of favorites and unfavorites into a compact string
	/// </summary>
	/// <returns>The compressed favorite palace.</returns>
	public static string GetCompressedFavoritePalace(string [] orig) //We can compress their names further, but they are known...
	{
		var fav = SaveManager.MoreData.Favorites; var unfav = SaveManager.MoreData.Unfavorites;

		StringBuilder sb = new StringBuilder();

		// No favourites and no unfavourites gives an empty string.
		if(fav.Count == 0 && unfav.Count == 0)
			return string.Empty;
		// The count prefix marks where favourites end. fav [a,b] and unfav [c] give "2|a|b|c".
		sb.Append(Math.Min(fav.Count, SentPalaceCap)).Append('|');

		for(int i = 0; i < SentPalaceCap; i++) {
			if(i < fav.Count) {
				sb.Append(fav[i]);
				// The last favourite gets a separator only when unfavourites follow.
				if(i < fav.Count - 1 || unfav.Count > 0)
					sb.Append('|');
			} else
				break;
		}
		for(int i = 0; i < SentPalaceCap; i++) {
			if(i < unfav.Count) {
				sb.Append(unfav[i]);
				if(i < unfav.Count - 1)
					sb.Append('|');
			} else
				break;
		}
		return sb.ToString();
	}

	/// <summary>
	/// Puts a string by family of item names into the compressed string
	/// Instead of a list as such :
	/// SRezistance1_Attack1, SRezistance1_Attack2, SRezistance2_Attack1
	/// You get this pattern
	/// SRezistance1:Attack1,Attack2|SRezistance2:Attack1
	/// </summary>
	/// <returns>The compressed items.</returns>
	public static string GetCompressedItems(List<string> orig)
	{
		StringBuilder sb = new StringBuilder();
		var theClass= new Dictionary<string, string>();
		foreach(var x in orig)
		{
			var y = x.Split('_');
			// Only names with exactly one underscore are grouped. Others pass through whole, ahead
			// of the groups.
			if(y.Length == 2)
			{
				if(!theClass.ContainsKey(y[0]))
					theClass.Add(y[0], y[1]);
				else
					theClass[y[0]]= theClass[y[0]] + "," + y[1];
			} else
				sb.Append(x).Append('|');
		}
		foreach(var x in theClass)
			sb.Append(x.Key).Append(':').Append(x.Value).Append('|');
		// Drops the final separator. Empty input yields an empty string.
		return ((sb.Length > 0) ? sb.Remove(sb.Length - 1, 1).ToString() : string.Empty);
	}
}
