/*
 * Exposes the bubble's Text content as a property, plus an animator property that calls
 * GetComponent on every access.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_MainBubble : MonoBehaviour {
    public Text textComponent;

    public string text { get { return textComponent.text; } set { textComponent.text = value; } }
    public Animator animator { get { return GetComponent<Animator>(); } }
}
