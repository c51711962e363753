/*
 * Clears the named animator triggers each time its state is entered, so a trigger set earlier
 * can't stay pending and fire a later transition.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimatorTriggerReset : StateMachineBehaviour {

    /// <summary>
    /// Optional; a null or empty name skips it.
    /// </summary>
    public string resetTrigger;

    public List<string> moreTriggers;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!string.IsNullOrEmpty(resetTrigger))
        {
            animator.ResetTrigger(resetTrigger);
        }

        if (moreTriggers != null && moreTriggers.Count > 0)
        {
            foreach (string s in moreTriggers)
            {
                animator.ResetTrigger(s);    
            }
        }
    }
}
