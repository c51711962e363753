/*
 * Runs the level-up screen. StartAnimation resets the per-run state, plays the level-up music and
 * builds one card for each reward unlocked at the given level. The player then taps through the
 * queued cards one at a time. OnPointerClick only advances once SetUnlock01Finished has been
 * called, and the confirm button appears after the last card. OnClickOk closes the panel and marks
 * the next OnAnimationEnd to be ignored. Awake must run before StartAnimation because it builds
 * the lookup dictionaries used to fill the cards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LevelUpAnim : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
	[Serializable]
	public class UnlockableItemData
	{
		[HideInInspector]
		public string name;

		public Sprite sprite;

		public Material material;

		public string key;

		public eType type;

		public float scale = 1f;
	}

	[Serializable]
	public class UnlocksByLevel
	{
		public int level;

		public List<eType> unlocks;
	}

	public enum eType
	{
		itemVizir,
		itemOrb,
		itemQuote,
		itemEmoji,
		amethystPouch,
		modeAI,
		modeLocal,
		modeOnline,
		modeRanked,
		modeCertif,
		modeCreation,
		modeBinary,
		menuProfile,
		menuStore,
		secret,
		binaryAdventure,
		amethystChest,
		amethystSarcophagus,
		moneyAmethyst
	}

	public List<UnlockableItemData> allUnlockables;

	public UnlockableItem unlockablePrefab;

	private Dictionary<eType, UnlockableItemData> dataDic;

	public List<UnlocksByLevel> levelUnlocks;

	private Dictionary<int, UnlocksByLevel> levelUnlockDic;

	public TutorialBubbles tutorialBubbles;

	public VizirAvatarController vizir;

	public LocalizedText levelText;

	public XPAnims xpAnims;

	public Transform unlockedParent;

	public GameObject unlockedPanel;

	public GameObject amethystsEmitter;

	public GameObject unlockInStore;

	public GameObject confirmButton;

	public GameObject userClick_Text;

	private int level;

	private bool IgnoreNextAnimEnd { get; set; }

	private bool unlock01AnimationFinish = false;

	private List<UnlockableItem> unlockedItemList;

	public List<int> triggerRateInvitation;

	/// <summary>
	/// Dictionary.Add throws on duplicates, so each type in allUnlockables and each level in
	/// levelUnlocks must appear only once.
	/// </summary>
	private void Awake()
	{
		dataDic = new Dictionary<eType, UnlockableItemData>();
		foreach (UnlockableItemData allUnlockable in allUnlockables)
		{
			dataDic.Add(allUnlockable.type, allUnlockable);
		}
		levelUnlockDic = new Dictionary<int, UnlocksByLevel>();
		foreach (UnlocksByLevel levelUnlock in levelUnlocks)
		{
			levelUnlockDic.Add(levelUnlock.level, levelUnlock);
		}
	}

	public void StartAnimation(int level)
	{
		this.level = level;
		unlock01AnimationFinish = false;
		unlockedItemList = new List<UnlockableItem>();
		// Levels above 100 show nothing. They go straight to OnAnimationEnd, which hides the
		// object and, since IgnoreNextAnimEnd is unset, sets ReapingRewards to true.
		if (level <= 100)
		{
			SoundManager.FadeAudioSource(TypeAudioSource.Music, 0f, 0f);
			SoundManager.PlayClip(SoundManager.Music_levelUp, 0f);
			// The music is cut at once while the level-up clip plays. A delayed callback (8.25)
			// then restores the music to its configured volume through FadeAudioSource.
			new SuperCoroutine(delegate
			{
				SoundManager.FadeAudioSource(TypeAudioSource.Music, TypeAudioSource.Music.volume, 1f);
			}, 8.25f).Start(MonoSingleton<SoundManager>.instance);
			unlockInStore.SetActive(level >= 3);
			base.gameObject.SetActive(true);
			vizir.ApplySkin(VizirManager.MainVizir, null);
			levelText.UpdateText(level.ToString());
			CreateUnlockedList();
			// The store hint stays hidden while cards remain; OnPointerClick shows it after the
			// last card.
			unlockInStore.SetActive(false);
			// CreateUnlockedList always adds at least the reward card, so the tap prompt shows
			// here and the confirm button waits for the final click.
			confirmButton.SetActive((unlockedItemList.Count == 0));
			userClick_Text.SetActive(unlockedItemList.Count != 0);
			// OnPointerClick only accepts clicks while the prompt has full scale, so this reset
			// lets the first click through.
			userClick_Text.gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
		}
		else
		{
			OnAnimationEnd();
		}
	}

	/// <summary>
	/// Cards are created in a fixed order, which is the order the player reveals them. First come
	/// at most one vizir, orb, emoji, quote and secret whose unlock level equals level; each loop
	/// breaks at its first match. Then comes every type listed in levelUnlocks for that level, and
	/// finally one amethyst reward card. A dataDic lookup throws KeyNotFoundException if
	/// allUnlockables lacks that type.
	/// </summary>
	private void CreateUnlockedList()
	{
		if (unlockedParent.childCount > 0)
		{
			foreach (Transform child in unlockedParent)
			{
				UnityEngine.Object.Destroy(child.gameObject);
			}
		}
		foreach (Vizir vizir in VizirManager.Vizirs)
		{
			if (vizir.unlockLevel != level)
			{
				continue;
			}
			UnlockableItem vizirItem = UnityEngine.Object.Instantiate(unlockablePrefab, unlockedParent);
			vizirItem.userClick_Text = userClick_Text;
			unlockedItemList.Add(vizirItem);
			vizirItem.Fill(dataDic[eType.itemVizir], vizir);
			break;
		}
		foreach (Orbe orbe in MonoSingleton<StoreManager>.instance.orbes)
		{
			if (orbe.levelToUnlock != level)
			{
				continue;
			}
			UnlockableItem orbItem = UnityEngine.Object.Instantiate(unlockablePrefab, unlockedParent);
			orbItem.userClick_Text = userClick_Text;
			unlockedItemList.Add(orbItem);
			orbItem.Fill(dataDic[eType.itemOrb], orbe);
			break;
		}
		foreach (Emoji emoji in MonoSingleton<StoreManager>.instance.emoji)
		{
			if (emoji.level_to_unlock != level)
			{
				continue;
			}
			UnlockableItem emojiItem = UnityEngine.Object.Instantiate(unlockablePrefab, unlockedParent);
			emojiItem.userClick_Text = userClick_Text;
			unlockedItemList.Add(emojiItem);
			emojiItem.Fill(dataDic[eType.itemEmoji], emoji);
			break;
		}
		foreach (int quoteLevel in MonoSingleton<StoreManager>.instance.level_quote_offer)
		{
			if (quoteLevel != level)
			{
				continue;
			}
			UnlockableItem quoteItem = UnityEngine.Object.Instantiate(unlockablePrefab, unlockedParent);
			quoteItem.userClick_Text = userClick_Text;
			unlockedItemList.Add(quoteItem);
			quoteItem.Fill(dataDic[eType.itemQuote], null);
			break;
		}
		foreach (Info_Secret secret in MonoSingleton<Secrets_Manager>.instance.secret_list)
		{
			if (secret.lvl_to_unlock != level)
			{
				continue;
			}
			UnlockableItem secretItem = UnityEngine.Object.Instantiate(unlockablePrefab, unlockedParent);
			secretItem.userClick_Text = userClick_Text;
			unlockedItemList.Add(secretItem);
			secretItem.Fill(dataDic[eType.secret], secret.num_secret + 1);
			break;
		}
		if (levelUnlockDic.ContainsKey(level))
		{
			List<eType> unlocks = levelUnlockDic[level].unlocks;
			foreach (eType unlockType in unlocks)
			{
				UnlockableItem unlockItem = UnityEngine.Object.Instantiate(unlockablePrefab, unlockedParent);
				unlockItem.userClick_Text = userClick_Text;
				unlockedItemList.Add(unlockItem);
				unlockItem.Fill(dataDic[unlockType], null);
			}
		}
		UnlockableItem rewardItem = UnityEngine.Object.Instantiate(unlockablePrefab, unlockedParent);
		rewardItem.userClick_Text = userClick_Text;
		unlockedItemList.Add(rewardItem);
		// Codes 0, 1 and 2 pick the pouch, chest and sarcophagus cards. Any other code shows a
		// plain amethyst card carrying m_moneyRewardByLevel[level]; for example, code 3 at level
		// 12 shows m_moneyRewardByLevel[12].
		switch (ItemSaveWrapper.GetRewardBankItem(level))
		{
		case 0:
			rewardItem.Fill(dataDic[eType.amethystPouch], null);
			break;
		case 1:
			rewardItem.Fill(dataDic[eType.amethystChest], null);
			break;
		case 2:
			rewardItem.Fill(dataDic[eType.amethystSarcophagus], null);
			break;
		default:
			rewardItem.Fill(dataDic[eType.moneyAmethyst], MonoSingleton<SaveManager>.instance.m_moneyRewardByLevel[level]);
			break;
		}
		Pack();
	}

	/// <summary>
	/// Turning the ContentSizeFitter off, sizing vertically, forcing an immediate rebuild and
	/// turning it back on sizes the panel to the new cards in this frame instead of waiting for the
	/// next layout pass.
	/// </summary>
	private void Pack()
	{
		ContentSizeFitter component = unlockedPanel.GetComponent<ContentSizeFitter>();
		component.enabled = false;
		component.SetLayoutVertical();
		LayoutRebuilder.ForceRebuildLayoutImmediate(unlockedPanel.transform as RectTransform);
		component.enabled = true;
	}

	public void SpawnAmethysts()
	{
		// level indexes m_moneyRewardByLevel, so it must be within the array. Nothing spawns when
		// the reward is zero or negative.
		if (MonoSingleton<SaveManager>.instance.m_moneyRewardByLevel[level] > 0)
		{
			xpAnims.SpawnAmethysts(MonoSingleton<SaveManager>.instance.m_moneyRewardByLevel[level], amethystsEmitter, true, true);
		}
	}

	public void OnClickOk()
	{
		MenuManager.UIMainController.xpAnims.ReapingRewards = false;
		// This flag makes the OnAnimationEnd that follows the close animation keep ReapingRewards
		// false.
		IgnoreNextAnimEnd = true;
		tutorialBubbles.Poll(true);
		GetComponent<Animator>().SetTrigger("close");
		// The rate prompt is scheduled only for levels listed in triggerRateInvitation and only
		// while the game is not yet marked as rated.
		if (triggerRateInvitation.Contains(SaveManager.PlayerSaveInfo.playerLevel) && !SaveManager.SettingsSaveInfo.hasRatedGame)
		{
			Utils.WaitAndMakeAction(7, ShowRateGamePrompt);
		}
	}

	/// <summary>
	/// LevellingUp is always cleared and the panel hidden. ReapingRewards turns true only if the
	/// end was not preceded by OnClickOk, and the flag is consumed so it covers a single end.
	/// </summary>
	public void OnAnimationEnd()
	{
		MenuManager.UIMainController.xpAnims.LevellingUp = false;
		base.gameObject.SetActive(false);
		if (IgnoreNextAnimEnd)
		{
			IgnoreNextAnimEnd = false;
		}
		else
		{
			MenuManager.UIMainController.xpAnims.ReapingRewards = true;
		}
	}

	public void SetUnlock01Finished()
	{
		unlock01AnimationFinish = true;
	}

	public void ClearUnlockedParent()
	{
		if (unlockedParent.childCount > 0)
		{
			foreach (Transform item in unlockedParent)
			{
				UnityEngine.Object.Destroy(item.gameObject);
			}
		}
	}

	private void ShowRateGamePrompt()
	{
		MenuManager.DisplayChoiceMessage("RATEGAMEPROMPT_MESSAGE", "RATEGAMEPROMPT_TITLE", RateGame, UI_InfoPanelController.eMainChoice.RateOnStore, false, true, true, true);
	}

	private void RateGame(bool yes)
	{
		// Only a yes answer records the rating and opens the store URL. ReapingRewards is cleared
		// either way.
		if (yes)
		{
			SaveManager.SettingsSaveInfo.hasRatedGame = true;
			Application.OpenURL(NetworkManager.GetStoreURL());
		}
		MenuManager.UIMainController.xpAnims.ReapingRewards = false;
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// Setting the prompt's x scale to 0 at the end blocks further clicks until the scale
		// returns to 1. With 3 cards, three accepted clicks reveal them in order; the third sets
		// lastOne and shows the confirm button and store hint.
		if (unlock01AnimationFinish && userClick_Text.gameObject.transform.localScale == new Vector3(1f, 1f, 1f))
		{
			if (unlockedItemList.Count != 0)
			{
				unlockedItemList[0].GetComponent<Animator>().SetTrigger("UserClick");
				unlockedItemList[0].lastOne = (unlockedItemList.Count == 1);
				unlockedItemList.RemoveAt(0);
				MenuManager.UIMainController.fireworks.LaunchFireworks();
				SoundManager.PlayClip(SoundManager.Menu_typePalais, 0f);
				if (unlockedItemList.Count == 0)
				{
					userClick_Text.SetActive(value: false);
					unlockInStore.SetActive(value: true);
					confirmButton.SetActive(value: true);
				}
			}
			userClick_Text.gameObject.transform.localScale = new Vector3(0f, 1f, 1f);
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
	}

	public void OnPointerUp(PointerEventData eventData)
	{
	}

	public void OnPointerExit(PointerEventData eventData)
	{
	}
}
