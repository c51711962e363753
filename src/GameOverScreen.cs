/*
 * Runs the game-over screen: on enable it fades in notes about what was lost, and StartShowingText
 * shows a timed run of localized texts, each fading in, staying and fading out before the next
 * one. Every text is a FadeableText whose coroutines run on this component, and ShowTextsCR waits
 * on its busy flag. One text can bring in Charles, whom the player may tap to unlock while
 * SetCharlesAvailable allows it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameOverScreen : MonoBehaviour
{
	public QuestAnimations questAnims;
	public Text subText;
	public Animator charles;
	public GameObject charlesText;
	public VizirAvatarController chavatar;

	public float preDelay = 10f;
	public float shortTime = 10f;
	public float mediumTime = 15f;
	public float longTime = 20f;
	public float fadeTime = 0.8f;

	private int charlesIndex = 23;
	private bool chavailable;
	public string prefix;
	public Vector2 range;
	/// <summary>
	/// One-based position of the text that shows Charles; for 5 the fifth queued text, keyed prefix
	/// + (range.x + 4), shows him.
	/// </summary>
	public int charlesAppearAt;
	private float[] stayTimes;
	private FadeableText activeText;

	public LocalizedText m_loss, m_keyLoss;
	/// <summary>
	/// Beetle loss outranks fragment loss and key theft outranks amethyst theft, so each of the two
	/// texts shows at most one note, fading in after one second.
	/// </summary>
	private void OnEnable()
	{
		m_loss.gameObject.SetActive((MonoSingleton<GameManager>.instance.PalaceController.HasLostBeetle || MonoSingleton<GameManager>.instance.PalaceController.HasLostFragment));
		if(MonoSingleton<GameManager>.instance.PalaceController.HasLostBeetle || MonoSingleton<GameManager>.instance.PalaceController.HasLostFragment)
		{
			m_loss.UpdateKey(MonoSingleton<GameManager>.instance.PalaceController.HasLostBeetle ? "GAMEOVER_LOST_BEETLE" : "GAMEOVER_LOST_FRAGMENT");
			Utils.WaitAndMakeAction(1f, () => UI_Utils.FadeInGraphic(m_loss.GetComponent<Text>(), .75f, true, null));
		}

		m_keyLoss.gameObject.SetActive(MonoSingleton<GameManager>.instance.PalaceController.EnnemyStoleKey || MonoSingleton<GameManager>.instance.PalaceController.EnnemyStoleAmethyst);
		if(MonoSingleton<GameManager>.instance.PalaceController.EnnemyStoleKey || MonoSingleton<GameManager>.instance.PalaceController.EnnemyStoleAmethyst)
		{
			m_keyLoss.UpdateKey(MonoSingleton<GameManager>.instance.PalaceController.EnnemyStoleKey ? "GAMEOVER_LOST_KEY" : "GAMEOVER_LOST_AMETHYST");
			Utils.WaitAndMakeAction(1f, () => UI_Utils.FadeInGraphic(m_keyLoss.GetComponent<Text>(), .75f, true, null));
		}
	}

    public void StartShowingText()
	{
		// One stay time per text in order, 22 entries, so range.y - range.x must not exceed 22.
		stayTimes = new float[] { longTime, longTime, longTime, shortTime, mediumTime, longTime, mediumTime, shortTime, mediumTime, shortTime, longTime, shortTime, longTime, mediumTime, shortTime, mediumTime, mediumTime, longTime, longTime, shortTime, mediumTime, shortTime };
		Queue<FadeableText> allTexts = new Queue<FadeableText>();
		// range.y - range.x texts are queued, matching the keys counted from range.x.
		for (int i = 0; i < (int)range.y - (int)range.x; i++)
		{
			FadeableText text = new FadeableText();
			text.text = subText;
			text.parent = this;
			text.unlockCharles = (i + 1 == charlesAppearAt);
			allTexts.Enqueue(text);
		}
		StartCoroutine(ShowTextsCR(allTexts));		
	}

	private IEnumerator ShowTextsCR(Queue<FadeableText> allTexts)
	{
		yield return new WaitForSeconds(preDelay);
		// Keys run from range.x upward: with prefix P and range.x 3, texts read P3, P4 and so on,
		// or P3_ALT once CheckAlternate picks the variant.
		int counter = (int)range.x;
		while(allTexts.Count > 0)
		{
			activeText = allTexts.Dequeue();
			activeText.CheckAlternate();
			activeText.Show(LocalizationManager.GetLocalizedText(prefix + counter + activeText.suffix, true, false, new string[0]), stayTimes[counter - (int)range.x], fadeTime);
			// Show starts ShowCR, which sets busy before its first yield, so this wait already
			// sees the text as busy.
			while (activeText.busy)
			{
				yield return null;
			}
			counter++;
		}
		questAnims.OnClickRestart();
	}

	public void SetCharlesAvailable(bool b)
	{
		chavailable = b;
	}

	/// <summary>
	/// Sets off the unlock animation, disables the button so the unlock cannot repeat, and records
	/// the vizir as unlocked.
	/// </summary>
	public void OnClickCharles()
	{
		if (!chavailable)
			return;
		charles.SetTrigger("unlock");
		charles.gameObject.GetComponent<Button>().interactable = false;
		charlesText.SetActive(true);
		ItemSaveWrapper.UnlockVizir(charlesIndex);
	}

	public void OnClick()
	{
		// Stopping all coroutines on this component also stops the FadeableText ones, since they
		// run here too.
		StopAllCoroutines();
		questAnims.OnClickRestart();
	}

	public void ShowCharles()
	{
		chavatar.ShowBust = false;
		chavatar.ApplySkin(VizirManager.GetVizir(charlesIndex), null);
		chavatar.gameObject.GetComponent<UnlockableCharles>().FixLightOrder();
		charles.SetTrigger("show");
	}

	public void HideCharles()
	{
		charles.SetTrigger("hide");
	}

	public class FadeableText
	{
		public GameOverScreen parent;
		public string suffix = string.Empty;
		public Text text;
		public float timeToFade;
		public bool busy;
		public bool unlockCharles;

		private bool fading;

		/// <summary>
		/// If Charles is already unlocked or acquired, this text stops showing him and switches to
		/// its _ALT key.
		/// </summary>
		public void CheckAlternate()
		{
			if (unlockCharles)
			{
				if (ItemSaveWrapper.HasUnlockedItem(ItemSaveWrapper.eTypeItem.Vizir, (int)parent.charlesIndex) || ItemSaveWrapper.HasAcquiredItem(ItemSaveWrapper.eTypeItem.Vizir, (int)parent.charlesIndex))
				{
					unlockCharles = false;
					suffix = "_ALT";
				}
			}
		}

		public void Show(string str, float TimeToStay, float timeToFade)
		{
			text.text = str;
			this.timeToFade = timeToFade;
			parent.StartCoroutine(ShowCR(TimeToStay));
		}

		private IEnumerator ShowCR(float timeToStay)
		{
			// busy covers fade in, stay and fade out; fading is set by FadeCR before its first
			// yield, so each wait loop sees it.
			busy = true;
			FadeIn();
			while (fading)
			{
				yield return null;
			}
			yield return new WaitForSeconds(timeToStay);
			FadeOut();
			while (fading)
			{
				yield return null;
			}
			busy = false;
		}

		public void FadeIn()
		{
			if (unlockCharles)
			{
				parent.ShowCharles();
			}
			parent.StartCoroutine(FadeCR(true));
		}

		public void FadeOut()
		{
			if (unlockCharles)
			{
				parent.HideCharles();
			}
			parent.StartCoroutine(FadeCR(false));
		}

		private IEnumerator FadeCR(bool fadeIn)
		{
			fading = true;
			float counter = 0;

			//Set Alpha
			while (counter < timeToFade)
			{
				text.color = new Color(text.color.r, text.color.g, text.color.b, fadeIn ? counter / timeToFade : 1 - counter / timeToFade);
				counter += Time.deltaTime;
				yield return null;
			}
			// Sets the exact end alpha, since the loop stops one frame short; with timeToFade 0
			// the loop is skipped and this alone applies.
			text.color = new Color(text.color.r, text.color.g, text.color.b, fadeIn ? 1 : 0);
			fading = false;
		}
	}
}
