/*
 * Keeps the screen awake while this component is enabled, but once per second lets the system
 * timeout apply if any object in canTimeOutWhileActive is active in the hierarchy. Online games
 * always stay awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class SleepSettings : MonoBehaviour
{
    public List<GameObject> canTimeOutWhileActive;

    void OnEnable()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    void OnDisable()
    {
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    private float updateCounter = 0;
    private float updateEach = 1;
    void Update()
    {
        // Online games keep the timeout at never sleeping.
        if (GameManager.Online)
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            return;
        }

        // The check runs once the accumulated time passes updateEach seconds; resetting to zero
        // drops the remainder.
        if ((updateCounter += Time.deltaTime) > updateEach)
        {
            updateCounter = 0;
        }
        else
        {
            return;
        }

        foreach (GameObject nTO in canTimeOutWhileActive)
        {
            if (nTO.activeInHierarchy)
            {
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
                return;
            }
        }

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    void OnApplicationQuit()
    {
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }
}
