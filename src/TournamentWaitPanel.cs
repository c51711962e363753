/*
 * Runs the waiting screen shown during a ranked match search. RankPanelController passes the
 * setters here as GetBothRankings callbacks, so the data is stored before the screen opens. Open
 * uses GameManager.BinaryMode to choose between the simple and binary data. It shows the previous
 * winner, the tournament title and the average wait, then starts the timer and keeps the screen
 * awake. Close cancels the search, stops the timer and loop sound, and restores the sleep timeout.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TournamentWaitPanel : MonoBehaviour
{
	/// <summary>
	/// The previous tournament's winner for one mode.
	/// </summary>
	private class BestPlayer
	{
		public string name;

		public int elo;

		/// <summary>
		/// Holds the vizir index followed by its two equipment values.
		/// </summary>
		public int[] skinInfos;

		public string quote;

		public bool isMellarel;

		public bool isVip;

		public BestPlayer(string name, string quote, int[] infos, int elo, bool isMellarel, bool isVip)
		{
			this.name = name;
			this.quote = quote;
			this.skinInfos = infos;
			this.elo = elo;
			this.isMellarel = isMellarel;
			this.isVip = isVip;
		}
	}

	public Text title;

	public VizirAvatarController bestPlayerAvatar;

	public Text bestPlayerIntroText;

	public Text bestPlayerName;

	public Text bestPlayerElo;

	public Text bestPlayerBubble;

	public Text waitTime;

	public Text averageWaitTime;

	public Button cancelButton;

	public GameObject bubble;

	public Image badgeMarker;

	public Sprite mellarelMarker;

	public Sprite vipMarker;

	private TournamentWaitPanel.BestPlayer bestSimplePlayer;

	private TournamentWaitPanel.BestPlayer bestBinaryPlayer;

	private int waitedFor;

	private bool timeStopped;

	private int averageWaitTimeSimple;

	private int averageWaitTimeBinary;

	/// <summary>
	/// Stays -1 until SetTournamentNumber runs.
	/// </summary>
	private int tournamentNumber = -1;

	public int WaitingTime
	{
		get
		{
			return this.waitedFor;
		}
	}

	/// <summary>
	/// A null winner clears the stored player for that mode. The equipment string is '|'-separated
	/// with two values per vizir, and vizir k reads entries 2k and 2k+1; for example, vizir 1 in
	/// "3|4|7|2" gives 7 and 2.
	/// </summary>
	public void SetBestPlayer(NetworkManager.BestPlayerRankInfo winner, bool binary)
	{
		if (winner == null)
		{
			if (binary)
			{
				this.bestBinaryPlayer = null;
				return;
			}
			this.bestSimplePlayer = null;
			return;
		}
		else
		{
			string[] array = winner.equipment.Split(new char[]
			{
				'|'
			});
			int num = int.Parse(array[winner.vizir * 2]);
			int num2 = int.Parse(array[winner.vizir * 2 + 1]);
			if (binary)
			{
				this.bestBinaryPlayer = new TournamentWaitPanel.BestPlayer(winner.pseudo, winner.quote, new int[]
				{
					winner.vizir,
					num,
					num2
				}, winner.elo, winner.isMellarelPlayer, winner.isVIP);
				return;
			}
			this.bestSimplePlayer = new TournamentWaitPanel.BestPlayer(winner.pseudo, winner.quote, new int[]
			{
				winner.vizir,
				num,
				num2
			}, winner.elo, winner.isMellarelPlayer, winner.isVIP);
			return;
		}
	}

	/// <summary>
	/// A null player leaves whatever was displayed before in place.
	/// </summary>
	private void DisplayBestPlayer(TournamentWaitPanel.BestPlayer player)
	{
		if (player == null)
		{
			Debug.LogWarning("Players haven't been set. Is OK if server is not available");
			return;
		}
		this.bestPlayerAvatar.ApplySkin(VizirManager.GetVizir(player.skinInfos));
		this.bestPlayerName.text = player.name;
		this.bestPlayerElo.text = player.elo.ToString();
		// The bubble starts empty, and WaitAndWriteBubbleCR writes the quote after a short wait.
		this.bestPlayerBubble.text = string.Empty;
		this.badgeMarker.gameObject.SetActive(player.isMellarel || player.isVip);
		// The Mellarel marker takes priority when both flags are set.
		this.badgeMarker.sprite = ((!player.isMellarel) ? this.vipMarker : this.mellarelMarker);
	}

	public void DisplayTournamentNumber(int number)
	{
		this.title.text = string.Format(LocalizationManager.GetLocalizedText("TOURNAMENT_TITLE", true, false, new string[0]), number);
		// The best-player line uses the previous tournament number, so tournament 12 shows 11.
		this.bestPlayerIntroText.text = string.Format(LocalizationManager.GetLocalizedText("TOURNAMENT_BEST_PLAYER_" + ((!GameManager.BinaryMode) ? "SIMPLE" : "BINARY"), true, false, new string[0]), number - 1);
	}

	public void SetTournamentNumber(int number)
	{
		// A -1 result is replaced with 999 so the title still has a number to format.
		if (number == -1)
		{
			Debug.LogError("Unable to retrieve tournament number");
			number = 999;
		}
		this.tournamentNumber = number;
	}

	public void SetAverageWaitTimeSimple(int time)
	{
		this.averageWaitTimeSimple = time;
	}

	public void SetAverageWaitTimeBinary(int time)
	{
		this.averageWaitTimeBinary = time;
	}

	/// <summary>
	/// Displays waitedFor and then increments it, so the first call after Open shows 0.
	/// </summary>
	public void UpdateTimer()
	{
		if (!this.timeStopped)
		{
			string text;
			string text2;
			Utils.GetDisplayableMinutesAndSeconds(this.waitedFor++, out text, out text2);
			this.waitTime.text = "(" + text + ":" + text2 + ")";
		}
	}

	private IEnumerator WaitAndWriteBubbleCR(string quote)
	{
		yield return new WaitForSeconds(0.17f);
		TextBubbleDisplay.WriteToBubble(this.bestPlayerBubble, LocalizationManager.GetLocalizedText(quote, true, false, new string[0]), null, false);
		yield break;
	}

	public void Open()
	{
		base.GetComponent<Animator>().SetTrigger("On");
		this.DealWithTheBubble(true);
		TournamentWaitPanel.BestPlayer bestPlayer = (!GameManager.BinaryMode) ? this.bestSimplePlayer : this.bestBinaryPlayer;
		this.DisplayBestPlayer(bestPlayer);
		if (bestPlayer != null)
		{
			base.StartCoroutine(this.WaitAndWriteBubbleCR(bestPlayer.quote));
		}
		this.DisplayTournamentNumber(this.tournamentNumber);
		this.SetCancelButtonEnabled(true);
		int num;
		int num2;
		// For example, 75 splits into 1 and 15 and uses the MINUTES text, while 40 gives 0 and 40
		// and uses the SECONDS text.
		Utils.GetMinutesAndSeconds((!GameManager.BinaryMode) ? this.averageWaitTimeSimple : this.averageWaitTimeBinary, out num, out num2);
		if (num == 0)
		{
			this.averageWaitTime.text = string.Format(LocalizationManager.GetLocalizedText("TOURNAMENT_AVERAGE_WAIT_SECONDS", true, false, new string[0]), num2);
		}
		else
		{
			this.averageWaitTime.text = string.Format(LocalizationManager.GetLocalizedText("TOURNAMENT_AVERAGE_WAIT_MINUTES", true, false, new string[0]), num, num2);
		}
		this.waitedFor = 0;
		this.timeStopped = false;
		this.UpdateTimer();
		base.StartCoroutine(this.PlayResearchSounds());
		// -1 is Unity's SleepTimeout.NeverSleep, and Close restores -2, SystemSetting.
		Screen.sleepTimeout = -1;
	}

	public void SetCancelButtonEnabled(bool enabled)
	{
		this.cancelButton.interactable = enabled;
	}

	public void Close()
	{
		NetworkManager.IsSeakingRanked = false;
		base.GetComponent<Animator>().SetTrigger("Off");
		NetworkManager.CancelSeakRanked();
		this.timeStopped = true;
		base.StopCoroutine(this.PlayResearchSounds());
		SoundManager.StopSound(TypeAudioSource.SFXLoop);
		Screen.sleepTimeout = -2;
	}

	/// <summary>
	/// Also stops the loop sound when the panel is disabled without calling Close.
	/// </summary>
	private void OnDisable()
	{
		SoundManager.StopSound(TypeAudioSource.SFXLoop);
	}

	private void DealWithTheBubble(bool active)
	{
		// The bubble is shrunk to 1% scale every time it is shown.
		this.bubble.transform.localScale = Vector3.one * 0.01f;
		this.bubble.SetActive(active);
	}

	private IEnumerator PlayResearchSounds()
	{
		SoundManager.PlayClip(SoundManager.Match_tournamentOpen, 0f);

		yield return new WaitForSeconds(0.75f);

		yield break;
	}
}
