/*
 * Animates the play button between labels by firing a "<old>to<new>" trigger, such as "1to3", and
 * remembers the last mode; mode 0 is folded into 1, so AI and local share the same state.
 */
using UnityEngine;

public class PlayButtonController : MonoBehaviour
{
    public GameObject localText;
    public GameObject onlineText;
    public GameObject rankedText;

    int previousMode = 1;

    public void SwitchMode(int newMode)
    {
        newMode = newMode == 0 ? 1 : newMode;

        if (previousMode == newMode)
        {
            return;
        }

        // The online label is hidden only for a direct swap between local and ranked.
        if (previousMode == 1 && newMode == 3 || previousMode == 3 && newMode == 1)
        {
            onlineText.SetActive(false);
        }
        else
        {
            onlineText.SetActive(true);
        }

        GetComponent<Animator>().SetTrigger(previousMode + "to" + newMode);

        previousMode = newMode;
    }
}
