/*
 * Plays a voice line on the voice source, cutting off the current one; with voices off it still
 * plays, at volume 0.
 */
using UnityEngine;
[System.Serializable]
public class VoiceClip : Clip
{
	public VoiceClip(AudioClip audioClip) : base(audioClip)
	{ }
	public override void Play()
	{
		SoundManager.StopSound(TypeAudioSource.Voice);
		TypeAudioSource.Voice.audioSource.volume = SoundManager.useVoices ? TypeAudioSource.Voice.volume : 0;
		TypeAudioSource.Voice.audioSource.clip = this.audioClip;
		TypeAudioSource.Voice.audioSource.loop = false;
		TypeAudioSource.Voice.audioSource.Play();
	}

	public override void PlayAfterFirst(float firstDuration, Clip clipAfter, float durationAfter, float durationBetween)
	{
		// The gap follows the given duration, not the clip: 2 s and 0.5 s start the next clip
		// after 2.5 s.
		float delay = firstDuration + durationBetween;
		Play();
		SoundManager.PlayClip(clipAfter, delay);
	}
}
