/*
 * Turns drag positions into either a vertical list scroll or a horizontal panel swipe for
 * whichever menu panel is active. OnSlide_Panel is called repeatedly during a drag with the start
 * and current pointer positions; it picks a direction once movement passes a threshold, then feeds
 * horizontal motion to the arrow animation. ReleasePanelAfterSlide ends the gesture, switches
 * panel if the swipe went far enough, and resets the flags so the next drag starts fresh. The two
 * static flags are shared by every instance.
 */
using Mellarel.Global;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class Gesture_Handler : MonoBehaviour
{
    [Serializable]
    public class ContextInfo
    {
        public GameObject gPanel;
        public ScrollRect verticalScroll;
        /// <summary>
        /// Used by MakeHorizontalScroll as a position in listContext and by ChangePanel to pick a
        /// panel group, so it must equal the entry's list position.
        /// </summary>
        public int index;
        /// <summary>
        /// Zero or less means unlocked; otherwise sliding is ignored until the player level reaches
        /// this value.
        /// </summary>
        public int lockLevel;

        public ContextInfo()
        {
        }
    }

    public List<ContextInfo> listContext;
    private ContextInfo currentContext;

    public static bool scroll_horiz;
    public static bool scroll_vert = false;
    private bool bSwiping;

    public UI_ScrollArrowController scrollArrows;

    float _swipeDistanceThreshold = 30;
    float _scrollDistanceThreshold = 50;
    public float moveSpeed = 50;

    float previous_mouse_pos_X;
    float currentDeltaX;
    bool needReset = true;

    public float swipeThreshold = 0.8f;
    public float swipeStrengthMultiplier = 1.5f;

    bool readyToPlaySound = true;

    private ContextInfo ActiveContext
    {
        get
        {
            // First context whose panel is active in the hierarchy, or null when none is.
            var activePanel = listContext.Find(x => x.gPanel != null && x.gPanel.activeInHierarchy);

            return activePanel;
        }
    }
    public void ReleasePanelAfterSlide(Vector3 startPosition, Vector3 position)
    {
        readyToPlaySound = true;
        currentDeltaX = 0;
        needReset = true;
        scrollArrows.Stop();
        var context = ActiveContext;

        if (context == null)
            return;
        if (context.verticalScroll != null)
        {
            context.verticalScroll.enabled = true;
        }

        // CurrentXPos is the normalized drag built in MakeHorizontalScroll; a negative value, a
        // leftward drag, passes left as true, and with the default 0.8 a drag under 80% of half
        // the screen changes nothing.
        if (scroll_horiz && Mathf.Abs(scrollArrows.CurrentXPos) >= swipeThreshold)
        {
            ChangePanel(scrollArrows.CurrentXPos < 0);
        }


        scroll_horiz = scroll_vert = bSwiping = false;
        currentContext = null;
    }

    bool bNeed_To_Move_Panel(Vector3 startPosition, Vector3 position, int threshold = 250)
    {
        bool result = Mathf.Abs(position.x - startPosition.x) > threshold;
        return result;
    }

    void ChangePanel(bool left)
    {
        int panelIndex = ActiveContext.index;

        // Indexes 0–1, 2–3 and 4–6 map to three panel groups; any other index, negative ones
        // included, goes to the boutique group.
        if (panelIndex == 0 || panelIndex == 1)
        {
            MenuManager.UIMainController.OnClickChangeAdventure(left);
        }
        else if (panelIndex == 2 || panelIndex == 3)
        {
            MenuManager.UIMainController.OnClickChangeProfil(left);
        }
        else if (panelIndex >= 4 && panelIndex <= 6)
        {
            MenuManager.UIMainController.OnClickChangeMedalSuccesPantheon(left);
        }
        else
        {
            MenuManager.UIMainController.OnClickChangeBoutique(left);
        }
        MenuManager.UIMainController.PlaySlidePanelSound();
    }

    public void OnSlide_Panel(Vector3 startPosition, Vector3 position)
    {         
        if(MenuManager.UIMainController == null || MenuManager.UIMainController.xpAnims.GivingXP)
            return;
        if (currentContext == null)
        {
            // Cached for the whole drag so the lock check uses the panel the gesture began on;
            // release clears it.
            currentContext = ActiveContext;
        }
        if (currentContext == null || (currentContext.lockLevel > 0 && SaveManager.PlayerSaveInfo.playerLevel < currentContext.lockLevel) || MenuManager.UIMainController.m_floatingPanelHandler.OnePanelIsActive())
        {
            return;
        }
        // The first call of a drag records the baseline, so the first deltaX is zero rather than a
        // jump from the previous gesture's position.
        if (needReset)
        {
            previous_mouse_pos_X = position.x;
            needReset = false;
        }

        float deltaX = position.x - previous_mouse_pos_X;

        var context = ActiveContext;
        if (context == null)
            return;
        // Compares horizontal travel from the start with 30 px; the next line compares vertical
        // travel with 50 px.
        bool bVerticalSwipeOK = Mathf.Abs(startPosition.x - position.x) > _swipeDistanceThreshold;
        bool bPanelVerticalScrollOK = Mathf.Abs(startPosition.y - position.y) >= _scrollDistanceThreshold;

        if (context.verticalScroll != null &&
            !scroll_horiz &&
            !bVerticalSwipeOK &&
            bPanelVerticalScrollOK)
        {
            context.verticalScroll.enabled = scroll_vert = true;
            scroll_horiz = bSwiping = false;
        }
        else if (bVerticalSwipeOK && !scroll_vert && !bPanelVerticalScrollOK || bSwiping)
        {
            MakeHorizontalScroll(context.index, deltaX);
            bSwiping = true;
            // Plays the gesture sound once per drag after 150 px of horizontal travel; release
            // re-arms it.
            if(readyToPlaySound && bNeed_To_Move_Panel(startPosition, position, 150))
            {
                SoundManager.PlayClip(SoundManager.Menu_startGesture, 0);
                readyToPlaySound = false;
            }
        }

        previous_mouse_pos_X = position.x;
    }
    

    void MakeHorizontalScroll(int i, float deltaX)
    {
        if (listContext[i].verticalScroll != null)
        {
            listContext[i].verticalScroll.enabled = false;
        }
        scroll_horiz = true;
        scroll_vert = false;


        // Accumulates from the zero set on release; with the multiplier 1.5 a 100 px move counts
        // as 150.
        currentDeltaX += (deltaX * swipeStrengthMultiplier);

        // Normalized by half the screen width: on a 1080 px screen, 432 accumulated gives 0.8,
        // which meets the default swipeThreshold.
        scrollArrows.Animate(currentDeltaX / (Screen.width / 2f));
    }
}
