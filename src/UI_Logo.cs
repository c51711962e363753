/*
 * Fires the "Appear" trigger on this object's Animator to start the title animation.
 */
using UnityEngine;

public class UI_Logo : MonoBehaviour
{
    public void StartAnimationTitle()
    {
        GetComponent<Animator>().SetTrigger("Appear");
    }
}
