/*
 * Reports a pointer press on an option control to the manager: Music gives true, SFX gives false,
 * and Other gives null, which resets the vintage sequence.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EasterEggOptionTrigger : MonoBehaviour, IPointerDownHandler
{
    public EasterEggOptionType type;
    public enum EasterEggOptionType
    {
        Music,
        SFX,
        Other
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        bool? music = null;
        if (type == EasterEggOptionType.Music) music = true;
        else if (type == EasterEggOptionType.SFX) music = false;
        EasterEggsManager.ClickedOption(music);
    }
}
