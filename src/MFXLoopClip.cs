/*
 * Plays a looping clip on the shared MFXLoop audio source from its first sample, muted when sounds
 * are disabled, and records the clip's name.
 */
using UnityEngine;

[System.Serializable]
public class MFXLoopClip : Clip
{
  public string name;
  public static string currentName;

  public MFXLoopClip(AudioClip audioClip) : base(audioClip)
  {
  }

  public override void Play()
  {
    // Static, so it holds the name of whichever loop clip played last, across all instances.
    currentName = name;

    TypeAudioSource.MFXLoop.audioSource.timeSamples = 0;
    TypeAudioSource.MFXLoop.audioSource.volume =
      SoundManager.useSounds ? TypeAudioSource.MFXLoop.volume : 0;

    TypeAudioSource.MFXLoop.audioSource.clip = audioClip;
    TypeAudioSource.MFXLoop.audioSource.loop = true;
    TypeAudioSource.MFXLoop.audioSource.Play();
  }
}
