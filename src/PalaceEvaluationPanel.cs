/*
 * Collects three slider ratings for a palace and sends them once all are chosen. Each slider
 * change writes its value into report. The send button is enabled only when every entry is nonzero
 * and the construction controller authorizes the vote. Holding the button fills a progress image;
 * when it completes, SendEvaluation sends the report, fires the Off trigger and unlocks the
 * palace.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PalaceEvaluationPanel : MonoBehaviour
{
    public UI_Slider slider1;
    public UI_Slider slider2;
    public UI_Slider slider3;
    public UI_Slider[] sliders;
    private int[] report;
    private bool sendEvaluationIsPressed;

    public Image sendEvaluationProgression;
    public Image sendEvaluationButton;
    public Sprite buttonEnabledSprite;
    public Sprite buttonDisabledSprite;

    void Awake()
    {
        slider1.InitializeValues(false, true, false, true);
        slider2.InitializeValues(false, true, false, true);
        slider3.InitializeValues(false, true, false, true);

        slider1.OnEvalChanged = OnChange;
        slider2.OnEvalChanged = OnChange;
        slider3.OnEvalChanged = OnChange;

        // report holds the ratings in slider order; 0 means not yet chosen.
        report = new int[3];
        sliders = new UI_Slider[] { slider1, slider2, slider3 };

        SetSendButtonEnabled(false);
    }
    public void Activate()
    {
        // Only sliders still at 0 are asked to oscillate.
        for (int z = 0; z < report.Length; z++)
        {
            if (report[z] == 0)
            {
                sliders[z].RequestOscillation();
            }
        }
    }

    void Update()
    {
        if (sendEvaluationProgression.gameObject.GetComponent<Button>().interactable)
        {
            // Checked only while the button is interactable; the hold state and progress image are
            // passed along, with SendEvaluation as the action.
            UI_Utils.CheckButtonPressed(sendEvaluationIsPressed, sendEvaluationProgression, () => SendEvaluation(), false);
        }
    }

    public void WaitingToSendEvaluation(bool down)
    {
        sendEvaluationIsPressed = down;

        if (!sendEvaluationIsPressed)
        {
            // Releasing early resets the fill, so a hold must start over.
            sendEvaluationProgression.fillAmount = 0f;
        }
    }

    //called when the button with the loading animation is pressed
    public void SendEvaluation()
    {
        sendEvaluationIsPressed = false;
        // Sends the three ratings in slider order through the connection check.
        NetworkManager.CheckMellarelConnectionAndMakeAction(() => NetworkManager.EvaluatePalace(!GameManager.BinaryMode, report[0], report[1], report[2]), true);
        GetComponent<Animator>().SetTrigger("Off");
        MenuManager.UIConstructionController.DisableValidateButton();
        UnlockPalace();
    }

    public void OnChange(UI_Slider source, int val)
    {
        // Any source other than slider1 or slider2 is stored at index 2.
        report[source == slider1 ? 0 : source == slider2 ? 1 : 2] = val;
        UpdateButton();
    }


    public void UnlockPalace()
    {
        GameManager.PalaceIsLocked = false;
    }

    public void UpdateButton()
    {
        SetSendButtonEnabled(AllChoicesSet() && MenuManager.UIConstructionController.VoteIsAuthorized);
    }

    private void SetSendButtonEnabled(bool enabled)
    {
        sendEvaluationProgression.gameObject.GetComponent<Button>().interactable = enabled;
        sendEvaluationButton.sprite = enabled ? buttonEnabledSprite : buttonDisabledSprite;

        // The EventTriggers are toggled along with the button, so the hold handlers also stop
        // while it is disabled.
        foreach (EventTrigger eventTrigger in sendEvaluationProgression.gameObject.GetComponents<EventTrigger>())
        {
            eventTrigger.enabled = enabled;
        }
    }

    bool AllChoicesSet()
    {
        bool ret = true;

        for (int z = 0; z < report.Length; z++)
        {
            if (report[z] == 0)
            {
                ret = false;
            }
        }
        return ret;
    }
}
