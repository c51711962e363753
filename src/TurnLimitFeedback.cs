/*
 * Spawns a copy of the feedback prefab under this object, placed first among its siblings.
 */
using UnityEngine;

public class TurnLimitFeedback : MonoBehaviour
{
    public GameObject turnLimitFeedback;

    public void Play()
    {
        GameObject clone = Instantiate(turnLimitFeedback, this.transform);
        clone.transform.SetAsFirstSibling();
    }
}
