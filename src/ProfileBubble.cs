/*
 * When enabled, passes the bubble text's current color to the profile menu before making the text
 * itself transparent, so that color is not lost.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProfileBubble : MonoBehaviour {
    public UI_ProfilMenu profil;
    public Text bubbleText;

    private void OnEnable() {
        profil.OnBubbleEnabled(bubbleText.color);

        // hide the real text
        bubbleText.color = Color.clear;
    }
}
