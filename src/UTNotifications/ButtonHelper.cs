/*
 * Keeps the text colour of a button in step with whether the button is interactable. Start caches
 * the button, its first child Text and that text's starting colour. Update repaints the text only
 * on the frame the interactable flag changes, using DisabledColor while the button is off.
 */
namespace UTNotifications
{
    using UnityEngine;
    using UnityEngine.UI;

    [RequireComponent(typeof (Button))]
    public class ButtonHelper : MonoBehaviour
    {
        public Color DisabledColor = new Color(0.462f, 0.482f, 0.494f);

        private Button button;
        /// <summary>
        /// Starts true, so a button that begins interactable causes no repaint, and one that begins
        /// disabled turns grey on its first Update.
        /// </summary>
        private bool lastInteractable = true;
        private Text text;
        private Color initialColor;

        private void Start()
        {
            this.button = GetComponent<Button>();
            this.text = this.transform.GetComponentInChildren<Text>();
            this.initialColor = this.text.color;
        }

        private void Update()
        {
            if (this.lastInteractable != this.button.interactable)
            {
                this.lastInteractable = this.button.interactable;
                this.text.color = this.lastInteractable ? this.initialColor : this.DisabledColor;
            }
        }
    }
}
