/*
 * Plays sound effects: SFXClip fires one-shots on the SFX source, SFXLoopClip replaces the single
 * looping clip on the SFXLoop source. Both record their name in a static shared by all instances
 * of that class.
 */
using UnityEngine;
[System.Serializable]
public class SFXClip : Clip
{
	public string name;
	public static string currentName;
	public SFXClip(AudioClip audioClip) : base(audioClip)
	{ }
	public override void Play()
	{
		currentName = name;
		TypeAudioSource.SFX.audioSource.timeSamples = 0;
		TypeAudioSource.SFX.audioSource.loop = false;
		// The volume is set on the shared source, so it also applies to one-shots still sounding
		// there.
		TypeAudioSource.SFX.audioSource.volume = SoundManager.useSounds ? TypeAudioSource.SFX.volume : 0;
		TypeAudioSource.SFX.audioSource.PlayOneShot(this.audioClip);
	}
}
[System.Serializable]
public class SFXLoopClip : Clip
{
	public string name;
	public static string currentName;
	public SFXLoopClip(AudioClip audioClip) : base(audioClip)
	{ }
	/// <summary>
	/// Replaces the clip on the looping source and sets it looping again, as StopSound clears it.
	/// </summary>
	public override void Play()
	{
		currentName = name;
		TypeAudioSource.SFXLoop.audioSource.timeSamples = 0;
		// Sounds off keeps the loop running at volume 0.
		TypeAudioSource.SFXLoop.audioSource.volume = SoundManager.useSounds ? TypeAudioSource.SFXLoop.volume : 0;
		TypeAudioSource.SFXLoop.audioSource.clip = this.audioClip;
		TypeAudioSource.SFXLoop.audioSource.loop = true;
		TypeAudioSource.SFXLoop.audioSource.Play();
	}
}
