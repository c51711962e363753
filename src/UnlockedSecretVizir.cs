/*
 * Shows the popup for a newly unlocked vizir. ShowUnlockedVizir starts a coroutine that waits 0.15
 * s, sets the name and avatar skin, and fires the animator's "unlock" trigger. One frame later it
 * sets the container's rotation, turned 180° when flip is set. Busy stays true from the start of
 * the wait until the popup is hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Handle showing the view for new unlocked vizir
/// </summary>
public class UnlockedSecretVizir : MonoBehaviour
{
    public VizirAvatarController avatar;

    public GameObject container;
    public Text topText;

    bool waiting;

    public bool Busy => waiting || container.activeInHierarchy;

    public void ShowUnlockedVizir(Vizir v, bool flip=false)
    {
        StartCoroutine(ShowUnlockedVizirCR(v, flip));
    }

    IEnumerator ShowUnlockedVizirCR(Vizir v, bool flip = false)
    {
        waiting = true;
        yield return new WaitForSeconds(0.15f);
        topText.text = v.Name;
        avatar.ShowBust = false;
        avatar.ApplySkin(v);
        GetComponent<Animator>().SetTrigger("unlock");
        yield return null;
        container.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, flip?180:0));
        waiting = false;
    }

    public void Laugh()
    {
        SoundManager.PlayClip(new VoiceClip(avatar.Vizir.voice.laughing));
    }
}
