/*
 * Moves the slider's selector handle. A drag clamps the handle between the outer choices and
 * selects the nearest enabled choice as it goes, and releasing commits that choice. GoesToChoice
 * eases the handle onto a choice, and Oscillate swings it idly around its position. m_isMoving and
 * m_isOscillating stop those two coroutines, and starting a drag clears both.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_SliderChoiceSelector : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {

	public Image m_coloredCircle;
	public UI_Slider m_slider;
	public List<UI_SliderChoice> m_allChoices;

	bool m_isMoving;
	bool m_isOscillating;

	Coroutine m_move;

	//////////////////////////////////////////////////////////////////////////////

	void Awake() {
		// Inactive choices are dropped once, so drags never land on them.
		m_allChoices.RemoveAll(x => !x.gameObject.activeSelf);
	}

	UI_SliderChoice GetClosest(Vector3 position){
		// The first choice is kept only when no choice is enabled; otherwise the nearest enabled
		// choice is picked.
		UI_SliderChoice closest = m_allChoices[0];
		float closestDistance = float.MaxValue;

		foreach (UI_SliderChoice item in m_allChoices) {
			float currentDistance = (item.transform.position - position).magnitude;
			if (currentDistance < closestDistance && item.Enabled) {
				closest = item;
				closestDistance = currentDistance;
			}
		}

		return closest;
	}

	//////////////////////////////////////////////////////////////////////////////

	public void OnBeginDrag(UnityEngine.EventSystems.PointerEventData pointer){
		// Clearing these ends a running move or oscillation at its next loop check.
		m_isMoving = false;
		m_isOscillating = false;
	}

	public void OnDrag(UnityEngine.EventSystems.PointerEventData pointer){
		Vector3 pos = Camera.main.ScreenToWorldPoint(pointer.position);

		if (pos.x < m_slider.LeftestChoice.transform.position.x) {
			transform.position = new Vector3(m_slider.LeftestChoice.transform.position.x, transform.position.y, transform.position.z);
		}
		else if (pos.x > m_slider.RightestChoice.transform.position.x) {
			transform.position = new Vector3(m_slider.RightestChoice.transform.position.x, transform.position.y, transform.position.z);
		}
		else {
			transform.position = new Vector3(pos.x, transform.position.y, transform.position.z);
		}

		// The nearest choice is found from the unclamped pointer position.
		UI_SliderChoice closest = GetClosest(pos);
		// ignoreMoveBack true leaves the handle under the finger and holds back
		// OnTypeLevelChanged.
		m_slider.SetSelected(closest, true);
	}

	public void OnEndDrag(UnityEngine.EventSystems.PointerEventData pointer){
		Vector3 pos = Camera.main.ScreenToWorldPoint(pointer.position);
		UI_SliderChoice choice = GetClosest(pos);

		// Committing snaps the handle onto the choice and raises OnTypeLevelChanged.
		m_slider.SetSelected(choice, false);
	}

	public void GoesToChoice(UI_SliderChoice choice){
		if (m_move != null) {
			StopCoroutine(m_move);
		}
		m_isOscillating = false;
		m_isMoving = true;
		// On an inactive object no move starts, but the flags are still updated.
		if(gameObject.activeInHierarchy)
			m_move = StartCoroutine(GoesToChoiceCR(choice));
	}

	IEnumerator GoesToChoiceCR(UI_SliderChoice choice){
		Vector3 targetLocalPosition = new Vector3(choice.transform.localPosition.x, transform.localPosition.y, transform.localPosition.z);

		while ((transform.localPosition - targetLocalPosition).magnitude > 0.01f && m_isMoving) {
			// Each frame covers 5 * deltaTime of the remaining distance, about 8% at 60 fps, until
			// it is within 0.01.
			transform.localPosition = Vector3.Lerp(transform.localPosition, targetLocalPosition, Time.deltaTime * 5);
			yield return null;
		}
	}


	public void Oscillate() {
		m_isOscillating = true;
		StartCoroutine(OscillateCR());
	}

	IEnumerator OscillateCR() {
		float speedMult = 2f;
		float rangeMult = 1.36f;

		// Random.Range(0, 2) returns 0 or 1, so the first direction is random; the swing reaches
		// delta * rangeMult, about 10.9 units, either side of origX.
		float delta = 8 * (Random.Range(0, 2) == 0 ? 1 : -1);
		float timeMax = Random.Range(3, 4.5f);

		float origX = transform.localPosition.x;
		float counter = 0;

		while (m_isOscillating) {
			counter += Time.deltaTime * speedMult;
			// Eases from 0 to 1 along half a sine wave; counter grows twice as fast as time, so a
			// half swing lasts 1.5 to 2.25 seconds.
			float interpolation = (Mathf.Sin(Mathf.PI * (counter / timeMax) - Mathf.PI / 2) + 1) / 2;
			// With two arguments, y and z are set to 0.
			transform.localPosition = new Vector3((origX - delta * rangeMult) * (1 - interpolation) + (origX + delta * rangeMult) * (interpolation),
										  0);
			yield return new WaitForEndOfFrame();

			if (counter >= timeMax) {
				counter = 0;
				timeMax = Random.Range(3, 4.5f);
				// Flipping delta sends the next half swing back the other way.
				delta *= -1;
			}
		}
	}

	public void SetSelected(Color selectedColor){
		m_coloredCircle.color = selectedColor;
	}
}
