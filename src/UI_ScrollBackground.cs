/*
 * Keeps enough copies of a background image under this object to span the scroll content. Update
 * watches the content height, and on each change all copies are destroyed and rebuilt from the
 * original.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class UI_ScrollBackground : MonoBehaviour {

	public RectTransform m_scrollContent;
	public Image m_originalFond;

	//////////////////////////////////////////////////////////////////////////////

	const float k_marge = 2000;
	const float k_heightOneFond = 2048;

	//////////////////////////////////////////////////////////////////////////////

	List<Image> m_othersFond = new List<Image>();

	/// <summary>
	/// Starts at -1 so the first Update always builds the copies.
	/// </summary>
	float m_heightContent = -1;

	//////////////////////////////////////////////////////////////////////////////

	void Awake(){
		m_originalFond.gameObject.AddComponent<HideIfOutsideOfScreen>();
	}

	void Update(){
		if (m_scrollContent.rect.height != m_heightContent) {
			OnScrollHeightChanged(m_scrollContent.rect.height);
			m_heightContent = m_scrollContent.rect.height;
		}
	}

	void OnScrollHeightChanged(float height){
		// Tiles cover the height plus k_marge in steps of k_heightOneFond, with at least two; a
		// height of 5000 gives ceil(7000 / 2048) = 4.
		int expectedNbFond = Mathf.CeilToInt((k_marge + height) / k_heightOneFond);
		expectedNbFond = Mathf.Max(2, expectedNbFond);

		foreach (var fond in m_othersFond) {
			Destroy(fond.gameObject);
		}
		m_othersFond.Clear();

		// Starts at 1 because the original counts as a tile, so 4 tiles means 3 copies.
		for (int i = 1; i < expectedNbFond; ++i) {
			Image newFond = Instantiate(m_originalFond);
			newFond.transform.SetParent(transform);
			newFond.transform.localPosition = new Vector3(newFond.transform.localPosition.x, newFond.transform.localPosition.y, 0);
			newFond.transform.localScale = Vector3.one;
			newFond.gameObject.AddComponent<HideIfOutsideOfScreen>();

			m_othersFond.Add(newFond);
		}
	}
}
