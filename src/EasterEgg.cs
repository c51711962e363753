/*
 * Serves as the base for a visual easter egg: Launch shows the object, OnAnimationStart plays its
 * sound and voice clips, and OnAnimationEnd hides it again.
 */
using UnityEngine;

public class EasterEgg : MonoBehaviour
{
	public EasterEggsManager.EasterEggType type;
	public AudioClip soundEffect;
	public AudioClip voiceEffect;

	public virtual void Launch() {
		gameObject.SetActive(true);
	}

	public void OnAnimationStart()
	{
		SoundManager.PlayClip(new SFXClip(soundEffect));
		SoundManager.PlayClip(new VoiceClip(voiceEffect));
	}

	public void OnAnimationEnd()
	{
		gameObject.SetActive(false);
	}
}
