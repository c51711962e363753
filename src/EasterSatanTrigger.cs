/*
 * Forwards each pointer press on the star to the manager's satan star counter.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EasterSatanTrigger : MonoBehaviour, IPointerDownHandler
{
    #region Pointer links
    public void OnPointerDown(PointerEventData eventData)
    {
        EasterEggsManager.instance.ClickedStar();
    }
    #endregion
}
