/*
 * Detects a press-and-scrub gesture. While the pointer is held, each swing past one screen-x
 * threshold and then the other is counted. The press ends on release or when the manager's
 * autoResetTimer runs out, and at that point enough swings, with the pointer still over the
 * object, spawn beetles. OnPointerDown arms the timer, OnDrag counts the swings, and Abort judges
 * the result and clears the state.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class EasterBeetlesTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerEnterHandler, IDragHandler {

	private bool mouseDown;
	private bool autoResetRunning;
	private bool mouseExited;
	private Coroutine autoResetRoutine;

	/// <summary>
	/// These flags record which side was reached last, so only a swing to the other side counts and
	/// staying past one threshold adds nothing.
	/// </summary>
	private bool printedLeft;
	private bool printedRight;

	/// <summary>
	/// The first crossing past either threshold also counts, so with triggerAt 8 a left, right,
	/// left, right pattern needs eight crossings in all.
	/// </summary>
	private int triggerCounter;

	[SerializeField] private int leftThreshold;
	[SerializeField] private int rightThreshold;


	[Tooltip("number of back and forths to do before triggering effect")]
	[SerializeField] private int triggerAt = 8;
	[Tooltip("number of beetles to spawn before effect is triggered")]
	[SerializeField] private int beetlesToSpawn = 12;

	#region Pointer links
	public void OnPointerDown(PointerEventData e)
	{
		mouseDown = true;
		mouseExited = false;
		// Only one timer runs per press, and it ends the gesture autoResetTimer seconds after the
		// press even if the pointer is still held.
		if (!autoResetRunning) autoResetRoutine = StartCoroutine(AutoReset());
	}

	public void OnPointerUp(PointerEventData e)
	{
		Abort();
		MenuManager.UIMainController.OnClickEffects();
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		this.mouseExited = true;
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		this.mouseExited = false;
	}
	#endregion

	public void OnDrag(PointerEventData e)
	{
		if (!mouseDown) return;

		if(e.position.x < leftThreshold && !printedLeft)
		{
			printedRight = false;
			printedLeft = true;
			triggerCounter++;
		}
		else if(e.position.x > rightThreshold && !printedRight)
		{
			printedRight = true;
			printedLeft = false;
			triggerCounter++;
		}
	}

	private IEnumerator AutoReset()
	{
		if (autoResetRunning) yield break;
		autoResetRunning = true;
		yield return new WaitForSeconds(EasterEggsManager.instance.autoResetTimer);

		Abort();
	}

	private void Abort()
	{
		autoResetRunning = false;
		mouseDown = false;
		// Too few crossings, or ending while the pointer is outside the object, spawns nothing,
		// and either way the count restarts at zero.
		if(triggerCounter >= triggerAt && !mouseExited) EasterEggsManager.SpawnBeetles(beetlesToSpawn);
		triggerCounter = 0;
		// When the press ends by release, the pending timer is stopped here so it cannot cut short
		// a later press.
		if (autoResetRoutine != null) StopCoroutine(autoResetRoutine);
		autoResetRoutine = null;
	}
}
