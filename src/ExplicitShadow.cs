/*
 * Makes this Image mirror another Image every frame, in edit mode too: it copies the sprite,
 * anchors, size, scale and position shifted by offset, and optionally the target's alpha, while
 * keeping its own color otherwise.
 */
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(Image))]
[ExecuteInEditMode]
public class ExplicitShadow : MonoBehaviour
{
    private Image image;
    private RectTransform rect;

    public Image shadowedImage;
    private RectTransform shadowedRect;

    public Color color;
    public bool useGraphicAlpha;

    public Vector2 offset;

    void Update()
    {
        if (image == null)
            image = GetComponent<Image>();
        if (rect == null)
            rect = GetComponent<RectTransform>();
        // References are fetched lazily on each Update until found, so shadowedImage must be
        // assigned before the first frame.
        if (shadowedRect == null)
            shadowedRect = shadowedImage.GetComponent<RectTransform>();

        image.sprite = shadowedImage.sprite;
        if (useGraphicAlpha)
        {
            Color col = image.color;
            col.a = shadowedImage.color.a;
            image.color = col;
        }
        rect.anchorMin = shadowedRect.anchorMin;
        rect.anchorMax = shadowedRect.anchorMax;
        rect.sizeDelta = shadowedRect.sizeDelta;
        // Example: a target at (10, 20) with offset (4, -4) places this image at (14, 16).
        rect.anchoredPosition = shadowedRect.anchoredPosition + offset;
        rect.localScale = shadowedRect.localScale;
    }
}
