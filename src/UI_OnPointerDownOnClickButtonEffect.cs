/*
 * Calls ClickingButtons(false) on the main UI controller whenever this object gets a pointer
 * press.
 */
using UnityEngine.EventSystems;
using UnityEngine;

public class UI_OnPointerDownOnClickButtonEffect : MonoBehaviour, IPointerDownHandler
{
	public void OnPointerDown(PointerEventData eventData)
	{
		MenuManager.UIMainController.ClickingButtons(false);
	}
}
