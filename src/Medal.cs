/*
 * Holds one player's placing over a ranked period, along with tournament and match counts, and
 * maps that rank to a medal tier and its rewards. The constructor parses the period string into a
 * start date. Equality compares the stored statistics field by field. The tier from GetMedal_Type
 * keys both reward tables.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Medal
{
	#region Constructor
	public Medal(int _iRank_Player,
				 int _iNb_Player,
				 bool _bSimpleMode,
				 string _sPeriod,
				 int nbTournament,
				 int nbMatchesWon,
				 int nbMatchesLost,
				 bool hasBeenRewardedForThisMedal)
	{
		rankPlayer = _iRank_Player;
		nbParticipants = _iNb_Player;
		simpleMode = _bSimpleMode;
		beginningDate = Utils.ConvertStringDateToPeriod(_sPeriod);
		this.nbTournament = nbTournament;
		this.nbMatchesWon = nbMatchesWon;
		this.nbMatchesLost = nbMatchesLost;
		this.hasBeenRewardedForThisMedal = hasBeenRewardedForThisMedal;
	}
	#endregion Constructor
	#region Attributes
	public int rankPlayer;
	public int nbParticipants;
	public bool simpleMode;
	public DateTime beginningDate;
	public int nbTournament;
	public int nbMatchesWon;
	public int nbMatchesLost;
	/// <summary>
	/// Computed on each read rather than stored, so it follows any later change to the won or lost
	/// counts.
	/// </summary>
	public int nbMatchesPlayed { get { return nbMatchesWon + nbMatchesLost; }  }

	public bool hasBeenRewardedForThisMedal;
	#endregion Attributes

	public static bool operator ==(Medal m1, Medal m2)
	{
		// XOR is true when exactly one side is null, which gives false. Both null gives true
		// below. Fields are only read once both sides are non-null.
		if (ReferenceEquals(m1, null) ^ ReferenceEquals(m2, null))
		{
			return false;
		}

		if (ReferenceEquals(m1, null) && ReferenceEquals(m2, null))
		{
			return true;
		}

		// hasBeenRewardedForThisMedal is not compared, so a rewarded and an unrewarded medal with
		// the same statistics are equal.
		return
			m1.rankPlayer == m2.rankPlayer &&
			m1.nbParticipants == m2.nbParticipants &&
			m1.simpleMode == m2.simpleMode &&
			m1.beginningDate == m2.beginningDate &&
			m1.nbTournament == m2.nbTournament &&
			m1.nbMatchesWon == m2.nbMatchesWon &&
			m1.nbMatchesLost == m2.nbMatchesLost;
	}

	public static bool operator !=(Medal m1, Medal m2)
	{
		return !(m1 == m2);
	}

	public override bool Equals(object obj)
	{
		return this == (obj as Medal);
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	#region Features
	public Medal_Type GetMedal_Type()
	{
		// Example: rank 12 fails the first three tests and lands in 6..20, giving Argent. Zero or
		// negative ranks fall through to the logged None.
		if (rankPlayer == 1) { return Medal_Type.Platine; }
		else if (rankPlayer <= 5 && rankPlayer > 1) { return Medal_Type.Or; }
		else if (rankPlayer <= 20 && rankPlayer > 5) { return Medal_Type.Argent; }
		else if (rankPlayer <= 100 && rankPlayer > 20) { return Medal_Type.Bronze; }
		else if (rankPlayer > 100) { return Medal_Type.Plomb; }
		else
		{
			Debug.LogError("Can not find corresponding type ? rank : " + rankPlayer);
			return Medal_Type.None;
		}
	}

	public static int k_nbMedalsElements = 7;

	public enum Medal_Type
	{
		None = 0,
		Platine = 1,
		Or = 2,
		Argent = 3,
		Bronze = 4,
		Plomb = 5
	};
	public static Dictionary<Medal_Type, int> rewardDictionary = new Dictionary<Medal_Type, int>() {    
		{Medal_Type.None, 0},
		{Medal_Type.Plomb, 0},
		{Medal_Type.Bronze, 1},
		{Medal_Type.Argent, 0},
		{Medal_Type.Or, 0},
		{Medal_Type.Platine, 0} };
	/// <summary>
	/// Only Argent, Or and Platine map to an item index. The value -1 marks tiers that grant no
	/// item.
	/// </summary>
	public static Dictionary<Medal_Type, int> itemRewardDictionary = new Dictionary<Medal_Type, int>() {
		{Medal_Type.None, -1},
		{Medal_Type.Plomb, -1},
		{Medal_Type.Bronze, -1},
		{Medal_Type.Argent, 00}, // index in the enum itemType
		{Medal_Type.Or, 01}, // index in the enum itemType
		{Medal_Type.Platine, 02}}; // index in the enum itemType
	
	public int GetMedalReward()
	{
		// Every enum value has a key, so this lookup finds an entry for any tier. With the current
		// table, only Bronze pays 1.
		return rewardDictionary[GetMedal_Type()];
	}
	#endregion Features

}
