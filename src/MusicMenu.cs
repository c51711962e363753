/*
 * Plays a menu music track on enable; setting IgnoreNext skips the next enable only.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class MusicMenu : MonoBehaviour
{
    public EnumMenuClip clip;

    public bool IgnoreNext { private get; set; }

    private void OnEnable()
    {
        if(IgnoreNext)
        {
            IgnoreNext = false;
            return;
        }
        StartCoroutine(OnEnableCR());
    }

    private IEnumerator OnEnableCR()
    {
        // Waits for the sound manager and the first save load, then a tenth of a second, and gives
        // up if the object was disabled meanwhile.
        while (!MonoSingleton<SoundManager>.instanceExists || !SaveManager.FirstLoadIsDone)
            yield return null;
        yield return new WaitForSeconds(0.1f);
        if (!gameObject.activeInHierarchy)
            yield break;
        MusicClip musicClip = null;
        // The track is the non-public MusicClip instance field of SoundManager named exactly like
        // the enum value; with no match null is passed on.
        foreach (FieldInfo fi in MonoSingleton<SoundManager>.instance.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
        {
            object o = fi.GetValue(MonoSingleton<SoundManager>.instance);
            if (o is MusicClip && fi.Name == clip.ToString())
            {
                musicClip = (MusicClip)fi.GetValue(MonoSingleton<SoundManager>.instance);
            }
        }
        SoundManager.PlayClip(musicClip);
    }
}
