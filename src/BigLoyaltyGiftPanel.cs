/*
 * Shows a loyalty reward that grants a vizir, or a new quote when no vizir is given. PrepareGift
 * has to run before the panel opens, because it sets giftIsVizir, and ShowGift and Speak read that
 * flag to pick the animation trigger and the voice clip. Clicks are ignored until a delay passes.
 * After that, OnClick plays the Close animation, and OnClose hides the panel and clears Busy.
 */
using System;
using UnityEngine;

public class BigLoyaltyGiftPanel : MonoBehaviour
{
	public VizirAvatarController avatar;

	public GameObject quoteImage;

	public LocalizedText rewardText;

	[SerializeField]
	[Range(0.1f, 4f)]
	private float allowClicksAfterSeconds;

	private bool allowInputs;

	private bool giftIsVizir;

	public bool Busy
	{
		get;
		private set;
	}

	public void PrepareGift(Vizir v)
	{
		// The first delegate blocks input and the second allows it again after
		// allowClicksAfterSeconds, so OnClick cannot close the panel during that window.
		Utils.DoWaitDo(delegate
		{
			this.allowInputs = false;
		}, this.allowClicksAfterSeconds, delegate
		{
			this.allowInputs = true;
		});
		// The assignment inside the condition also sets giftIsVizir: a null v selects the QUOTE
		// key and any other value selects VIZIR.
		this.rewardText.UpdateKey("LOYALTYPROGRAM_GIFT_" + ((!(this.giftIsVizir = (v != null))) ? "QUOTE" : "VIZIR"));
		// A quote gift has no vizir of its own, so the main vizir's skin is shown instead.
		this.avatar.ApplyNormalSkin(v ?? VizirManager.MainVizir, false);
		if (v == null)
		{
			StoreManager.GrantNewQuote();
			return;
		}
		ItemSaveWrapper.UnlockVizir(v.index);
		MenuManager.UIMainController.display_vizir.UpdateVizirs();
		// Hidden vizirs skip the menu and store refresh, and one whose trueName is "Fishy" does
		// not count toward the hidden-vizir success.
		if (v.hidden)
		{
			if (v.trueName != "Fishy")
			{
				MonoSingleton<Success_Manager>.instance.IncrementSuccess(eSuccess.HiddenVizirsUnlocked, 1);
			}
			return;
		}
		MenuManager.UIMainController.UpdateAllMenuVizirs(false);
		StoreManager.Update_All_Store_Prefabs();
		MonoSingleton<Success_Manager>.instance.IncrementSuccess(eSuccess.NonHiddenVizirsUnlocked, 1);
	}

	private void OnEnable()
	{
		this.Busy = true;
	}

	public void OnOpen()
	{
		this.ShowGift();
	}

	public void ShowGift()
	{
		this.quoteImage.SetActive(!this.giftIsVizir);
		base.GetComponent<Animator>().SetTrigger("Show" + ((!this.giftIsVizir) ? "Quote" : "Vizir"));
	}

	public void Speak()
	{
		if (!this.giftIsVizir)
		{
			SoundManager.PlayClip(new VoiceClip(this.avatar.Vizir.voice.shortClip), 0f);
			this.avatar.SpeakForSeconds(1.2f, false);
		}
		else
		{
			SoundManager.PlayClip(new VoiceClip(this.avatar.Vizir.voice.happy), 0f);
		}
	}

	public void OnClick()
	{
		if (this.allowInputs)
		{
			base.GetComponent<Animator>().SetTrigger("Close");
		}
	}

	public void OnClose()
	{
		base.gameObject.SetActive(false);
		this.Busy = false;
	}
}
