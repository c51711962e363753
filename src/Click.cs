/*
 * Acts as a UI target for pointer-down and drop events, but every handler body is empty.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Click : MonoBehaviour, IPointerDownHandler, IDropHandler
{

    void Start()
    {
    }

    public void OnPointerDown(PointerEventData eventData)
    {
    }

    public void OnDrop(PointerEventData eventData)
    {
    }
}
