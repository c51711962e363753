/*
 * Fills two leaderboards, simple and binary, each with six rows: five top positions plus a row for
 * the local player. UpdateRanks resets the slot maps and hides the rows, then asks NetworkManager
 * for both rankings, with callbacks into this panel and into the wait panel. SetSimpleRanks
 * toggles the ranking and error views of both boards, while SetBinaryRanks only fills the binary
 * list. Refreshes without a ranked search run at most once per rankListRefreshRate seconds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RankPanelController : MonoBehaviour
{
	public TournamentWaitPanel waitPanel;

	public RankElement[] simpleRanksElements;

	public RankElement[] binaryRanksElements;

	public GameObject SimpleRanking;

	public GameObject simpleError;

	public GameObject binaryRanking;

	public GameObject binaryError;

	public GameObject binarySeparationBar;

	public GameObject simpleSeparationBar;

	/// <summary>
	/// Slot maps for the six rows, where -1 marks a free row; FixPosition fills them.
	/// </summary>
	private int[] simplePositions;

	private int[] binaryPositions;

	public Sprite mellarelMarker;

	public Sprite vipMarker;

	/// <summary>
	/// Minimum number of seconds between throttled refreshes.
	/// </summary>
	private int rankListRefreshRate = 30;

	private DateTime? lastUpdateTime;

	/// <summary>
	/// Passing searchRankedAfterUpdate as true skips the throttle, and the flag is also forwarded
	/// to GetBothRankings.
	/// </summary>
	public void UpdateRanks(bool searchRankedAfterUpdate)
	{
		if (!searchRankedAfterUpdate && !UpdateTimeFromLastUpdate())
		{
			return;
		}
		this.simplePositions = new int[]
		{
			-1,
			-1,
			-1,
			-1,
			-1,
			-1
		};
		this.binaryPositions = new int[]
		{
			-1,
			-1,
			-1,
			-1,
			-1,
			-1
		};
		// The loop uses the simple array's length for both arrays, so binaryRanksElements must be
		// at least that long.
		for (int i = 0; i < this.simpleRanksElements.Length; i++)
		{
			this.simpleRanksElements[i].isPlayer = false;
			this.binaryRanksElements[i].isPlayer = false;
			this.simpleRanksElements[i].gameObject.SetActive(false);
			this.binaryRanksElements[i].gameObject.SetActive(false);
		}
		NetworkManager.GetBothRankings(new Action<List<NetworkManager.RankingInfo>>(this.SetSimpleRanks), new Action<List<NetworkManager.RankingInfo>>(this.SetBinaryRanks), new Action<int>(this.waitPanel.SetAverageWaitTimeSimple), new Action<int>(this.waitPanel.SetAverageWaitTimeBinary), new Action<NetworkManager.BestPlayerRankInfo, bool>(this.waitPanel.SetBestPlayer), new Action<int>(this.waitPanel.SetTournamentNumber), searchRankedAfterUpdate);
	}

	/// <summary>
	/// Stamps the throttle clock, so a plain UpdateRanks call within the next 30 seconds does
	/// nothing. It disables every row except the last one.
	/// </summary>
	public void ClearRanks()
	{
		this.lastUpdateTime = new DateTime?(DateTime.UtcNow);
		for (int i = 0; i < this.simpleRanksElements.Length - 1; i++)
		{
			this.simpleRanksElements[i].SetEnabled(false);
		}
		for (int j = 0; j < this.binaryRanksElements.Length - 1; j++)
		{
			this.binaryRanksElements[j].SetEnabled(false);
		}
	}

	/// <summary>
	/// Returns false within 30 seconds of the last stamp. For example, 25 s returns false, while 1
	/// min 5 s returns true because Minutes is nonzero. A true result restamps the clock.
	/// </summary>
	private bool UpdateTimeFromLastUpdate()
	{
		if (this.lastUpdateTime != null)
		{
			TimeSpan timeSpan = DateTime.UtcNow.Subtract(this.lastUpdateTime.Value);
			if (timeSpan.Days == 0 && timeSpan.Hours == 0 && timeSpan.Minutes == 0 && timeSpan.Seconds < this.rankListRefreshRate)
			{
				return false;
			}
		}
		this.lastUpdateTime = new DateTime?(DateTime.UtcNow);
		return true;
	}

	public void SetSimpleRanks(List<NetworkManager.RankingInfo> simpleRanks)
	{
		if (MenuManager.UIMainController == null)
		{
			return;
		}
		// A null simple list counts as a failure for both boards, and the binary callback leaves
		// the error views alone.
		if (simpleRanks == null)
		{
			this.SimpleRanking.SetActive(false);
			this.binaryRanking.SetActive(false);
			this.simpleError.SetActive(true);
			this.binaryError.SetActive(true);
		}
		else
		{
			this.SimpleRanking.SetActive(true);
			this.binaryRanking.SetActive(true);
			this.simpleError.SetActive(false);
			this.binaryError.SetActive(false);
			this.SetRankList(simpleRanks, this.simpleRanksElements, this.simplePositions, false);
		}
	}

	public void SetBinaryRanks(List<NetworkManager.RankingInfo> binaryRanks)
	{
		if (MenuManager.UIMainController == null)
		{
			return;
		}
		if (binaryRanks != null)
		{
			this.SetRankList(binaryRanks, this.binaryRanksElements, this.binaryPositions, true);
		}
	}

	/// <summary>
	/// Expects a non-empty list whose last entry is the local player.
	/// </summary>
	private void SetRankList(List<NetworkManager.RankingInfo> ranks, RankElement[] rankElements, int[] model, bool binary)
	{
		foreach (RankElement rankElement in rankElements)
		{
			rankElement.SetEnabled(true);
		}
		foreach (NetworkManager.RankingInfo rankingInfo in ranks)
		{
			// Positions 1 to 5 go to row position-1 and any other position goes to row 5;
			// FixPosition then moves the entry down to the next free row. For example, two entries
			// at position 3 land in rows 2 and 3, and an entry that finds no free row is dropped.
			int num = this.FixPosition((rankingInfo.position <= 5 && rankingInfo.position > 0) ? (rankingInfo.position - 1) : 5, model);
			if (num != -1)
			{
				rankElements[num].gameObject.SetActive(true);
				rankElements[num].MellarelMarker = this.mellarelMarker;
				rankElements[num].VipMarker = this.vipMarker;
				rankElements[num].SetInfos(new int[]
				{
					rankingInfo.vizirIndex,
					rankingInfo.acc1,
					rankingInfo.acc2
				}, rankingInfo.pseudo, rankingInfo.position.ToString(), rankingInfo.elo.ToString(), false, rankingInfo.id, rankingInfo.isMellarelPlayer, rankingInfo.isVIP, rankingInfo.isBetaPlayer);
			}
		}
		// An empty list throws here.
		NetworkManager.RankingInfo rankingInfo2 = ranks[ranks.Count - 1];
		// When the player is outside the top five, the last row is flagged as the player's. The
		// separation bar shows unless the player is 6th, which sits directly under 5th.
		if (rankingInfo2.position >= 6)
		{
			rankElements[5].IsPlayer = true;
			if (binary)
			{
				this.binarySeparationBar.SetActive(rankingInfo2.position != 6);
			}
			else
			{
				this.simpleSeparationBar.SetActive(rankingInfo2.position != 6);
			}
		}
		else
		{
			// The player is inside the top five here, so the highest active row is hidden.
			for (int i = 5; i >= 0; i--)
			{
				if (rankElements[i].gameObject.activeSelf)
				{
					rankElements[i].gameObject.SetActive(false);
					break;
				}
			}
			for (int j = 0; j < rankElements.Length; j++)
			{
				if (rankElements[j].ID == rankingInfo2.id)
				{
					rankElements[j].IsPlayer = true;
					// A position of 0 also hides the player's own row.
					if (rankingInfo2.position == 0)
					{
						rankElements[j].gameObject.SetActive(false);
					}
				}
			}
			// Rows 0 to 4 that are still inactive are shown in a disabled state, so the top five
			// keep their placeholders.
			for (int k = 0; k < rankElements.Length - 1; k++)
			{
				if (!rankElements[k].gameObject.activeSelf)
				{
					rankElements[k].gameObject.SetActive(true);
					rankElements[k].SetEnabled(false);
				}
			}
		}
	}

	/// <summary>
	/// Returns the first free slot at or after candidate and marks it used, or returns -1 once past
	/// slot 5.
	/// </summary>
	private int FixPosition(int candidate, int[] model)
	{
		if (candidate >= 6)
		{
			return -1;
		}
		if (model[candidate] == -1)
		{
			model[candidate] = candidate;
			return candidate;
		}
		return this.FixPosition(candidate + 1, model);
	}
}
