/*
 * Holds one slider option. Init boxes its integer m_toCast as an int or an enum, and its stroke
 * marks it as disabled. A click either selects it through the owning UI_Slider or turns it down
 * with a shake, a sound and a message.
 */
using UnityEngine;

public class UI_SliderChoice : MonoBehaviour {

	public UI_Slider m_slider;
	public CanvasGroup m_canvasGroup;
	public Color m_color;
	public GameObject stroke;
	public int m_toCast;
	object m_info;
	bool m_enabled = true;
	public bool Enabled {
		get { return m_enabled; }
	}

	public void Init<T>(){
		if (typeof(T) == typeof(int)) {
			m_info = m_toCast;
		}
		else if (typeof(T) == typeof(GameManager.eTypeLevel)) {
			m_info = (GameManager.eTypeLevel)m_toCast;
		}
		else {
			Debug.LogError("Type non prévu : " + typeof(T));
		}
	}

	public T GetInfo<T>(){
		return (T)m_info;
	}

	public void SetSelected(bool selected){
		// The sound plays only when a dimmed choice becomes selected, not on repeat selections.
		if (selected && m_canvasGroup.alpha != 1f) {
			SoundManager.PlayClip(SoundManager.Menu_sliderChoice);
		}

		m_canvasGroup.alpha = selected? 1f : 0.3f;
	}

	public void SetEnabled(bool enabled){
		m_enabled = enabled;
		stroke.SetActive(!enabled);
	}

	public UI_SliderChoice ForceSelected(){
		stroke.SetActive(false);
		return this;
	}

	/// <summary>
	/// Restores the stroke that ForceSelected hid, based on the enabled flag.
	/// </summary>
	public void Revert(){
		stroke.SetActive(!m_enabled);
	}

	public void OnClick(){
		if (m_enabled) {
			m_slider.SetSelected(this, false);
		}
		else {
			if (MenuManager.UIMainController != null) {
				MenuManager.UIMainController.screenShaker.SetTrigger("slowShake");
				SoundManager.PlayClip(SoundManager.Match_impossibleMvtAtt);
				MenuManager.DisplayMessage("MAINDUEL_MENU_NOFAVORITE", "ERROR_DEFAULT_TITLE");
			}
		}
	}
}
