/*
 * Plays a music effect over the music: music that is playing fades to silence first, the clip
 * plays once on the MFX source, and when it ends the music fades back to its set volume.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MFXClip : Clip
{
	public MFXClip(AudioClip audioClip) : base(audioClip)
	{ }

	public override void Play()
	{
		SuperCoroutine superCoroutine = null;

		if (SoundManager.IsPlaying(TypeAudioSource.Music))
			superCoroutine = SoundManager.FadeAudioSource(TypeAudioSource.Music, 0, TypeAudioSource.Music.fadeTime);

		if (superCoroutine != null)
			superCoroutine.ToDoWhenFinished(() => { WaitEndFirstFade(); }).Start(MonoSingleton<SoundManager>.instance);
		else
			WaitEndFirstFade();
	}

	private void WaitEndFirstFade()
	{
		TypeAudioSource.MFX.audioSource.timeSamples = 0;
		// With music turned off the clip still plays, at volume 0.
		TypeAudioSource.MFX.audioSource.volume = SoundManager.useMusic ? TypeAudioSource.MFX.volume : 0;
		TypeAudioSource.MFX.audioSource.PlayOneShot(this.audioClip);
		TypeAudioSource.MFX.audioSource.loop = false;
		new SuperCoroutine(WaitEnd()).Start(MonoSingleton<SoundManager>.instance);
	}

	private IEnumerator WaitEnd()
	{
		// Polls each frame until the MFX source stops before restoring the music.
		while (SoundManager.IsPlaying(TypeAudioSource.MFX))
			yield return null;
		SoundManager.FadeAudioSource(TypeAudioSource.Music, TypeAudioSource.Music.volume, TypeAudioSource.Music.fadeTime); ;
		yield return null;
	}
}
