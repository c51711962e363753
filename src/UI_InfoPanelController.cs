/*
 * Drives a modal panel with three mutually exclusive subpanels: info, wait and choice. They sit in
 * a container that can be rotated by 180 degrees. Display methods store a callback and close
 * flags. The matching click handlers hide all subpanels when the flag is set, then invoke the
 * callback. A main choice styles its buttons from the ChoiceData entry matching its eMainChoice;
 * otherwise the save-choice panel and buttons are shown, with their texts filled by
 * ActivateSaveChoicePanel from local and distant player info.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_InfoPanelController : MonoBehaviour {
    private enum eInfoType
    {
        None,
        Info,
        Wait,
        Choice
    }

    public enum eMainChoice
    {
        None,
        Suicide,
        SuicideOnSwitch,
        RestartQuest,
        Default,
        FirstAuthentication,
        MajorUpdate,
        RateOnStore,
        Abandon,
        MinorUpdate
    }

    /// <summary>
    /// Button styling for a single eMainChoice, set up in the inspector through m_dictionaryData.
    /// </summary>
    [System.Serializable]
    public struct ChoiceData
    {
        public eMainChoice choice;
        public Sprite yesSprite;
        public Sprite noSprite;
        public Sprite yesPressedSprite;
        public Sprite noPressedSprite;
        public Color yesColor;
        public Color noColor;
        public string yesTextKey;
        public string noTextKey;
        public float yesScaleY;
        public float noScaleY;
        public bool displayStars;
    }

    public RectTransform m_panelIntermediaire;

    public RectTransform m_waitPanel;
    public Text m_waitText;
    public Button m_cancelButton;

    public RectTransform m_infoPanel;
    public LocalizedText m_infoText;
    public LocalizedText m_infoTitle;
    public GameObject rateStars;


    private System.Action m_onConfirmAction;
    private bool m_closeOnOk;

    /// <summary>
    /// Searched linearly by choice. When no entry matches, Find returns a default struct: null
    /// sprites, fully transparent colours and zero Y scales.
    /// </summary>
    public List<ChoiceData> m_dictionaryData;

    public RectTransform m_choicePanel;
    public LocalizedText m_choiceText;
    public LocalizedText m_choiceTitle;
    public LocalizedText m_yesText;
    public LocalizedText m_noText;
    public Image m_yesImage;
    public Image m_noImage;

    public System.Action<bool> CurrentActionResponse;

    public RectTransform m_saveChoicePanel;
    public LocalizedText m_localSaveText;
    public LocalizedText m_distantSaveText;


    public RectTransform m_mainChoiceButtons;
    public RectTransform m_saveChoiceButtons;

    bool m_closeOnYes;
    bool m_closeOnNo;

    /// <summary>
    /// Hides all three subpanels and clears any rotation, so nothing is visible until a display
    /// method is called.
    /// </summary>
    void Awake()
    {
        ActivatePanel(eInfoType.None, false);
    }

    void Start()
    {
    }

    public bool InfoPanelIsActive()
    {
        return m_waitPanel.gameObject.activeInHierarchy || m_infoPanel.gameObject.activeInHierarchy || m_choicePanel.gameObject.activeInHierarchy;
    }

    /// <summary>
    /// A reverse value of true turns the whole container upside down about the z axis. Every
    /// non-reversed call resets the rotation to 0.
    /// </summary>
    private void ActivatePanel(eInfoType type, bool reverse)
    {
        m_panelIntermediaire.rotation = Quaternion.AngleAxis(reverse ? 180 : 0, Vector3.forward);
        m_infoPanel.gameObject.SetActive(type == eInfoType.Info);
        m_waitPanel.gameObject.SetActive(type == eInfoType.Wait);
        m_choicePanel.gameObject.SetActive(type == eInfoType.Choice);
    }

    /// <summary>
    /// Does not go through ActivatePanel, so the other subpanels and the current rotation are left
    /// as they are.
    /// </summary>
    public void ActivateWaitPanel(string messageKey, bool canCancel, string sName)
    {
        m_waitPanel.gameObject.SetActive(true);
        m_waitText.GetComponent<LocalizedText>().UpdateKey(messageKey, new string[] { sName });
        m_cancelButton.gameObject.SetActive(canCancel);
    }

    public void DeactivateWaitPanel()
    {
        m_waitPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Cycles the trailing dots: "Waiting" becomes "Waiting.", then "Waiting..", then "Waiting...".
    /// Removing ".." then turns "..." back into "." Any other ".." in the text is stripped too.
    /// </summary>
    public void UpdateWaitingRankedText()
    {
        if (m_waitText.text.Contains("..."))
        {
            m_waitText.text = m_waitText.text.Replace("..", string.Empty);
        }
        else
        {
            m_waitText.text += ".";
        }
    }

    public void OnClickCancelRankedGame()
    {
        Debug.LogWarning("Should not be there");
    }

    public void DeactivateCancelButton()
    {
        m_cancelButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only the message receives forcedArgs; the title key is shown without arguments.
    /// </summary>
    public void DisplayMessage(string messageKey, string titleKey, System.Action onConfirm, bool closeOnOk, params object[] forcedArgs)
    {
        ActivatePanel(eInfoType.Info, false);
        m_infoTitle.UpdateKey(titleKey);
        m_infoText.UpdateKey(messageKey, forcedArgs);
        m_onConfirmAction = onConfirm;

        m_closeOnOk = closeOnOk;
    }

    /// <summary>
    /// Closing happens before the callback, so a callback that opens another panel keeps that panel
    /// visible.
    /// </summary>
    public void OnClickOkErrorMessage()
    {
        if (m_closeOnOk)
        {
            ActivatePanel(eInfoType.None, false);
        }
        if (m_onConfirmAction != null)
        {
            m_onConfirmAction();
        }
    }

    private static System.Action<bool> anp;
    public void DisplayChoiceMessage(string messageKey, string titleKey, System.Action<bool> response, eMainChoice choice, bool reverse, bool mainChoice, bool closeOnYes, bool closeOnNo)
    {
        ActivatePanel(eInfoType.Choice, reverse);
        // A main choice shows the styled yes/no buttons, and any other choice shows the
        // save-choice panel and its buttons.
        m_saveChoicePanel.gameObject.SetActive(!mainChoice);
        m_mainChoiceButtons.gameObject.SetActive(mainChoice);
        m_saveChoiceButtons.gameObject.SetActive(!mainChoice);

        m_choiceText.UpdateKey(messageKey);
        m_choiceTitle.UpdateKey(titleKey);

        if (mainChoice)
        {
            ChoiceData C = m_dictionaryData.Find(x => x.choice == choice);
            m_yesText.UpdateKey(C.yesTextKey);
            m_noText.UpdateKey(C.noTextKey);
            m_yesImage.sprite = C.yesSprite;
            rateStars.SetActive(C.displayStars);
            // SpriteState is a struct, so it is copied, edited and assigned back to the Button for
            // the change to take effect.
            SpriteState spriteState = m_yesImage.GetComponent<Button>().spriteState;
            spriteState.pressedSprite = C.yesPressedSprite;
            m_yesImage.GetComponent<Button>().spriteState = spriteState;

            m_noImage.sprite = C.noSprite;
            SpriteState spriteState2 = m_noImage.GetComponent<Button>().spriteState;
            spriteState2.pressedSprite = C.noPressedSprite;
            m_noImage.GetComponent<Button>().spriteState = spriteState2;

            m_yesImage.color = C.yesColor;
            m_noImage.color = C.noColor;

            // C.yesScaleY
            m_yesImage.GetComponent<RectTransform>().localScale = new Vector3(1, C.yesScaleY, 1);
            // C.noScaleY
            m_noImage.GetComponent<RectTransform>().localScale = new Vector3(1, C.noScaleY, 1);
        }


        CurrentActionResponse = response;
        // A null response is swapped for a no-op, so OnClickChoiceYes and OnClickChoiceNo can call
        // it without a check.
        if (CurrentActionResponse == null)
        {
            Debug.LogWarning("No callback set for this choice. This should not happen");
            CurrentActionResponse = (b) => { };
        }
        m_closeOnYes = closeOnYes;
        m_closeOnNo = closeOnNo;
    }

    /// <summary>
    /// When m_closeOnYes is false, the choice panel stays open after the callback runs.
    /// </summary>
    public void OnClickChoiceYes()
    {
        if (m_closeOnYes)
        {
            ActivatePanel(eInfoType.None, false);
        }
        CurrentActionResponse(true);
    }

    public void OnClickChoiceNo()
    {
        if (m_closeOnNo)
        {
            ActivatePanel(eInfoType.None, false);
        }
        CurrentActionResponse(false);
    }

    /// <summary>
    /// Does not show any panel by itself. The texts receive pseudo, level and money in that order,
    /// and the firewall flags are copied into NetworkManager's static fields.
    /// </summary>
    public void ActivateSaveChoicePanel(SaveManager.PlayerInfo local, SaveManager.PlayerInfo distant)
    {
        NetworkManager.LocalFireWall = local.BoughtFirewallAmethyst;
        NetworkManager.DistantFireWall = distant.BoughtFirewallAmethyst;
        m_localSaveText.UpdateText(new string[] { local.pseudo, local.playerLevel.ToString(), local.virtualMoney.ToString() });
        m_distantSaveText.UpdateText(new string[] { distant.pseudo, distant.playerLevel.ToString(), distant.virtualMoney.ToString() });
    }

    /// <summary>
    /// Hides only the choice subpanel and leaves the container rotation unchanged.
    /// </summary>
    public void DeactivateChoicePanel()
    {
        m_choicePanel.gameObject.SetActive(false);
    }
}
