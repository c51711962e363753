using UnityEngine;
using UnityEngine.EventSystems;

 
/// <summary>
/// Gets these calls only when an EventSystem exists and this object can receive raycasts.
/// </summary>
public class ExempleOnpointerDownUp : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
	//Do this when the mouse is clicked over the selectable object this script is attached to.
	public void OnPointerDown (PointerEventData eventData)
	{
		Debug.Log("OnPointerDown");
	}

	//Do this when the mouse click on this selectable UI object is released.
	public void OnPointerUp (PointerEventData eventData)
	{
		Debug.Log("OnPointerUp");
	}

}
