/*
 * Sets the CanvasScaler to match width or height, depending on the screen's aspect ratio once the
 * size is known.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(CanvasScaler))]
public class AspectRatioMinMax : MonoBehaviour {

	const float minAspect = 0.5625f; // (9:16)

	CanvasScaler m_canvasScaler;

    void Awake()
    {
        m_canvasScaler = GetComponentInParent<CanvasScaler>();
    }

	IEnumerator Start()
	{
		// Waits frame by frame until Screen.width reports a real size.
		while (Screen.width == 0 || Screen.width == -1)
		{
			yield return null;
		}

		float realPhoneRatio = (float)Screen.width / (float)Screen.height;
		// Screens narrower than 9:16 match width (0) and others match height (1); for example
		// 1080x2400 gives 0.45 < 0.5625, so width.
		m_canvasScaler.matchWidthOrHeight = (realPhoneRatio < minAspect ? 0 : 1);

		yield return null;
	}
}
