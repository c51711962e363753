/*
 * Holds every sound effect, jingle and music clip assigned in the Unity inspector on this
 * singleton, and exposes each one through a static accessor that reads it from the shared
 * instance. Awake uses reflection to index the MusicClip-valued fields by clip name, and
 * PlayMusicClip looks names up in that index, so it only works once Awake has run. PlayClip defers
 * playback to the clip's own Play through a delayed SuperCoroutine. Fading, stopping and volume
 * control act on TypeAudioSource objects, which carry the AudioSource, a stored volume, a default
 * fadeTime and the running fade coroutine. The static use flags decide whether fades and volume
 * changes are applied.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// To be attached on the SoundManager prefab, and declare SFXs.
/// </summary>
public class SoundManager : MonoSingleton<SoundManager>
{
    [SerializeField] public List<AudioSource> audioSources;

    // --- Menu
    [SerializeField] SFXClip menu_buttonPressed;
    [SerializeField] SFXClip menu_buttonReleased;
    [SerializeField] SFXClip menu_startGesture;
    [SerializeField] SFXClip menu_wooshReleased;
    [SerializeField] SFXClip menu_buttonHeld;
    [SerializeField] SFXClip menu_buttonHeldLong;
    [SerializeField] SFXClip menu_optionButtonPressed;
    [SerializeField] SFXClip menu_transition;
    [SerializeField] SFXClip menu_screenTap;
    [SerializeField] SFXClip menu_changeVizirSkin;
    [SerializeField] SFXClip menu_destroyPalace;
    [SerializeField] SFXClip menu_ratePalace;
    [SerializeField] SFXClip menu_unlockNextLevel;
    [SerializeField] SFXClip menu_levelUp;
    [SerializeField] SFXClip menu_loadingButton;
    [SerializeField] SFXClip menu_crushedBeetle;
    [SerializeField] SFXClip menu_crushedBeetleSuper;
    [SerializeField] SFXClip menu_upXP;
    [SerializeField] SFXClip menu_questUnlocked;
    [SerializeField] SFXClip menu_xpGained;
    [SerializeField] SFXClip menu_amethystGained;
    [SerializeField] SFXClip menu_destroyChest;
    [SerializeField] SFXClip menu_destroyChestEmpty;
    [SerializeField] SFXClip menu_destroyChestSuper;
    [SerializeField] SFXClip menu_sliderChoice;
    [SerializeField] SFXClip menu_typePalais;
    [SerializeField] SFXClip menu_helpBubbleClic;
    [SerializeField] SFXClip option_toggleOn;
    [SerializeField] SFXClip option_toggleOff;
    [SerializeField] SFXClip vizir_equipItem;
    [SerializeField] SFXClip vizir_unequipItem;
    [SerializeField] SFXClip necrolobby_join;
    [SerializeField] SFXClip necrolobby_leave;
    [SerializeField] SFXClip necrolobby_post;
    [SerializeField] SFXClip necrolobby_ready;

    // --- Match
    [SerializeField] SFXLoopClip match_countDownTenS;
    [SerializeField] SFXClip match_impossibleMvtAtt;
    [SerializeField] SFXClip match_switchMvtAtt;
    [SerializeField] SFXClip match_flashMove;
    [SerializeField] SFXClip match_endTurn;
    [SerializeField] SFXClip match_attack;
    [SerializeField] SFXClip match_death;
    [SerializeField] SFXClip match_suddenDeath;
    [SerializeField] SFXClip match_chestAppear;
    [SerializeField] SFXClip match_rewardChests;

    // --- Orb impacts
    [SerializeField] SFXClip orbImpact_fire;
    [SerializeField] SFXClip orbImpact_rock;
    [SerializeField] SFXClip orbImpact_poison;
    [SerializeField] SFXClip orbImpact_ice;
    [SerializeField] SFXClip orbImpact_water;
    [SerializeField] SFXClip orbImpact_thunder;
    [SerializeField] SFXClip orbImpact_darkness;
    [SerializeField] SFXClip orbImpact_spirit;
    [SerializeField] SFXClip orbImpact_love;
    [SerializeField] SFXClip orbImpact_storm;
    [SerializeField] SFXClip orbImpact_rainbow;
    [SerializeField] SFXClip orbImpact_cosmic;

    // --- Adventure
    [SerializeField] SFXClip adventure_key;
    [SerializeField] SFXClip adventure_stair;
    [SerializeField] SFXClip adventure_impactWall;
    [SerializeField] SFXClip adventure_switch;
    [SerializeField] SFXClip adventure_door;
    [SerializeField] SFXClip adventure_sapphire;
    [SerializeField] SFXClip adventure_beetle;
    [SerializeField] SFXClip adventure_helpBubble;
    [SerializeField] SFXClip adventure_collapse;
    [SerializeField] SFXClip adventure_glitchPop;
    [SerializeField] SFXLoopClip adventure_glitchLoop;

    // --- Tournament & secrets
    [SerializeField] SFXClip match_tournamentOpen;
    [SerializeField] SFXLoopClip match_tournamentLoop;
    [SerializeField] SFXClip match_opponentFound;
    [SerializeField] SFXClip secret_imageDisplay;

    // --- MFX
    [SerializeField] MFXClip music_defaite;
    [SerializeField] MFXClip music_levelUp;
    [SerializeField] MFXClip music_preparation;
    [SerializeField] MFXClip music_salleSuivante;
    [SerializeField] MFXClip music_succes;
    [SerializeField] MFXClip music_victoire;
    [SerializeField] MFXClip music_startQuest;
    [SerializeField] MFXClip music_unlocking;
    [SerializeField] MFXLoopClip match_debris;

    // --- Music
    [SerializeField] MusicClip music_construction;
    [SerializeField] MusicClip music_menuPrincipal;
    [SerializeField] MusicClip music_boutique;
    [SerializeField] MusicClip music_ambiance;
    [SerializeField] MusicClip music_aventure;
    [SerializeField] MusicClip music_combat1;
    [SerializeField] MusicClip music_combat2;
    [SerializeField] MusicClip music_mystere;
    [SerializeField] MusicClip music_normal;
    [SerializeField] MusicClip music_dark;
    [SerializeField] MusicClip music_amusing;
    [SerializeField] MusicClip music_critical;

    // --- Easter eggs
    [SerializeField] SFXClip easter_bobobio;
    [SerializeField] SFXClip easter_illuminati;
    [SerializeField] SFXClip easter_pentacle;
    [SerializeField] SFXClip easter_poisson;
    [SerializeField] SFXClip easter_beetles;
    [SerializeField] SFXClip easter_bubble;
    [SerializeField] SFXClip easter_barrelRoll;
    [SerializeField] SFXClip easter_vintage;

    /// <summary>
    /// Keyed by each clip object's name rather than by its field name, and filled by
    /// BuildClipDictionnary during Awake; it stays null before then, so PlayMusicClip called
    /// earlier fails on the lookup.
    /// </summary>
    Dictionary<string, MusicClip> sortedClips;

    /// <summary>
    /// The 0 to 1 range is only an inspector slider; code that writes these fields is not clamped.
    /// PlayMusicClip multiplies the music volume by this value.
    /// </summary>
    [Range(0, 1)] [Tooltip("should be 1")] public float masterVolume = 1;
    [Range(0, 1)] [Tooltip("should be 0.8")] public float sfxVolume = 0.8f;
    [Range(0, 1)] [Tooltip("should be 0.7")] public float voiceVolume = 0.7f;
    /// <summary>
    /// Combined in PlayMusicClip as musicVolume * masterVolume, e.g. 0.7 * 1 = 0.7 for the Music
    /// source's stored volume.
    /// </summary>
    [Range(0, 1)] [Tooltip("should be 0.7")] public float musicVolume = 0.7f;

    /// <summary> Sets if sounds are played at all. </summary>
    public static bool useSounds = true;

    /// <summary> Sets if music is played at all. </summary>
    public static bool useMusic = true;

    /// <summary> Sets if voicelines are played at all. </summary>
    public static bool useVoices = true;

    // ---
    // ACCESSORS
    // ---

    public static SFXClip Menu_buttonPressed => instance.menu_buttonPressed;
    public static SFXClip Menu_buttonReleased => instance.menu_buttonReleased;
    public static SFXClip Menu_startGesture => instance.menu_startGesture;
    public static SFXClip Menu_wooshReleased => instance.menu_wooshReleased;
    public static SFXClip Menu_buttonHeld => instance.menu_buttonHeld;
    public static SFXClip Menu_buttonHeldLong => instance.menu_buttonHeldLong;
    public static SFXClip Menu_optionButtonPressed => instance.menu_optionButtonPressed;
    public static SFXClip Menu_transition => instance.menu_transition;
    public static SFXClip Menu_screenTap => instance.menu_screenTap;
    public static SFXClip Menu_changeVizirSkin => instance.menu_changeVizirSkin;
    public static SFXClip Menu_destroyPalace => instance.menu_destroyPalace;
    public static SFXClip Menu_ratePalace => instance.menu_ratePalace;
    public static SFXClip Menu_unlockNextLevel => instance.menu_unlockNextLevel;
    public static SFXClip Menu_levelUp => instance.menu_levelUp;
    public static SFXClip Menu_loadingButton => instance.menu_loadingButton;
    public static SFXClip Menu_crushedBeetle => instance.menu_crushedBeetle;
    public static SFXClip Menu_crushedBeetleSuper => instance.menu_crushedBeetleSuper;
    public static SFXClip Menu_upXP => instance.menu_upXP;
    public static SFXClip Menu_questUnlocked => instance.menu_questUnlocked;
    public static SFXClip Menu_xpGained => instance.menu_xpGained;
    public static SFXClip Menu_amethystGained => instance.menu_amethystGained;
    public static SFXClip Menu_destroyChest => instance.menu_destroyChest;
    public static SFXClip Menu_destroyChestEmpty => instance.menu_destroyChestEmpty;
    public static SFXClip Menu_destroyChestSuper => instance.menu_destroyChestSuper;
    public static SFXClip Menu_sliderChoice => instance.menu_sliderChoice;
    public static SFXClip Menu_typePalais => instance.menu_typePalais;
    public static SFXClip Menu_helpBubbleClic => instance.menu_helpBubbleClic;
    public static SFXClip Option_toggleOn => instance.option_toggleOn;
    public static SFXClip Option_toggleOff => instance.option_toggleOff;
    public static SFXClip Vizir_equipItem => instance.vizir_equipItem;
    public static SFXClip Vizir_unequipItem => instance.vizir_unequipItem;
    public static SFXClip Necrolobby_join => instance.necrolobby_join;
    public static SFXClip Necrolobby_leave => instance.necrolobby_leave;
    public static SFXClip Necrolobby_post => instance.necrolobby_post;
    public static SFXClip Necrolobby_ready => instance.necrolobby_ready;

    public static SFXLoopClip Match_countDownTenS => instance.match_countDownTenS;
    public static SFXClip Match_impossibleMvtAtt => instance.match_impossibleMvtAtt;
    public static SFXClip Match_switchMvtAtt => instance.match_switchMvtAtt;
    public static SFXClip Match_flashMove => instance.match_flashMove;
    public static SFXClip Match_endTurn => instance.match_endTurn;
    public static SFXClip Match_attack => instance.match_attack;
    public static SFXClip Match_death => instance.match_death;
    public static SFXClip Match_suddenDeath => instance.match_suddenDeath;
    public static SFXClip Match_chestAppear => instance.match_chestAppear;
    public static SFXClip Match_rewardChests => instance.match_rewardChests;

    public static SFXClip OrbImpact_fire => instance.orbImpact_fire;
    public static SFXClip OrbImpact_rock => instance.orbImpact_rock;
    public static SFXClip OrbImpact_poison => instance.orbImpact_poison;
    public static SFXClip OrbImpact_ice => instance.orbImpact_ice;
    public static SFXClip OrbImpact_water => instance.orbImpact_water;
    public static SFXClip OrbImpact_thunder => instance.orbImpact_thunder;
    public static SFXClip OrbImpact_darkness => instance.orbImpact_darkness;
    public static SFXClip OrbImpact_spirit => instance.orbImpact_spirit;
    public static SFXClip OrbImpact_love => instance.orbImpact_love;
    public static SFXClip OrbImpact_storm => instance.orbImpact_storm;
    public static SFXClip OrbImpact_rainbow => instance.orbImpact_rainbow;
    public static SFXClip OrbImpact_cosmic => instance.orbImpact_cosmic;

    public static SFXClip Adventure_key => instance.adventure_key;
    public static SFXClip Adventure_stair => instance.adventure_stair;
    public static SFXClip Adventure_impactWall => instance.adventure_impactWall;
    public static SFXClip Adventure_switch => instance.adventure_switch;
    public static SFXClip Adventure_door => instance.adventure_door;
    public static SFXClip Adventure_sapphire => instance.adventure_sapphire;
    public static SFXClip Adventure_beetle => instance.adventure_beetle;
    public static SFXClip Adventure_helpBubble => instance.adventure_helpBubble;
    public static SFXClip Adventure_collapse => instance.adventure_collapse;
    public static SFXClip Adventure_glitchPop => instance.adventure_glitchPop;
    public static SFXLoopClip Adventure_glitchLoop => instance.adventure_glitchLoop;

    public static SFXClip Match_tournamentOpen => instance.match_tournamentOpen;
    public static SFXLoopClip Match_tournamentLoop => instance.match_tournamentLoop;
    public static SFXClip Match_opponentFound => instance.match_opponentFound;
    public static SFXClip Secret_imageDisplay => instance.secret_imageDisplay;

    public static MFXClip Music_defaite => instance.music_defaite;
    public static MFXClip Music_levelUp => instance.music_levelUp;
    public static MFXClip Music_preparation => instance.music_preparation;
    public static MFXClip Music_salleSuivante => instance.music_salleSuivante;
    public static MFXClip Music_succes => instance.music_succes;
    public static MFXClip Music_victoire => instance.music_victoire;
    public static MFXClip Music_startQuest => instance.music_startQuest;
    public static MFXClip Music_Unlocking => instance.music_unlocking;
    public static MFXLoopClip Match_debris => instance.match_debris;

    public static MusicClip Music_construction => instance.music_construction;
    public static MusicClip Music_menuPrincipal => instance.music_menuPrincipal;
    public static MusicClip Music_boutique => instance.music_boutique;
    public static MusicClip Music_ambiance => instance.music_ambiance;
    public static MusicClip Music_aventure => instance.music_aventure;
    public static MusicClip Music_combat1 => instance.music_combat1;
    public static MusicClip Music_combat2 => instance.music_combat2;
    public static MusicClip Music_mystere => instance.music_mystere;
    public static MusicClip Music_normal => instance.music_normal;
    public static MusicClip Music_dark => instance.music_dark;
    public static MusicClip Music_amusing => instance.music_amusing;
    public static MusicClip Music_critical => instance.music_critical;

    public static SFXClip Easter_bobobio => instance.easter_bobobio;
    public static SFXClip Easter_illuminati => instance.easter_illuminati;
    public static SFXClip Easter_pentacle => instance.easter_pentacle;
    public static SFXClip Easter_poisson => instance.easter_poisson;
    public static SFXClip Easter_beetles => instance.easter_beetles;
    public static SFXClip Easter_bubble => instance.easter_bubble;
    public static SFXClip Easter_barrelRoll => instance.easter_barrelRoll;
    public static SFXClip Easter_vintage => instance.easter_vintage;

    // ---

    /// <summary>
    /// Create a dictionnary per clip types.
    /// </summary>
    protected override void Awake()
	{
        // Must come before the dictionary build, because BuildClipDictionnary reads the static
        // instance rather than this.
        base.Awake();

        // Only MusicClip-valued fields are indexed; SFX fields are played directly through their
        // accessors and never looked up by name.
        BuildClipDictionnary<MusicClip>();
	}

	/// <summary>
	/// Create a dictionnary for clips of the given type.
	/// </summary>
	void BuildClipDictionnary<T>() where T : MusicClip
	{
		// Recreated on every call, so a rebuild drops any previous entries instead of adding to
		// them.
		sortedClips = new Dictionary<string, MusicClip>();
		// Only non-public instance fields are scanned, which covers the serialized clip fields;
		// public fields such as audioSources and the volume settings are not included.
		foreach (var fi in instance.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
		{
			object fieldValue = fi.GetValue(instance);

			// A runtime type test, so an unassigned (null) field fails it and is skipped, and a
			// field holding a subclass of T passes it.
			if (fieldValue is T)
			{
				MusicClip clip = (MusicClip)fi.GetValue(instance);

				// Add throws on a duplicate key, so two fields whose clips share the same name
				// stop Awake at this point.
				sortedClips.Add(clip.name, clip);
			}
		}
	}

	/// <summary>
	/// Fades the audioSource to the given volume.
	/// </summary>
	public static SuperCoroutine FadeAudioSource(TypeAudioSource typeAudioSource, float volume = -1, float time = -1)
    {
        // Music and MFX fades are controlled by useMusic; when it is off, nothing is started and
        // callers get null, so they must handle a null result.
        if (typeAudioSource == TypeAudioSource.Music || typeAudioSource == TypeAudioSource.MFX)
        {
            if (useMusic == false)
                return null;
        }

        // SFX and Voice
        if (typeAudioSource == TypeAudioSource.SFX || typeAudioSource == TypeAudioSource.Voice)
        {
            // SFX and Voice are both controlled by useSounds here, not by useVoices. Any other
            // source type falls through to the fade unconditionally.
            if (useSounds == false)
                return null;
        }

        // A volume of -1 or less (the default) becomes 0, so omitting it fades to silence; a time
        // of 0 or less falls back to the source's fadeTime. The coroutine is stored on the source
        // so that StopSound can cancel it later.
        typeAudioSource.superCoroutine = new SuperCoroutine(ieFadeAudioSource(typeAudioSource.audioSource, volume <= -1 ? 0 : volume, time <= 0 ? typeAudioSource.fadeTime : time), 0).Start(instance);
        return typeAudioSource.superCoroutine;
    }

    /// <summary>
    /// Fades the audioSource to the given volume.
    /// </summary>
    static IEnumerator ieFadeAudioSource(AudioSource audioSource, float volume, float time)
    {
        // Elapsed seconds since the fade started, compared against time to end the loop.
        float fadeOutCounter = 0;

        // Captured once at the start, so the fade interpolates linearly from the volume heard when
        // it began, not from the value of the previous frame.
        float baseVolume = audioSource.volume;

        while (fadeOutCounter < time)
        {
            fadeOutCounter += Time.deltaTime;

            // For example, with a start of 0.7, a target of 0 and a time of 1 s, the volume after
            // 0.25 s is 0.7 + 0.25 * (0 - 0.7) = 0.525.
            audioSource.volume = baseVolume + (fadeOutCounter / time) * (volume - baseVolume);
            yield return null;
        }

        // Snaps to the exact target, because the last frame's ratio can pass 1 and the loop exits
        // without a final matching step. When time is 0, the loop never runs and this sets the
        // volume at once.
        audioSource.volume = volume;
    }



    /// <summary>Plays a SFXClip or a MusicClip if it exists (delais = delay in seconds).</summary>
    public static void PlayClip(Clip clip, float delais = 0)
	{
		// A missing clip or a clip without an AudioClip is ignored silently, with no error or log.
		if (clip == null || clip.audioClip == null)
			return;

		// Use a Coroutine to delay the call
		new SuperCoroutine(() =>
		{
			// Runs only after delais seconds, so a StopSound issued in between does not stop this
			// pending play.
			clip.Play();
		}, delais).Start(instance);
	}

	/// <summary>Look the dictionnary for a corresponding MusicClip and tries to play it (delais = delay in seconds).</summary>
    public static void PlayMusicClip(string name, float delais = 0)
    {
        // Matches the clip object's name as indexed in Awake, not the accessor or field name.
        if (instance.sortedClips.TryGetValue(name, out MusicClip clip))
		{
            // From the original soundManager (used when quitting a level)
            if (name == "Ambiance")
                TypeAudioSource.Music.volume = instance.masterVolume;
            else
            {
                // The product is written to the Music source's stored volume, which SetUseMusic
                // reads back, and it is set before PlayClip, even when playback is delayed.
                TypeAudioSource.Music.volume = instance.musicVolume * instance.masterVolume;
            }

			// From here the normal PlayClip path applies, including its null checks and delay.
			PlayClip(clip, delais);
		}
		else
            throw new System.Exception(name + " is not a MusicClip.");
	}

    /// <summary>Plays a SFXClip right after another SFXClip (useful for adding materiality to SFX).</summary>
    public static void PlaySoundAfterFirst(Clip firstClip, Clip clipAfter, float firstDuration = 3, float durationAfter = 3, float durationBetween = 0)
    {
        // Both clips need an AudioClip; if either is missing, neither one plays.
        if (firstClip == null || firstClip.audioClip == null || clipAfter == null || clipAfter.audioClip == null)
            return;

        // The sequencing itself, including the 3 s default durations and the gap between the two
        // clips, is handled by the clip's PlayAfterFirst.
        firstClip.PlayAfterFirst(firstDuration, clipAfter, durationAfter, durationBetween);
    }

    // ---
    // STOP
    // ---

    /// <summary>Stops smooth. </summary>
    public static SuperCoroutine StopSoundWithFade(TypeAudioSource typeAudioSource, float time = -1)
    {
        // Normalized once so the fade and the scheduled stop use the same duration and the stop
        // lands as the fade ends.
        time = time <= 0 ? typeAudioSource.fadeTime : time;
        // The result is ignored; when the use flag blocks the fade, this returns null and the
        // volume is not lowered, but the stop below is still scheduled.
        FadeAudioSource(typeAudioSource, 0, time);

        // After time seconds, StopSound cancels the fade coroutine, which should be finished by
        // then, and stops the source.
        SuperCoroutine sc = new SuperCoroutine(() =>
        {
            StopSound(typeAudioSource);
        }, time).Start(instance);

        // Returns the stop coroutine, not the fade, so callers can wait on or cancel the actual
        // stop.
        return sc;
    }

    /// <summary>Stops directly the currently played sound. </summary>
    public static void StopSound(TypeAudioSource typeAudioSource)
    {
        // this avoids a null referenc error for the audioSource when the previous scene had a soundManager playing at this time
        if (typeAudioSource.audioSource == null)
            return;

        // avoids that a running fade keeps changing the volume of a sound that has just been stopped
        if (typeAudioSource.superCoroutine != null)
        {
            // Cancels a fade still in progress, so it cannot keep writing volume to a source that
            // has just been stopped.
            if (typeAudioSource.superCoroutine.IsRunning())
                typeAudioSource.superCoroutine.Stop();
        }

        typeAudioSource.audioSource.Stop();

        // Clearing the clip and the loop flag leaves the source empty, so the next play does not
        // resume or loop the old clip.
        typeAudioSource.audioSource.clip = null;
        typeAudioSource.audioSource.loop = false;
    }

    // ---
    // GET & SET
    // --- 
    /// <summary>Tells if one the Sound Source type is playing.</summary>
    public static bool IsPlaying(TypeAudioSource typeAudioSource)
    {
        // Unlike StopSound, there is no null check on audioSource here.
        return typeAudioSource.audioSource.isPlaying;
    }

    public static bool IsPlayingThisClip(SFXClip clip)
    {
        // Only the SFX source is checked; a clip counts as playing when that source is playing and
        // its name equals the static SFXClip.currentName.
        if (IsPlaying(TypeAudioSource.SFX))
        {
            if (clip.name == SFXClip.currentName)
            {
                return true;
            }
            else
            {
                // Logs both names whenever the SFX source is busy with a different clip.
                Debug.Log("actuel: " + SFXClip.currentName + " - nouveau: " + clip.name);
                return false;
            }
        }
        else
        {
            // Nothing is playing on the SFX source, so no name comparison is needed.
            return false;
        }
    }

    /// <summary>Sets the volume of a audio source to a given value between 0 and 1.</summary>
    public static void SetVolume (TypeAudioSource typeAudioSource, float volume)
	{
        // Only Music is blocked by useMusic; MFX, SFX and Voice volumes are set whatever the flags
        // say.
        if (typeAudioSource == TypeAudioSource.Music && useMusic == false)
            return;

		// Writes the AudioSource directly and leaves the stored TypeAudioSource volume unchanged;
		// out-of-range input is clamped, e.g. 1.3 becomes 1 and -0.2 becomes 0.
		typeAudioSource.audioSource.volume = Mathf.Clamp(volume, 0, 1);
	}

    // ---

    public static void SetUseMusic(bool b)
    {
        // Switching music off mutes the source instead of stopping it, and switching it back on
        // restores the stored volume set by PlayMusicClip.
        useMusic = b;

        // Avoid the music to get louder after an ad is broadcasted
        TypeAudioSource.Music.audioSource.volume = useMusic ? TypeAudioSource.Music.volume : 0;
    }

    /// <summary>
    /// Same pattern as SetUseMusic for the Voice source: it mutes it or restores the stored volume,
    /// and never stops playback.
    /// </summary>
    public static void SetUseVoices(bool b)
    {
        useVoices = b;

        // Avoid the voices to get louder after an ad is broadcasted
        TypeAudioSource.Voice.audioSource.volume = useVoices ? TypeAudioSource.Voice.volume : 0;
    }
    
    /// <summary>
    /// The fade path passes the voice source's own fadeTime explicitly. That fade is controlled by
    /// useSounds, so with sounds off the voice keeps its volume until the scheduled stop cuts it.
    /// </summary>
    public static void StopVoice(bool fadeout = true)
    {
        if (fadeout)
            StopSoundWithFade(TypeAudioSource.Voice, TypeAudioSource.Voice.fadeTime);
        else
            StopSound(TypeAudioSource.Voice);
    }
}
