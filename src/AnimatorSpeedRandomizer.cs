/*
 * Gives this Animator a random playback speed between bounds.x and bounds.y when it wakes.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimatorSpeedRandomizer : MonoBehaviour {
	public Vector2 bounds;
	void Awake () {
		GetComponent<Animator>().speed = Random.Range(bounds.x, bounds.y);
	}
}
