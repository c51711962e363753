using System.Collections;
using UnityEngine;

/// <summary>
/// Makes the current player's figure hop in place while the palace waits for its action.
/// </summary>
public class HopCoroutines : MonoBehaviour
{
    /// <summary>
    /// Hop height, as a share of the distance between two squares.
    /// </summary>
    public float hopHeight = 0.15f;
    public float hopTime = 0.3f;
    public float pauseTime = 0.3f;

    Transform m_hopping;
    Vector3 m_restLocalPosition;
    Coroutine m_hopCoroutine;
    bool m_smoothStop;

    public bool IsHoping { get; set; }

    /// <summary>
    /// squareStep goes from a square to its right-hand neighbour, so the hop goes up on the
    /// board however the board is turned.
    /// </summary>
    public void Hop(Vector3 squareStep)
    {
        WildStopCurrentHoping();
        m_hopping = MonoSingleton<GameManager>.instance.PalaceController.CurrentPlayer.vizirContainer.transform;
        m_restLocalPosition = m_hopping.localPosition;
        m_smoothStop = false;
        IsHoping = true;
        m_hopCoroutine = StartCoroutine(HopCR(new Vector3(-squareStep.y, squareStep.x, 0) * hopHeight));
    }

    IEnumerator HopCR(Vector3 up)
    {
        Vector3 rest = m_hopping.position;
        while (true)
        {
            for (float t = 0; t < hopTime; t += Time.deltaTime)
            {
                m_hopping.position = rest + up * Mathf.Sin(Mathf.PI * t / hopTime);
                yield return null;
            }
            m_hopping.localPosition = m_restLocalPosition;
            if (m_smoothStop) break;
            yield return new WaitForSeconds(pauseTime);
            if (m_smoothStop) break;
        }
        m_hopCoroutine = null;
        IsHoping = false;
    }

    /// <summary>
    /// Lets the current hop land, then stops; IsHoping turns false then.
    /// </summary>
    public void SmoothStopCurrentHoping()
    {
        m_smoothStop = true;
    }

    /// <summary>
    /// Stops at once and puts the figure back in place.
    /// </summary>
    public void WildStopCurrentHoping()
    {
        if (m_hopCoroutine != null) StopCoroutine(m_hopCoroutine);
        m_hopCoroutine = null;
        if (m_hopping != null) m_hopping.localPosition = m_restLocalPosition;
        IsHoping = false;
    }
}
