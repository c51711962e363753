/*
 * Base for sound clips; each subclass plays its AudioClip on its own audio source.
 */
using UnityEngine;


public abstract class Clip
{
	public AudioClip audioClip;
	public abstract void Play();
	protected Clip(AudioClip audioClip)
	{
		this.audioClip = audioClip;
	}
	public virtual void PlayAfterFirst(float firstDuration, Clip clipAfter, float durationAfter, float durationBetween)
	{
		// The follow-up waits for this clip's full length plus the gap.
		float delay = audioClip.length + durationBetween;
		Play();
		SoundManager.PlayClip(clipAfter, delay);
	}
}
