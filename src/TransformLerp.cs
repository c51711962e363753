using UnityEngine;

public class TransformLerp : MonoBehaviour
{
    // Values that will be set in the Inspector
    public Transform m_beginning;
    private Vector3 m_beginningPosition;
    private Quaternion m_beginningRotation;
    public Transform m_target;
    private Vector3 m_targetPosition;
    private Quaternion m_targetRotation;

    public AnimationCurve m_curve;
    public float m_timeToGo; //How many seconds does this animation take?

    // Values for internal use
    private float m_currentTime; // The value will go from 0.0f to m_timeToGo

    void Awake()
    {
    }

    void Start()
    {
        // Forces a layout pass so the anchor transforms have their final positions before they are
        // read.
        Canvas.ForceUpdateCanvases();
        m_beginningPosition = m_beginning.localPosition;
        m_beginningRotation = m_beginning.localRotation;
        m_targetPosition = m_target.localPosition;
        m_targetRotation = m_target.localRotation;
        StartLoopAnimation();
    }

    private void StartLoopAnimation()
    {
        // Move into the beginning position
        transform.localPosition = m_beginningPosition;
        transform.localRotation = m_beginningRotation;
        // Reset the time counter
        m_currentTime = 0.0f;
    }

    void Update()
    {
        // m_currentTime is never reset after Start, so the curve gets values past 1 and the loop
        // restarts only if StartLoopAnimation is called again. A zero m_timeToGo divides by zero.
        transform.localPosition = Vector3.Lerp(m_beginningPosition, m_targetPosition, m_curve.Evaluate(m_currentTime / m_timeToGo));
        transform.localRotation = Quaternion.Lerp(m_beginningRotation, m_targetRotation, m_curve.Evaluate(m_currentTime / m_timeToGo));
        m_currentTime += Time.deltaTime;
    }
}
