/*
 * Switches the looping music track: the current one fades out over one second, then this clip
 * starts from the beginning.
 */
using UnityEngine;
[System.Serializable]
public class MusicClip : Clip
{
	private SuperCoroutine superCoroutineFade;
	public string name;
	public static string nameCurrent;
	public MusicClip(AudioClip audioClip) : base(audioClip)
	{ }
	public override void Play()
	{
		// nameCurrent is shared by all instances; a track with the playing name is not restarted,
		// except Combat2, which always restarts.
		if (SoundManager.IsPlaying(TypeAudioSource.Music) && nameCurrent != null && nameCurrent == name)
		{
			if (!(nameCurrent == "Combat2" && name == "Combat2"))
				return;
		}
		nameCurrent = name;
		this.superCoroutineFade = SoundManager.StopSoundWithFade(TypeAudioSource.Music, 1);
		this.superCoroutineFade.ToDoWhenFinished(() => { WaitEnd(); }).Start(MonoSingleton<SoundManager>.instance);
	}

	private void WaitEnd()
	{
		TypeAudioSource.Music.audioSource.timeSamples = 0;

		// Music off still starts the track, at volume 0.
		TypeAudioSource.Music.audioSource.volume = SoundManager.useMusic ? TypeAudioSource.Music.volume : 0;
		TypeAudioSource.Music.audioSource.clip = this.audioClip;
		TypeAudioSource.Music.audioSource.loop = true;
		TypeAudioSource.Music.audioSource.Play();
	}
}
