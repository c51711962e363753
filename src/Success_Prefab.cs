/*
 * Drives one success (achievement) row in a list: UpdateSuccessItem copies the bound Success data
 * into its images and texts and picks one of three looks (in progress, complete but unclaimed, or
 * achieved). Gain_XP is the claim handler. It advances the success through its tiers, records
 * state, and starts the shared XP animation. The reward button stays locked from the claim until
 * that animation's OnEnd callback calls UpdateSuccess, which clears the lock and redraws the row.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Success_Prefab : MonoBehaviour
{
	public Image image_success;
	public Image progress_bar;
	public Image v_for_finished;
	public Text title_success;
	public Text description_success;
	public Text progress_success;
	public Text tFinished;
	public Button bGain_XP;
	public Text xpText;
	public Text successAchievedText;
	/// <summary>
	/// Holds the success data this row shows; both UpdateSuccessItem and Gain_XP read and change
	/// it.
	/// </summary>
	public Success thisSuccess = new Success ();
	/// <summary>
	/// Set by a claim and cleared when the XP animation ends; while it is true, Update locks the
	/// button every frame.
	/// </summary>
	bool buttonShouldBeDisabled = false;

	void Start ()
	{
		UpdateSuccessItem (true);
	}

	/// <summary>
	/// Pass updateText as false to leave the XP label text unchanged; the rest of the row is
	/// redrawn either way.
	/// </summary>
	public void UpdateSuccessItem (bool updateText = true)
	{
		// Returns early until the UI controller exists and the success has a key, so rows refresh
		// safely before setup.
		if (MenuManager.UIMainController == null || thisSuccess.key == null)
			return;
		
		if (image_success != null && image_success.sprite != null && thisSuccess != null && thisSuccess.sprite != null)
		{
			image_success.sprite = thisSuccess.sprite;
		}

		title_success.GetComponent<LocalizedText> ().UpdateKey (thisSuccess.key);
		if (description_success != null)
			description_success.GetComponent<LocalizedText> ().UpdateKey (thisSuccess.desc_key);
		if (updateText)
			xpText.text = "+" + thisSuccess.iXp_to_add.ToString () + " \nXP";
		progress_bar.fillAmount = thisSuccess.iActual_total / thisSuccess.iActual_objective;
		
		if (thisSuccess.bAchieved)
		{ 
            if (tFinished != null)
                tFinished.enabled = true;
            v_for_finished.enabled = true;
            successAchievedText.text = thisSuccess.iActual_total.ToString ();
			progress_success.gameObject.SetActive (false);
			successAchievedText.gameObject.SetActive (true);

		} else {
			if (tFinished != null)
                tFinished.enabled = false;
			
			v_for_finished.enabled = false;
			progress_bar.GetComponent<Image> ().enabled = true;
			progress_success.text = thisSuccess.iActual_total + " / " + thisSuccess.iActual_objective;
			progress_success.color = Color.white;
		}

		// Counts as complete only when the total reaches the objective and is not zero. For
		// example, 5 of 5 is complete, but 0 of 0 stays locked.
		if (thisSuccess.iActual_total >= thisSuccess.iActual_objective && thisSuccess.iActual_total != 0) // NOT LOCKED and complete !
		{
			bGain_XP.interactable = true;
			bGain_XP.enabled = true;
			progress_bar.sprite = MenuManager.UIMainController.images_bank [17];
			progress_bar.color = new Color32 (0xff, 0xca, 0xca, 0xff);
			bGain_XP.transform.GetComponent<Image> ().sprite = MenuManager.UIMainController.images_bank [8];
			xpText.color = CustomColors.greenOK;
			xpText.gameObject.GetComponent<Shadow> ().enabled = true;
			xpText.fontSize = 49;
			progress_bar.GetComponent<Image> ().enabled = true;
			bGain_XP.gameObject.GetComponent<Canvas>().sortingLayerName = "Button";
			
			// bNotified lets each completed, unclaimed success add one to the waiting count only
			// once, however often the row redraws. Gain_XP clears the flag and takes the one back
			// off.
			if (thisSuccess.inb_Palier <= 3 && thisSuccess.bNotified == false && !thisSuccess.bAchieved)
			{
				Success_Manager.instance.nb_success_waiting++;
				thisSuccess.bNotified = true;
			}

			xpText.gameObject.GetComponent<Animator> ().enabled = true;
		} else { // NOT COMPLETE
			bGain_XP.interactable = false;
			bGain_XP.enabled = false;
			progress_bar.sprite = MenuManager.UIMainController.images_bank [15];
			progress_bar.color = Color.white;
			bGain_XP.transform.GetComponent<Image> ().sprite = MenuManager.UIMainController.images_bank [5];
			xpText.color = CustomColors.necropalaceGrey;
			xpText.gameObject.GetComponent<Shadow> ().enabled = false;
			xpText.fontSize = 45;
			progress_bar.GetComponent<Image> ().enabled = true;
			xpText.gameObject.GetComponent<Animator> ().enabled = false;
			bGain_XP.gameObject.GetComponent<Canvas>().sortingLayerName = "Default";
		}
		// Runs after the complete/incomplete branch, so an achieved success always ends with a
		// hidden, disabled button and hidden bar, whatever that branch set.
		if (thisSuccess.bAchieved == true) {
			bGain_XP.interactable = false;
			bGain_XP.enabled = false;
			progress_bar.sprite = MenuManager.UIMainController.images_bank [16];
			progress_bar.color = Color.white;
			progress_bar.transform.parent.GetComponent<Image>().sprite = MenuManager.UIMainController.images_bank [16];

			progress_bar.GetComponent<Image> ().enabled = false;
			bGain_XP.transform.GetComponent<CanvasGroup> ().alpha = 0;

		}
	}

	// event de recompense
	public void Gain_XP ()
	{
		// Ignores the claim while the XP animation system reports it is not available.
		if (!XPAnims.Available)
			return;

		XPAnims.eStatus xpStatus = XPAnims.eStatus.grey;
		
		int addedXP = thisSuccess.iXp_to_add;
		int finalRaceBonus = 0;

		if (thisSuccess.inb_Palier < 3)
		{
			Success_Manager.instance.Up_Palier_Succes(thisSuccess);
			// After the manager call, compares the total with the threshold at index inb_Palier -
			// 1 to choose the normal XP animation status instead of grey.
			if (thisSuccess.inb_Palier < 3 && thisSuccess.iActual_total >= thisSuccess.value_palier[thisSuccess.inb_Palier - 1])
			{
				xpStatus = XPAnims.eStatus.normal;
			}

			finalRaceBonus = thisSuccess.iXp_to_add;
		}
		else if (thisSuccess.inb_Palier == 3)
		{
			bGain_XP.interactable = false;
			bGain_XP.enabled = false;	
			xpStatus = XPAnims.eStatus.hide;
			thisSuccess.inb_Palier++;
			// The save index comes from the key with "TITLESUCCESS_" removed, so "TITLESUCCESS_4"
			// writes slot 4.
			SaveManager.StatsSaveInfo.Paliers_Success[int.Parse(thisSuccess.key.Replace("TITLESUCCESS_", string.Empty))] = thisSuccess.inb_Palier;
			progress_bar.GetComponent<Image>().enabled = false;
			v_for_finished.enabled = true;

            Success_Manager.instance.iNumber_Success_Finished++;
		}
		MenuManager.RecordPlayerState ();
		MenuManager.UIMainController.xpAnims.SpawnNow ("success", addedXP, finalRaceBonus, xpText.gameObject, xpStatus);
		// The callback set here ends the button lock and redraws the row when the XP animation
		// finishes.
		MenuManager.UIMainController.xpAnims.OnEnd = () => UpdateSuccess ();
		DisableRewardButton();
		thisSuccess.bNotified = false;
		Success_Manager.instance.nb_success_waiting--;
		Success_Manager.instance.UpdateAllSuccessItem(false);
	}

	/// <summary>
	/// Applies the lock again every frame, so nothing else can make the button interactable or show
	/// the XP text while the animation runs.
	/// </summary>
	void Update()
	{
		if (buttonShouldBeDisabled)
		{
			bGain_XP.interactable = false;
			xpText.enabled = false;
		}
	}

	void DisableRewardButton()
	{
		buttonShouldBeDisabled = true;
	}

	void UpdateSuccess()
	{
		buttonShouldBeDisabled = false;
		xpText.enabled = true;
		UpdateSuccessItem(true);
	}

}
