/*
 * Reports a pointer press on an emote to the manager as a tri-state value: Perplex gives true,
 * Mocking gives false, and Other gives null, which resets the barrel-roll sequence.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EasterEggEmoteTrigger : MonoBehaviour, IPointerDownHandler
{
	[Tooltip("if emote prefab, value is set at runtime. Otherwise, should be \"other\"")]
	public EasterEggEmoteType type;
	public enum EasterEggEmoteType
	{
		Perplex,
		Mocking,
		Other
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		bool? emote = null;
		if (type == EasterEggEmoteType.Perplex) emote = true;
		else if (type == EasterEggEmoteType.Mocking) emote = false;
		EasterEggsManager.ClickedEmote(emote);
	}
}
