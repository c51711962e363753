/*
 * Controls the profile menu. On enable it shows the secondary-vizir and edit controls only when
 * the saved player level reaches each feature's unlock level, hides the main profile button and
 * refreshes the money display. It remembers the last orb passed to WaitAndActivateParticles, so
 * the particles can be replayed on a later enable, hidden, or restarted by
 * UI_ProfilePageParticlesHandler. Quote text goes through quoteKey: LoadQuote copies the equipped
 * quote index from the save into the store, UpdateBubble takes the active quote's Id, and
 * OnBubbleEnabled, called by ProfileBubble, writes that key into quoteBubbleText in the color it
 * is given.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UI_ProfilMenu : MonoBehaviour {
    #region Serialized Scene References
    public GameObject secondaryVizir;
    public GameObject editMainVizir;
    public GameObject editSecondaryVizir;

    public InputField playerNameInputField;

    public GameObject adsButton;
    public GameObject adsXPText;

    private String quoteKey;
    public Text quoteBubbleText;

    public Button m_adButton;
    #endregion

    #region Internal References
    private OrbsIdentifier currentOrb;
    #endregion

    private void Awake() {
        // Every edit of the name field is passed to Utils.ValidateCharacters.
        playerNameInputField.onValueChanged.AddListener((a) => {
            Utils.ValidateCharacters(playerNameInputField);
        });
    }

    private void OnEnable() {
        if(currentOrb != null)
            WaitAndActivateParticles(currentOrb);

        // Both secondary-vizir controls share the "binary" unlock level, while main vizir editing
        // uses "profile".
        secondaryVizir.SetActive((SaveManager.PlayerSaveInfo.playerLevel >= LockedContent.GetUnlockLevelFor("binary")));
        editMainVizir.SetActive((SaveManager.PlayerSaveInfo.playerLevel >= LockedContent.GetUnlockLevelFor("profile")));
        editSecondaryVizir.SetActive((SaveManager.PlayerSaveInfo.playerLevel >= LockedContent.GetUnlockLevelFor("binary")));

        MenuManager.UIMainController.profilButton.HideMainMenuNotifications();
        MenuManager.UIMainController.profilButton.gameObject.SetActive( false );

        MenuManager.UIMainController.Actualise_Money_UI(true);
    }

    public void HideParticles() {
        if( currentOrb != null)
            currentOrb.SetParticlesVisible(false);
    }

    public void WaitAndActivateParticles() {
        if( currentOrb != null)
            WaitAndActivateParticles(currentOrb);
    }

    /// <summary>
    /// The orb is stored even while the menu is inactive, so OnEnable replays it later; when
    /// active, its particles are hidden and shown again after 0.8 s.
    /// </summary>
    public void WaitAndActivateParticles( OrbsIdentifier orb) {
        currentOrb = orb;

        if( gameObject.activeInHierarchy )
            Utils.DoWaitDo( () => {
                orb.SetParticlesVisible(false);
            }, 0.8f, () => orb.SetParticlesVisible(true) );
    }

    public void OnClickOpenDeleteProfile() {
        // No more erase profile
        Debug.LogWarning("Should not exist anymore");
    }

    public void UpdateBubble() {
        quoteKey = StoreManager.ActiveQuote.Id;
    }

    public void OnBubbleEnabled(Color col) {
        TextBubbleDisplay.LocalizedWriteToBubble( quoteKey, quoteBubbleText, col );
    }

    /// <summary>
    /// OnBubbleEnabled reads quoteKey, which stays null until UpdateBubble has run, so this must
    /// come before the bubble is enabled.
    /// </summary>
    public void LoadQuote() {
        StoreManager.instance._iDevise_Active = SaveManager.PlayerSaveInfo.iQuoteEquiped;
        UpdateBubble();
    }

    public void SetAdButtonInteractability(bool interactable) {
        m_adButton.interactable = interactable;
    }
}
