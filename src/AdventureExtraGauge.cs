/*
 * Swaps the target image between its normal and pressed sprite as the pointer goes down, comes up
 * or leaves, so it reads as pressed only while held over it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AdventureExtraGauge : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    public Image imageToChange;
    public Sprite normalButtonSprite;
    public Sprite pressedButtonSprite;

    private void ChangeTo(bool pressed)
    {
        imageToChange.sprite = pressed ? pressedButtonSprite : normalButtonSprite;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        ChangeTo(true);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        ChangeTo(false);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        ChangeTo(false);
    }
}
