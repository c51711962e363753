/*
 * Gives a UI arrow press feedback. On pointer down, every Image under this object blends from
 * normalColor to pressedColor over 0.15 seconds, while one child image scales from scaleBounds.x
 * to scaleBounds.y. Releasing reverses the effect. The exit flags let the first exit during a
 * press reverse it once, and then the release skips reversing it again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mellarel;


public class WooshArrowTint : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
	private List<Image> colorableImages;
	private Image scalableImage;

	private bool exited; //the pointer has exited the button since pressed and before released
	private bool alreadyExited; //the pointer has exited the button since pressed
	private bool pressed;

	private float transitionTime = 0.15f;

	public Vector2 scaleBounds = new Vector2(0.85f, 1.7f);
	public Color normalColor = Color.white;
	public Color pressedColor = CustomColors.purple;

	void Awake()
	{
		colorableImages = GetComponentsInChildren<Image>(true).ToList();
		// Scales the first image that isn't this object's own Image, while the colour list still
		// includes this object's Image.
		scalableImage = colorableImages.Find(x => x != GetComponent<Image>());
	}

	void OnEnable()
	{
		ColorAndScale(normalColor, scaleBounds.x);
	}

	void TintArrow(bool b)
	{
		StopCoroutine(TintArrowCR(b));
		StartCoroutine(TintArrowCR(b));
	}

	IEnumerator TintArrowCR(bool b)
	{
		float counter = 0;
		while (counter < transitionTime)
		{
			float lerp = counter / transitionTime;
			// Blends linearly by elapsed fraction: at 0.075 s lerp is 0.5, giving a scale of 1.275
			// with the default bounds.
			Color col = b ? ((1 - lerp) * normalColor + (lerp) * pressedColor) : ((1 - lerp) * pressedColor + (lerp) * normalColor);
			float scale = b ? ((1 - lerp) * scaleBounds.x + (lerp) * scaleBounds.y) : ((1 - lerp) * scaleBounds.y + (lerp) * scaleBounds.x);
			ColorAndScale(col, scale);
			counter += Time.deltaTime;
			yield return null;
		}

		// The loop ends before lerp reaches 1, so the exact end state is set here.
		ColorAndScale(b ? pressedColor : normalColor, b ? scaleBounds.y : scaleBounds.x);
	}

	void ColorAndScale(Color col, float scale)
	{
		if (colorableImages != null)
		{
			foreach (Image image in colorableImages)
			{
				image.color = col;
			}
		}

		if (scalableImage != null)
		{
			scalableImage.transform.localScale = Vector3.one * scale;
		}
	}


	public void OnPointerDown(PointerEventData eventData)
	{
		TintArrow(true);
		exited = false;
		pressed = true;
		alreadyExited = false;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (!exited)
			TintArrow(false);
		pressed = false;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if (pressed && !alreadyExited)
		{
			TintArrow(false); //the first time the pointer exit, the button will turn back to normal color
		}
		exited = true;
		alreadyExited = true; //but not again
	}

}
