using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Unlocks its vizir after tapsToUnlock taps, each within autoResetTimer of the first.
/// </summary>
public class FabouTrigger : SecretVizirTrigger, IPointerDownHandler
{
    public int tapsToUnlock = 5;

    int m_taps;

    protected override void OnTrigger(int triggerID)
    {
        if (++m_taps >= tapsToUnlock)
            m_taps = Unlock();
    }

    public override void Reset()
    {
        m_taps = 0;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        PollTrigger(0);
    }
}
