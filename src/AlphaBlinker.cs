using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Moves the alpha of toBlink back and forth between max and min, one direction every
/// m_secondsToMakeALoop seconds.
/// </summary>
public class AlphaBlinker : MonoBehaviour
{

    // secondsToMakeALoop will be used to compute the time form Alpha1 to Alpha2 and Alpha1 to Alpha3, so the full cycle will take double the seconds in it (Alpha2 to Alpha1 = Alpha1 to Alpha3 = secondsToMakeALoop)
    public float m_secondsToMakeALoop;
    [Range(0, 1)]
    public float m_transparencyMin;
    [Range(0, 1)]
    public float m_transparencyMax;
    float m_currentTransparency;
    float m_elapsedTime;
    bool m_reducingAlpha;
    public MaskableGraphic toBlink;

    private void OnEnable()
    {
        // Each enable restarts at full max transparency and fades down first.
        m_reducingAlpha = true;
        m_elapsedTime = 0f;
        m_currentTransparency = m_transparencyMax;
        ChangeAlpha();
    }

    void Update()
    {
        m_elapsedTime += Time.deltaTime;
        // The lerp clamps, so the frame that passes the loop time holds the end value before the
        // direction flips; with m_secondsToMakeALoop at 0 the division gives infinity and the
        // alpha jumps to the end value.
        m_currentTransparency = Mathf.Lerp(m_reducingAlpha ? m_transparencyMax : m_transparencyMin, m_reducingAlpha ? m_transparencyMin : m_transparencyMax, m_elapsedTime / m_secondsToMakeALoop);
        ChangeAlpha();

        if (m_elapsedTime > m_secondsToMakeALoop)
        {
            m_elapsedTime = 0f;
            m_reducingAlpha = !m_reducingAlpha;
        }
    }

    void ChangeAlpha()
    {
        Color cacheCol = toBlink.color;
        cacheCol.a = m_currentTransparency;
        toBlink.color = cacheCol;
    }
}
