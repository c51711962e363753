/*
 * Wraps six of SoundManager's AudioSources in shared static instances, each with a fade time, a
 * target volume and a loop flag. They are built once, when the type's static fields first
 * initialize, by indexing SoundManager's audioSources array with EAudioSource values and reading
 * its volume settings at that moment.
 */
using UnityEngine;

[System.Serializable]
public class TypeAudioSource
{
    public AudioSource audioSource;
    public SuperCoroutine superCoroutine;
    public float fadeTime;
    public float volume;

    /// <summary>
    /// Writes loop straight onto the wrapped AudioSource, so the flag is kept on the component, not
    /// in this object.
    /// </summary>
    private TypeAudioSource(AudioSource audioSource, SuperCoroutine superCoroutine, float fadeTime, float volume, bool loop)
    {
        this.audioSource = audioSource;
        this.superCoroutine = superCoroutine;
        this.fadeTime = fadeTime;
        this.volume = volume;
        this.audioSource.loop = loop;
    }

    /// <summary>
    /// Each category volume is master times category volume, e.g. master 0.8 and sfx 0.5 give 0.4.
    /// </summary>
    private static float SfxVolume { get { return MonoSingleton<SoundManager>.instance.masterVolume * MonoSingleton<SoundManager>.instance.sfxVolume; } }
    private static float VoiceVolume { get { return MonoSingleton<SoundManager>.instance.masterVolume * MonoSingleton<SoundManager>.instance.voiceVolume; } }
    private static float MusicVolume { get { return MonoSingleton<SoundManager>.instance.masterVolume * MonoSingleton<SoundManager>.instance.musicVolume; } }

    public static TypeAudioSource SFX { get { return sfx; } }
    public static TypeAudioSource Voice { get { return voice; } }
    public static TypeAudioSource Music { get { return music; } }
    public static TypeAudioSource MFX { get { return mfx; } }
    public static TypeAudioSource SFXLoop { get { return sfxLoop; } }
    public static TypeAudioSource MFXLoop { get { return mfxLoop; } }

    /// <summary>
    /// Here equality means wrapping the same AudioSource, while Equals and GetHashCode below stay
    /// reference-based.
    /// </summary>
    public static bool operator ==(TypeAudioSource type1, TypeAudioSource type2) { return type1.audioSource == type2.audioSource; }
    public static bool operator !=(TypeAudioSource type1, TypeAudioSource type2) { return !(type1 == type2); }

    public override int GetHashCode() { return base.GetHashCode(); }
    public override bool Equals(object obj) { return base.Equals(obj); }

    /// <summary>
    /// The volume is copied as a float at initialization, so later SoundManager setting changes do
    /// not reach it unless the field is reassigned; MFX reuses the SFX volume.
    /// </summary>
    private static readonly TypeAudioSource sfx = new TypeAudioSource(MonoSingleton<SoundManager>.instance.audioSources[(int)EAudioSource.SFX], null, 0.15f, SfxVolume, false);
    private static readonly TypeAudioSource voice = new TypeAudioSource(MonoSingleton<SoundManager>.instance.audioSources[(int)EAudioSource.VOICE], null, 0.15f, VoiceVolume, false);
    private static readonly TypeAudioSource music = new TypeAudioSource(MonoSingleton<SoundManager>.instance.audioSources[(int)EAudioSource.MUSIC], null, 0.5f, MusicVolume, true);
    private static readonly TypeAudioSource mfx = new TypeAudioSource(MonoSingleton<SoundManager>.instance.audioSources[(int)EAudioSource.MFX], null, 0.15f, SfxVolume, false);
    /// <summary>
    /// Both loop sources use a fixed 0.5 volume, not scaled by the master or category settings.
    /// </summary>
    private static readonly TypeAudioSource sfxLoop = new TypeAudioSource(MonoSingleton<SoundManager>.instance.audioSources[(int)EAudioSource.SFX_LOOP], null, 0.15f, 0.5f, true);
    private static readonly TypeAudioSource mfxLoop = new TypeAudioSource(MonoSingleton<SoundManager>.instance.audioSources[(int)EAudioSource.MFX_LOOP], null, 0.15f, 0.5f, true);
}
