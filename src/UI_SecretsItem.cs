using UnityEngine;
using UnityEngine.UI;

public class UI_SecretsItem : MonoBehaviour
{
	public Info_Secret iInfo_Secret;									// pour avoir les descriptions des objets/boutons

	public Image Secret_Sprite;											// Info_Secret sera remplis en code
	public Sprite lockedSecretSprite;

	public Sprite[] images_buttons;										// strips remplis en editeur

	public Image bouton_image;
	public Text title_text;												// Textes à remplir
	public Text num_text;
	public Text lvl_text;
    public Text xpText;

	public GameObject jumpToEndButton;                                  // A button to be taken to the last stage of the secret.

	public Canvas canvas;

	public Sprite[] normalButtonSprites;
	public Sprite[] pressedButtonSprites;

	// Update_Secret called when we load items in secret Page
	public void Update_Secret ()
	{
		// if the level to unlock has been reached
		if (SaveManager.PlayerSaveInfo.playerLevel >= iInfo_Secret.lvl_to_unlock) {
			// we unlock it
			iInfo_Secret.bUnlocked = true;

			if (bouton_image != null) {
				// then we replace the jumlock by the normal button based on index
				SetButtonSprites (iInfo_Secret.num_secret);

				// and it becomes interactable
				bouton_image.gameObject.GetComponent<Button> ().interactable = true;

				// set the secret stage title
				title_text.GetComponent<LocalizedText> ().UpdateKey ("SECRETS_TITLE_" + (iInfo_Secret.num_secret + 1));

				// set the layer ordering for the bouton shaddows
				canvas.sortingLayerName = "Button";
				// Unlocked items go on the "Button" layer so their shadows draw above locked
				// items, which sit at -1 on "Default".
				canvas.sortingOrder = 0;

                // Does reaching the end become available?
                jumpToEndButton.SetActive (SaveManager.PlayerSaveInfo.HasFinishedSecret (iInfo_Secret.num_secret) || GameManager.SecretAutoAccessToDialogs);
                xpText.gameObject.SetActive(true);
                // The XP reward is shown only until the secret is finished; afterwards the text is
                // empty but still active.
                xpText.text = SaveManager.PlayerSaveInfo.HasFinishedSecret(iInfo_Secret.num_secret) ? string.Empty : "+15\nXP";

				// colour on reached level and enabled shaddow
				SetTextsPlain (false, title_text, num_text, lvl_text);

				// set the icone of the corresponding level
				Secret_Sprite.sprite = iInfo_Secret.icone_secret;

				// and make it the right size
				Secret_Sprite.GetComponent<RectTransform> ().sizeDelta = new Vector2 (0, iInfo_Secret.sizeOffset * -2);
			}

		} else { // if level not yet reached
            if (bouton_image != null)
            {

                // contents
                title_text.GetComponent<LocalizedText>().UpdateKey("SECRETS_TITLE_UNKNOWN");

                // button
                bouton_image.gameObject.GetComponent<Button>().interactable = false;
                // Index 0 of images_buttons is the locked button strip.
                bouton_image.sprite = images_buttons[0];

                // layer ordering for the bouton shaddows
                canvas.sortingLayerName = "Default";
                canvas.sortingOrder = -1;

                // disable xp text
                xpText.gameObject.SetActive(false);

                // Plain text for all textes
                SetTextsPlain(true, title_text, num_text, lvl_text);

                // icone
                Secret_Sprite.sprite = lockedSecretSprite;

                // size
                Secret_Sprite.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
            }
		}
	}
		
	/// <summary>
	/// plain true greys the texts and hides their shadows; false restores the coloured, shadowed
	/// look.
	/// </summary>
	void SetTextsPlain(bool plain, params Text[] texts)
	{
		foreach (Text text in texts) {
			if (text.gameObject.GetComponent<Shadow> () != null) {
				text.gameObject.GetComponent<Shadow> ().enabled = !plain;
			}

			// get purple when tagged as this
			if (text.gameObject.tag == "secretSubButton") {
				text.color = plain ? CustomColors.necropalaceGrey : CustomColors.lightPurple;			
			}else{
				text.color = plain ? CustomColors.necropalaceGrey : CustomColors.buttonBeige;
			}



		}
	}

	/// <summary>
	/// Modulo lets fewer sprites than secrets cycle: with 3 sprites, secret 4 uses sprite 1.
	/// </summary>
	void SetButtonSprites(int index)
	{
		bouton_image.sprite = normalButtonSprites [index % normalButtonSprites.Length];
		SpriteState secretButtonSpriteState = bouton_image.GetComponent<Button> ().spriteState;
		secretButtonSpriteState.pressedSprite = pressedButtonSprites [index % pressedButtonSprites.Length];
		bouton_image.GetComponent<Button> ().spriteState = secretButtonSpriteState;
	}

	void OnDisable () {
		jumpToEndButton.GetComponent<Animator> ().enabled = false;
	}

	// activation des sons des boutons
	public void StartSecretRoom()
	{
		MenuManager.UIMainController.canvasAnimator.SetTrigger ("fromSecretsToGame");

		SoundManager.PlayClip (SoundManager.Menu_transition, 0);

		// The 0.6 second delay lets the transition animation and sound play before the game scene
		// starts.
		Invoke ("DoStartSecretRoom", 0.6f);
	}

	void DoStartSecretRoom()
	{
		// Checked again after the delay so a locked item never starts a game.
		if (iInfo_Secret.bUnlocked) {

			// Scroll position is saved so the secrets list can be restored on return.
			SaveManager.SecretScrollPos = MenuManager.UIMainController.secretScrollContentView.localPosition.y;

			MonoSingleton<GameManager>.instance.StartSecretGame (iInfo_Secret.binary, iInfo_Secret.num_secret, iInfo_Secret.num_secret + 1);


		}
	}

	public void OnClickButtonEffect()
	{
		MenuManager.UIMainController.ClickingButtons (false);
	}

	public void OnClickJumpToEnd()
	{
		// Flag must be set before StartSecretRoom, which reads nothing itself but hands off to the
		// game start.
		GameManager.JumpToEnd = true;
		StartSecretRoom ();
	}
}
