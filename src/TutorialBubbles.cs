/*
 * Shows one tutorial help bubble at a time over the menus, picked from a configured list by player
 * level, by whether the bubble's parent object is active in the hierarchy, and by whether it was
 * read before. Awake adds an enabler to each distinct parent, so enabling a parent triggers Poll.
 * Start restores the saved read flags and then sets ready, which PollCR waits on. PollCR waits for
 * blocking UI, picks the first eligible bubble and runs DisplayBubble. A click marks the bubble
 * read, saves it, closes it through the Animator, and then either polls again or runs the bubble's
 * onClick action. The polling, displaying and acceptsClick flags keep Poll from starting a second
 * coroutine while one runs and keep clicks out during a display.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TutorialBubbles : MonoBehaviour, UnityEngine.EventSystems.IPointerDownHandler, UnityEngine.EventSystems.IPointerClickHandler
{

    /// <summary>
    /// Assigned in Awake, so it refers to the most recently awoken component.
    /// </summary>
    public static TutorialBubbles Instance { get; private set; }
    public TutorialBubble bubble;
    public RectTransform bubbleContainer;
    public Text bubbleText;

    /// <summary>
    /// Joined with a bubble's id to form both the saved read key and the localization key. The
    /// localization key goes through int.Parse, so for id "03" the text key ends in "3" while the
    /// saved key ends in "03".
    /// </summary>
    public string localizationKeyPrefix;

    /// <summary>
    /// Seconds between the bubble being laid out and AcceptsClick being invoked.
    /// </summary>
    public float clickDelay;
    /// <summary>
    /// Used in MakebubbleAction before the click effect, again before onClick runs, and added to
    /// pollDelay before the next poll.
    /// </summary>
    public float interActionDelay;
    /// <summary>
    /// When true, clicking a bubble that has persistent onClick listeners runs that action instead
    /// of polling right away.
    /// </summary>
    public bool useActions;

    /// <summary>
    /// Order matters: PollCR shows the first entry that passes every check.
    /// </summary>
    public List<TutorialHelpBubble> bubbles;
    public List<Image> colorable;

    public enum eTutorialBubblePointer { up, down, left, right, topleft, topright, extremetopleft, downleft }

    [System.Serializable]
    public class TutorialHelpBubble
    {
        public string name;
        public string id;
        public GameObject parent;
        public Transform target;

        /// <summary>
        /// UpdateAvailability only ever sets this to true; nothing here sets it back to false.
        /// </summary>
        public bool available { get; set; }
        public bool read { get; set; }

        public eTutorialBubblePointer pointerDirection;

        /// <summary>
        /// Player level threshold. The bubble counts as available at this level or above, or only
        /// at exactly this level when onlyCheckAtLevel is set.
        /// </summary>
        public int availableAt;
        /// <summary>
        /// If this is false while the bubble is still the active one, the next PollCR shows nothing
        /// and only clears active, so the poll after that searches again.
        /// </summary>
        public bool pollAfter;

        public float pollDelay;

        public bool onlyCheckAtLevel;

        /// <summary>
        /// PollCR skips any bubble whose flag is false.
        /// </summary>
        [HideInInspector]
        public bool active;
        public UnityEvent onClick;

    }

    /// <summary>
    /// The bubble currently or last shown. PollCR replaces it, and Update clears it when the bubble
    /// leaves the viewport.
    /// </summary>
    TutorialHelpBubble active;

    /// <summary>
    /// Set once the saved read flags have been applied. PollCR spins until then.
    /// </summary>
    bool ready = false;

    bool polling;
    bool displaying;

    bool acceptsClick;
    /// <summary>
    /// Enabled only while a bubble is active, so the pointer handlers on this object receive events
    /// only then.
    /// </summary>
    Image raycastTarget;


    /// <summary>
    /// Distinct parents in list order. Bubbles that share a parent contribute it once.
    /// </summary>
    private List<GameObject> AllParents
    {
        get
        {
            List<GameObject> parents = new List<GameObject>();
            foreach (TutorialHelpBubble t in bubbles)
            {
                if (!parents.Contains(t.parent))
                {
                    parents.Add(t.parent);
                }
            }
            return parents;
        }
    }

    private void Awake()
    {
        Instance = this;

        // One enabler per distinct parent, so enabling a shared parent triggers a single poll.
        foreach (GameObject go in AllParents)
        {
            TutorialHelpEnabler enabler = go.AddComponent<TutorialHelpEnabler>();
            enabler.tutorialBubbles = this;
        }
        raycastTarget = GetComponent<Image>();
    }
    /// <summary>
    /// Added at runtime. Each time its object is enabled, it waits pollDelay seconds and then polls
    /// with wait set to true, provided the object is still active.
    /// </summary>
    public class TutorialHelpEnabler : MonoBehaviour
    {
        public TutorialBubbles tutorialBubbles;
        float pollDelay = 0.1f;
        private void OnEnable()
        {
            // AddComponent on an active object runs OnEnable before Awake assigns tutorialBubbles,
            // so the first enable sees null and does not poll.
            if (tutorialBubbles != null) Utils.WaitAndMakeAction(pollDelay, WaitAndPoll);
        }
        void WaitAndPoll()
        {
            if (gameObject.activeInHierarchy) tutorialBubbles.Poll(true); //pass true as poll was made externally
        }

    }
    // Start is called before the first frame update
    void Start()
    {
        // After the first-load event, bubbles whose prefixed id is in menuHelpBubbleRead are
        // marked read. The second delegate then sets ready.
        Mellarel.Global.Events.OnFirstLoad.Do(delegate ()
        {
            Utils.DoWaitDo(delegate ()
            {
                foreach (TutorialHelpBubble bubble in bubbles)
                {
                    if (SaveManager.SettingsSaveInfo.menuHelpBubbleRead.Contains(localizationKeyPrefix + bubble.id))
                    {
                        bubble.read = true;
                    }
                }
            }, 0.5f, delegate ()
            {
                ready = true;
            });
        });
    }

    /// <summary>
    /// Poll the tutorial bubbles
    /// </summary>
    /// <param name="wait">wait or not ?</param>
    public void Poll(bool wait)
    {
        Mellarel.Global.Events.OnFirstLoad.Do(delegate ()
        {
            // A Poll that arrives while a poll coroutine runs is dropped, not queued.
            if (!polling) StartCoroutine(PollCR(wait));
        });
    }

    IEnumerator PollCR(bool wait)
    {
        polling = true;
        while (!ready) yield return null;
        // Refreshed on every poll, so reaching a new level unlocks bubbles without a restart.
        UpdateAvailability();
        // Clicks stay refused until DisplayBubble's delayed AcceptsClick runs.
        acceptsClick = false;
        if (wait) yield return new WaitForSeconds(0.33f);

        //if there's anything blocking the bubble, wait
        if (MenuManager.UIMainController != null)
        {
            while (IsPlayingXPAnims) yield return null;
            while (MenuManager.UIMainController.m_floatingPanelHandler.OnePanelIsActive()) yield return null;
            while (MenuManager.InfoPanelIsActive()) yield return null;
        }
        else if (MenuManager.UIPalaceController != null)
        {
            while (MenuManager.UIPalaceController.dialogs.questAnims.IsPlayingAnimation) yield return null;
            while (MonoSingleton<GameManager>.instance.PalaceController.IsBlockingPalaceBeforeIntro) yield return null;
            while (MenuManager.UIPalaceController.dialogs.DialogActive) yield return null;
        }
        while (HasBubble) yield return null;

        // Searches when nothing was shown or the last bubble allows it. For example, if the last
        // active bubble has pollAfter false, poll is false and active becomes null for this pass.
        bool poll = (active != null && active.pollAfter) || active == null;

        //look for the next active bubble : available, as enabled, unread
        active = poll ? bubbles.Find(x => x.parent.activeInHierarchy && x.available && x.active == true && x.read == false && GameManager.TutorialMode == true) : null;
        // Makes this object's Image catch pointer events only while a bubble is shown.
        raycastTarget.enabled = active != null;
        if (active != null)
        {
            Color(CustomColors.yellow);

            StartCoroutine(DisplayBubble(wait));
            while (displaying) yield return null;
        }


        polling = false;
    }

    void UpdateAvailability()
    {
        foreach (TutorialHelpBubble bubble in bubbles)
        {
            // Example with availableAt 5 and player level 7: available when onlyCheckAtLevel is
            // false, not available when it is true.
            bool available = bubble.onlyCheckAtLevel ? bubble.availableAt == SaveManager.PlayerSaveInfo.playerLevel : bubble.availableAt<= SaveManager.PlayerSaveInfo.playerLevel;
            if (available)
            {
                bubble.available = true;
            }
        }
    }

    IEnumerator DisplayBubble(bool wait)
    {
        displaying = true;
        if (wait) yield return new WaitForSeconds(0.66f);

        // Hidden while its height is measured, so the oversized frame is never seen.
        bubble.GetComponentInChildren<CanvasGroup>(true).alpha = 0;

        // The id must parse as an integer, or int.Parse throws here.
        string text = Utils.ConvertToHTMLFormatting(LocalizationManager.GetLocalizedText(localizationKeyPrefix + int.Parse(active.id)));
        // A 1000-unit height lets the text generator lay out every line before lineCount is read.
        bubbleContainer.sizeDelta = new Vector2(bubbleContainer.sizeDelta.x, 1000);

        GetComponent<Animator>().SetTrigger("Open");
        yield return null;
        // Tags are stripped and the colour cleared, so the lines are counted on plain text without
        // showing it.
        bubbleText.text = Utils.RemoveTags(text);
        bubbleText.color = UnityEngine.Color.clear;

        yield return null;
        Invoke("AcceptsClick", clickDelay);

        // Height is 77 per line plus 109. For example, 3 lines give 340.
        bubbleContainer.sizeDelta = new Vector2(bubbleContainer.sizeDelta.x, bubbleText.cachedTextGenerator.lineCount * 77 + 109);
        bubble.GetComponentInChildren<CanvasGroup>(true).alpha = 1;
        PlaceBubble();
        bubbleText.color = UnityEngine.Color.white;
        // The formatted text is only set after measuring.
        bubbleText.text = text;
        SoundManager.PlayClip(SoundManager.Adventure_helpBubble);

        displaying = false;

    }

    void AcceptsClick()
    {
        acceptsClick = true;
    }

    void PlaceBubble()
    {
        bubble.Place(active);
    }

    void Color(Color col)
    {
        foreach (Image a in colorable)
        {
            a.color = col;
        }
    }

    public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // The press tint appears only once clicks are accepted.
        if (acceptsClick) Color(CustomColors.purple);
    }

    public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
    {
        OnClick();
    }

    void OnClick()
    {
        // Clicks during a poll or a display are ignored.
        if (displaying || polling) return;
        if (acceptsClick == false) return;

        bool poll = true;
        if (active != null)
        {
            active.read = true;
            // Same key format that Start checks against, so the bubble stays read after a restart.
            SaveManager.SettingsSaveInfo.menuHelpBubbleRead.Add(localizationKeyPrefix + active.id);
            SaveManager.SaveSettingsInfo(true);
            CloseActiveBubble();

            // In the main-menu branch, MakebubbleAction re-enables clicks and polls after its
            // delays. In the other branch it only invokes onClick.
            if (useActions && active.onClick.GetPersistentEventCount() > 0)
            {
                poll = false;
                acceptsClick = false;
                MakebubbleAction(active);
            }
        }
        // active still refers to the clicked bubble here, so its own pollDelay is used.
        if (poll) Utils.WaitAndMakeAction(active != null ? active.pollDelay : 0, delegate ()
        {
            Poll(false);
        });
    }

    void MakebubbleAction(TutorialHelpBubble bubble)
    {
        if (MenuManager.CurrentUIController != MenuManager.UIMainController)
        {
            bubble.onClick.Invoke();
        }
        else
        {
            Utils.WaitAndMakeAction(interActionDelay, delegate ()
            {
                // Timeline: the click effect and sound after interActionDelay, onClick after a
                // second interActionDelay, then clicks re-enabled and a poll after pollDelay plus
                // interActionDelay.
                MenuManager.UIMainController.ShowClickEffect(MenuManager.UIMainController.m_onClickButtonParticleSystem, bubble.target.position);
                SoundManager.PlayClip(SoundManager.Menu_helpBubbleClic);
                Utils.WaitAndMakeAction(interActionDelay, delegate ()
                {
                    bubble.onClick.Invoke();
                    Utils.WaitAndMakeAction(bubble.pollDelay + interActionDelay, delegate ()
                    {
                        acceptsClick = true;
                        Poll(false);
                    });
                });
            });
        }
    }

    public bool IsPlayingXPAnims
    {
        get
        {
            // Dereferences UIMainController. PollCR reads it only after checking that the
            // controller is not null.
            return MenuManager.UIMainController.xpAnims.levelUp.activeInHierarchy || MenuManager.UIMainController.xpAnims.Busy;
        }
    }

    public bool HasBubble
    {
        get
        {
            // Any bubble still active in the hierarchy, including one whose close animation is
            // playing, holds PollCR back.
            return bubble.gameObject.activeInHierarchy;
        }
    }

    void Update()
    {
        if (active != null && MenuManager.UIMainController != null)
        {
            // A bubble that leaves the viewport is closed with its raycast blocker, and the flags
            // are reset so a later Poll can start fresh.
            if (!Utils.InViewPortCamera(bubble.bubbleBodyRect, true))
            {
                CloseActiveBubble(true);
                active = null;
                polling = displaying = false;
            }
        }
    }

    public void DiscardBubble()
    {
        // Skipped when the Animator is already in its "Empty" state, so no stray Close trigger is
        // queued.
        if (!Utils.CurrentStateIsName(GetComponent<Animator>(), "Empty"))
        {
            CloseActiveBubble();
        }
    }

    private void CloseActiveBubble(bool alsoUnlockRaycast = false)
    {
        GetComponent<Animator>().SetTrigger("Close");
        if (alsoUnlockRaycast) raycastTarget.enabled = false;
    }
}
