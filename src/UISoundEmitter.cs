/*
 * Plays press and release sounds for a UI element from pointer events, skipping them while muted
 * or while the linked Selectable is not interactable and enabled. downState records the last sound
 * played so each change plays once. Leaving the element while held plays the release sound and
 * coming back replays the press, unless ignoreExit is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UISoundEmitter : MonoBehaviour, IPointerDownHandler, IPointerExitHandler, IPointerUpHandler, IPointerEnterHandler
{
    public Selectable linkedComponent;
    public AudioClip pressedSound;
    public AudioClip releasedSound;
    public AudioClip onEnableSound;
    public bool ignoreExit;
    public bool leaveSoundPlaying;
    public bool mute;

    private bool downState = false;
    private bool pointerDown = false;
    private bool pointerIn = false;

    /// <summary>
    /// With no linked component the element always counts as clickable.
    /// </summary>
    private bool Clickable
    {
        get
        {
            return linkedComponent == null || (linkedComponent.interactable && linkedComponent.enabled);
        }
    }

    private void OnEnable()
    {
        if(onEnableSound != null && !mute)
            SoundManager.PlayClip(new SFXClip(onEnableSound));
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (Clickable && !mute)
            PlaySound(pointerDown = true);
        pointerIn = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (Clickable && pointerDown && !mute)
            PlaySound(pointerDown = false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if(!ignoreExit && Clickable && pointerDown && !mute)
            PlaySound(true);
        if(pointerDown)
            pointerIn = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!ignoreExit && Clickable && pointerDown && !mute)
            PlaySound(false);
        pointerIn = false;
    }

    public void PlaySoundEffet()
    {
        PlaySound(true);
    }

    private void PlaySound(bool down)
    {
        // Only a change from downState plays: press, exit (release plays), then up sends false
        // again and stays silent.
        if (down != downState)
        {
            if (down && pressedSound != null)
            {
                SoundManager.PlayClip(new SFXClip(pressedSound));
            }
            else if (!down && releasedSound != null)
            {
                if (!leaveSoundPlaying)
                {
                    // Stopping the SFX source cuts off the press sound, and any other effect on
                    // it, before the release plays.
                    SoundManager.StopSound(TypeAudioSource.SFX);
                }
                //only playse released if we can : its not ignoring the exit or ignore the exit but the pointer is always on the button
                if (!ignoreExit || (ignoreExit && pointerIn))
                    SoundManager.PlayClip(new SFXClip(releasedSound));
            }
        }
        downState = down;
    }
}
