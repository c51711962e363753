/*
 * Shows the result of a palace's certification. Feed builds a new mini palace preview and switches
 * the icon, texts and buttons between the certified and refused variants, while Open and Close
 * fire the panel's Animator triggers. A certified result offers a reward button whose XP is
 * granted at most once per Feed.
 */
using UnityEngine;
using UnityEngine.UI;


public class UI_PalaceRewardPanel : MonoBehaviour {

	/// <summary>
	/// XP amount spawned by OnClickReward.
	/// </summary>
	public static int k_rewardXPdefaultValue = 50;

	public Animator m_myAnimator;
	[Space(5f)]
	public UI_MiniPalace m_miniPalacePrefab;
	public UI_CreatedPalace m_createdPalacePrefab;
	public RectTransform m_miniPalaceParent;
	public Image m_certifiedImage;
	public Image m_refusedImage;
	public LocalizedText m_title;
	public LocalizedText m_firstText;
	public LocalizedText m_secondText;
	public RectTransform m_buttonPanel;
	public RectTransform m_closePanel;
	public Image m_chest;

	//////////////////////////////////////////////////////////////////////////////

	bool m_hadReward;
	UI_MiniPalace m_miniPalace;

	//////////////////////////////////////////////////////////////////////////////

	public void Open(){
		m_myAnimator.SetTrigger("On");

	}
	void Close(){
		m_myAnimator.SetTrigger("Off");

	}

	public void Feed(SaveManager.LevelInfo level){
		m_hadReward = false;

		bool isCertif = level.type == SaveManager.eLevelType.Certified;

		// Only one preview exists at a time; the previous one is destroyed before the new one is
		// made.
		if (m_miniPalace != null){
			Destroy(m_miniPalace.gameObject);
		}
		UI_MiniPalace miniP = Instantiate(m_miniPalacePrefab);
		m_miniPalace = miniP;
		miniP.transform.SetParent(m_miniPalaceParent, false);
		miniP.DisplayMiniPalaceContent(level, UI_MiniPalace.eMode.Reward);

		Utils.WaitAndMakeAction(2, delegate {
			// A later Feed may have destroyed this preview before the delayed action runs; Unity's
			// overloaded null comparison catches that.
			if (miniP == null) return;
			miniP.m_minipalaceCanvas.sortingLayerName = "FloatingPanel";
			miniP.m_backgroundCanvas.sortingLayerName = "FloatingPanel";
		});

		m_certifiedImage.gameObject.SetActive(isCertif);
		m_refusedImage.gameObject.SetActive(!isCertif);
		m_title.UpdateKey(isCertif? "CERTIF_REWARD_PANEL_TITLE_CERTIF" :
								    "CERTIF_REWARD_PANEL_TITLE_REFUSE");
		m_firstText.UpdateKey(isCertif? "CERTIF_REWARD_PANEL_FIRST_CERTIF" :
								        "CERTIF_REWARD_PANEL_FIRST_REFUSE");
		// The colour comes from the prefab's m_colors, indexed by the level type's integer value.
		m_firstText.GetComponent<Text>().color = m_createdPalacePrefab.m_colors[(int)level.type];
		m_secondText.UpdateKey(isCertif? "CERTIF_REWARD_PANEL_SECOND_CERTIF": "CERTIF_REWARD_PANEL_SECOND_REFUSE");

		m_buttonPanel.gameObject.SetActive(isCertif);
		m_closePanel.gameObject.SetActive(!isCertif);

		// Rebuilds the canvases now so the new texts are laid out at once.
		Canvas.ForceUpdateCanvases();
	}


	//////////////////////////////////////////////////////////////////////////////

	public void OnClickClose(){
		Close();
	}

	public void OnClickReward(){
		if (!m_hadReward ){
			MenuManager.UIMainController.xpAnims.SpawnXP(k_rewardXPdefaultValue, m_chest.gameObject);
			m_hadReward = true;
		}

		Close();
	}
}
