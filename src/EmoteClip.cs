/*
 * Plays an emote from its start on the shared voice source without looping, cutting off any
 * current voice; when voices are off nothing plays at all.
 */
using UnityEngine;
[System.Serializable]
public class EmoteClip : Clip
{
	public EmoteClip(AudioClip audioClip) : base(audioClip)
	{ }
	public override void Play()
	{
		if (!SoundManager.useVoices)
			return;
		SoundManager.StopSound(TypeAudioSource.Voice);
		TypeAudioSource.Voice.audioSource.timeSamples = 0;
		TypeAudioSource.Voice.audioSource.volume = TypeAudioSource.Voice.volume;
		TypeAudioSource.Voice.audioSource.clip = this.audioClip;
		TypeAudioSource.Voice.audioSource.loop = false;
		TypeAudioSource.Voice.audioSource.Play();
	}
}
