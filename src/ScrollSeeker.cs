/*
 * Runs every frame, in edit mode too, and warns about each enabled ScrollRect below this object,
 * including inactive ones, whose settings differ from elastic movement, elasticity 0.25, inertia
 * on and deceleration rate 0.1.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ScrollSeeker : MonoBehaviour {

    /// <summary>
    /// ScrollRects on objects with exactly these names are skipped.
    /// </summary>
    List<string> m_exceptions = new List<string>() { "Slab Scroll View" };

	void Update()
	{
        ScrollRect[] m_scrolls = GetComponentsInChildren<ScrollRect>(true);
        foreach (ScrollRect scroll in m_scrolls)
        {
            if (scroll.enabled && !m_exceptions.Exists(x => x == scroll.gameObject.name))
            {
                if (scroll.movementType != ScrollRect.MovementType.Elastic || scroll.elasticity != .25f
                       || scroll.inertia != true || scroll.decelerationRate != .1f)
                {
                    Debug.LogWarning("Scroll '" + scroll.gameObject.name + "' pas normalisé");
                }
            }
        }
    }
}
