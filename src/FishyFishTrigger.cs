/*
 * Forwards each pointer press to the manager's fish click counter, and four quick presses launch
 * the fish egg.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FishyFishTrigger : MonoBehaviour, IPointerDownHandler
{
    #region Pointer links
    public void OnPointerDown(PointerEventData eventData)
    {
        EasterEggsManager.instance.OnClickFishTrigger();
    }
    #endregion
}
