/*
 * Plays the adventure unlock button effect once for each of the simple and binary level lists, the
 * first time that list is shown, and saves that it happened. Awake attaches a nested watcher to
 * each list. When a list becomes enabled, the watcher waits 0.15 s and, if the list is still
 * active, reports it to PollEffect. On first load the seen flags are overwritten from saved
 * progress, so a player who already has progress never sees the effect. The two public bools only
 * mirror the saved flags.
 */
using Mellarel.Global;
using UnityEngine;

/**
 * A class for controlling an effect related to a button in the main menu
 * This plays an effect the first time the adventure level lists are shown
 **/
public class FirstTimeAdventureButtonEffect : MonoBehaviour
{
    public GameObject simpleLevels;
    public GameObject binaryLevels;

    [Tooltip("Do not alter value. Only for monitoring purposes")]
    public bool hasSeenSimpleLevels;

    [Tooltip("Do not alter value. Only for monitoring purposes")]
    public bool hasSeenBinaryLevels;

    private void Awake()
    {
        simpleLevels.AddComponent<OnEnableAdventureEffet>().listener = this;
        binaryLevels.AddComponent<OnEnableAdventureEffet>().listener = this;
    }

    void Start () {
        Events.OnFirstLoad.Do(() =>
	    {
            // Seen is set to whether the first progress entry is above 0; for example, progress 0
            // keeps the effect pending.
            hasSeenSimpleLevels = SaveManager.SettingsSaveInfo.HasSeenSimpleAdventureLevels = HasProgressedFurtherInSimple;
	        hasSeenBinaryLevels = SaveManager.SettingsSaveInfo.HasSeenBinaryAdventureLevels = HasProgressedFurtherInBinary;
        });
    }

    private bool HasProgressedFurtherInSimple
    {
        get
        {
            return SaveManager.AdventureSaveInfo.adventureSimpleProgress[0] > 0;
        }
    }

    private bool HasProgressedFurtherInBinary
    {
        get
        {
            return SaveManager.AdventureSaveInfo.adventureBinaryProgress[0] > 0;
        }
    }

	public void PollEffect(GameObject source){

		// Needs all three to hold: the source matches this list, the list is not yet marked seen,
		// and there is no progress in it.
		if (source == simpleLevels && !SaveManager.SettingsSaveInfo.HasSeenSimpleAdventureLevels && !HasProgressedFurtherInSimple) 
		{
			SaveManager.SettingsSaveInfo.HasSeenSimpleAdventureLevels = hasSeenSimpleLevels = true;
			PlayFirstTimeEffect ();
			SaveManager.SaveSettingsInfo (true);
			
		} else if (source == binaryLevels && !SaveManager.SettingsSaveInfo.HasSeenBinaryAdventureLevels && !HasProgressedFurtherInBinary) 
		{
			SaveManager.SettingsSaveInfo.HasSeenBinaryAdventureLevels = hasSeenBinaryLevels = true;
			PlayFirstTimeEffect ();
			SaveManager.SaveSettingsInfo (true);
		}
	}

    private void PlayFirstTimeEffect()
    {
        MenuManager.UIMainController.PlayAdventureUnlockButtonEffect(0, 0.3f);
    }

    public class OnEnableAdventureEffet : MonoBehaviour
    {
        public FirstTimeAdventureButtonEffect listener { private get; set; }

        private float pollDelay = 0.15f;

        private void OnEnable()
        {
            // AddComponent on an active list runs OnEnable before Awake assigns listener, so that
            // first enable is skipped.
            if (listener)
            {
                StartCoroutine(WaitAndPoll());
            }
        }

        private System.Collections.IEnumerator WaitAndPoll()
        {
            yield return new WaitForSeconds(pollDelay);
            // A list hidden again within the delay does not count as seen.
            if(gameObject.activeInHierarchy)
                listener.PollEffect(gameObject);  
        }
    }

    
}
