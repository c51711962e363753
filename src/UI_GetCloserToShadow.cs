/*
 * Makes a UI element look pressed: pointer down grows the shadow offset and moves the element back
 * by the same amount, and pointer up reverses both, only while the shadow is enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_GetCloserToShadow : MonoBehaviour, IPointerDownHandler, IPointerUpHandler 
{

    public Shadow m_shadow;
    public RectTransform m_toMove;
    public float m_shadowXmove;
    public float m_shadowYmove; 


    public void OnPointerDown(PointerEventData eventData) {
        if (m_shadow.enabled) {
            m_shadow.effectDistance += new Vector2(m_shadowXmove, m_shadowYmove);
            m_toMove.localPosition -= new Vector3(m_shadowXmove, m_shadowYmove, 0);
        }
    }

    public void OnPointerUp(PointerEventData eventData) {
        if (m_shadow.enabled) {
            m_shadow.effectDistance -= new Vector2(m_shadowXmove, m_shadowYmove);
            m_toMove.localPosition += new Vector3(m_shadowXmove, m_shadowYmove, 0);
        }
    }
}
