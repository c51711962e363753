/*
 * Spins a UI element about its Z axis at 10 degrees per second, independent of frame rate.
 */
using UnityEngine;

public class Rotation : MonoBehaviour {

	private RectTransform m_rectTransform;

	void Awake () {
		m_rectTransform = GetComponent<RectTransform>();
	}
	
	// Update is called once per frame
	void Update () {
		// The rotation is rebuilt from eulerAngles.z alone, so any X or Y rotation is dropped.
		m_rectTransform.rotation = Quaternion.AngleAxis(m_rectTransform.eulerAngles.z + 10f * Time.deltaTime, Vector3.forward);
	}
}
