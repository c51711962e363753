/*
 * Drives the play button panel's animator from pointer input: a press fires Start and a release
 * fires Stop. Update counts how long the pointer has been down and clears the flag after 0.05 s.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UI_EventAdventureButton : MonoBehaviour, IPointerDownHandler, IEventSystemHandler, IPointerUpHandler
{
	public Animator m_playButtonPanel;

	public UI_AdventureButton m_adventureButton;

	private const float m_timeToActiveSound = 0.05f;

	private bool m_pointerDown;

	private float m_waitedTime;

	private void Update()
	{
		if (this.m_pointerDown)
		{
			// Counting stops at 0.05 s and restarts from zero on the next press.
			this.m_waitedTime += Time.deltaTime;
			if (this.m_waitedTime >= 0.05f)
			{
				this.m_pointerDown = false;
				return;
			}
		}
	}

    public void OnPointerDown(PointerEventData eventData)
    {
        m_playButtonPanel.SetTrigger("Start");
        m_pointerDown = true;
        m_waitedTime = 0f;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        m_playButtonPanel.SetTrigger("Stop");
        m_pointerDown = false;
    }
}
