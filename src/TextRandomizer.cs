/*
 * Each time the object is enabled, sets its LocalizedText key to prefix plus a random whole number
 * from range.x to range.y. For example, prefix "TIP_" with range (1, 3) gives TIP_1, TIP_2 or
 * TIP_3.
 */
using UnityEngine;

public class TextRandomizer : MonoBehaviour
{
    private LocalizedText text;
    public string prefix;
    [Tooltip("Range of the random values to choose from. From X (inclusive) to Y (inclusive)")]
    public Vector2 range;

    void Awake()
    {
        text = GetComponent<LocalizedText>();
        if (text == null)
        {
            Debug.LogError("No Localized text attached to this component! " + gameObject.name);
        }
    }

    void OnEnable()
    {
        if (text == null) return;

        // The +1 makes range.y reachable, since the int overload of Random.Range excludes its
        // maximum. Fractional ends are truncated.
        text.UpdateKey(prefix + Random.Range((int) range.x, ((int) range.y) + 1).ToString());
    }
}
