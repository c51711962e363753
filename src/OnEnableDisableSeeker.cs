/*
 * Logs each time this object is enabled or disabled.
 */
using UnityEngine;

public class OnEnableDisableSeeker : MonoBehaviour
{
	private void OnEnable()
	{
		Debug.Log("OnEnable");
	}
	private void OnDisable()
	{
		Debug.Log("OnDisable");
	}
}
