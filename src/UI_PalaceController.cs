/*
 * Runs the palace match screen from setup to exit. Awake and Start pick the panels and buttons for
 * the game mode and fill the static XP table; during play, callers use the overrides to drive the
 * countdown bar, turn counters, opponent-turn animation and the local-duel screen spin. At match
 * end, UpdateUIPalaceToReward builds an EndGameState, which works out and saves the XP, and then
 * leaves at once, shows the duel end panel, or shows reward chests. The chest display waits on an
 * asynchronous event that TriggerChestDisplay releases, sometimes only after an ad prompt.
 * LeaveGame then sets the menu skip target, can save adventure progress, and exits the palace
 * game.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Palace-scene UI_Controller. Most public members are called by the palace controller, buttons or
/// animation events. The private endGameState is null until UpdateUIPalaceToReward creates it, so
/// members that read it only work after the match has ended.
/// </summary>
public class UI_PalaceController : UI_Controller {

    #region Interface

    [Header("Match")]
    public RectTransform m_uiPalace;
    public RectTransform m_uiReward;
    public RectTransform m_allScreen;
    public UI_PalaceDialogs dialogs;
    public UI_EmotePanel emotes;
    public PlayerGauges playerGauges;
    /// <summary>
    /// Each name array is written at indices 0 and 1 by DecideVizirSkins, so each needs at least
    /// two Text slots.
    /// </summary>
    public Text[] m_playerOneName;
    public Text[] m_playerTwoName;
    /// <summary>
    /// Holds the whole seconds left, clamped and suffixed with "s" by UpdateCountDown.
    /// </summary>
    public Text m_countdownText;
    public Image m_countdownImage;
    public ParticleSystem m_countDownParticleSystem;
    public ParticleSystem m_countDownBrumeParticleSystem;
    /// <summary>
    /// Turn counter for modes other than Adventure and Secret; UpdateTurnNumber writes the count of
    /// turns made here.
    /// </summary>
    public Text m_turnNumberText;

    //Distinct for Adventure
    public Text m_turnNumberTextAdventure;
    /// <summary>
    /// Shown when not in adventure and hidden otherwise by ActivateCorrectPanel, always opposite to
    /// m_adventurePanel.
    /// </summary>
    public RectTransform m_matchPanel;

    public RectTransform m_adventurePanel;
    public Text m_adventureProgressText;

    /// <summary>
    /// Its fill amount is the fraction of rooms done in the current adventure level, set and
    /// animated by InitAdventureProgress.
    /// </summary>
    public Image m_adventureProgressImage;
    public Animator m_adventureProgressOverlayAnim;

    public GameObject suddenDeathFX;

    public GameObject screenBlocker;
    /// <summary>
    /// Panel for the optimal-turn counter; Awake, UpdateTurnNumber and UpdateOptimalTurnNumber
    /// decide whether it is visible.
    /// </summary>
    public RectTransform m_adventureOptimalPanel;
    public RectTransform m_adventureOptimalTurn;

    /// <summary>
    /// Enabled when the optimal count runs out before the end, or when this level's saved progress
    /// has a zero in column 1.
    /// </summary>
    public Image m_adventureOptimalTurnFail;

    //Anim
    public Animator turnCountAnim;
    public Animator turnCountAnimAdventure;
    /// <summary>
    /// Its "state" integer is 0 while the local side may act, 1 in the warning band of the
    /// countdown, and 2 while waiting on the opponent.
    /// </summary>
    public Animator countDownBarAnim;

    public LocalizedText m_rewardUpText;
    public LocalizedText m_rewardText;
    public LocalizedText m_rewardAdText;

    public GameObject m_classicBeetle;

    //Victory or Defeat
    public RectTransform victoryPanel;
    public RectTransform defeatPanel;

    //End of pannel
    public Image purpleBackground;

    public UI_DuelStartController randomPanelGo;
    public GameObject uiUpPanel;
    public GameObject uiDownPanel;
    public Animator randomStartPlayerAnim;
    public VizirAvatarController duelVizirPlayer1;
    public VizirAvatarController duelVizirPlayer2;
    public Medal.Medal_Type duelMedalPlayer1;
    public Medal.Medal_Type duelMedalPlayer2;
    /// <summary>
    /// Written through SetPlayerInfo by DecideVizirSkins and passed with the medals to the
    /// random-start panel.
    /// </summary>
    public bool isMellarelPlayer1, isMellarelPlayer2;
    public Animator panelAnimator;
    public TurnLimitFeedback turnLimitFeedback;

    public Button m_endTurnButtonMatch;
    public Image m_endTurnImageMatch;

    public Button m_endTurnButtonAdventure;
    public Image m_endTurnImageAdventure;

    public ClueSystemPanel cluePanel;
    public GameObject duelPanelEnd;

    public GameObject palaceParent;
    public GameObject disconnectedOpponentText;

    /// <summary>
    /// Set by UpdateUIPalaceToReward; once true, UpdateCountDown opens the gate instead of shaking
    /// in the last sixth of a turn.
    /// </summary>
    public bool gameHasEnded = false;
    /// <summary>
    /// Hold state of the continue button: ContinueButton writes it, Update reads it each frame,
    /// ContinueAfterDuelEndPanel clears it.
    /// </summary>
    bool continueButtonIsPressed = false;
    public GameObject continueAfterDuelEndButton;
    public Image continueButtonFillImage;
    /// <summary>
    /// Chests placed by ShowRewardUI in three vertical slots, so no more than three entries can be
    /// placed.
    /// </summary>
    public RectTransform[] chestTransforms;

    public Button chatButton;
    public Button m_restartLevelButton;
    public Button m_previousLevelButton;
    public Button m_nextLevelButton;
    #endregion

    /// <summary>
    /// Reads endGameState, so it is only usable after UpdateUIPalaceToReward has run.
    /// </summary>
    public bool ShouldGiveXP => endGameState.GetTotalRewardToGive() > 0;
    /// <summary>
    /// Only SpinLocalGame flips this, and only while the spin is not locked.
    /// </summary>
    public bool ScreenIsSpun { get; private set; } // We use this to live play. If you mouse down/up between a spin, we need to let him quit the game in the opposite side, and not have it upside down.
    /// <summary>
    /// Setting this only changes the flag; it does not spin or unspin anything.
    /// </summary>
    public bool ScreenSpinIsLocked {
        get { return lockScreenSpin; }
        set {
            lockScreenSpin = value;
        }
    }
    /// <summary>
    /// Only ContinueAfterDuelEndPanel sets this, and only to true.
    /// </summary>
    public bool DuringChestScreen { get; private set; } = false;

    /// <summary>
    /// True while the disconnection text is active in the hierarchy, which
    /// OpponentChangesConnexionStatus controls.
    /// </summary>
    public bool OpponentIsDisconnected => disconnectedOpponentText.gameObject.activeInHierarchy;
    private EndGameState endGameState;
    /// <summary>
    /// Reward categories; GetRewardTier maps the current mode to one and GetXPFor reads its row in
    /// baseXPRewards.
    /// </summary>
    enum eRewardTier { None, IAeasy, IAnormal, IAHard, Ranked, Local, Online, Adventure, Evaluate, GetCertified, Secret }

    /// <summary>
    /// Static table shared by all instances, filled by the first Awake. Rows are read as [won,
    /// lost], except Adventure, indexed by level progress minus one, and Secret, which uses entry
    /// 0.
    /// </summary>
    static Dictionary<eRewardTier, int[]> baseXPRewards;

    /// <summary>
    /// Counts every spin request, even those ignored while the spin is locked, so that toggling the
    /// lock can catch up to the side that should face the player.
    /// </summary>
    bool screenIsSupposedlySpun = false;
    bool lockScreenSpin = false;
    /// <summary>
    /// True for 0.3 seconds after each spin; OnClickLockScreenSpin ignores clicks while it is set.
    /// </summary>
    bool isSpinning = false;
    public GameObject toDisplayEndTurnBubble;

    public UI_EffectsAndParallax m_palaceEffectsScript;

    public ParticleSystem m_onClickParticleSystem;
    public ParticleSystem m_onClickButtonParticleSystem;

    public RectTransform m_bar;
    #region Generic

    /// <summary>
    /// LoadScene only loads the scene on a later frame, so when GameManager is missing the rest of
    /// Awake still runs on this scene before it is replaced.
    /// </summary>
    protected override void Awake() {

        if (!GameManager.instanceExists) {
            UnityEngine.SceneManagement.SceneManager.LoadScene(1);
        }

        // The lock-spin icons start disabled; only the local branch below turns them back on.
        base.Awake();
        m_uiPalace.gameObject.SetActive(true);
        m_uiReward.gameObject.SetActive(false);
        dialogs.SetActive(false);
        DisableLockSpinScreenButton();

        DuringStairsOrDeath = false;

        if (GameManager.GameMode == GameManager.eGameMode.Adventure || GameManager.GameMode == GameManager.eGameMode.Secret) {
            randomPanelGo.gameObject.SetActive(false);

            // A progress entry of zero for the current level means the level has not been started.
            int[] progress = SaveManager.AdventureSaveInfo.GetProgress(GameManager.BinaryMode);
            bool advIsStarted = progress[LevelManager.CurrentLevelNumber] != 0;
            bool turnMedal = SaveManager.AdventureSaveInfo.GetTurnMedal(GameManager.BinaryMode)[LevelManager.CurrentLevelNumber];
            // The optimal-path panel shows when a global flag forces it, or when the level is
            // started and its turn medal has not yet been earned.
            m_adventureOptimalPanel.gameObject.SetActive(GameManager.AlwaysDisplayOptimalPath || (advIsStarted && !turnMedal));

            // The bar is shown in Adventure only, so Secret mode keeps it hidden.
            m_bar.gameObject.SetActive(GameManager.GameMode == GameManager.eGameMode.Adventure);

            if (GameManager.GameMode == GameManager.eGameMode.Secret) {
                // The title key is numbered from one; for example, secret number 0 gives
                // "SECRETS_TITLE_1".
                UpdateAdventureOrSecretTitle(false, "SECRETS_TITLE_" + (LevelManager.CurrentSecretNumber + 1));
            }

        } else if (GameManager.Local) {
            // Local duels start unspun and unlocked, and the chat button is turned into the
            // spin-lock toggle.
            emotes.ClosePanel();
            ScreenIsSpun = false;
            screenIsSupposedlySpun = false;
            lockScreenSpin = false;
            EnableLockSpinScreenButton();

        } else if (GameManager.GameMode == GameManager.eGameMode.Duel) {

            // When rejoining a room the random-start panel is skipped, and the flag is cleared so
            // the next normal load shows it again.
            if(!NetworkManager.RejoiningRoom)
                randomPanelGo.gameObject.SetActive(true); // Only for live // No ! We don't want this when we reload the game

            NetworkManager.RejoiningRoom = false;
        }


        // Filled only once, since the dictionary is static and Add would throw on a key that is
        // already present.
        if (baseXPRewards == null) {
            baseXPRewards = new Dictionary<eRewardTier, int[]>();
            // Adventure row: first completion of a level gives 15 XP, then 10, then 5, then 0 from
            // the fourth on.
            baseXPRewards.Add(eRewardTier.Adventure, new int[] { 15, 10, 5, 0 });
            baseXPRewards.Add(eRewardTier.Evaluate,  new int[] { 5, 5});
            baseXPRewards.Add(eRewardTier.GetCertified, new int[] { 20, 20});
            baseXPRewards.Add(eRewardTier.IAeasy, new int[] { 0, 0 });
            baseXPRewards.Add(eRewardTier.IAnormal, new int[] { 5, 0 });
            baseXPRewards.Add(eRewardTier.IAHard, new int[] { 0, 0 });
            baseXPRewards.Add(eRewardTier.Local, new int[] { 5, 5 });
            baseXPRewards.Add(eRewardTier.Online, new int[] { 10, 5});
            baseXPRewards.Add(eRewardTier.Ranked, new int[] { 15, 5});
            baseXPRewards.Add(eRewardTier.Secret, new int[] { 15, 15 });
        }

    }

    /// <summary>
    /// Level-navigation buttons show only in level-based modes; previous and next are limited to
    /// Adventure.
    /// </summary>
    private void Start() {

        gameHasEnded = false;
        m_restartLevelButton.gameObject.SetActive(GameManager.GameMode == GameManager.eGameMode.Adventure || GameManager.GameMode == GameManager.eGameMode.Secret);
        m_previousLevelButton.gameObject.SetActive(GameManager.GameMode == GameManager.eGameMode.Adventure);
        m_nextLevelButton.gameObject.SetActive(GameManager.GameMode == GameManager.eGameMode.Adventure);

        // Small turn limit animation
        if (LevelManager.LevelInfos != null)
            turnCountAnimAdventure.SetBool("frenzy", (GameManager.GameMode == GameManager.eGameMode.Adventure || GameManager.GameMode == GameManager.eGameMode.Secret) &&
                                                      LevelManager.LevelInfos.limitTurn > 0);
    }

    #endregion

    #region Interactions

    /// <summary>
    /// Each frame hands the hold flag, the fill image and the ContinueAfterDuelEndPanel callback to
    /// UI_Utils.CheckButtonPressed.
    /// </summary>
    void Update() {
        UI_Utils.CheckButtonPressed(continueButtonIsPressed, continueButtonFillImage, ContinueAfterDuelEndPanel,true);
    }

    /// <summary>
    /// Blinking the dialog bubble for a speaking vizir applies in Adventure only.
    /// </summary>
    public void BlinkIfCurrentTalkingIs(Vizir vizir) {
        if (GameManager.GameMode == GameManager.eGameMode.Adventure) {
            dialogs.bubblePanel.BlinkIfCurrentTalkinIs(vizir);
        }
    }


    /// <summary>
    /// Starting goes through a coroutine because the palace controller may not exist yet on this
    /// frame.
    /// </summary>
    public void StartGame() {
        StartCoroutine(StartGameCR());
    }

    /// <summary>
    /// Polls once per frame until GameManager has a palace controller, then starts the game on it.
    /// </summary>
    IEnumerator StartGameCR() {
        while (MonoSingleton<GameManager>.instance.PalaceController == null)
            yield return null;
        MonoSingleton<GameManager>.instance.PalaceController.DoStartGame();

        // In a local duel where team 1 moves first, the screen spins at once so the first player
        // sees the board from their side.
        if (MonoSingleton<GameManager>.instance.PalaceController.CurrentPlayer.Team != 0 && GameManager.GameMode == GameManager.eGameMode.Duel && GameManager.Local)
            SpinLocalGame();
    }

    /// <summary>
    /// A null key array hides the dialogs instead of showing a bubble.
    /// </summary>
    public void DisplayBubbleText(string[] keys, bool waitABit = false, System.Action callback = null) {
        if (keys != null) {
            dialogs.DisplayBubbleText(keys, waitABit, callback);
        } else {
            dialogs.SetActive(false);
        }
    }

    /// <summary>
    /// Locking the palace here means setting the global pause flag.
    /// </summary>
    public void PalaceState(bool isLocked) {
        GameManager.IsPausing = isLocked;
    }

    #endregion

    #region AllModes

    /// <summary>
    /// Changes the opponent-turn animation only while the current player is visible.
    /// </summary>
    public override void OpponentTurn(bool active) {

        if (MonoSingleton<GameManager>.instance.PalaceController.CurrentPlayer.Visible)
            panelAnimator.SetBool("OpponentTurn", active);


    }

    /// <summary>
    /// Does nothing while ReFillCountDownBarIE is running, because that coroutine clears
    /// canChangeCountDownFillAmount until the bar is full again.
    /// </summary>
    public override void UpdateCountDown (float countDown, float timePerTurn, bool localPlayer) {

        if (canChangeCountDownFillAmount) {

            // Rounds up and clamps to 0..30, or 0..60 in binary mode. For example, countDown 12.4
            // gives 12 + 1 = "13s"; 45.0 in simple mode gives "30s".
            m_countdownText.text = Mathf.Max(0, Mathf.Min(GameManager.BinaryMode ? 60 : 30, (int)(countDown) + 1)).ToString() + "s";

            // Updating the fill amount for the count down image according to the remaining time
            m_countdownImage.fillAmount = countDown / timePerTurn;

            // Updating emission length according to the remaining time
            ParticleSystem.ShapeModule pshape = m_countDownParticleSystem.shape;
            ParticleSystem.ShapeModule pbshape = m_countDownBrumeParticleSystem.shape;

            // The emission radius follows the fraction of time left, so the particles shrink with
            // the bar.
            pshape.radius = m_countdownImage.fillAmount;
            pbshape.radius = m_countdownImage.fillAmount;

            // Moves the emitters left by half the bar width times the empty fraction, keeping them
            // centred on the filled part. For example, width 400 and fill 0.25 give x = -200 ×
            // 0.75 = -150.
            m_countDownParticleSystem.gameObject.transform.localPosition = new Vector3(-m_countdownImage.rectTransform.rect.size.x / 2 * (1 - m_countdownImage.fillAmount), m_countDownParticleSystem.gameObject.transform.localPosition.y,m_countDownParticleSystem.gameObject.transform.localPosition.z);
            m_countDownBrumeParticleSystem.gameObject.transform.localPosition = new Vector3(-m_countdownImage.rectTransform.rect.size.x / 2 * (1 - m_countdownImage.fillAmount),m_countDownBrumeParticleSystem.gameObject.transform.localPosition.y, m_countDownBrumeParticleSystem.gameObject.transform.localPosition.z);

            // The ten-second cue is skipped in sudden death and while a looping effect already
            // plays.
            if (countDown <= 10 && !MonoSingleton<GameManager>.instance.PalaceController.IsInSuddenDeath && !SoundManager.IsPlaying(TypeAudioSource.SFXLoop))
                SoundManager.PlayClip(SoundManager.Match_countDownTenS);


            // Applies to the local side only. For a 30-second turn, 10 to 5 seconds left sets
            // warning state 1, and under 5 seconds speeds the bar and shakes the canvas.
            if (countDown < timePerTurn / 3 && countDown > timePerTurn / 6 && localPlayer) {
                countDownBarAnim.SetInteger("state", 1);
            }
            else if (countDown < timePerTurn / 6 && localPlayer) { 

                // After the match has ended, the pending shake is cancelled and the gate opens
                // instead.
                if (!gameHasEnded) {
                    countDownBarAnim.speed = 2;
                    canvasAnimator.SetTrigger("SlowShake");
                    canvasOverlayAnimator.SetTrigger("SlowShake");
                } else {
                    canvasAnimator.ResetTrigger("SlowShake");
                    canvasOverlayAnimator.ResetTrigger("SlowShake");
                    canvasAnimator.SetTrigger("OpenGate");
                }
            }
            else if(localPlayer)
                turnCountAnim.speed += Time.deltaTime / (timePerTurn / 3);
        }
    }
    
    /// <summary>
    /// Moves the button particle system to the touch point, then clears and replays it so each
    /// double click gives a fresh burst.
    /// </summary>
    public void OnDoubleClickEffect() {

        if (!m_onClickButtonParticleSystem.gameObject.activeSelf) {
            m_onClickButtonParticleSystem.gameObject.SetActive(true);
        }

        ParticleSystem.EmissionModule emOnClickButton = m_onClickButtonParticleSystem.emission;
        emOnClickButton.enabled = true;

        // The world position is set first, then local z is forced to -1 so the effect sits in
        // front of its parent's plane.
        m_onClickButtonParticleSystem.transform.position = Camera.main.ScreenToWorldPoint(InputManager.GetTouchPosition());
        m_onClickButtonParticleSystem.transform.localPosition = new Vector3(m_onClickButtonParticleSystem.transform.localPosition.x, m_onClickButtonParticleSystem.transform.localPosition.y, -1f);
        m_onClickButtonParticleSystem.Clear();
        m_onClickButtonParticleSystem.Play();

    }

    /// <summary>
    /// In local games both players share the device, so the end-turn button stays usable whoever
    /// holds the initiative.
    /// </summary>
    public override void UpdateInfoRelativeToInitiativePlayer(bool localPlayer, bool refillBar) {

        (GameManager.GameMode == GameManager.eGameMode.Duel ? m_endTurnButtonMatch : m_endTurnButtonAdventure).interactable = GameManager.Local || localPlayer;
        (GameManager.GameMode == GameManager.eGameMode.Duel ? m_endTurnImageMatch : m_endTurnImageAdventure).color = GameManager.Local || localPlayer ? CustomColors.buttonBeige : CustomColors.necropalaceGrey;

        // The bar animator is only touched while its object is active in the hierarchy.
        if (countDownBarAnim.gameObject.activeInHierarchy) {
            countDownBarAnim.SetInteger("state", GameManager.Local || localPlayer ? 0 : 2);
        }

        panelAnimator.SetBool("OpponentTurn", !GameManager.Local && !localPlayer);
        
        // Clearing the flag stops UpdateCountDown writing the fill while the refill animates; the
        // coroutine sets it back when full.
        if(refillBar) {
            StartCoroutine(ReFillCountDownBarIE());
            canChangeCountDownFillAmount = false;
        }
    }
    
    /// <summary>
    /// Shared by UpdateCountDown and ReFillCountDownBarIE to keep them from writing the fill at the
    /// same time.
    /// </summary>
    bool canChangeCountDownFillAmount = true;

    /// <summary>
    /// Updates whichever counter the mode uses, resets animation speeds, opens the gate, then
    /// updates the optimal-turn counter unless a duel-room rule returns first.
    /// </summary>
    public override void UpdateTurnNumber(int numberTurnsMade, bool localPlayer, bool first, bool end) {

        if (GameManager.GameMode == GameManager.eGameMode.Adventure || GameManager.GameMode == GameManager.eGameMode.Secret) {

            // In a duel room or corridor with no turn limit, there is nothing to count: it shows
            // "-", hides the optimal panel and returns before the gate and shake steps.
            if (LevelManager.LevelInfos.duelRoom || LevelManager.LevelInfos.corridor) {

                if(LevelManager.LevelInfos.limitTurn == 0) {
                    m_turnNumberTextAdventure.text = "-";
                    m_adventureOptimalPanel.gameObject.SetActive(false);
                    return;
                }
            }

            // With a limit the counter goes down: limit 10 with 3 turns made shows "7". Without a
            // limit it shows the turns made.
            m_turnNumberTextAdventure.text = (LevelManager.LevelInfos.limitTurn == 0 ? numberTurnsMade : LevelManager.LevelInfos.limitTurn - numberTurnsMade).ToString();
            if (!first) {
                turnCountAnimAdventure.SetTrigger("addTurn");

                // Limit feedback plays only on later turns of limited levels, once at least one
                // move has been made.
                if(LevelManager.LevelInfos.limitTurn > 0 && MonoSingleton<GameManager>.instance.PalaceController.NbMoves > 0) {
                    turnLimitFeedback.Play();
                }
            }
            turnCountAnimAdventure.speed = 1f;

        }
        else {

            m_turnNumberText.text = numberTurnsMade.ToString();
            if (!first) {
                turnCountAnim.SetTrigger("addTurn");

            }
            turnCountAnim.speed = 1f;
            countDownBarAnim.SetInteger("state", GameManager.Local || localPlayer ? 0 : 2);
            countDownBarAnim.speed = 1f;
        }

        // Every turn change cancels a pending slow shake and opens the gate.
        canvasAnimator.ResetTrigger("SlowShake");
        canvasAnimator.SetTrigger("OpenGate");

        DoErrorShake(true);

        // Duel rooms with a turn limit hide the optimal panel and skip the optimal count.
        if(LevelManager.LevelInfos.duelRoom && LevelManager.LevelInfos.limitTurn != 0)
        {
            m_adventureOptimalPanel.gameObject.SetActive(false);
            return;
        }

        // Passes the turns left before the optimal count; for example, optimal 8 with 8 made
        // passes 0.
        UpdateOptimalTurnNumber(LevelManager.LevelInfos.optimalTurns - numberTurnsMade, first, end);
    }

    /// <summary>
    /// Each step adds deltaTime × 3 to the fill and waits about one frame, so an empty bar refills
    /// in roughly a third of a second. Each step starts a new copy of itself until the fill reaches
    /// 1, then snaps to 1 and hands the fill back to UpdateCountDown.
    /// </summary>
    IEnumerator ReFillCountDownBarIE() {
        float fillSpeed = 3f;
        m_countdownImage.fillAmount += Time.deltaTime * fillSpeed;

        // Updating emission length according to the remaining time
        ParticleSystem.ShapeModule pshape = m_countDownParticleSystem.shape;
        ParticleSystem.ShapeModule pbshape = m_countDownBrumeParticleSystem.shape;

        pshape.radius = m_countdownImage.fillAmount;
        pbshape.radius = m_countdownImage.fillAmount;

        m_countDownParticleSystem.gameObject.transform.localPosition = new Vector3(-m_countdownImage.rectTransform.rect.size.x / 2 * (1 - m_countdownImage.fillAmount), m_countDownParticleSystem.gameObject.transform.localPosition.y, m_countDownParticleSystem.gameObject.transform.localPosition.z);
        m_countDownBrumeParticleSystem.gameObject.transform.localPosition = new Vector3(-m_countdownImage.rectTransform.rect.size.x / 2 * (1 - m_countdownImage.fillAmount), m_countDownBrumeParticleSystem.gameObject.transform.localPosition.y, m_countDownBrumeParticleSystem.gameObject.transform.localPosition.z);

        // Waits about one frame's duration before the next increment.
        yield return new WaitForSeconds(Time.deltaTime);
        if (m_countdownImage.fillAmount < 1) {
            StartCoroutine(ReFillCountDownBarIE());
        }
        else {
            m_countdownImage.fillAmount = 1;
            canChangeCountDownFillAmount = true;
        }
    }

    /// <summary>
    /// Red used for the optimal counter once it runs out.
    /// </summary>
    static Color failOptimalColor = new Color32(176, 0, 0, 255);

    /// <summary>
    /// The counter object is active in Adventure only. Its number is written only on the first
    /// call; later calls only turn it red when it reaches zero.
    /// </summary>
    void UpdateOptimalTurnNumber(int remainingTurns, bool first, bool end) {
        m_adventureOptimalTurn.gameObject.SetActive(GameManager.GameMode == GameManager.eGameMode.Adventure);

        if (GameManager.GameMode == GameManager.eGameMode.Adventure) {
            // Reaching zero counts as a fail only before the end; at the end, zero left means the
            // optimal count was met exactly.
            bool turnFail = remainingTurns == 0 && !end;

            if (first) {
                m_adventureOptimalTurn.GetComponent<LocalizedText>().UpdateText(new object[] { remainingTurns });
            }
            else if (turnFail) {
                m_adventureOptimalTurn.GetComponent<Text>().color = failOptimalColor;
            }
            // The fail image also shows when column 1 of this level's saved progress row is 0.
            m_adventureOptimalTurnFail.enabled = turnFail || SaveManager.AdventureSaveInfo.GetSaveLevelProgress(GameManager.BinaryMode)[LevelManager.CurrentLevelNumber,1] == 0;

        }
    }

    /// <summary>
    /// Only the adventure counter takes the colour.
    /// </summary>
    public override void UpdateTurnColor (Color color) {
        m_turnNumberTextAdventure.color = color;
    }

    public void OpponentDisconnected() {
        OpponentChangesConnexionStatus(true);
    }

    public void OpponentReconnected() {
        OpponentChangesConnexionStatus(false);
    }

    /// <summary>
    /// Tints every opponent player controller red through its "Red" animator bool and toggles the
    /// disconnection text. Online games tell players apart with IsLocalPlayer, other games with
    /// IsMine.
    /// </summary>
    void OpponentChangesConnexionStatus(bool disconnected) {
        if (GameManager.Online) {
            MonoSingleton<GameManager>.instance.PalaceController.AllPlayers.ToList().ForEach(delegate (PlayerController pc) { if (!pc.IsLocalPlayer) pc.Animator.SetBool("Red", disconnected); });
            disconnectedOpponentText.SetActive(disconnected);
        } else {
            Debug.LogWarning("Debug case");
            MonoSingleton<GameManager>.instance.PalaceController.AllPlayers.ToList().ForEach(delegate (PlayerController pc) { if (!pc.IsMine) pc.Animator.SetBool("Red", disconnected); });
            disconnectedOpponentText.SetActive(disconnected);
        }

    }

    /// <summary>
    /// Exactly one of the two panels is active after each call.
    /// </summary>
    public override void ActivateCorrectPanel(bool adventure) {
        m_matchPanel.gameObject.SetActive(!adventure);
        m_adventurePanel.gameObject.SetActive(adventure);
    }

    /// <summary>
    /// Outside Adventure, the LocalizedText component keeps the title in sync with the key. In
    /// Adventure that component is destroyed so it cannot overwrite the composed text: level index
    /// 2, room index 4 gives "&lt;title&gt; | 3-5".
    /// </summary>
    void UpdateAdventureOrSecretTitle(bool adventure, string key) {

        if (!adventure) {
            m_adventureProgressText.GetComponent<LocalizedText>().UpdateKey(key);
        } else {
            Destroy(m_adventureProgressText.GetComponent<LocalizedText>());

            string title = LocalizationManager.GetLocalizedText(key, true);

            if (GameManager.DisplayRoomNumber) {
                title += " | " + (LevelManager.CurrentLevelNumber + 1) + "-" + (LevelManager.CurrentRoomNumber + 1);
            }

            m_adventureProgressText.text = title;
        }

        // The title is white with a shadow in Adventure, and grey without a shadow otherwise.
        m_adventureProgressText.color = adventure ? Color.white : CustomColors.necropalaceGrey;
        m_adventureProgressText.GetComponent<Shadow>().enabled = adventure;
    }

    /// <summary>
    /// Sets the progress bar to the fraction of rooms done. For example, room index 3 of a 10-room
    /// level gives 0.3, animated up from 0.2.
    /// </summary>
    public override void InitAdventureProgress() {

        if (GameManager.GameMode == GameManager.eGameMode.Adventure) {

            int[] levelLenghts = GameManager.BinaryMode ? LevelManager.NbRoomsPerBinaryLevels : LevelManager.NbRoomsPerSimpleLevels;
            UpdateAdventureOrSecretTitle(true, "MAINADVENTURE_LEVELNAME_" + (LevelManager.CurrentLevelNumber + 1) + (GameManager.BinaryMode ? "_BINARY" : "_SIMPLE"));


            // The float cast avoids integer division, which would give 0 for any room before the
            // last.
            float progressTo = LevelManager.CurrentRoomNumber / (float)levelLenghts[LevelManager.CurrentLevelNumber];
            m_adventureProgressImage.fillAmount = progressTo;

            // The first room has no earlier value to animate from, so it keeps the static fill.
            if (LevelManager.CurrentRoomNumber > 0) {
                float progressFrom = (LevelManager.CurrentRoomNumber - 1) / (float)levelLenghts[LevelManager.CurrentLevelNumber];
                StartCoroutine(AdventureProgressInitIE(progressFrom, progressTo));
            }
        }
    }

    /// <summary>
    /// Waits 0.25 seconds, starts the overlay fade, then eases the fill over about one second.
    /// Since timer runs from 1 down to 0 in SmoothStep(to, from, timer), the fill moves from the
    /// old value to the new one.
    /// </summary>
    IEnumerator AdventureProgressInitIE(float from, float to) {
        m_adventureProgressImage.fillAmount = from;
        yield return new WaitForSeconds(0.25f);
        m_adventureProgressOverlayAnim.SetTrigger("colorFade");

        float timer = 1;
        while(timer >= 0) {
            m_adventureProgressImage.fillAmount = Mathf.SmoothStep(to, from, timer);
            timer -= Time.deltaTime;

            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// The request flag flips even when locked, so OnClickLockScreenSpin can later tell which side
    /// should face the player.
    /// </summary>
    public override void SpinLocalGame() {
        screenIsSupposedlySpun = !screenIsSupposedlySpun;
        if (lockScreenSpin) {
            return;
        }

        // Rotates every object tagged "Spin" by 180 degrees on z, flips each player controller's
        // "Spin" animator bool and the gauges, then blocks the lock button for 0.3 seconds.
        ScreenIsSpun = !ScreenIsSpun;
        playerGauges.SpinGauges();
        foreach (var ui_spin in GameObject.FindGameObjectsWithTag("Spin")) {
            StartCoroutine(SpinElement(ui_spin, new Vector3(0, 0, ui_spin.transform.localEulerAngles.z + 180), 0.25f));
        }

        foreach (var p in FindObjectsOfType<PlayerController>()) {
            p.GetComponent<Animator>().SetBool("Spin", !p.GetComponent<Animator>().GetBool("Spin"));

        }

        StartCoroutine(SpinTimeCR(0.3f));
    }

    /// <summary>
    /// Steps each frame until the rotation is within 2 degrees of the target or the time is spent,
    /// then snaps the local angles to the exact target.
    /// </summary>
    IEnumerator SpinElement(GameObject item, Vector3 newRotation, float time) {
        var q = Quaternion.Euler(newRotation);
        var timeSpent = 0f;
        while (Quaternion.Angle(item.transform.rotation, q) > 2f && timeSpent < time) {
            item.transform.rotation = Quaternion.Euler(Vector3.Lerp(item.transform.localEulerAngles, newRotation, time));
            timeSpent += Time.deltaTime;

            yield return new WaitForEndOfFrame();
        }
        item.transform.localEulerAngles = newRotation;
    }

    /// <summary>
    /// Runs slightly longer than the 0.25-second element spin, so the lock button stays ignored
    /// until the rotation has finished.
    /// </summary>
    IEnumerator SpinTimeCR(float t) {
        isSpinning = true;
        yield return new WaitForSeconds(t);
        isSpinning = false;
    }
    #endregion

    #region EndGameReward

    /// <summary>
    /// Adventure indexes by level progress minus one and uses entry 3 from the fourth completion
    /// on: progress 1 gives 15, progress 3 gives 5, progress 6 gives 0. Secret gives 15 only while
    /// unfinished. Every other tier gives entry 0 if won, else entry 1; for example, Ranked gives
    /// 15 or 5.
    /// </summary>
    static int GetXPFor(eRewardTier reward, bool won) {
        if (reward == eRewardTier.Adventure) {
            int[] progress = SaveManager.AdventureSaveInfo.GetProgress(GameManager.BinaryMode);
            int progressHere = (GameManager.BinaryMode ? progress[LevelManager.CurrentLevelNumber] : progress[LevelManager.CurrentLevelNumber]) - 1;

            return baseXPRewards[reward][progressHere >= baseXPRewards[reward].Length ? 3 : progressHere];

        } else if (reward == eRewardTier.Secret) {
            return !SaveManager.PlayerSaveInfo.HasFinishedSecret(LevelManager.CurrentSecretNumber) ? baseXPRewards[eRewardTier.Secret][0] : 0;
        } else {
            return baseXPRewards[reward][won ? 0 : 1];
        }
    }

    /// <summary>
    /// Calls SetEventReady on displayChestEvent; before DisplayRewardPanel creates the event, the
    /// call does nothing.
    /// </summary>
    public void TriggerChestDisplay() {
        if (displayChestEvent != null)
            displayChestEvent.SetEventReady(true);
    }

    /// <summary>
    /// Rebuilt by each DisplayRewardPanel call; ShowRewardUI queues chest placement on it with Do.
    /// </summary>
    Mellarel.Global.Events.AsynchronousEvent displayChestEvent;

    /// <summary>
    /// Builds a new chest event whose first action shows the reward UI, then picks the header key:
    /// mode-specific keys come first, then tie, win or loss from playerWon.
    /// </summary>
    void DisplayRewardPanel(eRewardTier reward, bool? playerWon) {
        displayChestEvent = new Mellarel.Global.Events.AsynchronousEvent();
        displayChestEvent.Do(delegate {
            m_uiReward.gameObject.SetActive(true);
        });

        if (reward == eRewardTier.Adventure) {
            m_rewardUpText.UpdateKey("REWARD_UP_TEXT_ADVENTURE");
            m_rewardUpText.UpdateText(new string[] { (LevelManager.CurrentLevelNumber + 1).ToString() });

        }
        else if (reward == eRewardTier.Local) {
            m_rewardUpText.UpdateKey("REWARD_UP_TEXT_LOCAL");
        }
        else if (reward == eRewardTier.Evaluate || reward == eRewardTier.GetCertified) {
            m_rewardUpText.UpdateKey("REWARD_UP_TEXT_PALACE");
        }
        else if (reward == eRewardTier.Secret) {
            m_rewardUpText.UpdateKey("REWARD_UP_TEXT_SECRET");
        }
        else if (playerWon == null) {
            m_rewardUpText.UpdateKey("REWARD_UP_TEXT_TIE");
        }
        else {
            m_rewardUpText.UpdateKey(playerWon.Value ? "REWARD_UP_TEXT_WIN" : "REWARD_UP_TEXT_LOOSE");
        }

        // With no XP granted, the reward screen is hidden and the game is left after a one-second
        // wait; the header and chest texts are not set.
        if (MenuManager.GrantedXP == 0) {
            m_uiReward.gameObject.SetActive(false);
            dialogs.bubblePanelBlackness.SetActive(false);

            StartCoroutine(LeaveGame(true));
            return;
        }
        else {

            SoundManager.PlayClip(SoundManager.Match_chestAppear);
            // Green for a win or tie, red for a loss.
            m_rewardUpText.Text.color = playerWon == null || playerWon.Value ? CustomColors.darkGreen : CustomColors.darkRed;

            if (playerWon != null && playerWon.Value) {
                m_rewardText.UpdateKey("REWARD_CHEST_REWARD");
            }
            else if (playerWon != null && !playerWon.Value) {
                m_rewardText.UpdateKey("REWARD_CHEST_CONSO");
            }
            else {
                m_rewardText.UpdateKey("REWARD_CHEST_PARTICIPATION");
            }

            // A tie counts as a win for the XP text. The number shown is the basic tier reward
            // from GetXPFor, not the doubled total.
            m_rewardText.UpdateText(new string[] { GetXPFor(reward, playerWon == null ? true : playerWon.Value).ToString() });

            // Victory or defeat panels change only when the result is known; a null result leaves
            // both as they are.
            if (playerWon != null) {
                victoryPanel.gameObject.SetActive(playerWon.Value);
                defeatPanel.gameObject.SetActive(!playerWon.Value);
            }
        }

    }

    /// <summary>
    /// Order matters: gameHasEnded changes UpdateCountDown, and the EndGameState constructor sets
    /// MenuManager.GrantedXP before SaveExperience writes the XP.
    /// </summary>
    public override void UpdateUIPalaceToReward() {

        if (GameManager.Online)
            OpponentReconnected();

        OpponentTurn(false);
        emotes.ClosePanel();
        chatButton.interactable = false;
        gameHasEnded = true;
        endGameState = new EndGameState(MonoSingleton<GameManager>.instance.PalaceController.PlayerWon(), GetRewardTier());

        endGameState.SaveExperience();

        // In Adventure or Secret with no basic reward, the game is left without any reward screen;
        // Secret leaves without the one-second wait.
        if (GameManager.GameMode == GameManager.eGameMode.Adventure || GameManager.GameMode == GameManager.eGameMode.Secret) {
            if (endGameState.basicRewardToGive == 0) {
                StartCoroutine(LeaveGame(GameManager.GameMode != GameManager.eGameMode.Secret));
                return;
            }
        }

        // Duels go through the duel end panel first; other modes fade to purple and show the
        // chests at once.
        if (GameManager.GameMode == GameManager.eGameMode.Duel) {
            StartCoroutine(DisplayEndDuelPanelCR());
        }
        else {
            canvasOverlayAnimator.SetTrigger("Start");
            canvasAnimator.SetTrigger("Start");
            StartCoroutine(MakeBackgroundPurple(0f, 1f));
            ShowRewardUI();
        }
    }

    /// <summary>
    /// Local duels pass a null result to the quest animation. The screen is blocked and options
    /// closed for 2 seconds, and ranked online waits until the end panel has its rating set. Then
    /// the panel is shown, the palace's first child and wall image are hidden, and the block is
    /// lifted after 0.33 seconds.
    /// </summary>
    IEnumerator DisplayEndDuelPanelCR() {

        if (GameManager.Local) {
            dialogs.questAnims.OnDuelEnd(null);
        }
        else {
            dialogs.questAnims.OnDuelEnd(MonoSingleton<GameManager>.instance.PalaceController.PlayerWon());
        }

        screenBlocker.SetActive(true);
        optionMenuPanel.GetComponent<UI_OptionPanel>().ForceClose();
        yield return new WaitForSeconds(2f);

        if (GameManager.Online && NetworkManager.Ranked) {
            while (!duelPanelEnd.GetComponent<UI_DuelEndPanelController>().EloSet)
                yield return null;
        }

        duelPanelEnd.SetActive(true);
        palaceParent.transform.GetChild(0).gameObject.SetActive(false);
        canvasAnimator.gameObject.GetComponent<RenderCamera>().wallInBackgroundImage.gameObject.SetActive(false);
        duelPanelEnd.GetComponent<Animator>().SetTrigger(GameManager.Online && NetworkManager.Ranked ? "Show" : "ShowFree");

        yield return new WaitForSeconds(0.33f);
        screenBlocker.SetActive(false);
        playerGauges.End();
        canvasAnimator.SetTrigger("EndDuel");
    }


    /// <summary>
    /// Forwards a congratulation to the duel end panel controller.
    /// </summary>
    public void ReceiveCongrats() {
        duelPanelEnd.GetComponent<UI_DuelEndPanelController>().ReceiveCongrats();
    }

    /// <summary>
    /// Letting go resets the fill, so a partial hold starts over.
    /// </summary>
    public void ContinueButton(bool pressed) {
        continueButtonIsPressed = pressed;
        if (!pressed) {
            continueButtonFillImage.fillAmount = 0f;
        }
    }

    /// <summary>
    /// Clears the hold flag and disables the button, so Update stops feeding the hold. Online, it
    /// leaves the room if still connected, sends the end-of-match analytics and flushes room info;
    /// then it stops the voice and fades the music.
    /// </summary>
    public void ContinueAfterDuelEndPanel() {
        DuringChestScreen = true;
        continueButtonIsPressed = false;
        continueAfterDuelEndButton.GetComponent<Button>().interactable = false;

        GameManager.ReinitialiseLevelMemory();

        if (GameManager.Online && PhotonNetwork.connected) {
            NetworkManager.LeaveRoom();
            U_Analytics.SendEndRankedEvent(
                duelPanelEnd.GetComponent<UI_DuelEndPanelController>().HasMadePalaceFavorite,
                duelPanelEnd.GetComponent<UI_DuelEndPanelController>().HasCongratulatedOpponent,
                    duelPanelEnd.GetComponent<UI_DuelEndPanelController>().HasBeenCongratulated
                );
        }

        if (GameManager.Online) {
            SaveManager.FlushRoomInfo();
        }

        SoundManager.StopVoice();
        SoundManager.StopSoundWithFade(TypeAudioSource.MFX, 0.5f);

        // The chest screen follows only when the total reward, including doublings, is above zero.
        if (endGameState.GetTotalRewardToGive() > 0) {
            StartCoroutine(ContinueAfterDuelEndPanelCR());
        }
        else {
            StartCoroutine(LeaveGame(false));
        }

    }

    /// <summary>
    /// Hides the duel panel, starts the purple fade after 0.1 seconds, and shows the chests half a
    /// second later.
    /// </summary>
    IEnumerator ContinueAfterDuelEndPanelCR() {
        duelPanelEnd.GetComponent<Animator>().SetTrigger("Hide");
        StartCoroutine(MakeBackgroundPurple(0.1f, 1f));
        yield return new WaitForSeconds(0.5f);
        ShowRewardUI();
        duelPanelEnd.SetActive(false);
    }

    /// <summary>
    /// Alpha rises linearly from 0 to 1 over time; with time 1, alpha is about 0.5 after half a
    /// second. It ends fully opaque white.
    /// </summary>
    IEnumerator MakeBackgroundPurple(float predelay, float time) {
        yield return new WaitForSeconds(predelay);

        purpleBackground.gameObject.SetActive(true);

        float counter = 0;
        while (counter < time) {
            purpleBackground.color = new Color(1f, 1f, 1f, counter / time);
            counter += Time.deltaTime;

            yield return null;
        }
        purpleBackground.color = Color.white;
    }

    /// <summary>
    /// Checks run in order, so the mode wins over connection type. AI duels map only AiType 0 and
    /// 1; other types fall through to the online and local checks. If nothing matches, it logs an
    /// error and returns None.
    /// </summary>
    eRewardTier GetRewardTier() {
        if (GameManager.GameMode == GameManager.eGameMode.Adventure) {
            return eRewardTier.Adventure;
        }
        else if (GameManager.GameMode == GameManager.eGameMode.Secret) {
            return eRewardTier.Secret;
        }
        else if (GameManager.GameMode == GameManager.eGameMode.Duel && GameManager.VsAI && SaveManager.SettingsSaveInfo.AiType == 0) {
            return eRewardTier.IAeasy;
        }
        else if (GameManager.GameMode == GameManager.eGameMode.Duel && GameManager.VsAI && SaveManager.SettingsSaveInfo.AiType == 1) {
            return eRewardTier.IAnormal;
        }
        else if (GameManager.Online && !NetworkManager.Ranked) {
            return eRewardTier.Online;
        }
        else if (GameManager.Online && NetworkManager.Ranked) {
            return eRewardTier.Ranked;
        }
        else if (GameManager.Local) {
            return eRewardTier.Local;
        }

        Debug.LogError("No Reward tier ?");
        return eRewardTier.None;
    }

    /// <summary>
    /// Hides the palace UI and, on turn-limited games, stops and destroys the collapse debris. It
    /// sets up the reward panel and queues chest placement, then decides whether to release the
    /// chests now or through the ad prompt.
    /// </summary>
    void ShowRewardUI() {
        m_uiPalace.gameObject.SetActive(false);



        if (MonoSingleton<GameManager>.instance.PalaceController.LimitTurn != 0) {
            m_palaceEffectsScript.StopDebris();
            canvasAnimator.SetBool("PermaShake", false);

            // destroying everything related to uiPalaceController's debrisCollapse
            foreach (Transform transfo in MenuManager.UIPalaceController.m_palaceEffectsScript.DebrisParentTransform)
                Destroy(transfo.gameObject);
        }

        if (GameManager.GameMode != GameManager.eGameMode.Adventure) {
            SoundManager.PlayClip(SoundManager.Match_rewardChests);
        }

        // Shuffles the three slot numbers by sorting them on random keys.
        float[] randomChestOrder = new float[] { 0, 1, 2 }.OrderBy(x => UnityEngine.Random.value).ToArray();

        // Local games pass a null result, so they are shown as a tie.
        DisplayRewardPanel(GetRewardTier(), !GameManager.Local ? (bool?)MonoSingleton<GameManager>.instance.PalaceController.PlayerWon() : null);


        displayChestEvent.Do(delegate {
            for (int i = 0; i < chestTransforms.Length; i++) {

                // Chest i takes vertical third randomChestOrder[i]: with order {2, 0, 1}, chest 0
                // spans y 0.667 to 1 and chest 1 spans 0 to 0.333.
                chestTransforms[i].anchorMin = new Vector2(0.35f, randomChestOrder[i] / 3f);
                chestTransforms[i].anchorMax = new Vector2(0.65f, (randomChestOrder[i] + 1f) / 3f);

                chestTransforms[i].GetComponent<Animator>().SetInteger("chestNumber", i);

                StartCoroutine(ShakeChestsIE(chestTransforms[i].GetComponent<Animator>()));
            }
        });

        // Adventure levels worth no XP, and Secret games, release the chests at once. Other cases
        // fade in adventure chests if needed and skip the ad path for a first reward.
        if (GameManager.GameMode != GameManager.eGameMode.Adventure || GetXPFor(eRewardTier.Adventure, true) > 0) {
            if (GameManager.GameMode != GameManager.eGameMode.Secret) {

                if (GameManager.GameMode == GameManager.eGameMode.Adventure) {
                    dialogs.FadeInAdventureChests();
                }

                // A player above level 1 is not treated as receiving a first reward, whatever the
                // adventure progress.
                if (endGameState.firstRewardEver && SaveManager.PlayerSaveInfo.playerLevel > 1) {
                    endGameState.firstRewardEver = false;
                }

                if (endGameState.firstRewardEver) {
                    Debug.Log("First reward ever");
                    TriggerChestDisplay();
                }
                else {
                    bool seeAdIfInOnline = GameManager.Online && !NetworkManager.Ranked && WillSeeAd;
                    if (AdsManager.GetWatchPub() || seeAdIfInOnline) {
                        Debug.Log("Seeing ad (or firewall). Last seen : " + SaveManager.PlayerSaveInfo.endgameAdTimer + " seconds ago. Must be seen every " + MonoSingleton<AdsManager>.instance.secondsBeforeAd + " seconds");

                        // When the ad is covered by the purchase, the doubled reward is granted at
                        // once and the ad timer restarts.
                        if (SaveManager.FirstLoadIsDone && SaveManager.PlayerSaveInfo.BoughtFirewallAmethyst) {
                            NotifyAdHasBeenSeen();
                            MonoSingleton<AdsManager>.instance.Reinitialise_EndGame_Timer();
                        }

                        // If the adventure prompt is the adventure mode one, it has a different text if firewall amethyst was bought
                        if (!m_adPanel.OpenPrompt(GameManager.GameMode == GameManager.eGameMode.Adventure)) {
                            TriggerChestDisplay();
                        }

                    }
                    else {
                        TriggerChestDisplay();
                        Debug.Log("NOT seeing ad. Last seen : " + SaveManager.PlayerSaveInfo.endgameAdTimer + " seconds ago. Must be seen every " + MonoSingleton<AdsManager>.instance.secondsBeforeAd + " seconds");
                    }

                }
            }
            else {
                TriggerChestDisplay();
            }
        }
        else {
            TriggerChestDisplay();
        }
    }

    /// <summary>
    /// After a random 1 to 4.1-second wait it shakes at a random speed, then restarts itself a
    /// second later. `if (anim)` uses Unity's destroyed-object check, so the loop stops once the
    /// animator is gone.
    /// </summary>
    IEnumerator ShakeChestsIE(Animator anim) {
        yield return new WaitForSeconds(Random.Range(1f, 4.1f));

        anim.speed = Random.Range(1f, 3.1f);
        anim.SetTrigger("shake");

        yield return new WaitForSeconds(1);
        if(anim)
            StartCoroutine(ShakeChestsIE(anim));
    }
    #endregion

    #region RandomStart
    /// <summary>
    /// The coroutine waits until the first player exists before filling in the panel.
    /// </summary>
    public override void ActivateRandomPanel(int randomPlayer) {
        StartCoroutine(ActivateRandomPanelIE(randomPlayer));
    }

    /// <summary>
    /// Because of short-circuit order, ApplySkin runs only for a non-null vizir. The warning is
    /// logged for a null vizir, a null ApplySkin result, or when warn is set.
    /// </summary>
    void SetAvatarSkin(string mode, int player, VizirAvatarController controller, Vizir vizir, bool warn) {
        if (vizir == null || controller.ApplySkin(vizir, null) == null || warn) Debug.LogWarning(mode + " player "+player+" skin isn't set properly. Fix it, dammit! Vizir is "+vizir + " ; warning is "+warn);
    }

    /// <summary>
    /// Writes the medal and flag back through the ref parameters, so callers pass the fields to
    /// fill.
    /// </summary>
    void SetPlayerInfo(string mode, int player, VizirAvatarController controller, Vizir vizir, bool warn, 
        ref Medal.Medal_Type duelMedalPlayer, Medal.Medal_Type medal, ref bool isMellarelPlayer, bool mellarelPlayer) {
        SetAvatarSkin(mode, player, controller, vizir, warn);
        duelMedalPlayer = medal;
        isMellarelPlayer = mellarelPlayer;
    }

    /// <summary>
    /// Sets the avatar skins, medals and names for the start panel, and assigns a skin to each
    /// player controller. Binary mode has four controllers, two per team with main and secondary
    /// vizirs; otherwise two.
    /// </summary>
    public void DecideVizirSkins() {
        if(GameManager.Local || GameManager.VsAI) {
            SetPlayerInfo("Local/AI", 1, duelVizirPlayer1, VizirManager.MainVizir, false, ref duelMedalPlayer1, SaveManager.PlayerSaveInfo.GetLatestMedalType(!GameManager.BinaryMode), 
                ref isMellarelPlayer1, SaveManager.MoreData.PlayerOwnsBadge(NetworkManager.eBadge.Mellarel));
            SetPlayerInfo("Local/AI", 2, duelVizirPlayer2, VizirManager.MainOpponent,     false, ref duelMedalPlayer2, Medal.Medal_Type.None, ref isMellarelPlayer2, false);
            MonoSingleton<GameManager>.instance.PalaceController.AllPlayers[0].AttributeSkin(VizirManager.MainVizir, false);

            // In binary mode indices 1 to 3 hold the local secondary, main opponent and secondary
            // opponent.
            if (!GameManager.BinaryMode) {
                MonoSingleton<GameManager>.instance.PalaceController.AllPlayers[1].AttributeSkin(VizirManager.MainOpponent, false);
            } else {
                MonoSingleton<GameManager>.instance.PalaceController.AllPlayers[1].AttributeSkin(VizirManager.SecondaryVizir, false);
                MonoSingleton<GameManager>.instance.PalaceController.AllPlayers[2].AttributeSkin(VizirManager.MainOpponent, false);
                MonoSingleton<GameManager>.instance.PalaceController.AllPlayers[3].AttributeSkin(VizirManager.SecondaryOpponent, false);
            }

            // The opponent name comes from settings for local play and from the localised generic
            // AI name against the AI.
            for (int i = 0; i < 2; i++) {
                m_playerOneName[i].text = SaveManager.PlayerSaveInfo.pseudo;
                if (GameManager.Local) {
                    m_playerTwoName[i].text = SaveManager.SettingsSaveInfo.opponentName;
                } else if (GameManager.VsAI) {
                    m_playerTwoName[i].text = LocalizationManager.GetLocalizedText("DUELS_GENERIC_AI_NAME", true);
                }
            }

        } else if (GameManager.Online) {
            SetPlayerInfo("Online", 1, duelVizirPlayer1, VizirManager.MainVizir, false, ref duelMedalPlayer1, SaveManager.PlayerSaveInfo.GetLatestMedalType(!GameManager.BinaryMode), 
                ref isMellarelPlayer1, SaveManager.MoreData.PlayerOwnsBadge(NetworkManager.eBadge.Mellarel));

            // In a simple online game the local controller gets the main vizir and the other gets
            // the opponent's, whichever index the local one sits at.
            if (!GameManager.BinaryMode) {
                SetPlayerInfo("Online", 2, duelVizirPlayer2, VizirManager.MainOpponent, false, ref duelMedalPlayer2, GameManager.Opponent.SimpleMedal,
                    ref isMellarelPlayer2, GameManager.Opponent.IsMellarel);
                
                for (int i = 0; i < 2; i++) {
                    if (MonoSingleton<GameManager>.instance.PalaceController.AllPlayers[i].IsLocalPlayer) {
                        MonoSingleton<GameManager>.instance.PalaceController.AllPlayers[i].AttributeSkin(VizirManager.MainVizir, false);
                    }
                    else {
                        MonoSingleton<GameManager>.instance.PalaceController.AllPlayers[i].AttributeSkin(VizirManager.MainOpponent, false);
                    }
                }

            }
            else {
                // Label 3 only appears in the warning log; the skin still goes to the second duel
                // avatar.
                SetPlayerInfo("Binary Online", 3, duelVizirPlayer2, VizirManager.MainOpponent, false, ref duelMedalPlayer2, GameManager.Opponent.BinaryMedal,
                    ref isMellarelPlayer2, GameManager.Opponent.IsMellarel);

                // Binary online picks main or secondary by PlayerNbInTeam, on the local or
                // opponent side.
                for (int i = 0; i < 4; i++) {
                    if (MonoSingleton<GameManager>.instance.PalaceController.AllPlayers[i].IsLocalPlayer) {
                        if(MonoSingleton<GameManager>.instance.PalaceController.AllPlayers[i].PlayerNbInTeam == 0) {
                            MonoSingleton<GameManager>.instance.PalaceController.AllPlayers[i].AttributeSkin(VizirManager.MainVizir, false);
                        }
                        else {
                            MonoSingleton<GameManager>.instance.PalaceController.AllPlayers[i].AttributeSkin(VizirManager.SecondaryVizir, false);
                        }
                    }
                    else {
                        if (MonoSingleton<GameManager>.instance.PalaceController.AllPlayers[i].PlayerNbInTeam == 0) {
                            MonoSingleton<GameManager>.instance.PalaceController.AllPlayers[i].AttributeSkin(VizirManager.MainOpponent, false);
                        }
                        else {
                            MonoSingleton<GameManager>.instance.PalaceController.AllPlayers[i].AttributeSkin(VizirManager.SecondaryOpponent, false);
                        }
                    }
                }

            }

            for (int i = 0; i < 2; i++) {
                m_playerOneName[i].text = GameManager.Myself.Pseudo;
                m_playerTwoName[i].text = GameManager.Opponent.Pseudo;
            }
        }
    }

    /// <summary>
    /// Shows the start panel for about 4.3 seconds with the game paused. It sets names and medals
    /// and animates the starting player, plays that vizir's laugh after 3.1 seconds, then hides the
    /// panel and unpauses.
    /// </summary>
    IEnumerator ActivateRandomPanelIE(int randomPlayer) {

        while (MonoSingleton<GameManager>.instance.PalaceController.AllPlayers[0] == null)
            yield return null;

        DecideVizirSkins();

        randomPanelGo.gameObject.SetActive(true);
        randomPanelGo.SetVizirNames(duelVizirPlayer1.Vizir.Name, duelVizirPlayer2.Vizir.Name);
        randomPanelGo.SetMedals(duelMedalPlayer1, isMellarelPlayer1, duelMedalPlayer2, isMellarelPlayer2);
        GameManager.IsPausing = true;

        randomStartPlayerAnim.SetBool("Player1", randomPlayer == 0);

        randomStartPlayerAnim.SetTrigger(GameManager.Ranked ? "Ranked" : "Free");

        yield return new WaitForSeconds(3.1f);

        // A missing vizir gives an EmoteClip built from null instead of a laugh.
        SoundManager.PlayClip(new EmoteClip(randomPlayer == 0 ? duelVizirPlayer1.Vizir != null ? duelVizirPlayer1.Vizir.voice.laughing : null : duelVizirPlayer2.Vizir != null ? duelVizirPlayer2.Vizir.voice.laughing : null));

        yield return new WaitForSeconds(1.2000003f);
        randomPanelGo.gameObject.SetActive(false);
        GameManager.IsPausing = false;
    }
    #endregion

    // MessagePanel
#region Emote & Message

    public void LockAndCloseEmotePanel() {
        // Also disables the emote button component, so the panel cannot be reopened.
        emotes.ClosePanel();
        emotes.emoteButton.enabled = false;
    }

    public override void WaitForEmoteMenu() {
        emotes.WaitForEmoteMenu();
    }

    /// <summary>
    /// This controller is never the main menu page.
    /// </summary>
    public override bool OnMainMenuPage() {
        return false;
    }

    #endregion

    public void CallEffect() {
    }

    /// <summary>
    /// IgnoreLobby drops the lobby suffix from the skip target, and intermediate adventure progress
    /// is saved; any pending AI move request is aborted.
    /// </summary>
    public void LeaveDuringGame() {

        MenuManager.IgnoreLobby = true;
        StartCoroutine(LeaveGame(false, true));
        AIManager.AbortAiMoveRequest();
    }

    /// <summary>
    /// Optionally waits one second, sets the menu skip target, plays the exit animation for half a
    /// second, then saves and leaves. Online unranked exits return to the mode's lobby target,
    /// unless IgnoreLobby was set; the flag is then reset.
    /// </summary>
    IEnumerator LeaveGame(bool firstWait, bool saveIntermediateProgress = false) {

        if (firstWait)
            yield return new WaitForSeconds(1.0f);

        MenuManager.SkipTarget = MenuManager.skipTargets[GameManager.GameMode] + (GameManager.Online && !GameManager.Ranked && !MenuManager.IgnoreLobby ? "_lobby" : string.Empty);
        MenuManager.IgnoreLobby = false;
        SetExitAnim(false);
        yield return new WaitForSeconds(0.5f);

        if (GameManager.GameMode == GameManager.eGameMode.Adventure) {

            // Saves into this level's row: column 0 gets the room index, column 2 is zeroed when
            // the level has a beetle (height not -1), and column 3 gets the timer truncated to
            // whole seconds.
            if (saveIntermediateProgress) {
                int[,] inter = SaveManager.AdventureSaveInfo.GetSaveLevelProgress(GameManager.BinaryMode);
                inter[LevelManager.CurrentLevelNumber, 0] = LevelManager.CurrentRoomNumber;

                if(LevelManager.LevelInfos.beetle.height != -1) {
                    inter[LevelManager.CurrentLevelNumber, 2] = 0;
                }
                inter[LevelManager.CurrentLevelNumber, 3] = (int)MonoSingleton<GameManager>.instance.PalaceController.Timer;
            }


            NetworkManager.SendData(true);
        }

        // Online games flush room info and leave through the network manager; the others leave
        // through GameManager. Both clear the playing and pause flags afterwards.
        if (GameManager.Online) {
            SaveManager.FlushRoomInfo();
            NetworkManager.LeavePalaceGame();
        }
        else {
            GameManager.LeavePalaceGame();
        }

        GameManager.IsPlayingPalace = false;
        GameManager.IsPausing = false;


    }



    public void OnClickDebugAI() {
        AI.WriteInFile();
    }

    /// <summary>
    /// Doubles the reward, then saves only the extra. For example, a basic 10 with a super chest
    /// was saved as 20; after the ad the total is 40 and SaveExperience adds 20. GrantedXP and the
    /// extra reward line are updated to match.
    /// </summary>
    public void NotifyAdHasBeenSeen() {
        endGameState.hasSeenAd = true;
        endGameState.SaveExperience();
        MenuManager.GrantedXP = endGameState.GetTotalRewardToGive();
        Debug.Log("NotifyAdHasBeenSeen");
        m_rewardAdText.gameObject.SetActive(true);
        m_rewardAdText.UpdateKey(SaveManager.PlayerSaveInfo.BoughtFirewallAmethyst ? "REWARD_EXTRALINE_FIREWALL" : "REWARD_EXTRALINE_AD");
    }

    /// <summary>
    /// Plays the break sound at once, spawns the total XP, then plays a second clip. An empty chest
    /// sound, checked last, overrides the super chest sound. The game is left after the delay.
    /// </summary>
    public void OnClickRewardButton(Transform chestTr) {
        Clip clip = SoundManager.Menu_destroyChest;
        SoundManager.PlayClip(SoundManager.Menu_destroyChest);

        chestTr.gameObject.GetComponentInChildren<XPChest>(true).SpawnXP(endGameState.GetTotalRewardToGive());

        if(endGameState.hasGotSuperChest) {
            clip = SoundManager.Menu_destroyChestSuper;
        }
        chestTr.GetComponent<RewardChest>().PlayXPModifiersAnimation(endGameState.hasSeenAd, endGameState.hasGotSuperChest);
        if(endGameState.GetTotalRewardToGive() == 0) {
            clip = SoundManager.Menu_destroyChestEmpty;
        }
        SoundManager.PlayClip(clip);
        StartCoroutine(LeaveGameAfterChestClick());
    }


    /// <summary>
    /// 2.3 seconds for the chest animation, then the end trigger; LeaveGame adds one more second
    /// plus the half-second exit.
    /// </summary>
    IEnumerator LeaveGameAfterChestClick() {
        yield return new WaitForSeconds(2.3f);
        m_uiReward.gameObject.GetComponent<Animator>().SetTrigger("end");
        StartCoroutine(LeaveGame(true));
    }

    /// <summary>
    /// Same touch-point placement as OnDoubleClickEffect, but the particles are not cleared before
    /// playing.
    /// </summary>
    public void ClickingButtons(bool optionButton) {
        if (!m_onClickButtonParticleSystem.gameObject.activeSelf) {
            m_onClickButtonParticleSystem.gameObject.SetActive(true);
        }

        ParticleSystem.EmissionModule emOnClickButton = m_onClickButtonParticleSystem.emission;
        emOnClickButton.enabled = true;

        m_onClickButtonParticleSystem.transform.position = Camera.main.ScreenToWorldPoint(InputManager.GetTouchPosition());
        m_onClickButtonParticleSystem.transform.localPosition = new Vector3(m_onClickButtonParticleSystem.transform.localPosition.x, m_onClickButtonParticleSystem.transform.localPosition.y, -1f);
        m_onClickButtonParticleSystem.Play();
    }

    /// <summary>
    /// Key and sapphire doors use the plain gate image, other doors the eternal one. It is placed
    /// as first sibling so it draws behind the door's other children; key doors turn gold, sapphire
    /// doors lilac with a purple child.
    /// </summary>
    public override void OpenDoorEffect(Transform tr, SquareController.eDoor doorType) {
        canvasAnimator.SetTrigger("OpenGate");

        GameObject go = doorType == SquareController.eDoor.DoorKey || doorType == SquareController.eDoor.DoorSapphire
            ? Instantiate(OpenGateImg, tr) : Instantiate(OpenGateEternal, tr);

        go.transform.SetAsFirstSibling();

        if (doorType == SquareController.eDoor.DoorKey) {
            go.GetComponent<Image>().color = CustomColors.goldYellow;
        }
        if (doorType == SquareController.eDoor.DoorSapphire) {
            go.GetComponent<Image>().color = new Color(0.737f, 0.533f, 0.992f);
            go.transform.GetChild(0).GetComponent<Image>().color = CustomColors.purple;
        }

        SoundManager.PlayClip(SoundManager.Adventure_door);
    }

    #region ButtonClick
    /// <summary>
    /// Places the tap particles at the touch point in front of the plane, restarts them and plays
    /// the tap sound.
    /// </summary>
    public void OnClickEffects() {

        ParticleSystem.EmissionModule emOnClickEffect = m_onClickParticleSystem.emission;
        emOnClickEffect.enabled = true;

        m_onClickParticleSystem.transform.position = Camera.main.ScreenToWorldPoint(InputManager.GetTouchPosition());
        m_onClickParticleSystem.transform.localPosition = new Vector3(m_onClickParticleSystem.transform.localPosition.x, m_onClickParticleSystem.transform.localPosition.y, -1f);
        m_onClickParticleSystem.Clear();
        m_onClickParticleSystem.Play();

        SoundManager.PlayClip(SoundManager.Menu_screenTap);
    }

    #endregion

    public GameObject OpenGateImg;
    public GameObject OpenGateEternal;

    /// <summary>
    /// Starts the collapse and shake, then turns on the sudden-death effect object.
    /// </summary>
    public void ShowSuddenDeathFX() {
        PlayerSuddenDeathStartFX();
        suddenDeathFX.SetActive(true);
    }

    /// <summary>
    /// Set by SetMainPC; hidden from the inspector because it changes at runtime.
    /// </summary>
    [HideInInspector] public PlayerController currentPC;

    public override void SetMainPC(PlayerController pc) {
        currentPC = pc;
    }

    public void ButtonPressed(bool option) {

        ClickingButtons(option);
    }

    /// <summary>
    /// Two cases spin the screen. Locking while spun spins back upright with the lock briefly
    /// lifted, then marks a spin as pending. Unlocking while upright with a spin pending spins to
    /// that side. SpinLocalGame toggles screenIsSupposedlySpun, so it is set back to true after
    /// each call.
    /// </summary>
    public void OnClickLockScreenSpin() {

        // Prevent from clicking when the screen is spinning
        if (isSpinning)
            return;

        lockScreenSpin = !lockScreenSpin;

        if (lockScreenSpin && ScreenIsSpun) {
            lockScreenSpin = false;
            SpinLocalGame();
            screenIsSupposedlySpun = true;
            lockScreenSpin = true;
        }
        if (!lockScreenSpin && !ScreenIsSpun && screenIsSupposedlySpun) {
            SpinLocalGame();
            screenIsSupposedlySpun = true;
        }

        // Child 2 is the unlocked icon, child 3 the locked one; the button skin index follows the
        // lock.
        chatButton.transform.GetChild(0).GetChild(2).gameObject.SetActive(!lockScreenSpin);
        chatButton.transform.GetChild(0).GetChild(3).gameObject.SetActive(lockScreenSpin);
        chatButton.GetComponent<UI_SkinableButton>().SetSkin(lockScreenSpin ? 1 : 0);
    }

    /// <summary>
    /// Turns the chat button into the spin-lock toggle: children 0 and 4 off, unlocked icon 2 on,
    /// locked icon 3 off.
    /// </summary>
    void EnableLockSpinScreenButton() {
        chatButton.transform.GetChild(0).GetChild(0).gameObject.SetActive(false);
        chatButton.transform.GetChild(0).GetChild(2).gameObject.SetActive(true);
        chatButton.transform.GetChild(0).GetChild(3).gameObject.SetActive(false);
        chatButton.transform.GetChild(0).GetChild(4).gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides children 0, 2 and 3 and shows child 4, so no spin-lock icon is visible.
    /// </summary>
    void DisableLockSpinScreenButton() {
        chatButton.transform.GetChild(0).GetChild(0).gameObject.SetActive(false);
        chatButton.transform.GetChild(0).GetChild(2).gameObject.SetActive(false);
        chatButton.transform.GetChild(0).GetChild(3).gameObject.SetActive(false);
        chatButton.transform.GetChild(0).GetChild(4).gameObject.SetActive(true);
    }

    /// <summary>
    /// Online duels ask for confirmation first, with a ranked or friend body key; everything else
    /// leaves at once.
    /// </summary>
    public override void OnClickReturnMainMenu() {

        if (GameManager.GameMode == GameManager.eGameMode.Duel && GameManager.Online) {
            MenuManager.DisplayChoiceMessage("WARNING_ABANDON_BODY_" + (NetworkManager.Ranked ? "RANKED" : "FRIEND"),
                "WARNING_ABANDON_TITLE", ConfirmAbandon, UI_InfoPanelController.eMainChoice.Abandon);
        } else 
            LeaveDuringGame();

    }

    /// <summary>
    /// Leaves only if the palace controller accepts the abandon request, one second later.
    /// Declining clears the pause and palace-lock flags.
    /// </summary>
    void ConfirmAbandon(bool yes) {
        if (yes) {
            if (MonoSingleton<GameManager>.instance.PalaceController.RequestAbandon())
                Utils.WaitAndMakeAction(1f, LeaveDuringGame);
        }
        else {
            GameManager.IsPausing = false;
            GameManager.PalaceIsLocked = false;
        }
    }

    /// <summary>
    /// Ignored while DuringStairsOrDeath is set, so a restart cannot start during stairs or a death
    /// sequence.
    /// </summary>
    public void OnClickRestartLevel() {
        if (!DuringStairsOrDeath) {
            StartCoroutine(RestartLevelCR());
        }
    }

    public bool DuringStairsOrDeath { get; set; }

    /// <summary>
    /// Online, the click is refused with an error log unless the current player is local. It is
    /// also ignored during a move; otherwise it forwards to PalaceController.OnDoubleClick.
    /// </summary>
    public void OnClickSkipTurn() {
        if (!GameManager.Local){
            if(!MonoSingleton<GameManager>.instance.PalaceController.CurrentPlayer.IsLocalPlayer) {
                Debug.LogError("Not supposed to be able to click on this button. Local ? " + GameManager.Local + ". LocalPlayer ? " + MonoSingleton<GameManager>.instance.PalaceController.CurrentPlayer.IsLocalPlayer);
                return;
            }
        }
        if (!PalaceController.DuringMove) {
            MonoSingleton<GameManager>.instance.PalaceController.OnDoubleClick();
        }

    }

    /// <summary>
    /// Skips the opening, plays the exit animation for half a second, then records a loss.
    /// Adventure returns to room 0 and Secret reloads the secret.
    /// </summary>
    IEnumerator RestartLevelCR() {

        GameManager.IgnoreOpening = true;
        SetExitAnim(false);
        yield return new WaitForSeconds(0.5f);

        if(GameManager.GameMode == GameManager.eGameMode.Adventure) {
            MonoSingleton<GameManager>.instance.PalaceController.OnLoseAdventureGame();
            LevelManager.ChangeAdventureRoom(0,false);
        } else if (GameManager.GameMode == GameManager.eGameMode.Secret) {
            MonoSingleton<GameManager>.instance.PalaceController.OnLoseSecretGame(); // Make sure we can't select the adv or secret panels
            LevelManager.ReloadSecret();
        }

    }

    /// <summary>
    /// Moves to the previous level through LevelManager.CheatPreviousLevel.
    /// </summary>
    public void OnClickPreviousButton() {
        LevelManager.CheatPreviousLevel();
    }

    /// <summary>
    /// Moves to the next level through LevelManager.CheatNextLevel.
    /// </summary>
    public void OnClickNextButton() {
        LevelManager.CheatNextLevel();
    }


    /// <summary>
    /// Read by ShowRewardUI to send unranked online games through the ad prompt.
    /// </summary>
    public bool WillSeeAd { get; set; }

    public AdsPrompt m_adPanel;
    /// <summary>
    /// Without the purchase it launches the ad after 0.2 seconds, counts the acceptance, restarts
    /// the ad timer and sends ad data; the chests are not released here. With the purchase it tints
    /// green and releases the chests.
    /// </summary>
    public void OnClickSeeAdYes() {
        m_adPanel.ClosePrompt();

        // If the ad has not been bought by firewall
        if (!SaveManager.PlayerSaveInfo.BoughtFirewallAmethyst) {
            Utils.WaitAndMakeAction(0.2f, MonoSingleton<AdsManager>.instance.Launch_EndGame_Ad);
            MonoSingleton<U_Analytics>.instance.Number_Ads_Accepted++;
            MonoSingleton<AdsManager>.instance.Reinitialise_EndGame_Timer();

            MonoSingleton<U_Analytics>.instance.SendAdsData();
        }
        else {
            MenuManager.VisualTint(Color.green, 0.3f,null,0.2f,true);
            TriggerChestDisplay();
        }
    }

    /// <summary>
    /// Counts the refusal, restarts the ad timer, closes the prompt and releases the chests without
    /// doubling the reward.
    /// </summary>
    public void OnClickSeeAdNo() {
        Debug.LogError("This feature is deactivated since long time ago");

        MonoSingleton<U_Analytics>.instance.Number_Ads_Refused++;
        MonoSingleton<AdsManager>.instance.Reinitialise_EndGame_Timer();
        m_adPanel.ClosePrompt();
        TriggerChestDisplay();

        MonoSingleton<U_Analytics>.instance.SendAdsData();
    }

    /// <summary>
    /// Static, so the toggle is shared by all instances and lasts across scene loads.
    /// </summary>
    public static bool debugPauseTime = false;

    public void TogglePauseTimer() {
        debugPauseTime = !debugPauseTime;
    }

    /// <summary>
    /// Shakes both canvas layers along with the collapse effect.
    /// </summary>
    public void PlayerSuddenDeathStartFX() {
        m_palaceEffectsScript.SuddenCollapse();
        canvasAnimator.SetTrigger("Shake");
        canvasOverlayAnimator.SetTrigger("Shake");
    }

    /// <summary>
    /// Holds the end-of-match reward. The constructor works out the basic XP and the bonuses and
    /// publishes the total; SaveExperience writes only what has not been saved yet, so it can be
    /// called again after a bonus changes.
    /// </summary>
    class EndGameState {
        public bool playerWon;
        public int basicRewardToGive;

        /// <summary>
        /// Running total already passed to SaveManager.ExperienceAdd.
        /// </summary>
        public int alreadySavedExperience;
        public bool hasSeenAd;
        public bool hasGotSuperChest;
        public bool firstRewardEver;

        /// <summary>
        /// firstRewardEver is set when adventure progress sums to 1 or less. The super chest is
        /// given when the sum is 2 or less in Adventure, otherwise when Random.Range(0, 3), an
        /// integer from 0 to 2, gives 0. Local human duels of fewer than 6 moves give no basic
        /// reward.
        /// </summary>
        public EndGameState(bool b, eRewardTier r) {
            playerWon = b;
            basicRewardToGive = GetXPFor(r, b);
            alreadySavedExperience = 0;
            hasSeenAd = false;
            int sumProgress = SaveManager.AdventureSumProgress;
            firstRewardEver = sumProgress <= 1;
            hasGotSuperChest = (sumProgress <= 2 && GameManager.GameMode == GameManager.eGameMode.Adventure) || Random.Range(0, 3) == 0;

            if (GameManager.Local && GameManager.GameMode == GameManager.eGameMode.Duel && !GameManager.VsAI && MonoSingleton<GameManager>.instance.PalaceController.NbMoves < 6)
                basicRewardToGive = 0;

            // The total is published before anything is saved, so DisplayRewardPanel can check
            // GrantedXP.
            MenuManager.GrantedXP = GetTotalRewardToGive();
            MenuManager.RecordPlayerState();

            // Records the level or secret index for the menu after leaving.
            if (GameManager.GameMode == GameManager.eGameMode.Adventure) {
                MenuManager.WasQuestNumber = LevelManager.CurrentLevelNumber;
            }
            if (GameManager.GameMode == GameManager.eGameMode.Secret) {
                MenuManager.WasQuestNumber = LevelManager.CurrentSecretNumber;
            }


        }

        /// <summary>
        /// Adds only the gap between the current total and what was saved, so a repeated call with
        /// no change adds 0.
        /// </summary>
        public void SaveExperience() {
            int experienceToAdd = GetTotalRewardToGive() - alreadySavedExperience;
            SaveManager.ExperienceAdd(experienceToAdd);
            alreadySavedExperience += experienceToAdd;
        }

        /// <summary>
        /// Each bonus doubles the reward: basic 10 with both the ad and the super chest gives 10 ×
        /// 2 × 2 = 40.
        /// </summary>
        public int GetTotalRewardToGive() {
            return basicRewardToGive * (hasSeenAd ? 2 : 1) * (hasGotSuperChest ? 2 : 1);
        }
    }
}
