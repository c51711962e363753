/*
 * Abstract base for secret vizir unlock triggers; subclasses define OnTrigger and Reset. Enabling
 * registers with SecretVizirs and resets; disabling unregisters, stops the timer and resets.
 * PollTrigger forwards the ID and starts one auto-reset timer from the first poll.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class SecretVizirTrigger : MonoBehaviour {

	[Tooltip("Time it takes for the trigger to autoReset. 0 never resets.")]
	public float autoResetTimer = 2.0f;
	public Vizir unlockable;

	bool autoResetting;

	protected abstract void OnTrigger (int triggerID);
	public abstract void Reset();

	/// <summary>
	/// Unlocks only when the main menu controller exists and a vizir is set; otherwise it only logs
	/// a warning. It returns 0 in every case.
	/// </summary>
	protected int Unlock(bool flip = false)
	{
		if (MenuManager.UIMainController) {
			if (unlockable != null) {
				SecretVizirs.UnlockVizir (unlockable, flip);
			} else {
				Debug.LogWarning ("A secret vizir unlock trigger has no vizir to unlock!");
			}
		} else {
			Debug.LogWarning ("Can't unlock vizirs when in game");
		}
		return 0;
	}

	#region LOGIC

	void OnEnable()
	{
		SecretVizirs.Register (this);

		// Cleared here because StopAllCoroutines in OnDisable can end the timer before it clears
		// the flag.
		autoResetting = false;

		//Reset the triggers state
		Reset ();
	}

	void OnDisable()
	{
		SecretVizirs.Unregister (this);

		StopAllCoroutines ();

		//Reset the trigger state
		Reset ();
	}

	public void PollTrigger (int i)
	{
		// Only one timer runs at a time, and it counts from the first poll, not the last. A value
		// of 0 or below never resets.
		if (!autoResetting && autoResetTimer > 0) {
			StartCoroutine (AutoReset ());
		}
		OnTrigger (i);
	}

	IEnumerator AutoReset()
	{
		autoResetting = true;
		yield return new WaitForSeconds (autoResetTimer);
		Reset ();
		autoResetting = false;
	}

	#endregion
}
