/*
 * Tracks a list of full-screen floating panels and reports whether any is active, or whether an
 * active one has the closablePanel tag. Closes panels by firing per-group Animator triggers.
 * Instance points at the handler that awoke last.
 */
using System.Collections.Generic;
using UnityEngine;

public class UI_FloatingPanelHandler : MonoBehaviour 
{

    const string closablePanelTag = "closablePanel";

    public List<RectTransform> m_allWholePanelFloatingPanel;
    public List<PanelCloseCommands> closeCommands;
    public static UI_FloatingPanelHandler Instance {
        get;
        private set;
    }


    void Awake() {
        Instance = this;
    }
    

    public bool OnePanelIsActive() {
        return m_allWholePanelFloatingPanel.Exists(x => x.gameObject.activeInHierarchy);
    }

    public bool CanCloseActivePanel => m_allWholePanelFloatingPanel.Find(x => x.gameObject.activeInHierarchy && x.tag == closablePanelTag) != null;

    public void CloseAll() {
        foreach (var info in closeCommands) {
            foreach (var anim in info.animators) {
                // Animators in the layer-0 state "New State" are skipped; every other animator
                // receives the group's trigger.
                if (anim.GetCurrentAnimatorStateInfo(0).IsName("New State") && !anim.GetCurrentAnimatorStateInfo(0).IsName("BubbleSuccessOpen") &&
                    !anim.GetCurrentAnimatorStateInfo(0).IsName("Unlock01")) {
                    continue;
                }

                anim.SetTrigger(info.name);
            }
        }
    }

    [System.Serializable]
    public class PanelCloseCommands {
        [Tooltip("the name of the trigger to set when wanting to close the panel")]
        public string name;
        public List<Animator> animators;
    }
}
