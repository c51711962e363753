/*
 * Plays one of four epilogue sequences at the end of an adventure, chosen from save data, and
 * drives its timed text and closing audio. Start activates the chosen epilogue object and caches
 * its Animator. EpilogueText calls back into ShowText, StopText and PlayEndSound, and StopText
 * advances the animator with a "next" trigger. The music and ambient sources each fade in, then
 * fade out after a wait scheduled through Utils. Subscribers to the static ActionOnEnd are run
 * when EpilogueEnded is called.
 */
using System;
using System.Collections;
using Global = Mellarel.Global;
using UnityEngine;

public class EpilogueManager : MonoBehaviour
{
	[SerializeField] GameObject scoryEscapesEpilogue;
	[SerializeField] GameObject scoryDoesNotEscapeEpilogue;
	[SerializeField] GameObject seleniteWasChosenEpilogue;
	[SerializeField] GameObject darjanWasChosenEpilogue;
	/// <summary>
	/// Static, so it is shared by every instance and survives scene changes until reassigned.
	/// </summary>
	public static Action ActionOnEnd;

	public EpilogueText epilogueText;
	Animator animatorEpilogue;
	public AudioSource endBGMSource, endBGSSource;
	public AudioClip endBGS;
	[Range(0, 1)]
	public float endBGSMaxVolume;
	public AudioClip endBGM;
	[Range(0, 1)]
	public float endBGMMaxVolume;
	public Vector2 endBGMBounds;
	public float endBGMPitch;
	public float endBGSDuration;
	public Vector2 endBGMFadeTimes, endBGSFadeTimes;
	public GameObject firstFrameMarker;
	public bool showFirstFrame;
	void Start()
	{
		// When this returns null, animatorEpilogue stays unset until StopText resolves it.
		GameObject instance = GetEpilogueToPlay();
		if (instance != null) {
			instance.SetActive (true);
			animatorEpilogue = instance.GetComponent<Animator> ();
		}
	}
	GameObject GetEpilogueToPlay()
	{
		// Without a save there is no ending to read, so nothing is activated.
		if (!SaveManager.instanceExists)
		{
			return null;
		}
		GameManager.ForceSoloMode = false;
		if (!GameManager.BinaryMode)
		{
			// In non-binary mode only endGameSimple matters; in binary mode only endGameBinary
			// does.
			return SaveManager.AdventureSaveInfo.endGameSimple ? scoryEscapesEpilogue : scoryDoesNotEscapeEpilogue;
		}
		return SaveManager.AdventureSaveInfo.endGameBinary ? seleniteWasChosenEpilogue : darjanWasChosenEpilogue;
	}
	public static void EpilogueEnded()
	{
		Debug.Log("Epilogue ended");
		if (ActionOnEnd != null)
			ActionOnEnd();
	}
	private void Update()
	{
		if (!GameManager.instanceExists)
		{
			// Without a GameManager, this object pumps the global event queue itself.
			Global.Events.Update();
		}
	}
	public void ShowFirstFrame()
	{
		if (showFirstFrame)
			firstFrameMarker.SetActive(true);
	}
	public void ShowText(string str, int timeVar)
	{
		epilogueText.gameObject.SetActive (true);
		epilogueText.ShowText (str, timeVar);
	}
	public void StopText()
	{
		epilogueText.gameObject.SetActive (false);
		FixAnimatorForTesting ();
		animatorEpilogue.SetTrigger ("next");
	}
	/// <summary>
	/// Looks at whichever epilogue is active in the hierarchy, not only the one Start chose. If
	/// several are active, the last match in this order wins.
	/// </summary>
	void FixAnimatorForTesting()
	{
		if (scoryEscapesEpilogue.activeInHierarchy)
			animatorEpilogue = scoryEscapesEpilogue.GetComponent<Animator> ();
		if (scoryDoesNotEscapeEpilogue.activeInHierarchy)
			animatorEpilogue = scoryDoesNotEscapeEpilogue.GetComponent<Animator> ();
		if (seleniteWasChosenEpilogue.activeInHierarchy)
			animatorEpilogue = seleniteWasChosenEpilogue.GetComponent<Animator> ();
		if (darjanWasChosenEpilogue.activeInHierarchy)
			animatorEpilogue = darjanWasChosenEpilogue.GetComponent<Animator> ();
	}
	public void PlayEndSound()
	{
		endBGMSource.clip = endBGM;
		endBGMSource.pitch = endBGMPitch;
		// The start offset in seconds becomes a sample index, e.g. 44100 Hz times 2.5 s gives
		// 110250.
		endBGMSource.timeSamples = (int)(endBGM.frequency * endBGMBounds.x);
		float maxVolumeBGM, maxVolumeBGS;
		// With music disabled in settings, both music and ambience are muted. FadeSource then
		// stops them.
		if ((SaveManager.instanceExists && SaveManager.SettingsSaveInfo.useMusics) || !SaveManager.instanceExists)
		{
			maxVolumeBGM = endBGMMaxVolume;
			maxVolumeBGS = endBGSMaxVolume;
		}
		else
			maxVolumeBGM = maxVolumeBGS = 0;
		endBGMSource.volume = maxVolumeBGM;
		endBGSSource.volume = maxVolumeBGS;
		endBGMSource.Play();
		FadeSource(endBGMSource, endBGMFadeTimes.x, true, maxVolumeBGM);
		// At pitch 1 with bounds (2, 30) and a 4 s fade-out, the wait is 24 s. The fade then ends
		// when the clip reaches 30 s.
		Utils.WaitAndMakeAction(endBGMBounds.y - (endBGMBounds.x + endBGMFadeTimes.y), () =>
		{
			FadeSource(endBGMSource, endBGMFadeTimes.y, false, maxVolumeBGM);
		});
		endBGSSource.clip = endBGS;
		endBGSSource.Play();
		FadeSource(endBGSSource, endBGSFadeTimes.x, true, maxVolumeBGS);
		Utils.WaitAndMakeAction(endBGSDuration - endBGSFadeTimes.y, () =>
		{
			FadeSource(endBGSSource, endBGSFadeTimes.y, false, maxVolumeBGS);
		});
	}
	private void FadeSource(AudioSource source, float fadeTime, bool fadeIn, float maxVolume)
	{
		if (!source)
		{
			return;
		}
		if(maxVolume==0)
		{
			source.Stop();
			return;
		}
		StartCoroutine(FadeSourceCR(source, fadeTime, fadeIn, maxVolume));
	}

	private IEnumerator FadeSourceCR(AudioSource source, float fadeTime, bool fadeIn, float maxVolume)
	{
		source.volume = fadeIn ? 0f : maxVolume;
		float counter = 0f;
		// A fadeTime of zero or less skips the loop and jumps straight to the final volume.
		while (counter < fadeTime)
		{
			float lerp = fadeIn ?  (counter / fadeTime) : 1 - (counter / fadeTime);
			source.volume = lerp * maxVolume;
			counter += Time.deltaTime;
			yield return null;
		}
		source.volume = fadeIn ? maxVolume : 0f;
		// Only a finished fade-out stops playback.
		if (source.volume == 0)
			source.Stop();
	}

}
