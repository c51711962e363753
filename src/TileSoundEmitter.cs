/*
 * Plays a tile's enter, exit, attack and attack-from sounds as one-shot effects, skipping any clip
 * left empty and all of them while Mute is set.
 */
using UnityEngine;

public class TileSoundEmitter : MonoBehaviour
{
    [SerializeField] private AudioClip onEnterAudio;
    [SerializeField] private AudioClip onExitAudio;
    [SerializeField] private AudioClip onAttackAudio;
    [SerializeField] private AudioClip attackFromAudio;

    /// <summary>
    /// Mute can be set from outside but is read only here.
    /// </summary>
    public bool Mute { private get; set; }

    public void OnEnter()
    {
        if(onEnterAudio != null && !Mute)
            SoundManager.PlayClip(new SFXClip(onEnterAudio));
    }

    public void OnExit()
    {
        if (onExitAudio != null && !Mute)
            SoundManager.PlayClip(new SFXClip(onExitAudio));
    }

    public void OnAttack()
    {
        if (onAttackAudio != null && !Mute)
            SoundManager.PlayClip(new SFXClip(onAttackAudio));
    }

    public void OnAttackFrom()
    {
        if (attackFromAudio != null && !Mute)
            SoundManager.PlayClip(new SFXClip(attackFromAudio));
    }
}
