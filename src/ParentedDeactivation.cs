/*
 * Deactivates toDisable whenever this component or its object is disabled.
 */
using UnityEngine;

public class ParentedDeactivation : MonoBehaviour
{

    public GameObject toDisable;

	void OnDisable ()
    {
        toDisable.SetActive(false);
	}
	
}
