/*
 * Shows a one-time prompt asking whether to keep story dialogues. On enable it opens through the
 * animator unless already seen. OnClick saves the choice, reports it to analytics and plays the
 * close animation, and DisableMe hides the prompt and resumes the palace dialogs.
 */
using UnityEngine;

public class DialogPrompt : MonoBehaviour {

    private Animator animator = null;

	void OnEnable () 
	{
        animator = GetComponent<Animator>();

        if (SaveManager.StatsSaveInfo.HasSeenDialogPrompt)
        {
            Debug.LogWarning("Player has already seen the dialog prompt.");
            this.gameObject.SetActive(false);
            return;
        }

        animator.SetTrigger("open");
	}

    public void OnClick(bool keep)
    {
        // disable dialogues as requested by the user
        GameManager.IgnoreStory = !keep;

        SaveManager.StatsSaveInfo.ignoreStory = GameManager.IgnoreStory;

        SaveManager.StatsSaveInfo.HasSeenDialogPrompt = true;

        U_Analytics.SendDialogueChoiceEvent(keep);

        animator.SetTrigger("close");
    }

    public void DisableMe()
    {
        this.gameObject.SetActive(false);

        MenuManager.UIPalaceController.dialogs.Yield();
        MenuManager.UIPalaceController.dialogs.OnClickBubble();
    }
}
