/*
 * Drives the loyalty button's look and interactivity from the state of a LoyaltyPanel. After the
 * first save load, each frame it calls the panel's ApplicationLaunched once, as soon as a time
 * source exists. It then picks one of four states: Disabled when no time is available, LostRewards
 * when the panel flags a reset, Enticing when rewards can be claimed, and Enabled otherwise.
 * SetState repaints only when the state changes, unless a refresh is forced.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoyaltyButton : MonoBehaviour
{
    public LoyaltyPanel panel;
    public GameObject giftMarker;
    public Image buttonImage;
    public Canvas canvas;
    Button button;
    Animator buttonAnimator;

    enum ButtonState { Enabled, Disabled, Enticing, LostRewards }
    ButtonState state;

    /// <summary>
    /// Time counts as defined when the panel's timer override is on or NetworkManager.Now has a
    /// value.
    /// </summary>
    bool IsTimeDefined { get { return panel.overrideLoyaltyTimer || NetworkManager.Now.HasValue; } }

    bool launched;

    void Awake()
    {
        button = GetComponent<Button>();
        buttonAnimator = GetComponent<Animator>();
        // The state field starts as Enabled, the enum's default, so this call differs from it and
        // the disabled visuals are applied.
        SetState(ButtonState.Disabled);
    }

    /// <summary>
    /// Forcing the refresh re-applies every visual on enable, even when the chosen state has not
    /// changed.
    /// </summary>
    void OnEnable() { UpdateButtonState(true); }

    void Update()
    {
        if (!SaveManager.FirstLoadIsDone)
            return;

        // The launched flag limits the panel's launch check to one call for the life of this
        // component.
        if (!launched && IsTimeDefined)
            FirstLaunch();
        
        UpdateButtonState();
    }

    void FirstLaunch()
    {
        panel.ApplicationLaunched();
        launched = true;
    }

    void UpdateButtonState(bool forceRefresh = false)
    {
        // Lost rewards are tested before the available count, so a pending reset shows red even
        // while AvailableRewards is above zero.
        if (!IsTimeDefined)
            SetState(ButtonState.Disabled, forceRefresh);

        else if (panel.ShouldResetRewards)
            SetState(ButtonState.LostRewards, forceRefresh);

        else if (panel.AvailableRewards > 0)
            SetState(ButtonState.Enticing, forceRefresh);

        else
            SetState(ButtonState.Enabled, forceRefresh);
    }

    void SetState(ButtonState state, bool forceRefresh = false)
    {
        if (this.state == state && !forceRefresh)
            return;

        this.state = state;
        button.interactable = state != ButtonState.Disabled;
        canvas.sortingLayerName = state == ButtonState.Disabled ? "Default" : "Button";
        giftMarker.SetActive(state == ButtonState.Enticing || state == ButtonState.LostRewards);
        giftMarker.GetComponent<Text>().color = state == ButtonState.Enticing ? CustomColors.greenXP : CustomColors.darkRed;
        // The key is the base plus "READY" or "LOST". Hidden states also get the "LOST" key and
        // dark red text.
        giftMarker.GetComponent<LocalizedText>().UpdateKey("LOYALTYPROGRAM_BUTTON_GIFT" + (state == ButtonState.Enticing ? "READY" : "LOST"));
        buttonImage.color = state == ButtonState.Disabled ? CustomColors.necropalaceGreyTransparent : CustomColors.buttonBeige;
        buttonAnimator.SetBool("Blinking", state == ButtonState.Enticing);
        buttonAnimator.SetBool("BlinkingRed", state == ButtonState.LostRewards);
    }
}
