using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Passes the taps on its object to a secret vizir trigger.
/// </summary>
public class EvvivelSubTrigger : MonoBehaviour, IPointerDownHandler
{
    public SecretVizirTrigger Trigger;

    public void OnPointerDown(PointerEventData eventData)
    {
        Trigger.PollTrigger(0);
    }
}
