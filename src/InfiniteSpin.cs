/*
 * Rotates the object one full turn every m_timeToMakeOneTurn seconds, about the back or forward
 * axis depending on m_clockwise.
 */
using UnityEngine;

public class InfiniteSpin : MonoBehaviour
{
    public float m_timeToMakeOneTurn; //in seconds

    public bool m_clockwise = true;

    private float m_elapsedTime;

    private void Awake()
    {
        if (m_timeToMakeOneTurn == 0)
        {
            m_timeToMakeOneTurn = 0.1f;
        }
    }

    private void Update()
    {
        Spin();    
    }

    private void Spin()
    {
        m_elapsedTime += Time.deltaTime;

        // Wraps time into one turn: with 2 s per turn, 2.5 s elapsed becomes 0.5 s, giving 90
        // degrees.
        m_elapsedTime %= m_timeToMakeOneTurn;

        transform.rotation = Quaternion.AngleAxis(m_elapsedTime / m_timeToMakeOneTurn * 360, m_clockwise ? Vector3.back : Vector3.forward);
    }
}
