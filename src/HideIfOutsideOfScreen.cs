/*
 * Each frame, scales a UI element to zero when its world corners, projected through the main
 * camera into viewport space, fall outside the 0 to 1 range on the chosen axis, and back to one
 * when any part shows.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class HideIfOutsideOfScreen : MonoBehaviour {
    private enum HideAxe {
        Vertical,
        Horizontal,
        Both
    }

    [SerializeField] HideAxe axe = HideAxe.Vertical;

    RectTransform rectTransform;
    Vector3[] corners = new Vector3[] { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero };
    Vector3 worldPointBot = Vector3.zero;
    Vector3 worldPointTop = Vector3.zero;

    void Awake() {
        rectTransform = GetComponent<RectTransform>();
    }

    void Update() {
        if (axe == HideAxe.Both) {
            transform.localScale = InViewportCameraBoth() ? Vector3.one : Vector3.zero;
        }
        else {
            transform.localScale = InViewPortCamera() ? Vector3.one : Vector3.zero;
        }
    }

    bool InViewPortCamera() {
        // Scale is reset first because a zero-scaled rect has collapsed corners, so a hidden
        // element could otherwise never reappear.
        transform.localScale = Vector3.one;
        rectTransform.GetWorldCorners(corners);
        worldPointBot = Camera.main.WorldToViewportPoint(corners[0]);
        // Corners come bottom-left, top-left, top-right, bottom-right, so index 3 gives the
        // horizontal span and index 1 the vertical span.
        worldPointTop = Camera.main.WorldToViewportPoint(corners[axe == HideAxe.Horizontal ? 3 : 1]);
        return IsInViewPort(worldPointTop, worldPointBot);
    }

    bool InViewportCameraBoth() {
        transform.localScale = Vector3.one;
        rectTransform.GetWorldCorners(corners);
        Vector3 min = Camera.main.WorldToViewportPoint(corners[0]);
        Vector3 max = min;
        foreach (Vector3 corner in corners) {
            Vector3 point = Camera.main.WorldToViewportPoint(corner);
            min = Vector3.Min(min, point);
            max = Vector3.Max(max, point);
        }
        // Overlap test on the bounding box: min.x -0.5 with max.x 0.2 still counts as visible.
        return min.x <= 1 && max.x >= 0 && min.y <= 1 && max.y >= 0;
    }

    bool IsInViewPort(Vector3 point) {
        if (axe == HideAxe.Vertical) return point.y >= 0 && point.y <= 1;
        else if (axe == HideAxe.Horizontal) return point.x >= 0 && point.x <= 1;
        else return (point.x >= 0 && point.x <= 1)
                && (point.y >= 0 && point.y <= 1);
    }

    bool IsInViewPort(Vector3 pointTop, Vector3 pointBot) {
        // Catches an element wider than the screen, e.g. bot.y -0.2 and top.y 1.3, where neither
        // endpoint lies inside.
        bool spansScreen = axe == HideAxe.Horizontal
            ? (pointBot.x <= 0 && pointTop.x >= 1)
            : (pointBot.y <= 0 && pointTop.y >= 1);
        return spansScreen || IsInViewPort(pointTop) || IsInViewPort(pointBot); 
    }
}
