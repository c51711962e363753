/*
 * Turns each Escape key press, which is also the Android back button, into closing one UI layer.
 * It checks the layers from top to bottom: tutorial bubble, duel wait panel, duel more-infos
 * panel, floating panel, and only then the serialized onBackButton event. The branches form an
 * else-if chain, so one press never closes two layers.
 */
using UnityEngine;
using UnityEngine.Events;

public class AndroidBackButtonListener : MonoBehaviour
{   
    public UnityEvent onBackButton;

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (TutorialBubbles.Instance != null && TutorialBubbles.Instance.HasBubble)
            {
                TutorialBubbles.Instance.OnPointerClick(null);
            }
            else if (MenuManager.UIMainController && MenuManager.UIMainController.duelMenuPanel.waitPanel.cancelButton.gameObject.activeInHierarchy)
            {
                MenuManager.UIMainController.duelMenuPanel.waitPanel.Close();
            }
            else if (MenuManager.UIMainController && MenuManager.UIMainController.duelMenuPanel.moreInfosPanel.transform.GetChild(0).gameObject.activeInHierarchy)
            {
                MenuManager.UIMainController.duelMenuPanel.moreInfosPanel.SetTrigger("Off");
            }
            else if (UI_FloatingPanelHandler.Instance != null && UI_FloatingPanelHandler.Instance.OnePanelIsActive())
            {
                // A floating panel that can't be closed swallows the press, and onBackButton is
                // not invoked.
                if (UI_FloatingPanelHandler.Instance.CanCloseActivePanel)
                {
                    UI_FloatingPanelHandler.Instance.CloseAll();
                    VizirManager.OverrideVizir = null;
                }
            }
            else if (!MenuManager.InfoPanelIsActive())
            {
                // GetPersistentEventCount counts only listeners set in the inspector, so listeners
                // added at runtime with AddListener are ignored here.
                if (TutorialBubbles.Instance == null || !TutorialBubbles.Instance.IsPlayingXPAnims)
                {
                    if (onBackButton.GetPersistentEventCount() > 0)
                    {
                        onBackButton.Invoke();
                    }
                }
            }
        }
    }
}
