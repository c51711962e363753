/*
 * Shows a speech bubble from the vizier avatar when a success is granted, and can also page
 * through plain localized messages. Show waits for any level-up panel to close, then either plays
 * the bubble or pushes the success onto Success_Manager's pending collection. UpdateSuccess later
 * pops that collection when nothing is showing. Each bubble step waits for OnClick, and Close
 * starts the closing animations. DisableMe hides the object and clears IsShowing.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using TMPro;

public class UI_SuccessGranted : MonoBehaviour
{
	bool clickedBubble = false;

	public bool IsShowing { get; private set; }
	public string totalToShow {get ;set ;}
	public string nameSuccess {get;set;}

	public Text bubbleTextSuccess;

	public VizirAvatarController vizir;
	public Animator vizirAnimator;

	public GameObject carryOnImg;

	void Start()
	{
		vizir.ApplySkin (VizirManager.Mummy);
	}

	// entry point for a success granted
	public void Show(Success success)
	{
		// Runs the coroutine on MenuManager because Unity cannot start coroutines on an inactive
		// GameObject, and this panel may be inactive here.
		MenuManager.instance.StartCoroutine (ShowCR (success));
	}

	IEnumerator ShowCR (Success success)
	{
		yield return new WaitForSeconds (0.05f);
		// Waits one frame at a time while the level-up panel is active, so the two popups do not
		// overlap.
		while (MenuManager.UIMainController.xpAnims.levelUp.activeInHierarchy)
			yield return null;
		
		if (IsShowing == false)
		{
			this.gameObject.SetActive (true);
			StartCoroutine (Show_Bubble_Success (success));
			SoundManager.PlayClip (SoundManager.Music_succes);

		}else if (Success_Manager.instance != null)
		{
			Success_Manager.instance.success_to_show_in_bubble.Push (success);
		}
	}

	IEnumerator Show_Bubble_Success (Success _success)
	{	
		IsShowing = true;
		nameSuccess = _success.key;
		totalToShow = null;

		// Keeps the highest of the first three thresholds reached. With a total of 12 and
		// thresholds 5, 10 and 20, totalToShow ends as "10"; if none is reached it stays null.
		for (int i = 0; i < 3; i++)
		{
			if (_success.iActual_total >= _success.value_palier [i])
			{
				Debug.Log(i + ", " +_success.iActual_total + ", " +_success.value_palier [i]);
				totalToShow = _success.value_palier [i].ToString ();
			}

		}

		if (_success.successEnum == eSuccess.DevisesUnlocked)
		{
			MenuManager.UIMainController.Waiting_To_Buy_Devise (false);
		}

		SoundManager.PlayClip (new VoiceClip (VizirManager.Mummy.voice.mediumClip));
		TextBubbleDisplay.WriteToBubble (bubbleTextSuccess, LocalizationManager.GetLocalizedText ("BUBBLE_SUCCESS"), carryOnImg);
		yield return new WaitUntil (HasClickedBubble);
		
		// Resets the flag so the next WaitUntil does not pass straight away on the old click.
		clickedBubble = false;

		SoundManager.PlayClip (new VoiceClip (VizirManager.Mummy.voice.mediumClip));
		TextBubbleDisplay.WriteToBubble (bubbleTextSuccess, LocalizationManager.GetLocalizedText ("BUBBLE_SUCCESS_HELP"), carryOnImg);
		yield return new WaitUntil (HasClickedBubble);

		clickedBubble = false;

		Close ();
	}

    public void UpdateSuccess()
    {
        if (Success_Manager.instance.success_to_show_in_bubble.Count > 0 && IsShowing == false)
        {
            this.gameObject.SetActive(true);
            StartCoroutine(Show_Bubble_Success(Success_Manager.instance.success_to_show_in_bubble.Pop()));
        }
    }

	bool HasClickedBubble()
	{
		return clickedBubble;
	}

	/// <summary>
	/// A click during the typing effect only skips the effect; a click after typing has finished
	/// moves the bubble on.
	/// </summary>
	public void OnClick()
	{
		if (TextBubbleDisplay.IsWritingText) {
			TextBubbleDisplay.SkipEffect ();
		} else {
			clickedBubble = true;
		}
	}

	void Close ()
	{
		vizir.StopSpeaking();
		SoundManager.StopSound (TypeAudioSource.Voice);
		vizirAnimator.SetTrigger ("Close");

		GetComponent<Animator> ().SetTrigger ("Close");

	}

	public void DisableMe()
	{
		this.gameObject.SetActive (false);
		IsShowing = false;
	}

	string[] plainMessage;
	int plainMessagePage;

	public void ShowPlainMessage(string[] message)
	{
		gameObject.SetActive(true);
		plainMessage = message;
		plainMessagePage = 0;
		StartCoroutine(ShowPlainMessagePage());
	}

	IEnumerator ShowPlainMessagePage() 
	{
		TextBubbleDisplay.WriteToBubble(bubbleTextSuccess, LocalizationManager.GetLocalizedText(plainMessage[plainMessagePage]), carryOnImg);
		SoundManager.PlayClip(new VoiceClip(VizirManager.Mummy.voice.mediumClip));

		// Waits for typing to finish before listening for the click that turns the page.
		while (TextBubbleDisplay.IsWritingText) 
		{
			yield return null;
		}
		yield return new WaitUntil(HasClickedBubble);
		clickedBubble = false;
		// Pre-increments the page. With two messages, page 0 leads to page 1, and then 2 < 2
		// fails, so the bubble closes.
		if (++plainMessagePage < plainMessage.Length) 
		{
			StartCoroutine(ShowPlainMessagePage());
		} else 
		{
			Close();
		}
	}

}
