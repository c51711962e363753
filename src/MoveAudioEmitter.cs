/*
 * Picks a move sound: shadow vizirs always get shadowAudio, others a random clip from the set
 * matching the distance moved.
 */
using UnityEngine;

public class MoveAudioEmitter : MonoBehaviour
{
    public AudioClip[] move1audio;
    public AudioClip[] move2audio;
    public AudioClip[] move3audio;
    public AudioClip shadowAudio;

    public void Move(PlayerController pc, SquareController from, SquareController to)
    {
        if(pc.Vizir.shadow)
            SoundManager.PlayClip(new SFXClip(shadowAudio));
        else
        {
            // Distance is the larger axis difference: from Length 2, Height 3 to 4, 4 gives 2 and
            // move2audio; 0 or over 3 falls to move1audio.
            switch (Mathf.Max(Mathf.Abs(from.Length - to.Length), Mathf.Abs(from.Height - to.Height)))
            {
                case 1:
                default:
                    SoundManager.PlayClip(new SFXClip(move1audio[Random.Range(0, move1audio.Length)]));
                    break;
                case 2:
                    SoundManager.PlayClip(new SFXClip(move2audio[Random.Range(0, move2audio.Length)]));
                    break;
                case 3:
                    SoundManager.PlayClip(new SFXClip(move3audio[Random.Range(0, move3audio.Length)]));
                    break;
            }
        }
    }
}
