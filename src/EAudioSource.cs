/// <summary>
/// Index of each channel in SoundManager.audioSources.
/// </summary>
public enum EAudioSource
{
    SFX,
    VOICE,
    MUSIC,
    MFX,
    SFX_LOOP,
    MFX_LOOP
}
