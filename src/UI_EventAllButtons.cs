/*
 * Gives a button or input field press feedback. While it is pressed, its first child fades to 65%
 * alpha, drops 2.5 units, and plays a press sound. m_isDown records a press that began here, so
 * dragging out restores the look and dragging back in presses it again. buttonPressed limits the
 * sounds to real state changes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_EventAllButtons : MonoBehaviour, IPointerDownHandler, IEventSystemHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
	public bool playDefaultButtonSounds = true;

	private Selectable m_selectable;

	private CanvasGroup m_canvasGroup;

	private RectTransform m_transformToMove;

	private Vector3 m_defaultLocalPosition;

	[HideInInspector]
	public bool held;

	private bool m_isDown;

	[HideInInspector]
	public AudioClip pressedSound;

	[HideInInspector]
	public AudioClip releasedSound;

	private bool buttonPressed;

	/// <summary>
	/// Needs a first child with a CanvasGroup and a RectTransform. It uses a Button if present, and
	/// otherwise an InputField.
	/// </summary>
	private void Awake()
	{
		this.m_selectable = base.GetComponent<Button>();
		this.m_canvasGroup = base.transform.GetChild(0).GetComponent<CanvasGroup>();
		this.m_transformToMove = base.transform.GetChild(0).GetComponent<RectTransform>();
		if (this.m_selectable == null)
		{
			this.m_selectable = base.GetComponent<InputField>();
		}
	}

	private void Start()
	{
		// The rest position is read in Start, and ClickDisplay offsets from it.
		this.m_defaultLocalPosition = this.m_transformToMove.localPosition;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if (this.m_selectable.interactable)
		{
			this.ClickDisplay(true);
		}
		this.m_isDown = true;
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (this.m_selectable.interactable && this.m_isDown)
		{
			this.ClickDisplay(true);
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		// Leaving the button restores its look even when it is not interactable.
		if (this.m_isDown)
		{
			this.ClickDisplay(false);
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (this.m_isDown)
		{
			this.ClickDisplay(false);
		}
		this.m_isDown = false;
	}

	private void ClickDisplay(bool click)
	{
		this.m_canvasGroup.alpha = ((!click) ? 1f : 0.65f);
		this.m_transformToMove.localPosition = this.m_defaultLocalPosition + ((!click) ? Vector3.zero : (Vector3.down * 2.5f));
		// Sounds play only on a state change. For example, an exit followed by a release gives one
		// release sound, because the second false call changes nothing.
		if (click != this.buttonPressed)
		{
			// Default sounds win over custom ones. With custom sounds, a release first stops the
			// SFX channel if held is set, then plays releasedSound if one exists.
			if (this.playDefaultButtonSounds)
			{
				SoundManager.PlayClip((!click) ? SoundManager.Menu_buttonReleased : SoundManager.Menu_buttonPressed, 0f);
			}
			else if (click && this.pressedSound != null)
			{
				SoundManager.PlayClip(new SFXClip(this.pressedSound), 0f);
			}
			else if (!click)
			{
				if (this.held)
				{
					SoundManager.StopSound(TypeAudioSource.SFX);
				}
				if (this.releasedSound != null)
				{
					SoundManager.PlayClip(new SFXClip(this.releasedSound), 0f);
				}
			}
		}
		this.buttonPressed = click;
	}
}
