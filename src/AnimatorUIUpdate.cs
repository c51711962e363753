/*
 * On entering its animator state, re-enables profile button updates and refreshes the money
 * display, but only when the profile button instance exists.
 */
using UnityEngine;

public class AnimatorUIUpdate : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if(UI_ProfilButton.Instance != null)
        {
            UI_ProfilButton.Instance.AllowUpdates = true;
            if (MenuManager.UIMainController != null)
            {
                MenuManager.UIMainController.Actualise_Money_UI(true);
            }
        }
    }
}
