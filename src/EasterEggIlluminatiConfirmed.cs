/*
 * Checks that a single held touch visits the trigger points in the order lead, platinum, eye,
 * lead. Each EasterIlluminatiTrigger reports to DrawPoint, and finishing the whole order plays the
 * illuminati egg and toggles illuminati mode.
 */
using UnityEngine;

public class EasterEggIlluminatiConfirmed : MonoBehaviour
{
	private EasterIlluminatiTrigger.EasterIlluminatiTriggerType lastTrigger;

	private bool started;
	private bool mouseDown;
	private int drawIndex;
	private EasterIlluminatiTrigger.EasterIlluminatiTriggerType[] drawOrder = new EasterIlluminatiTrigger.EasterIlluminatiTriggerType[] {
		EasterIlluminatiTrigger.EasterIlluminatiTriggerType.lead,
		EasterIlluminatiTrigger.EasterIlluminatiTriggerType.platinum,
		EasterIlluminatiTrigger.EasterIlluminatiTriggerType.eye,
		EasterIlluminatiTrigger.EasterIlluminatiTriggerType.lead
	};

	public void DrawPoint(EasterIlluminatiTrigger.EasterIlluminatiTriggerType triggerType)
	{
		// Triggers report on every frame they are touched, so a repeat of the last point is
		// ignored instead of being counted or treated as a wrong point.
		if (!started || lastTrigger == triggerType) return;

		if(triggerType == drawOrder[drawIndex])
		{
			lastTrigger = triggerType;
			drawIndex++;
		}
		else
		{
			Abort();
		}

		if(drawIndex >= drawOrder.Length)
		{
			Abort();
			EasterEggsManager.instance.Play(EasterEggsManager.EasterEggType.illuminati);
			EasterEggsManager.ToggleIlluminati();
		}
	}

	public void Update()
	{
		bool touching = InputManager.IsTouching;

		if(mouseDown != touching)
		{
			Abort();
			// A new press starts a fresh attempt. A wrong point, leaving the area or finishing the
			// figure clears started, so that press cannot continue and a new press is needed.
			started = mouseDown = touching;
		}

		if(mouseDown && !RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(), InputManager.GetTouchPosition(), Camera.main))
		{
			Abort();
		}
	}

	private void Abort()
	{
		drawIndex = 0;
		lastTrigger = EasterIlluminatiTrigger.EasterIlluminatiTriggerType.platinum;
		started = false;
	}
}
