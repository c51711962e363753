/*
 * Plays an epilogue: on enable it plays its clip unless saved settings turn music off, and shows
 * the manager's first frame. Each ShowText call shows the next key in list order with its time
 * value.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Animator))]
public class Epilogue : MonoBehaviour
{
    public EpilogueManager manager;
    public AudioClip audio;
    public AudioSource source;

    public List<TimedEpilogueKey> keys;

    int textIndex = 0;

    [System.Serializable]
    public class TimedEpilogueKey
    {
        public string key;
        public int timeVar;
    }

    void OnEnable()
    {
        if ((SaveManager.instanceExists && SaveManager.SettingsSaveInfo.useMusics) || !SaveManager.instanceExists)
        {
            source.PlayOneShot(audio);
        }

        manager.ShowFirstFrame();
    }

    void OnDisable()
    {
        source.Stop();
    }

    public void SetFinished()
    {
        EpilogueManager.EpilogueEnded();
    }

    public void ShowText()
    {
        manager.ShowText(keys[textIndex].key, keys[textIndex].timeVar);
        textIndex++;
    }
}
