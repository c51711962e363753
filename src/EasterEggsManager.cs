/*
 * Acts as the hub for the easter eggs. Awake registers each EasterEgg child under its type, and
 * Play launches one by type. Trigger scripts feed it clicks that advance counters or ordered
 * sequences until an egg fires. Several counters are static and reach the scene through the
 * singleton instance, which must be set before static methods that use it run. It also handles
 * reserved nickname commands, grants badge rewards, toggles illuminati mode and rewrites text in
 * bobobio mode.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using static NetworkManager;

using Random = System.Random;

public class EasterEggsManager : MonoBehaviour
{
	/// <summary>
	/// This dictionary is filled in Awake from child EasterEgg components, including inactive ones,
	/// with one entry per type.
	/// </summary>
	private Dictionary<EasterEggType, EasterEgg> easterDictionary;

	// Misc variables
	public static int fishLevelTrigger = 1;
	/// <summary>
	/// This value is the number of seconds a click or gesture window lasts before its count resets,
	/// and EasterBeetlesTrigger reads it too.
	/// </summary>
	public float autoResetTimer = 3;
	/// <summary>
	/// The instance is set in Awake, and the static entry points such as ClickedOption and
	/// SpawnBeetles reach the scene through it.
	/// </summary>
	public static EasterEggsManager instance { get; private set; }

	// Fish variables
	private int fishClickCount;
	/// <summary>
	/// The flag stays set while a reset timer is pending, so repeated clicks do not start more
	/// timers.
	/// </summary>
	private bool autoResetFishClickCountRunning;

	// Satan variables
	public const int satanSuccess = 1;
	private int starClickCount = 0;
	private bool clickedBeetle;
	private bool autoResetKillCountRunning;

	// Hidden commands
	public const string bobobioTrigger = "bobobio";
	public const string mellarelTrigger = "khuku88king";
	public const string vipTrigger = "vip42master";
	public const string betaTrigger = "beta777victory";
	public const string logTrigger = "logmetender";

	public static bool BobobioMode { get; private set; } // public when using Bobobioize() method currently
	private static string[] bobobioSyllablesReservoir = new string[] { "o", "bo", "bio" };
	/// <summary>
	/// These words are left unchanged when they sit inside a rich text tag (see
	/// IsBobobioizableWord).
	/// </summary>
	private static List<string> nonBobobioizableWords = new List<string>(){ "b", "i", "tint", "size", "color", "sprite"};
	/// <summary>
	/// This generator is reseeded on every Bobobioize call and then used by BobobioizeWord.
	/// </summary>
	private static Random rand;

	// Vintage
	private static int vintageProgress = 0;
	/// <summary>
	/// Expected option presses in order, with true for Music and false for SFX.
	/// </summary>
	private static readonly bool[] vintageTriggerOrder = new bool[] { true, true, true, false, false, true };
	public static bool IsVintageEffectOn { get; private set; }

	// Barell roll
	private static int barellRollProgress = 0;
	/// <summary>
	/// Expected emote presses in order, with true for Perplex and false for Mocking.
	/// </summary>
	private static readonly bool[] barrelRollTriggerOrder = new bool[] { false, true, false, true, false, true };

	// Beetles trigger zone
	public const int perplexTrigger = 9;
	public const int mockingTrigger = 8;

	#region <----------------- MAIN (Index-like) ------------------->
	public enum EasterEggType : int
	{
		beetles = 0,
		bobobio = 1,
		fish = 2,
		satan = 3,
		vintage = 4,
		barrelroll = 5,
		illuminati = 6
	};

	void Awake()
	{
		instance = this;
		easterDictionary = new Dictionary<EasterEggType, EasterEgg>();
		foreach (EasterEgg ee in GetComponentsInChildren<EasterEgg>(true))
		{
			// Dictionary.Add throws if two children share the same type.
			easterDictionary.Add(ee.type, ee);
		}
		PollVintageEffect();
	}

	private void PollVintageEffect()
	{
		if (MenuManager.HasVintageEffect)
		{
			EasterEggsManager.IsVintageEffectOn = true;
			// The vintage egg starts off, so this Launch switches it on to restore the saved
			// state.
			Play(EasterEggType.vintage);
		}
	}

	public void Play(EasterEggType type)
	{
		// Types with no registered child are ignored.
		if (easterDictionary.ContainsKey(type)) easterDictionary[type].Launch();
	}
	#endregion <--------------------------------------------------->

	#region <--------------------- MISC ----------------------->

	/// <summary>
	/// Clears the fish count and the barrel-roll progress, while the vintage sequence keeps its
	/// progress.
	/// </summary>
	public void ResetAllCounters()
	{
		this.ResetFishClickCount();
		barellRollProgress = 0;
	}
	#endregion <--------------------------------------------------->

	#region <------------------ TRIGGERS ------------------->
	private void ResetFishClickCount()
	{
		fishClickCount = 0;
		autoResetFishClickCountRunning = false;
		StopCoroutine(AutoResetFishClickCount());
	}

	public void OnClickFishTrigger()
	{
		fishClickCount++;
		// Only the first click of a window starts a timer, because later calls exit at once while
		// the flag is set. Four clicks within autoResetTimer of the first one fire the fish egg.
		// With a 3-second timer, clicks at 0, 1, 2 and 2.5 succeed, but a fourth click at 3.5
		// comes after the reset and counts as 1.
		StartCoroutine(AutoResetFishClickCount());
		if (fishClickCount >= 4)
		{
			Play(EasterEggType.fish);
			fishClickCount = 0;
		}
		MenuManager.UIMainController.OnClickEffects(false);
	}

	private System.Collections.IEnumerator AutoResetFishClickCount()
	{
		if (autoResetFishClickCountRunning) yield break;
		autoResetFishClickCountRunning = true;
		yield return new WaitForSeconds(autoResetTimer);

		ResetFishClickCount();
	}

	public void KillBeetle()
	{
		// Uses the most recently killed beetle and the star image of the success entry at index
		// satanSuccess.
		Vector3 deathPosition = BeetleSpawner.ActiveSpawer.LastDeadBeetle.transform.position;
		Vector3 starPosition = Success_Manager.instance.list_prefab_success[satanSuccess].image_success.transform.position;
		ResetBeetleCount();
		// A kill counts as near the star within 2 × 0.333 ≈ 0.67 world units. The reset just above
		// means every kill restarts the star count.
		clickedBeetle = Vector3.Distance(deathPosition, starPosition) < 2 * (0.333f);

	}

	public void ClickedStar()
	{
		Debug.Log(clickedBeetle + " ; " + starClickCount + " ; " + autoResetKillCountRunning);
		// Star clicks only count after a kill near the star, and the first counted click starts
		// the reset window.
		if (clickedBeetle)
		{
			starClickCount++;
			StartCoroutine(AutoResetKillCount());
		}
		PlaySatan();
	}

	private void ResetBeetleCount()
	{
		clickedBeetle = false;
		starClickCount = 0;
		autoResetKillCountRunning = false;
		StopCoroutine(AutoResetKillCount());
	}

	public void PlaySatan()
	{
		// Firing needs a nearby kill followed by three counted star clicks within autoResetTimer
		// of the first one.
		if (clickedBeetle && starClickCount >= 3)
		{
			Play(EasterEggType.satan);
			ResetBeetleCount();
		}
		MenuManager.UIMainController.OnClickEffects();
	}

	private System.Collections.IEnumerator AutoResetKillCount()
	{
		if (autoResetKillCountRunning) yield break;
		autoResetKillCountRunning = true;
		yield return new WaitForSeconds(autoResetTimer);

		ResetBeetleCount();
	}
	#endregion <--------------------------------------------------->

	#region <------------------- HIDDEN COMMANDS ------------------->
	public static bool CheckReservedNickname(string s)
	{
		// Matching ignores case, and any other string returns false without triggering anything.
		switch (s.ToLower())
		{
			case bobobioTrigger:
				EasterEggsManager.BobobioMode = !BobobioMode;
				// Reapplies the saved language after the mode flag has been flipped.
				LocalizationManager.SwitchLanguage(SaveManager.SettingsSaveInfo.language);
				instance.Play(EasterEggType.bobobio);
				MenuManager.UIMainController.UpdateAllMenuVizirs(false);
				return true;
			case mellarelTrigger:
				// Owning either the Mellarel or the VIP badge blocks claiming both of them.
				if (SaveManager.MoreData.PlayerOwnsBadge(eBadge.Mellarel) || SaveManager.MoreData.PlayerOwnsBadge(eBadge.VIP))
				{
					MenuManager.DisplayMessage("BADGE_GRADE_ALREADY_ACTIVATED", "ERROR_DEFAULT_TITLE");
					return true;
				}
				// The claim runs as an action handed to NetworkManager's connection check rather
				// than immediately.
				NetworkManager.CheckMellarelConnectionAndMakeAction(() => NetworkManager.ClaimBadge(eBadge.Mellarel));
				return true;
			case vipTrigger:
				// This uses the same shared check as the case above, so owning either of these two
				// badges blocks both.
				if (SaveManager.MoreData.PlayerOwnsBadge(eBadge.Mellarel) || SaveManager.MoreData.PlayerOwnsBadge(eBadge.VIP))
				{
					MenuManager.DisplayMessage("BADGE_GRADE_ALREADY_ACTIVATED", "ERROR_DEFAULT_TITLE");
					return true;
				}
				NetworkManager.CheckMellarelConnectionAndMakeAction(() => NetworkManager.ClaimBadge(eBadge.VIP));
				return true;
			case betaTrigger:
				// The beta badge is checked on its own and uses its own message key.
				if (SaveManager.MoreData.PlayerOwnsBadge(eBadge.BetaTester))
				{
					MenuManager.DisplayMessage("BADGE_ALREADY_ACTIVATED", "ERROR_DEFAULT_TITLE");
					return true;
				}
				NetworkManager.CheckMellarelConnectionAndMakeAction(() => NetworkManager.ClaimBadge(eBadge.BetaTester));
				return true;
			case logTrigger:
				// Sends a fixed bug report that has no user description.
				UI_OptionPanel.BuildAndSendReportContent("Ceci est un log 'LogMeTender'. L'utilisateur n'a pas pu décrire ce qui s'est passé.", "Bug");
				return true;
			default:
				return false;
		}
	}
	#endregion <--------------------------------------------------->

	#region <------------------ BADGES ------------------->

	private static void SetMellarelBadge()
	{
		SaveManager.MoreData.SetBadgeOwnership(eBadge.Mellarel, true);
		// The firewall purchase is skipped when it has already been bought.
		if (!SaveManager.PlayerSaveInfo.BoughtFirewallAmethyst) SaveManager.PlayerSaveInfo.BuyFireWallAmethyst();
		ItemSaveWrapper.UnlockItem(ItemSaveWrapper.eTypeItem.Bank, 4);
		ItemSaveWrapper.UnlockVizir(34);
		ItemSaveWrapper.UnlockVizir(22);
		ItemSaveWrapper.UnlockVizir(23);
		ItemSaveWrapper.UnlockVizir(24);
		MenuManager.UIMainController.m_RewardPanel.OpenRewardPanel(MenuManager.UIMainController.m_RewardPanel.mellarelBadge);
	}

	private static void SetVIPBadge()
	{
		SaveManager.MoreData.SetBadgeOwnership(eBadge.VIP, true);
		if (!SaveManager.PlayerSaveInfo.BoughtFirewallAmethyst) SaveManager.PlayerSaveInfo.BuyFireWallAmethyst();
		ItemSaveWrapper.UnlockItem(ItemSaveWrapper.eTypeItem.Bank, 3);
		MenuManager.UIMainController.m_RewardPanel.OpenRewardPanel(MenuManager.UIMainController.m_RewardPanel.vipBadge);
	}

	private static void SetBetaBadge()
	{
		SaveManager.MoreData.SetBadgeOwnership(eBadge.BetaTester, true);
		ItemSaveWrapper.UnlockItem(ItemSaveWrapper.eTypeItem.Bank, 2);
		MenuManager.UIMainController.m_RewardPanel.OpenRewardPanel(MenuManager.UIMainController.m_RewardPanel.betaBadge);
	}

	/// <summary>
	/// Any badge other than the three listed is ignored.
	/// </summary>
	public static void SetBadge(eBadge badge)
	{
		switch (badge)
		{
			case eBadge.Mellarel:
				SetMellarelBadge();
				break;
			case eBadge.VIP:
				SetVIPBadge();
				break;
			case eBadge.BetaTester:
				SetBetaBadge();
				break;
		}
	}
	#endregion <--------------------------------------------------->

	#region <------------------ ILLUMINATI ------------------->
	//Called in the trigger opener
	public static void ToggleIlluminati()
	{
		MenuManager.IlluminatiMode = !MenuManager.IlluminatiMode;
	}
	#endregion <--------------------------------------------------->

	#region <----------------- BOBOBIOIZER ------------------>

	// Bobobioize? Special method used when Bobobio mode is on
	public static string Bobobioize(string str)
	{

		if (!BobobioMode) return str; // no need to bobobioize if not bobobio mode

		// Seeding from the text without its digits gives the same substitutions, within one run,
		// to texts that differ only in numbers, such as "3 coins" and "12 coins".
		rand = new Random(Regex.Replace(str, @"[0-9]", string.Empty).GetHashCode()); // determine random seed from the text without its digits

		string bobobioizedStr = string.Empty;
		string buffer = string.Empty; // for words, to later replace

		// The sentinel is not a letter, so the last word is flushed inside the loop, and the
		// sentinel is dropped again at the end.
		str += "@"; // loop must run one more time at end, after buffer is full // take into account <color> tags at beginning of lines

		// For "Hi 5", the space flushes "Hi" as a two-letter bobo word. The space, the 5 and the
		// sentinel then pass through, with empty words between them that add nothing.
		for (int i = 0; i < str.Length; i++)
		{
			if (char.IsLetter(str[i]))
			{
				buffer += str[i];
			}
			else // == delimiter (current char)
			{
				// Care: color is case sensible but is still a word
				if (buffer == "color" && !EasterEggsManager.IsBobobioizableWord(buffer, str, i)) // do not bobobioize rich text tags, which are words delimited with < and >
				{
					// read color name, add to bobobio awaiting str
					while (i < str.Length && str[i] != '>')
					{
						// Inside a tag, the rest of the tag up to '>' is moved from str into the
						// buffer and copied unchanged, so colour values are not rewritten.
						buffer += str[i];
						str = str.Remove(i, 1); // we removed char
					}
					bobobioizedStr += buffer;
				}
				else if (IsBobobioizableWord(buffer, str, i)) // this condition needed else method called for each non letter characters
				{
					// if current word (buffer) is not excluded of bobobioizing rule
					bobobioizedStr += BobobioizeWord(bobobioSyllablesReservoir, buffer);
				}
				else
				{
					bobobioizedStr += buffer;
				}
				bobobioizedStr += str[i]; // last separator not taken into account in each word's bobobioize, so re-add it
				buffer = string.Empty;
			}
		}

		// remove last char added by security (@), and return
		return bobobioizedStr.Substring(0, bobobioizedStr.Length - 1);
	}

	//
	// Summary:
	//     Replaces word received based on random word representation for each char distribution
	public static string BobobioizeWord(string[] syllables, string word)
	{
		// An empty buffer between two separators yields nothing.
		if (string.IsNullOrEmpty(word)) return string.Empty;
		if (word.Length == 1)
		{
			if (char.IsLower(word[0])) return syllables[0]; // char between 'a' and 'z'
			return syllables[0].ToUpper();
		}

		// Take a number of syllables to match same number of letters in word
		string bo = string.Empty;
		// Only syllables after index 0 are drawn here, and with the default reservoir they are 2
		// and 3 letters long, so any length from 2 up can be reached. For a 5-letter word, "bo" +
		// "bio" fits. "bo" + "bo" + "bio" reaches 7, which overshoots and starts over.
		while (bo.Length != word.Length)
		{
			if (bo.Length > word.Length) bo = string.Empty; // we might overshoot
			bo += syllables[rand.Next(1, syllables.Length)];
		}

		// Set cases of syllables similar to those of the equivalent letter
		string bobobioizedWord = string.Empty;
		for (int i = 0; i < word.Length; ++i)
		{
			// Case is copied letter by letter, so "Hello" could become "Bobio".
			if (char.IsUpper(word[i]))
				bobobioizedWord += char.ToUpper(bo[i]);
			else
				bobobioizedWord += bo[i];
		}
		return bobobioizedWord;
	}

	public static bool IsBobobioizableWord(string word, string str, int i)
	{
		// Only the listed names, such as the tag names b, i, size or color, are checked, and such
		// a word is kept unchanged only when it sits inside a tag.
		if (nonBobobioizableWords.Contains(word))
		{
			// Looking ahead, a '<' that comes before any '>' means the word is outside a tag.
			for (int j = i; j < str.Length; j++)
			{
				if (str[j] == '>') break;
				if (str[j] == '<') return true;
			}

			// Looking back, the nearest bracket decides: '>' means outside and '<' means inside.
			// For example, "size" in "<size=20>" is kept.
			for (int j = i - 1; j >= 0; j--)
			{
				if (str[j] == '>') return true;
				if (str[j] == '<') return false;
			}
		}

		return true;
	}
	#endregion<------------------------------------------------->

	#region <_______ VINTAGE EFFECT _______>

	public static void ClickedOption(bool? music)
	{
		// Other resets the progress, a matching press advances it and a wrong one resets it, so
		// the full order is Music three times, SFX twice, then Music.
		if (music == null) vintageProgress = 0;
		else if (vintageTriggerOrder[vintageProgress] == music)
		{
			vintageProgress++;
			if (vintageProgress >= vintageTriggerOrder.Length)
			{
				vintageProgress = 0;
				instance.Play(EasterEggType.vintage);
				// After the toggle, the egg's running flag is copied into the static state and
				// saved to MenuManager, so completing the sequence again turns the effect off.
				EasterEggsManager.IsVintageEffectOn = instance.easterDictionary[EasterEggType.vintage].GetComponent<EasterEggVintage>().Running;
				MenuManager.HasVintageEffect = IsVintageEffectOn;
			}
		}
		else vintageProgress = 0;
	}
	#endregion <__________________________________________________>

	#region <________ BEETLES ________>

	public static void SpawnBeetles(int number)
	{
		// Beetles spawn only while the current count is at most maxBeetles, and the spawn starts a
		// strong screen shake.
		if (BeetleSpawner.ActiveSpawer.BeetleCount <= BeetleSpawner.ActiveSpawer.maxBeetles)
		{
			BeetleSpawner.ActiveSpawer.SpawnBeetle(number);
			MenuManager.UIMainController.screenShaker.SetBool("bigpermashake", true);
			SoundManager.PlayClip(SoundManager.Easter_beetles);
			// The shake is stopped one second later through the instance, by method name, because
			// this method is static.
			instance.Invoke("StopBeetleShake", 1);
		}
	}

	private void StopBeetleShake()
	{
		MenuManager.UIMainController.screenShaker.SetBool("bigpermashake", false);
	}
	#endregion <______________________>

	#region <________ Emotes triggers ________>
	public static void ClickedEmote(bool? perplex)
	{
		// A wrong non-null press leaves the progress unchanged, and only Other resets it. The full
		// order is Mocking, Perplex, Mocking, Perplex, Mocking, Perplex.
		if (perplex == null) barellRollProgress = 0;
		else if (barrelRollTriggerOrder[barellRollProgress] == perplex)
		{
			barellRollProgress++;
			if (barellRollProgress >= barrelRollTriggerOrder.Length)
			{
				barellRollProgress = 0;
				instance.Play(EasterEggType.barrelroll);
			}
		}
	}
	#endregion <______________________________>
}
