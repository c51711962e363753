/*
 * Called when an animation ends: reports this GameObject to QuestAnimations when one is set, and
 * can deactivate itself.
 */
using UnityEngine;

public class AnimationListener : MonoBehaviour
{
    public QuestAnimations questanims;
    public bool disableWhenEnded;
    public void OnAnimEnd()
    {
        if(questanims != null)
        {
            questanims.OnAnimationEnd(gameObject);
        }
        if (disableWhenEnded)
        {
            gameObject.SetActive(false);
        }
    }
}
