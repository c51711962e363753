/*
 * Runs the clue dialog as a list of panel states that alternate between a countdown and a click
 * that plays an ad to buy the next clue. Start restores the level's clue count and timer and
 * enters the state at CluesAvailable * 2. Update then ticks the current state and advances the
 * shared static timer only in countdown states. When a countdown ends, the level is marked
 * unlockable and the next state is entered. A watched ad raises the saved clue count, clears the
 * unlockable flag and also moves on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ClueSystemPlayerInterface : MonoBehaviour
{
    public Animator animator;

    public LocalizedText titleText;
    public GameObject buyButton;
    public GameObject seeButton;
    public int secondsBetweenClues;

    public List<PanelState> allStates;
    PanelState currentState;
    int currentStateIndex;

    public UnityEvent onClose;
    public UnityEvent onSeeClue;

    /// <summary>
    /// Both values are static, so every instance shares them and they keep their values when a new
    /// instance starts; ResetTimer sets the elapsed time to zero.
    /// </summary>
    public static int CluesAvailable { get; private set; }
    static float TimeElapsed { get; set; }

    /// <summary>
    /// Seconds counted toward the next clue: total elapsed time minus one full interval for each
    /// clue already held. For example, with an interval of 300, 1 clue and 420 s elapsed, this
    /// gives 120.
    /// </summary>
    int Time
    {
        get
        {
            return (int)TimeElapsed - CluesAvailable * secondsBetweenClues;
        }
    }

    private void Start()
    {
        CluesAvailable = ClueSystemSaver.GetDataFor(LevelManager.CurrentLevelFile);
        // Keeps the partial progress and adds one full interval per clue. With 420 s elapsed, an
        // interval of 300 and 2 clues, this gives 120 + 600 = 720, so Time is 120.
        TimeElapsed = TimeElapsed % secondsBetweenClues + (secondsBetweenClues * CluesAvailable);
        if (ClueSystemSaver.GetUnlockableDataFor(LevelManager.CurrentLevelFile))
        {
            // If the clue was already unlockable, the timer is set 0.2 s short of a full interval,
            // so the countdown state ends almost at once.
            TimeElapsed = secondsBetweenClues - 0.2f + (secondsBetweenClues * CluesAvailable);
        }
        // Each clue takes two states, so allStates needs at least CluesAvailable * 2 + 1 entries;
        // the saver caps the count at 3.
        currentState = allStates[currentStateIndex = CluesAvailable * 2];
        currentState.Enter(this);
    }

    private void Update()
    {
        currentState.Update(this);
        if(currentState.ShouldUpdateTimer)
        {
            TimeElapsed += UnityEngine.Time.deltaTime;
        }
    }

    public void SetOpen(bool open, bool slow)
    {
        animator.SetTrigger(open ? "Open" : slow ? "SlowClose" : "Close");
    }

    void UpdateTimer()
    {
        // Remaining seconds are shown as minutes plus zero-padded seconds, so 65 seconds left
        // shows as 1 and "05".
        titleText.UpdateText((secondsBetweenClues - Time) / 60, ((secondsBetweenClues - Time) % 60 < 10 ? "0" : string.Empty)+ (secondsBetweenClues - Time) % 60);
    }

    public static void ResetTimer()
    {
        TimeElapsed = 0;
    }

    void NextPanel()
    {
        // Past the last state the index keeps rising, but the current state stays unchanged.
        if (++currentStateIndex < allStates.Count)
        {
            currentState = allStates[currentStateIndex];
            currentState.Enter(this);
        }
    }

    /// <summary>
    /// Blocks a second ad request while the first is still waiting for its callback.
    /// </summary>
    bool waitingToByClue = false;

    void BuyClue()
    {
        if (waitingToByClue)
        {
            return;
        }

        waitingToByClue = true; 
        AdsManager.instance.ShowClueAd((adSeen) => {

            if (adSeen)
            {
                CluesAvailable++;
                waitingToByClue = false;

                ClueSystemSaver.SetDataFor(LevelManager.CurrentLevelFile, CluesAvailable);
                ClueSystemSaver.SetUnlockableDataFor(LevelManager.CurrentLevelFile, false);
                NextPanel();
                onSeeClue.Invoke();
            }
            else
            {
                waitingToByClue = false;
                Debug.LogWarning("No ad seen for clue. Clue not granted.");
            }
            // The dialog closes whether or not the ad was seen.
            onClose.Invoke();
        });           
    }

    public void OnClickSee()
    {
        onSeeClue.Invoke();
        onClose.Invoke();
    }

    public void OnClickBuy()
    {
        currentState.OnClick(this);
    }

    [System.Serializable]
    public class PanelState
    {
        public enum NextPanel { onClick, onTime };
        public string firstText;
        public string localizationKey;
        public bool lastPanel;
        public NextPanel nextPanel;
        public bool activateSeeButton;
        public bool activateBuyButton;
        public UnityEvent updatePalaceButton;

        public bool ShouldShow => nextPanel == NextPanel.onClick && !lastPanel;
        public bool ShouldUpdateTimer => nextPanel == NextPanel.onTime;

        public void Update(ClueSystemPlayerInterface panel)
        {
            if (nextPanel == NextPanel.onTime)
            {
                panel.UpdateTimer();
                // The unlockable flag is saved before advancing, so a restart within the level
                // places the timer at the end of the countdown.
                if (panel.Time >= panel.secondsBetweenClues)
                {
                    ClueSystemSaver.SetUnlockableDataFor(LevelManager.CurrentLevelFile, true);
                    panel.NextPanel();
                }
            }
        }

        public void OnClick(ClueSystemPlayerInterface panel)
        {
            if(nextPanel == NextPanel.onClick)
            {
                panel.BuyClue();
            }
        }

        public void Enter(ClueSystemPlayerInterface panel)
        {
            panel.titleText.UpdateKey(localizationKey);
            // Calling Update on entry draws the countdown at once and can skip a countdown that
            // has already run out.
            Update(panel);
            panel.buyButton.SetActive(activateBuyButton);
            panel.seeButton.SetActive(activateSeeButton);
            updatePalaceButton.Invoke();
        }
    }
}
