/*
 * Drives XP bubbles through Animator triggers: GiveXP needs an Animator on this GameObject and
 * fires "toL" or "toW", and the other methods fire "Live" or "Die" on either bubble's animator.
 */
using UnityEngine;

public class DuelEndXPBubbles : MonoBehaviour
{
    public Animator winnerToLoser;
    public Animator loserToWinner;

    public void GiveXP(bool toLoser)
    {
        GetComponent<Animator>().SetTrigger(toLoser ? "toL" : "toW");
    }

    public void BirthWtoL()
    {
        winnerToLoser.SetTrigger("Live");
    }

    public void BirthLtoW()
    {
        loserToWinner.SetTrigger("Live");
    }

    public void KillWtoL()
    {
        winnerToLoser.SetTrigger("Die");
    }

    public void KillLtoW()
    {
        loserToWinner.SetTrigger("Die");
    }
}
