/*
 * Deactivates its own GameObject in Start and logs an error if its click handler is called.
 */
using System.Collections.Generic;
using UnityEngine;

public class DevToggle : MonoBehaviour {

	public GameObject scratch;
	public List<GameObject> stuffToHide;

	void Start () {
        // Start runs once, so an object re-enabled later stays active.
        gameObject.SetActive(false);
    }
	
	public void Onclick()
    {
		Debug.LogError("This button should not even be active");
    }

	void OnEnable()
	{
		ActivateRelevant();
	}

	void ActivateRelevant()
	{
	}
}
