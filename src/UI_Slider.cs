/*
 * Runs a horizontal choice slider. Start gathers the UI_SliderChoice children and the selector,
 * finds the leftmost and rightmost choices, turns each choice's value into an int or
 * GameManager.eTypeLevel, and places the selector. InitializeValues must be called before Start
 * resumes after its one-frame wait, because its flags pick the value type and the visuals
 * SetSelected updates. SetSelected is the shared path for clicks, drags and code: it moves the
 * selector, handles disabled choices and raises both events.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class UI_Slider : MonoBehaviour {

	/// <summary>
	/// Raised by SetSelected only when callback is true and ignoreMoveBack is false, so drags and
	/// the WithoutCallback paths skip it.
	/// </summary>
	public Action OnTypeLevelChanged;
	/// <summary>
	/// Raised with the chosen m_toCast for each non-null selection while m_updateSelector is set,
	/// drags included.
	/// </summary>
	public Action<UI_Slider, int> OnEvalChanged;


	//////////////////////////////////////////////////////////////////////////////

	List<UI_SliderChoice> m_allChoices = new List<UI_SliderChoice>();

	UI_SliderChoice m_selected;
	UI_SliderChoice m_leftestChoice;
	UI_SliderChoice m_rightestChoice;
	/// <summary>
	/// A disabled choice that was selected anyway; its stroke stays hidden until the next selection
	/// reverts it.
	/// </summary>
	UI_SliderChoice m_forcedChoice;
	public UI_SliderChoice LeftestChoice {
		get { return m_leftestChoice; }
	}
	public UI_SliderChoice RightestChoice {
		get { return m_rightestChoice; }
	}
	UI_SliderChoiceSelector m_sliderSelector;

	bool m_initializeOnLeftest;
	bool m_intSelector;
	bool m_updateChoices;
	bool m_updateSelector;

	bool m_hasMadeAtLeastOneSelection = false;

	bool m_valuesAreInitialized;

	bool mustOscillate;

	bool choicesSet = false;

	public bool ChoicesSet {
		get { return choicesSet; }
	}

	public void InitializeValues(bool initializeOnLeftest, bool intSelector, bool updateChoices, bool updateSelector) {
		m_valuesAreInitialized = true;
		m_initializeOnLeftest = initializeOnLeftest;
		m_intSelector = intSelector;
		m_updateChoices = updateChoices;
		m_updateSelector = updateSelector;
	}

	IEnumerator Start(){
		m_sliderSelector = GetComponentInChildren<UI_SliderChoiceSelector>();
		GetComponentsInChildren(false, m_allChoices);

		// Extremities and positions are read only after this one-frame wait.
		yield return null;

		m_leftestChoice = GetExtremity(true);
		m_rightestChoice = GetExtremity(false);
		choicesSet = true;

		// ChoicesSet is already true here, even when the values were never initialized.
		if (m_valuesAreInitialized == false) {
			Debug.LogError("Values are not initialized. Did you forget to call InitializeValues ?");
			yield break;
		}

		if (m_intSelector) {
			foreach (UI_SliderChoice m_allChoice in m_allChoices)
				m_allChoice.Init<int>();
		}
		else {
			foreach (UI_SliderChoice m_allChoice in m_allChoices)
				m_allChoice.Init<GameManager.eTypeLevel>();
		}

		// Skipped when a selection was made during the waiting frame, so that selection stands.
		if (m_initializeOnLeftest && m_hasMadeAtLeastOneSelection == false) {
			m_sliderSelector.transform.position = new Vector3(m_leftestChoice.transform.position.x, m_sliderSelector.transform.position.y, m_sliderSelector.transform.position.z);
			SetSelectedWithoutCallback(m_leftestChoice);
		}
		else if (m_hasMadeAtLeastOneSelection == false) {
			float posX = 0;
			foreach (UI_SliderChoice choice in m_allChoices) {
				posX += choice.transform.position.x;
			}
			// With no default selection, the selector sits at the mean x of all choices; choices
			// at -2, 0 and 2 give 0.
			m_sliderSelector.transform.position = new Vector3(posX / m_allChoices.Count, m_sliderSelector.transform.position.y, m_sliderSelector.transform.position.z);
			SetSelectedWithoutCallback((UI_SliderChoice)null);
		}
	}

	void OnEnable() {
		// A requested oscillation only starts on the next enable.
		if (mustOscillate) {
			mustOscillate = false;
			Oscillate();
		}
	}

	public void RequestOscillation() {
		mustOscillate = true;
	}

	void Oscillate() {
		StartCoroutine(OscillateWhenPossible());
	}

	IEnumerator OscillateWhenPossible() {
		// Waits for Start to assign the selector.
		while (m_sliderSelector == null) {
			yield return null;
		}
		m_sliderSelector.Oscillate();
	}

	UI_SliderChoice GetExtremity(bool left){
		// Needs at least one choice, since index 0 is the starting candidate.
		UI_SliderChoice extremity = m_allChoices[0];

		foreach (UI_SliderChoice choice in m_allChoices) {
			if (left) {
				if (choice.transform.position.x < extremity.transform.position.x) {
					extremity = choice;
				}
			}
			else {
				if (choice.transform.position.x > extremity.transform.position.x) {
					extremity = choice;
				}
			}
		}

		return extremity;
	}

	public T GetSelected<T>(){
		if (m_selected == null) {
			Debug.LogWarning("No selection");
			return default(T);
		}

		return m_selected.GetInfo<T>();
	}

	public void EnableChoice(int i, bool enabled){
		m_allChoices[i].SetEnabled(enabled);
	}

	void SetSelectedWithoutCallback(UI_SliderChoice choice) {
		// The move is still animated; only OnTypeLevelChanged is held back.
		SetSelected(choice, false, false);
	}

	public void SetSelectedWithoutCallback(int toCast) {
		UI_SliderChoice choice = m_allChoices.Find(x => x.m_toCast == toCast);
		if (choice == null) {
			Debug.LogError("UI_SliderChoice not found");
			return;
		}
		SetSelectedWithoutCallback(choice);
	}

	public void SetSelected(GameManager.eTypeLevel type){
		foreach (UI_SliderChoice choice in m_allChoices) {
			if (choice.GetInfo<GameManager.eTypeLevel>() == type) {
				// Selects each matching choice in turn, raising the callbacks for each.
				this.SetSelected(choice, false);
			}
		}
	}

	public void ForceStrokeOff(GameManager.eTypeLevel typeLevel) {
		foreach (UI_SliderChoice choice in m_allChoices) {
			if (choice.GetInfo<GameManager.eTypeLevel>() == typeLevel) {
				choice.ForceSelected();
			}
		}
	}

	public void SetSelected(UI_SliderChoice choice, bool ignoreMoveBack, bool callback = true) {

		m_hasMadeAtLeastOneSelection = true;

		m_selected = choice;

		if (choice != null) {
			if (m_forcedChoice != null) {
				m_forcedChoice.Revert();
				m_forcedChoice = null;
			}

			// Disabled choices can arrive here from code. Their stroke is hidden and the choice is
			// kept in m_forcedChoice, so the next selection restores it.
			if (choice.Enabled == false) {
				m_forcedChoice = choice.ForceSelected();
			}

			if (ignoreMoveBack == false) {
				m_sliderSelector.GoesToChoice(choice);
			}

			if (m_updateChoices) {
				foreach (UI_SliderChoice item in m_allChoices) {
					item.SetSelected(item == choice);
				}
			}

			if (m_updateSelector) {
				m_sliderSelector.SetSelected(choice.m_color);
				if( OnEvalChanged != null)
					OnEvalChanged(this, choice.m_toCast);
			}
		}

		if (choice == null && m_updateSelector) {
			m_sliderSelector.SetSelected(Color.grey);
		}

		if (OnTypeLevelChanged != null && callback && ignoreMoveBack == false) {
			OnTypeLevelChanged();
		}
	}
}
