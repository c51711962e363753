/*
 * On state entry, if the animated object has a VizirAvatarController with autoResetSpeak set,
 * passes Utils.WaitAndMakeAction autoResetDelay and an action that writes autoResetValue into the
 * animator bool autoResetBool.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoStateReset : StateMachineBehaviour
{

    public float autoResetDelay;
    public string autoResetBool;
    public bool autoResetValue;

    /// <summary>
    /// Set on every entry. While it is true, later entries schedule no new reset, and the scheduled
    /// action clears it.
    /// </summary>
    bool autoResetting;


    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {

        VizirAvatarController vac;
    
        if (
            !autoResetting &&
            (vac = animator.gameObject.GetComponent<VizirAvatarController>()) 
                && vac.autoResetSpeak) 
        {
            Utils.WaitAndMakeAction(autoResetDelay, () =>
            {
                animator.SetBool(autoResetBool, autoResetValue);
                autoResetting = false;
            });
        }
        autoResetting = true;
    }
}
