/*
 * Each frame, resets its RectTransform to the origin and sizes it 1920 tall, with a width of 1920
 * divided by the smaller of the screen's height/width ratio and 16:9, so the width is never under
 * 1080.
 */
using UnityEngine;

public class ScreenFitter : MonoBehaviour
{
	private RectTransform rect;

	private Vector2 reference = new Vector2(1080f, 1920f);

	private Vector2 expectedSize;

	private void Awake()
	{
		this.rect = base.GetComponent<RectTransform>();
		float num = Mathf.Min((float)Screen.height / (float)Screen.width, this.reference.y / this.reference.x);
		this.expectedSize = new Vector2(this.reference.y / num, this.reference.y);
	}

	private void LateUpdate()
	{
		this.rect.position = Vector3.zero;
		this.rect.sizeDelta = this.expectedSize;
	}
}
