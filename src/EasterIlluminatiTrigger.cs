/*
 * Marks one point of the illuminati figure. On each frame that a touch and the primary button are
 * held inside its rect, it reports its point type to the confirmer, which ignores repeats.
 */
using UnityEngine;

public class EasterIlluminatiTrigger : MonoBehaviour
{
	public EasterIlluminatiTriggerType triggerType;
	public EasterEggIlluminatiConfirmed illuminatiConfirmer;

	void Update()
	{
		int touchCount = InputManager.GetCurrentNbTouches();
		if (touchCount < 1) return;

		if(RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(), InputManager.GetTouchPosition(), Camera.main) && Input.GetMouseButton(0))
		{
			illuminatiConfirmer.DrawPoint(triggerType);
		}
	}


	public enum EasterIlluminatiTriggerType : int
	{
		lead,
		platinum,
		eye
	}
}
