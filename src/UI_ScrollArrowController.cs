/*
 * Drives a pair of scroll arrows as scrubbed animations. Animate shows one arrow and freezes its
 * clip at a point set by the scroll offset. Stop plays that point back to the start over
 * releaseTime seconds, then hides the arrow.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class UI_ScrollArrowController : MonoBehaviour {

	public Animator leftArrow;
	public Animator rightArrow;

	[Space(10f)]
	public float releaseTime = 0.15f;
	float animTimeMult = 0.99f;

	float currentxPos;
	public float CurrentXPos {
		get { return currentxPos; }
	}

	//////////////////////////////////////////////////////////////////////////////

	Animator currentAnimator;
	Animator otherAnimator;
	string currentAnimation;
	float animPos;

	//////////////////////////////////////////////////////////////////////////////

	public void Animate(float xPos){
		currentxPos = xPos;

		if (xPos == 0) {
			leftArrow.gameObject.SetActive(false);
			rightArrow.gameObject.SetActive(false);
		}
		else {
			// A negative offset shows the right arrow and a positive one the left; for example
			// -0.5 shows the right arrow at normalized time 0.495.
			currentAnimator = xPos < 0? rightArrow : leftArrow;
			otherAnimator = xPos < 0? leftArrow : rightArrow;

			animPos = Mathf.Clamp01(Mathf.Abs(xPos)) * animTimeMult;

			if (otherAnimator.gameObject.activeInHierarchy) {
				otherAnimator.Play("ScrollArrow_" + (xPos > 0? "Right" : "Left"), -1, 0);
			}

			currentAnimator.gameObject.SetActive(true);
			otherAnimator.gameObject.SetActive(false);

			// Speed 0 freezes the clip, so only the normalized time passed to Play sets the frame.
			currentAnimator.speed = 0;
			currentAnimation = "ScrollArrow_" + (xPos < 0? "Right" : "Left");
			currentAnimator.Play(currentAnimation, -1, animPos);
		}
	}

	public void Stop() {
		// Both animators are set only after Animate has run with a non-zero offset.
		if (otherAnimator != null && currentAnimator != null) {
			StartCoroutine(ReleaseCR());
		}
	}

	IEnumerator ReleaseCR() {
		otherAnimator.gameObject.SetActive(false);

		float counter = 0f;
		while (counter < releaseTime) {
			if (currentAnimator.gameObject.activeInHierarchy) {
				// Scrubs linearly from animPos times animTimeMult down toward 0; with animPos
				// 0.495 it starts near 0.49.
				currentAnimator.Play(currentAnimation, -1, (1 - counter / releaseTime) * animPos * animTimeMult);
			}
			yield return new WaitForEndOfFrame();
			counter += Time.deltaTime;
		}

		currentAnimator.gameObject.SetActive(false);

	}
}
