/*
 * Each frame sets the CanvasGroup's opacity from listenTo's x scale, squared, and hides the group
 * when disabled.
 */
using UnityEngine;

[RequireComponent (typeof (CanvasGroup))]
public class FadeInWithScale : MonoBehaviour
{
    public Transform listenTo;
    CanvasGroup canvasGroup;

    void Awake ()
    {
        canvasGroup = GetComponent<CanvasGroup> ();
    }
    void Update ()
    {
        // Squaring makes the fade lag the scale: x scale 0.5 gives alpha 0.25.
        canvasGroup.alpha = listenTo.localScale.x * listenTo.localScale.x;
    }
    void OnDisable ()
    {
        canvasGroup.alpha = 0f;
    }
}
