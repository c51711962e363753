/*
 * Turns raw touch input into named gestures and sends each one to the game, palace editor,
 * construction footer or menu handler for the current state. Every frame, Update picks a mode from
 * game and menu state, checking registered screen rectangles on the first contact. CheckTouch then
 * sorts the first touch's phases into taps, slides, sweeps, scrubs and multi-taps. Handlers live
 * in a per-mode table built in Awake, so dispatch is a double lookup. Double-tap and four-tap
 * detection spans several frames through two coroutines that share pending flags with CheckTouch's
 * Ended branch. The static rectangle list and the end-touch flag are set from outside.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class InputManager : MonoSingleton<InputManager>
{
    #region VARIABLES

    #region Static
    /// <summary>
    /// The handler corresponding to the opening panel so that we can know where to come back
    /// </summary>
    public static Gesture_Handler m_currentHandler;

    /// <summary>
    /// When true, slides and slight slides are suppressed and the next Ended clears all tap-chain
    /// state; it is set by a scrub or through WaitingForEndTouch.
    /// </summary>
    private static bool m_waitingForEndTouch = false;

    /// <summary>
    /// Screen rectangles per mode, shared across the class; a touch only enters a mode whose
    /// rectangles contain its first contact point.
    /// </summary>
    private static List<RectModePair> l_rectModePair = new List<RectModePair>();

    #endregion //Static

    #region Legacy

    /// <summary>
    /// Position of the current touch at Began; every gesture delegate receives it as startPosition,
    /// and later frames of the touch use it to re-evaluate the mode.
    /// </summary>
    private Vector2 m_touchStartPosition;

    /// <summary>
    /// The maximum time between a touch and a (real) touch in order to determine if we are sliding or double clicking
    /// </summary>
    public float m_clicTime;

    /// <summary>
    /// Distance to increase strength on drop-down-lists (in percentage of screen)
    /// </summary>
    public float m_distanceToIncreaseStrength;
    /// <summary>
    /// Seconds the current touch has been held, reset at Began and after Ended or Canceled; once
    /// above m_clicTime the touch counts as a slide even without moving.
    /// </summary>
    private float m_sinceFirstTouchTime;
    private bool m_began;
    private bool m_isSliding;
    /// <summary>
    /// Set by WaitForDoubleClic during its waiting window; a release while it is set is read as the
    /// second tap of a double tap.
    /// </summary>
    private bool m_pendingDoubleClic;
    /// <summary>
    /// Set by WaitForMultiClic while it waits for the third and fourth taps.
    /// </summary>
    private bool m_pendingFourClic;
    /// <summary>
    /// True from a double tap until WaitForDoubleClic finishes; it blocks slide handling so the
    /// second tap does not start a slide.
    /// </summary>
    private bool m_userDoubleClicked;
    /// <summary>
    /// One slot per tap after the double tap; when both are set, the fourth tap has arrived.
    /// </summary>
    private bool[] m_userFourClicked = new bool[2];

    #endregion //Legacy

    #region SquareEditMode

    /// <summary>
    /// sweeping distance in square edit mode
    /// </summary>
    public float m_distanceToScrub;
    /// <summary>
    /// Anchor of the current scrub stroke; null until the first multi-touch slide frame of a touch.
    /// </summary>
    private Vector2? m_lastCheckPoint = null;
    /// <summary>
    /// Direction of the last counted stroke, used to detect a turn of at least 90 degrees.
    /// </summary>
    private Vector2 m_lastDirection;
    private bool m_isWaitingForOpposite;

    #endregion //SquareEditMode

    #region ConstructionFooterMode

    /// <summary>
    /// In a swipe, distance to make it be called a sweep
    /// </summary>
    public float m_distanceToSweep;

    /// <summary>
    /// Sweep distance used on the construction footer, a fraction of screen width until Start
    /// converts it to pixels.
    /// </summary>
    public float m_distanceToSweepScroll;

    /// <summary>
    /// Stays true until a long enough sweep is seen; once false, the release fires AfterLeftSweep
    /// or AfterRightSweep instead of ReleaseAfterSlide.
    /// </summary>
    private bool m_isWaitingForEndSweep = true;

    /// <summary>
    /// Side of the latched sweep, true when the drag went toward negative x.
    /// </summary>
    private bool m_leftSweep;

    #endregion // ConstructionFooterMode

    /// <summary>
    /// Scrub strokes counted during the current touch; the sixth one triggers Scrub.
    /// </summary>
    private int m_nbLeftRight;

    /// <summary>
    /// Mode of the current gameState
    /// </summary>
    private eMode m_currentMode;

    /// <summary>
    /// Used to see whether a UI object is selected; looked up again whenever the reference is null.
    /// </summary>
    private EventSystem eventSystem;

    /// <summary>
    /// Maps each mode to a table of gestures and their delegates. After Awake, every mode except
    /// None has an entry for every eTouch, so CheckTouch indexes it without checks.
    /// </summary>
    private Dictionary<eMode, Dictionary<eTouch, DelegateTouch>> m_dictionaryDelegates = new Dictionary<eMode, Dictionary<eTouch, DelegateTouch>>();

    /// <summary>
    /// A delegate intended to standardize the way we call things directionally with our finger
    /// </summary>
    /// <param name="touchPosition"></param>
    /// <param name="startPosition"></param>
    public delegate void DelegateTouch(Vector2 startPosition, Vector2 touchPosition);

    #endregion //VARIABLES
    #region DEBUG

    private const float delayBetweenEmergencyTouches = 0.15f;
    private int emergencyCounter = 0;
    private float lastTimeEmergencyTouch = 0;

    #endregion // DEBUG

    #region API

    /// <summary>
    /// Lets other code make the input manager ignore the rest of the current touch.
    /// </summary>
    public static bool WaitingForEndTouch { set { m_waitingForEndTouch = value; } }

    #endregion // API

    #region CALLBACKS

    protected override void Awake()
    {
        base.Awake();

        // This short lambda allows to add delegate more easily in the dictonnary
        Action<eMode, eTouch, DelegateTouch> TryToAdd = (mode, touch, function) =>
        {
            // Creates the inner table on first use of a mode; registering the same pair again logs
            // an error and keeps the first handler.
            if (!m_dictionaryDelegates.ContainsKey(mode))
                m_dictionaryDelegates.Add(mode, new Dictionary<eTouch, DelegateTouch>() { { touch, function } });
            else if (!m_dictionaryDelegates[mode].ContainsKey(touch))
                m_dictionaryDelegates[mode].Add(touch, function);
            else
                Debug.LogError("Already existed double key " + mode + "|" + touch);
        };

        // Add delegates

        #region Game

        TryToAdd(eMode.Game, eTouch.DoubleTouch, OnDoubleTouchGame);
        TryToAdd(eMode.Game, eTouch.SlightSlide, OnSlightSlideGame);
        TryToAdd(eMode.Game, eTouch.Slide, OnSlideGame);
        TryToAdd(eMode.Game, eTouch.ReleaseAfterSlide, OnReleaseAfterSlideGame);
        TryToAdd(eMode.Game, eTouch.SimpleTouchNoDelay, OnSimpleTouchNoDelayGame);
        TryToAdd(eMode.Game, eTouch.SimpleTouchAndDelay, OnSimpleTouchAfterDelayGame);
        TryToAdd(eMode.Game, eTouch.FourTouches, OnQuadrupleTouchGame);// Called also in pause

        #endregion // Game
        #region Game Pause

        // Pause only reacts to four taps, which skip the active dialog; all other gestures fall to
        // the no-op filler.
        TryToAdd(eMode.Pause, eTouch.FourTouches, OnQuadrupleTouchGame);

        #endregion // Game Pause
        #region Square Editor

        TryToAdd(eMode.SquareEdit, eTouch.Slide, OnSlideSquareEdit);
        TryToAdd(eMode.SquareEdit, eTouch.Scrub, OnScrubSquareEdit);
        TryToAdd(eMode.SquareEdit, eTouch.DoubleTouch, OnDoubleTouchSquareEdit);
        TryToAdd(eMode.SquareEdit, eTouch.ReleaseAfterSlide, OnReleaseAfterSlideSquareEdit);
        TryToAdd(eMode.SquareEdit, eTouch.AfterLeftSweep, OnAfterLeftSweepSquareEdit);
        TryToAdd(eMode.SquareEdit, eTouch.AfterRightSweep, OnAfterRightSweepSquareEdit);
        TryToAdd(eMode.SquareEdit, eTouch.SimpleTouchAndDelay, OnSimpleTouchAfterDelaySquareEdit);
        TryToAdd(eMode.SquareEdit, eTouch.SimpleTouchNoDelay, OnSimpleTouchNoDelaySquareEdit);

        #endregion // Square Editor
        #region Construction Mode

        // In the footer, Slide only updates sweep state; the scroll itself moves on release.
        TryToAdd(eMode.ScrollConstructionFooter, eTouch.Slide, OnSlideScrollConstructionFooter);
        TryToAdd(eMode.ScrollConstructionFooter, eTouch.AfterLeftSweep, OnAfterLeftSweepConstructionFooter);
        TryToAdd(eMode.ScrollConstructionFooter, eTouch.AfterRightSweep, OnAfterRightSweepConstructionFooter);
        TryToAdd(eMode.ScrollConstructionFooter, eTouch.ReleaseAfterSlide, OnReleaseAfterSlideScrollConstructionFooter);

        #endregion // Construction Mode

        #region Menu

        // Menu panels follow the finger while sliding and decide on release whether to change
        // panel.
        TryToAdd(eMode.Menu, eTouch.ReleaseAfterSlide, OnChangePanelOrNot);
        TryToAdd(eMode.Menu, eTouch.Slide, MovePanel);
        #endregion // Menu

        // Add fonction to check the delegates
        foreach (eMode mode in Enum.GetValues(typeof(eMode)))
        {
            // None gets no table; Update returns before dispatch in that mode.
            if(mode == eMode.None)
                continue;
            foreach(eTouch tTouch in Enum.GetValues(typeof(eTouch)))
            {
                // Fills gaps with a no-op delegate, e.g. for FirstTouch, which no mode registers,
                // so every lookup succeeds.
                if(!m_dictionaryDelegates[mode].ContainsKey(tTouch))
                    m_dictionaryDelegates[mode].Add(tTouch, (Vector2 a, Vector2 b) => { });
            }
        }
    }

    void Start()
    {
        // Inspector values are fractions of screen width, converted to pixels here once; e.g. 0.2
        // on a 1080-pixel-wide screen becomes 216.
        m_distanceToIncreaseStrength *= Screen.width;
        m_distanceToScrub *= Screen.width;
        m_distanceToSweep *= Screen.width;
        m_distanceToSweepScroll *= Screen.width;
    }

    public static Vector2 GetTouchPosition()
    {
        // Returns Vector2.zero with an error when nothing touches the screen, so callers check
        // IsTouching first.
        if (Input.touches.Length == 0)
        {
            Debug.LogError("Not supposed to ask for touch position if there is no touch !");
            return Vector2.zero;
        }

        return Input.touches[0].position;
    }

    public static void RegisterRect(RectTransform rect, eMode mode)
    {
        // Duplicates are kept, so a rectangle registered twice needs two UnregisterRect calls.
        l_rectModePair.Add(new RectModePair() { rectTransform = rect, mode = mode });
    }

    public static void UnregisterRect(RectTransform rect, eMode mode)
    {
        // RectModePair is a struct, so Remove matches the first entry with the same rectangle and
        // mode.
        l_rectModePair.Remove(new RectModePair() { rectTransform = rect, mode = mode });
    }

    private static bool MouseIsInside(eMode mode, Vector2 screenPosition)
    {
        // With no rectangle for the mode it warns and returns false, so a first contact in that
        // mode maps to None.
        List<RectModePair> currentRect = l_rectModePair.FindAll(x => x.mode == mode);
        if (currentRect.Count == 0)
            Debug.LogWarning("RectTransform not defined ? " + mode);

        foreach (RectModePair modePair in currentRect)
        {
            if (RectTransformUtility.RectangleContainsScreenPoint(modePair.rectTransform, screenPosition, Camera.main))
                return true;
        }

        return false;
    }

    void FindCurrentEventSystem()
    {
        // Called from Update whenever the cached reference is null, including after Unity has
        // destroyed it.
        eventSystem = FindObjectOfType<EventSystem>();
    }

    /// <summary>
    /// Checks if there is a touch input, and determines the state of the game
    /// </summary>
    void Update()
    {
        CheckEmergencySendLog();

        if (eventSystem == null)
            FindCurrentEventSystem();

        // Current selected object of the event system.
        // If we tap an inputfield while in construction mode, this prevent the camera to move in the square editor and
        // the keyboard to get hidden
        GameObject currentSelected = eventSystem.currentSelectedGameObject;
        // Any selected UI object blocks touch handling unless it carries the ExceptionInputManager
        // tag.
        if (currentSelected != null && (currentSelected.tag != null && currentSelected.tag != ("ExceptionInputManager")))
            return;

        if (Input.touches.Length > 0)
        {
            // While a touch is held, the mode is recomputed from its start position. The rectangle
            // test runs only on the Began frame, so dragging out of a registered rectangle keeps
            // the mode.
            m_currentMode = GetCurrentMode(Input.touches[0].phase == TouchPhase.Began ? Input.touches[0].position : m_touchStartPosition, Input.touches[0].phase == TouchPhase.Began);

            if (m_currentMode == eMode.None)
            {
                // A blocked touch drops all per-gesture state so nothing carries over into the
                // next touch.
                m_began = false;
                m_isSliding = false;
                m_nbLeftRight = 0;
                m_lastCheckPoint = null;
                m_isWaitingForOpposite = false;
                m_isWaitingForEndSweep = true;
                return;
            }

            if (Input.touches[0].phase == TouchPhase.Began)
                m_sinceFirstTouchTime = 0;
            else if (Input.touches[0].phase == TouchPhase.Moved || Input.touches[0].phase == TouchPhase.Stationary)
                m_sinceFirstTouchTime += Time.deltaTime;

            // Only the first touch is classified; extra fingers only change whether a slide counts
            // as single-touch or multi-touch.
            CheckTouch(Input.touches[0].phase, Input.touches[0].position);

            if (Input.touches[0].phase == TouchPhase.Ended || Input.touches[0].phase == TouchPhase.Canceled)
                m_sinceFirstTouchTime = 0;
        }
    }

    #endregion //CALLBACKS

    #region DEBUG

    private void CheckEmergencySendLog()
    {
    }

    #endregion // DEBUG

    #region MODES

    /// <summary>
    /// Checks states in priority order and returns the first match. An open info panel gives None,
    /// and palace play that is paused, locked or showing a dialog gives Pause. Other palace play
    /// gives Game, but only for a local current player on an active palace controller. Editing
    /// gives SquareEdit off the footer or ScrollConstructionFooter on it, and neither playing nor
    /// editing gives Menu. firstClick adds the rectangle test for Game, SquareEdit and
    /// ScrollConstructionFooter.
    /// </summary>
    private eMode GetCurrentMode(Vector2 firstPosition, bool firstClick)
    {
        if (MenuManager.InfoPanelIsActive())
            return eMode.None;

        bool DialogActive = MenuManager.UIPalaceController != null && MenuManager.UIPalaceController.dialogs.DialogActive;

        if (GameManager.IsPlayingPalace && (GameManager.IsPausing || GameManager.PalaceIsLocked || DialogActive))
        {
            return eMode.Pause;
        }

        if (GameManager.IsPlayingPalace && !GameManager.IsPausing && ((MenuManager.UIPalaceController != null && !MenuManager.UIPalaceController.dialogs.DialogActive) || MenuManager.UIConstructionController != null))
        {
            if (GameManager.PalaceIsLocked) // = no moves for editing or playing
                return eMode.None;

            if (MonoSingleton<GameManager>.instance.PalaceController == null || MonoSingleton<GameManager>.instance.PalaceController.CurrentPlayer == null || !MonoSingleton<GameManager>.instance.PalaceController.gameObject.activeInHierarchy)
            {
                return eMode.None;
            }
            if (!MonoSingleton<GameManager>.instance.PalaceController.CurrentPlayer.IsLocalPlayer)
                return eMode.None;

            if (firstClick && !MouseIsInside(eMode.Game, firstPosition))
                return eMode.None;


            return eMode.Game;
        }
        // Both editing branches need an unlocked palace, a construction UI and no open floating
        // panel; the footer test on firstPosition chooses between them.
        if (GameManager.IsEditing && !GameManager.PalaceIsLocked && MenuManager.UIConstructionController != null && !MenuManager.UIConstructionController.FloatingPanelIsOpen() && !MenuManager.UIConstructionController.CursorIsOnFooter(firstPosition))
        {
            if (firstClick && !MouseIsInside(eMode.SquareEdit, firstPosition))
                return eMode.None;


            return eMode.SquareEdit;
        }
        if (GameManager.IsEditing && !GameManager.PalaceIsLocked && MenuManager.UIConstructionController != null && !MenuManager.UIConstructionController.FloatingPanelIsOpen() && MenuManager.UIConstructionController.CursorIsOnFooter(firstPosition))
        {
            if (firstClick && !MouseIsInside(eMode.ScrollConstructionFooter, firstPosition))
                return eMode.None;

            return eMode.ScrollConstructionFooter;
        }

        if (!GameManager.IsPlayingPalace && !GameManager.IsEditing)
            return eMode.Menu;

        return eMode.None;
    }

    /// <summary>
    /// Modes of the game
    /// </summary>
    public enum eMode
    {
        None,
        Game,
        Pause,
        SquareEdit,
        ScrollConstructionFooter,
        Menu
    }

    /// <summary>
    /// Kinds of touch gestures
    /// </summary>
    private enum eTouch
    {
        /// <summary>
        /// Dispatched at every Began outside a pending double tap; only the no-op filler handles
        /// it.
        /// </summary>
        FirstTouch,
        SlightSlide,
        Slide,
        ReleaseAfterSlide,
        AfterLeftSweep,
        AfterRightSweep,
        Scrub,
        SimpleTouchNoDelay,
        SimpleTouchAndDelay,
        DoubleTouch,
        FourTouches
    }

    /// <summary>
    /// A value type, so UnregisterRect finds an entry by field-by-field equality.
    /// </summary>
    private struct RectModePair
    {
        public RectTransform rectTransform;
        public eMode mode;
    }

    #endregion //MODES

    #region TOUCH_UTILS

    public static bool IsTouching
    {
        get { return GetCurrentNbTouches() != 0; }
    }

    public static int GetCurrentNbTouches()
    {
        return Input.touches.Length;
    }

    public static bool MainTouchIsUp()
    {
        // True only on the frame the first touch reports Ended.
        return Input.touches.Length > 0 ? Input.touches[0].phase == TouchPhase.Ended : false;
    }

    /// <summary>
    /// Footer version of sweep detection, run from the single-touch Slide delegate. Once the drag
    /// from the start point exceeds m_distanceToSweepScroll and has some horizontal part, it
    /// latches the sweep and its side until the touch ends. The length counts both axes, e.g. a
    /// drag of (-300, 20) past a 216-pixel threshold sets m_leftSweep.
    /// </summary>
    private void SlideOnConstructionFooter(Vector2 position)
    {
        if (m_isWaitingForEndSweep)
        {
            Vector2 direction = position - m_touchStartPosition;

            if (direction.x != 0)
            {
                if (direction.magnitude > m_distanceToSweepScroll)
                {
                    m_isWaitingForEndSweep = false;
                    m_leftSweep = direction.x < 0;
                }
            }
        }
    }

    // This is the main touch function, we dispatch to the other fontion depending of the mode
    private void CheckTouch(TouchPhase touchPhase, Vector2 mousePosition)
    {
        // Began records the start and arms the touch, and Moved and Stationary turn it into slight
        // slides, slides, sweeps or scrubs. Ended picks one branch of an if-else chain: end-touch
        // reset, four-tap step, double tap, sweep or slide release, or simple tap. It then resets
        // per-gesture state.
        switch (touchPhase)
        {
            case TouchPhase.Began:

                m_touchStartPosition = mousePosition;
                m_began = true;

                // During the double-tap window, the second contact is not reported as a new
                // FirstTouch.
                if (!m_pendingDoubleClic)
                    m_dictionaryDelegates[m_currentMode][eTouch.FirstTouch].Invoke(m_touchStartPosition, mousePosition);

                break;
            case TouchPhase.Moved:
            case TouchPhase.Stationary:
                // Ignores movement of a touch whose Began was not seen in an active mode.
                if (!m_began)
                    return;

                Vector2 direction = (mousePosition - m_touchStartPosition);
                // Past 5 pixels, SlightSlide fires every frame, even before the slide threshold is
                // reached.
                if (direction.magnitude > 5 && !m_userDoubleClicked && !m_waitingForEndTouch)
                m_dictionaryDelegates[m_currentMode][eTouch.SlightSlide].Invoke(m_touchStartPosition, mousePosition);


                // A slide starts after m_clicTime of holding or 10 pixels of movement, whichever
                // comes first; a double tap in progress or a pending end-touch blocks it.
                if (m_sinceFirstTouchTime > m_clicTime || direction.magnitude > 10)
                {
                    if (!m_userDoubleClicked && !m_waitingForEndTouch)
                    {
                        m_isSliding = true;

                        // One finger aims or drags through Slide; with more fingers, the movement
                        // feeds sweep and scrub detection instead.
                        if (GetCurrentNbTouches() == 1)
                        {
                            m_dictionaryDelegates[m_currentMode][eTouch.Slide].Invoke(m_touchStartPosition, mousePosition);
                        }
                        else
                        {
                            // Waiting for end of sweep
                            if (m_isWaitingForEndSweep)
                            {
                                if ((mousePosition - m_touchStartPosition).x != 0)
                                {
                                    // The multi-touch sweep uses m_distanceToSweep, while the
                                    // footer path uses m_distanceToSweepScroll.
                                    if ((mousePosition - m_touchStartPosition).magnitude > m_distanceToSweep)
                                    {
                                        m_isWaitingForEndSweep = false;
                                        m_leftSweep = (mousePosition - m_touchStartPosition).x < 0;
                                    }
                                }
                            }

                            // The first multi-touch frame anchors the scrub at the touch start.
                            if (!m_lastCheckPoint.HasValue)
                            {
                                m_lastCheckPoint = m_touchStartPosition;
                            }
                            else
                            {
                                // A stroke counts once it goes m_distanceToScrub past the anchor;
                                // after a count, further strokes are ignored until the direction
                                // turns.
                                if (!m_isWaitingForOpposite && (mousePosition - m_lastCheckPoint.Value).magnitude > m_distanceToScrub)
                                {
                                    m_nbLeftRight++;

                                    // E.g. after five counted back-and-forth strokes, the next one
                                    // raises the count to 6, fires Scrub and blocks the rest of
                                    // the touch.
                                    if (m_nbLeftRight > 5)
                                    {
                                        m_dictionaryDelegates[m_currentMode][eTouch.Scrub].Invoke(m_touchStartPosition, mousePosition);
                                        m_waitingForEndTouch = true;
                                    }
                                    else
                                    {
                                        m_isWaitingForOpposite = true;
                                        m_lastDirection = mousePosition - m_lastCheckPoint.Value;
                                        m_lastCheckPoint = mousePosition;
                                    }
                                }
                                else if (m_isWaitingForOpposite)
                                {
                                    // Moving within 90 degrees of the last stroke slides the
                                    // anchor along; a turn of 90 degrees or more re-arms counting
                                    // from the turning point.
                                    if (Vector2.Angle(m_lastDirection, mousePosition - m_lastCheckPoint.Value) < 90)
                                        m_lastCheckPoint = mousePosition;
                                    else if (m_isWaitingForOpposite && mousePosition != m_lastCheckPoint && Vector2.Angle(m_lastDirection, mousePosition - m_lastCheckPoint.Value) >= 90)
                                    {
                                        m_isWaitingForOpposite = false;
                                        m_lastCheckPoint = mousePosition;
                                    }
                                }
                            }
                            
                        }
                    }
                }

                break;
            case TouchPhase.Ended:
                // Runs without a Began only when an end-touch is awaited, so that state still gets
                // cleared.
                if (!m_began && !m_waitingForEndTouch)
                    return;

                // End of a scrubbed or externally blocked touch: no gesture fires, and every
                // tap-chain flag is cleared.
                if (m_waitingForEndTouch)
                {
                    m_waitingForEndTouch = false;
                    m_userDoubleClicked = false;
                    for (int i = 0; i < m_userFourClicked.Length; i++)
                        m_userFourClicked[i] = false;
                    m_pendingDoubleClic = false;
                    m_pendingFourClic = false;
                }
                // TouchEnded raised automatically when the mouse is released, and the same frame the double clic is over
                // so first this "if" is called and then the coroutine "WaitForDoubleClick". Only one should be used !
                else if (m_pendingFourClic)
                {
                    // count the four touch pending
                    int count = m_userFourClicked.Count(x => x == false);
                    // With two slots, a single false slot left means this is the fourth tap. Tap
                    // one arms WaitForDoubleClic, tap two fires DoubleTouch and starts
                    // WaitForMultiClic, tap three fills slot 0, and tap four fills slot 1 and
                    // fires FourTouches.
                    if (count == 1)
                    {
                        m_userFourClicked[m_userFourClicked.Length - 1] = true;
                        m_dictionaryDelegates[m_currentMode][eTouch.FourTouches].Invoke(m_touchStartPosition, mousePosition);
                    }
                    else
                    {
                        for (int i = 0; i < m_userFourClicked.Length; i++)
                        {
                            if (!m_userFourClicked[i])
                            {
                                m_userFourClicked[i] = true;
                                break;
                            }
                        }
                    }
                }
                else if (m_pendingDoubleClic)
                {
                    // The double tap also opens the window for taps three and four.
                    StartCoroutine(WaitForMultiClic());
                    m_dictionaryDelegates[m_currentMode][eTouch.DoubleTouch].Invoke(m_touchStartPosition, mousePosition);
                    m_userDoubleClicked = true;
                }
                else if (m_isSliding && !m_userDoubleClicked && GetCurrentNbTouches() == 1)
                {
                    // A slide ends with a sweep delegate if a sweep latched during it, otherwise
                    // with ReleaseAfterSlide.
                    if (!m_isWaitingForEndSweep)
                        m_dictionaryDelegates[m_currentMode][m_leftSweep ? eTouch.AfterLeftSweep : eTouch.AfterRightSweep].Invoke(m_touchStartPosition, mousePosition);
                    else
                        m_dictionaryDelegates[m_currentMode][eTouch.ReleaseAfterSlide].Invoke(m_touchStartPosition, mousePosition);
                }
                else
                {
                    // Reached by a plain release, and also by a slide released while other fingers
                    // remain; it fires the immediate tap and starts the double-tap wait.
                    m_dictionaryDelegates[m_currentMode][eTouch.SimpleTouchNoDelay].Invoke(m_touchStartPosition, mousePosition);
                    StartCoroutine(WaitForDoubleClic(mousePosition));
                }
                // Per-gesture state is reset after every handled release, whichever branch ran.
                m_began = false;
                m_isSliding = false;

                m_nbLeftRight = 0;
                m_lastCheckPoint = null;
                m_isWaitingForOpposite = false;
                m_isWaitingForEndSweep = true;

                break;


            default:
                break;
        }
    }

    // Wait to see if it's a double click
    private IEnumerator WaitForDoubleClic(Vector2 mousePosition)
    {
        // Wait one frame to make sure an "TouchPhase.Ended" comes before
        yield return null;

        // If a scrub or external block started meanwhile, it re-enters CheckTouch's Ended path to
        // clear state instead of arming the window.
        if (m_waitingForEndTouch)
        {
            CheckTouch(TouchPhase.Ended, Vector2.zero);
            yield break;
        }

        float elapsedTime = 0;
        // Opens the double-tap window; a release inside it is handled as DoubleTouch by
        // CheckTouch.
        m_pendingDoubleClic = true;

        // E.g. with m_clicTime 0.3 at 60 frames per second, this waits about 18 frames unless the
        // double tap comes first.
        while (elapsedTime < m_clicTime && !m_userDoubleClicked)
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // The delayed tap fires only when no second tap came; the mode may have become None by
        // now, which has no table.
        if(!m_userDoubleClicked &&  m_dictionaryDelegates.ContainsKey(m_currentMode))
            m_dictionaryDelegates[m_currentMode][eTouch.SimpleTouchAndDelay].Invoke(m_touchStartPosition, mousePosition);


        // Both flags reset together, which ends the double tap's blocking of slides.
        m_pendingDoubleClic = false;
        m_userDoubleClicked = false;
    }

    /// <summary>
    /// Waits for the following touches of a multi touch chain
    /// </summary>
    private IEnumerator WaitForMultiClic()
    {
        // Wait one frame to make sure an "TouchPhase.Ended" comes before
        yield return null;

        // Same end-touch check as in WaitForDoubleClic.
        if (m_waitingForEndTouch)
        {
            CheckTouch(TouchPhase.Ended, Vector2.zero);
            yield break;
        }

        // Each remaining tap gets its own m_clicTime window, starting once the previous tap is
        // seen; a timeout stops the chain.
        m_pendingFourClic = true;
        bool stoppedChainOfClick = false;
        for (int i = 0; i < m_userFourClicked.Length && !stoppedChainOfClick; i++)
        {
            float elapsedTime = 0;
            while (elapsedTime < m_clicTime && !m_userFourClicked[i])
            {
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            if(elapsedTime >= m_clicTime)
                stoppedChainOfClick = true;
        }

        // Clearing the pending flag and the slots ends the chain, whether it completed or timed
        // out.
        m_pendingFourClic = false;

        // reset
        for (int i = 0; i < m_userFourClicked.Length; i++)
            m_userFourClicked[i] = false;
    }
    #endregion //TOUCH_UTILS

    #region DELEGATES

    #region Game

    /// <summary>
    /// Game taps go to the palace controller with the release position.
    /// </summary>
    private void OnSimpleTouchNoDelayGame(Vector2 startPosition, Vector2 position)
    {
        if (MonoSingleton<GameManager>.instance.PalaceController != null)
            MonoSingleton<GameManager>.instance.PalaceController.OnSimpleClickNoDelay(position);
    }

    private void OnSimpleTouchAfterDelayGame(Vector2 startPosition, Vector2 position)
    {
        if (MonoSingleton<GameManager>.instance.PalaceController != null)
            MonoSingleton<GameManager>.instance.PalaceController.OnSimpleClickAfterDelay(position);
    }

    private void OnDoubleTouchGame(Vector2 startPosition, Vector2 position)
    {
        MonoSingleton<GameManager>.instance.PalaceController.OnDoubleClick();
    }

    private void OnSlightSlideGame(Vector2 startPosition, Vector2 position)
    {
        MonoSingleton<GameManager>.instance.PalaceController.OnSlightSlide(startPosition, position);
    }

    /// <summary>
    /// A slide in Game aims from the start point toward the current point, and the release then
    /// attacks.
    /// </summary>
    private void OnSlideGame(Vector2 startPosition, Vector2 position)
    {
        MonoSingleton<GameManager>.instance.PalaceController.TryToAim(startPosition, position);
    }

    private void OnReleaseAfterSlideGame(Vector2 startPosition, Vector2 position)
    {
        MonoSingleton<GameManager>.instance.PalaceController.TryToAttack();
    }

    /// <summary>
    /// Shared by Game and Pause, so four taps skip a dialog even while it pauses play.
    /// </summary>
    private void OnQuadrupleTouchGame(Vector2 startPosition, Vector2 position)
    {
        if(MenuManager.UIPalaceController != null)
            MenuManager.UIPalaceController.dialogs.SkipDialogOnQuadrupleTouch();
    }

    #endregion // Game
    #region Square Edit
    /// <summary>
    /// Square-edit gestures forward to the construction controller; the sweeps carry no positions.
    /// </summary>
    private void OnSlideSquareEdit(Vector2 startPosition, Vector2 position)
    {
        MonoSingleton<GameManager>.instance.ConstructionController.OnSlide(startPosition, position);
    }

    private void OnScrubSquareEdit(Vector2 startPosition, Vector2 position)
    {
        MonoSingleton<GameManager>.instance.ConstructionController.OnScrub();
    }

    private void OnDoubleTouchSquareEdit(Vector2 startPosition, Vector2 position)
    {
        MonoSingleton<GameManager>.instance.ConstructionController.OnDoubleTouch(position);
    }

    private void OnReleaseAfterSlideSquareEdit(Vector2 startPosition, Vector2 position)
    {
        MonoSingleton<GameManager>.instance.ConstructionController.OnReleaseAfterSlide(startPosition, position);
    }

    private void OnAfterLeftSweepSquareEdit(Vector2 startPosition, Vector2 position)
    {
        MonoSingleton<GameManager>.instance.ConstructionController.OnAfterLeftSweep();
    }

    private void OnAfterRightSweepSquareEdit(Vector2 startPosition, Vector2 position)
    {
        MonoSingleton<GameManager>.instance.ConstructionController.OnAfterRightSweep();
    }

    private void OnSimpleTouchAfterDelaySquareEdit(Vector2 startPosition, Vector2 position)
    {
        MonoSingleton<GameManager>.instance.ConstructionController.OnSimpleTouchAfterDelay(position, true);
    }

    private void OnSimpleTouchNoDelaySquareEdit(Vector2 startPosition, Vector2 position)
    {
        MonoSingleton<GameManager>.instance.ConstructionController.OnSimpleTouchNoDelay(position);
    }
    #endregion // Square Edit

    #region ConstructionMode

    /// <summary>
    /// Only updates sweep state; the sweep delegates or StabilizeScroll at release do the
    /// scrolling.
    /// </summary>
    private void OnSlideScrollConstructionFooter(Vector2 startPosition, Vector2 position)
    {
        SlideOnConstructionFooter(position);
    }

    private void OnAfterLeftSweepConstructionFooter(Vector2 startPosition, Vector2 position)
    {
        // A left sweep passes true to MoveScroll, a right sweep false.
        MenuManager.UIConstructionController.MoveScroll(true);
    }

    private void OnAfterRightSweepConstructionFooter(Vector2 startPosition, Vector2 position)
    {
        MenuManager.UIConstructionController.MoveScroll(false);
    }

    private void OnReleaseAfterSlideScrollConstructionFooter(Vector2 startPosition, Vector2 position)
    {
        MenuManager.UIConstructionController.StabilizeScroll();
    }

    #endregion // ConstructionMode

    #region Menu

    /// <summary>
    /// Menu gestures go to the handler of the opened panel and are ignored when none is set.
    /// </summary>
    void OnChangePanelOrNot(Vector2 startPosition, Vector2 position)
    {
        if (m_currentHandler != null)
            m_currentHandler.ReleasePanelAfterSlide(startPosition, position);
    }

    void MovePanel(Vector2 startPosition, Vector2 position)
    {
        if (m_currentHandler != null)
            m_currentHandler.OnSlide_Panel(startPosition, position);
    }
    #endregion // Menu


    #endregion //DELEGATES
}
