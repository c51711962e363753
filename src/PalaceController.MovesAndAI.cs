/*
 * Plays out the current character's moves and attacks on the palace grid as coroutines, runs the
 * AI's turns, swaps characters in binary mode, and sends and receives move requests online. MoveCR
 * and AttackCR animate the action, apply the effects of the squares involved, and then either open
 * the next phase or hand the turn on through SwitchCharacter or EndTurn. AI turns go from
 * AskAIToPlay or PlayMoveAI through WaitAndPlayMoveAiCR to PlayOneMove, which starts
 * MoveAndAttackAI or AttackAndMoveAI. A second AI move waits on m_firstMoveIsFinished, which
 * SwitchCharacter sets. GameManager.PalaceIsLocked is the shared lock that these coroutines take
 * and release around animations and pauses. Received RPCs are queued and run one at a time by
 * UpdateQueuingNetworkActions, whenever no action is in progress.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Photon;
using UnityEngine.UI;
using System.Linq;
using Coffee.UIExtensions;

public partial class PalaceController : PunBehaviour
{
    #region ATTACK

    /// <summary>
    /// With torchAttack the orb does not fly: every square that GetMiddleSquares returns between
    /// the current square and toAttack is hit. Otherwise the orb travels to toAttack and only that
    /// square falls. Afterwards the coroutine decides whether the character may still move, must
    /// switch, or ends the turn.
    /// </summary>
    private IEnumerator AttackCR(Vector3 from, SquareController toAttack, bool torchAttack)
    {
        // Stays true until the last line, so it also covers the waits for the torch sequence and
        // for open dialogs.
        DuringAttack = true;


        // The check starts before any square changes state, and the squares about to fall are
        // passed to the analyzer along with the board.
        if (torchAttack)
            TestSuddenDeath(GetMiddleSquares(m_currentPlayerSquare, toAttack, true).ToArray());
        else
            TestSuddenDeath(toAttack);


        m_currentPlayerSquare.AudioEmitter.OnAttackFrom();
        SoundManager.PlayClip(SoundManager.Match_attack);

        CurrentPlayer.OpenMouth(true);
        GameManager.PalaceIsLocked = true;

        // A character standing on a Cannon square gets the cannonball look, a scale of 30 instead
        // of 40, and 1.3 times the speed.
        var canon = m_currentPlayerSquare.Type == SquareController.eType.Cannon;

        m_currentOrb.transform.position = from;
        m_currentOrb.MakeCanonball(canon);
        m_currentOrb.gameObject.SetActive(true);

        m_currentOrb.transform.localScale = Vector3.one * (canon ? 30 : 40);

        MenuManager.InActionChange(true);

        Vector3 direction = toAttack.transform.position - from;

        bool finished = false;
        // Example: with m_attackSpeed 100, a cannon shot moves at 130 units per second and an
        // ordinary orb at 100.
        var attackSpeed = m_attackSpeed * (canon ? 1.3f : 1);


        if (!torchAttack)
        {
            // Each frame the orb steps along the normalized direction. Once its distance from
            // `from` reaches the full distance, it is snapped onto the target, so an overshoot
            // such as 102 units travelled on a 100-unit path is never shown.
            while (!finished)
            {
                m_currentOrb.transform.position += direction.normalized * attackSpeed * Time.deltaTime;
                if ((m_currentOrb.transform.position - from).magnitude >= direction.magnitude)
                {
                    m_currentOrb.transform.position = toAttack.transform.position;
                    finished = true;
                    CurrentPlayer.OpenMouth(false);
                }
                    

                // Also yields after the snap, so the orb is drawn on the target for one frame
                // before the impact effects start.
                yield return null;
            }
        }
        else
        {
            // The torch path only waits one frame before closing the mouth; the squares are hit
            // later, in DoTorchAttack.
            yield return null;
            CurrentPlayer.OpenMouth(false);
        }
        

        // The lock is released here, before the squares fall, so it only covers the flight.
        GameManager.PalaceIsLocked = false;

        MenuManager.UIPalaceController.playerGauges.PlayerAttacked(CurrentPlayer);
        // Dust is placed only for a flying orb; a cannon shot passes orb 1 to it instead of the
        // current orb.
        if (!torchAttack) 
            MenuManager.SetDustParticleSystemPosition(toAttack.gameObject.transform.position, toAttack, canon ? GetOrb(1) : m_currentOrb, false);


        toAttack.AudioEmitter.OnAttack();

        MenuManager.UpdateVisualEffects(true, m_currentPlayerIsMainPlayer);
        m_currentOrb.gameObject.SetActive(false);

        MenuManager.InActionChange(false);

        // A normal attack downs its single target. The torch path starts DoTorchAttack and waits
        // for it to finish.
        if (!torchAttack)
        {
            toAttack.SetState(SquareController.eState.Down, playAnimation: true, playSound: true);
            toAttack.CheckUnlock();
        }
        else
        {
            StartCoroutine(DoTorchAttack(GetMiddleSquares(m_currentPlayerSquare, toAttack, true)));

            // StartCoroutine runs DoTorchAttack up to its first yield before returning, so
            // attackingWithTorch is already true when this loop first tests it.
            while (attackingWithTorch)
                yield return null;

            yield return new WaitForSeconds(0.1f);
        }
        
        //Render portal
        var allAttackedSquares = !torchAttack ? new List<SquareController> { toAttack } : GetMiddleSquares(m_currentPlayerSquare, toAttack, true);
        // Only the first portal found among the attacked squares is handled. Its sibling is
        // knocked down too, but only while that sibling is still Free.
        var portalSquare = allAttackedSquares.Find(x => x.Type == SquareController.eType.Portal);
        if (portalSquare != null)
        {
            var siblingPortal = GetSiblingPortal(portalSquare);
            if (siblingPortal.State == SquareController.eState.Free)
            {
                    siblingPortal.SetState(SquareController.eState.Down, true, true);
                    siblingPortal.CheckUnlock();
            }
        }

        yield return null;

        tutoTargets.RemoveTargets();

        // The next phase is not chosen until no dialog is open.
        while (MenuManager.UIPalaceController.dialogs.DialogActive)
            yield return null;

        // If the character cannot move any more, the turn goes on without it. Otherwise the
        // movable squares are shown again for a move after the attack.
        if (!CanMoveAfterAttack())
        {
            // SwitchCharacter sets m_currentPreviousSquare to the square a character holds when it
            // gets the turn. Equality therefore means the character never left that square, and it
            // dies.
            if (m_currentPreviousSquare == m_currentPlayerSquare)
                Die(m_currentPlayerIndex);

            if (CanSwitchCharacterAfterAttack())
                SwitchCharacter(false, false, false);
            else
                EndTurn();
        }
        else
        {
            DisplayMovables();
            MenuManager.InActionChange(false);
        }

        // In Construction mode the state before this action is pushed onto m_previousStates (the
        // push is given a limit of 10), and a new snapshot becomes m_currentState.
        if (GameManager.GameMode == GameManager.eGameMode.Construction)
        {
            m_previousStates = Utils.SpecialPush(m_previousStates, m_currentState, 10);
            m_currentState = GenerateGameState(false);
        }

        if (GameManager.GameMode == GameManager.eGameMode.Construction)
            MenuManager.UIConstructionController.m_previousMoveButton.interactable = !m_constructionAIIsPlaying;

        DuringAttack = false;
    }

    /// <summary>
    /// Goes through the squares in list order. Each attackable square falls, gets an explosion from
    /// orb 0 and plays its sound. The 0.1 s wait comes after every square, attackable or not, so
    /// four squares take about 0.4 s.
    /// </summary>
    private IEnumerator DoTorchAttack(List<SquareController> hit)
    {
        attackingWithTorch = true;

        foreach (var item in hit)
        {
            if (SquareIsAttackable(item))
            {
                item.SetState(SquareController.eState.Down, playAnimation: true, playSound: true);
                item.CheckUnlock();

                Instantiate(GetOrb(0).explosionFx, item.transform);

                SoundManager.PlayClip(new SFXClip(GetOrb(0).ExplosionAudio));
            }

            yield return new WaitForSeconds(0.1f);
        }

        attackingWithTorch = false;
    }



    /// <summary>
    /// The board analysis runs on a separate thread so the frame does not stall. It can only raise
    /// m_triggerSuddenDeath and never clears it here. Calling it with no squares, as MoveCR does,
    /// analyzes the board as it stands.
    /// </summary>
    private void TestSuddenDeath(params SquareController[] toAttack)
    {
        if (ShouldTestSuddenDeath)
        {
            new Thread(() =>
            {
                BoardAnalyzer.SetCurrentBoardState(m_squares, m_allPlayersSquares, toAttack);
                if (BoardAnalyzer.PlayersAreSeparated())
                    m_triggerSuddenDeath = true;
            }).Start();
        }
    }

    /// <summary>
    /// Sudden death shortens the turns (see OnNextTurn) and shows its effect; it is turned off
    /// when the duel's end panel opens.
    /// </summary>
    public void EnableSuddenDeath(bool enable)
    {
        // HasSeenSuddenDeath is only ever set here; turning sudden death off leaves it true.
        suddenDeath = enable;
        if (enable)
        {
            HasSeenSuddenDeath = true;
            MenuManager.UIPalaceController.ShowSuddenDeathFX();
        }
        else
            MenuManager.UIPalaceController.suddenDeathFX.SetActive(false);
    }



    #endregion

    #region MOVE

    /// <summary>
    /// The logical move (CurrentPlayer.Move with true) is made before the animation. After the walk
    /// come, in order: the forced win, portals, Adventure pickups, the attack unlock, stairs, and
    /// then the choice between an attack phase and switching or ending the turn.
    /// </summary>
    private IEnumerator MoveCR(GameObject man, Vector3 to)
    {
        DuringMove = true;

        Vector3 from = man.transform.position;

        Vector3 direction = to - from;

        // Called with no squares, so the analyzer checks the board without any pending attack.
        TestSuddenDeath();

        // Both effects are tested before CurrentPlayer.Move runs, because they depend on the type
        // of the square being left (currentOccupiedSquare).
        var wingEffect = TestWingEffect();
        var cartEffect = TestCartEffect(from, to);


        CurrentPlayer.currentOccupiedSquare.AudioEmitter.OnExit();
        GetComponent<MoveAudioEmitter>().Move(CurrentPlayer, CurrentPlayer.currentOccupiedSquare, m_currentPlayerSquare);

        CurrentPlayer.Move(m_currentPlayerSquare, true);
        CurrentPlayer.Moving = true;

        bool finishedMove = false;

        // Unlike the orb loop, this loop does not yield on the finishing frame, so the logic after
        // the move runs in the same frame as the snap.
        while (!finishedMove)
        {
            man.transform.position += direction.normalized * m_moveSpeed * Time.deltaTime;
            if ((man.transform.position - from).magnitude >= direction.magnitude)
            {
                man.transform.position = to;
                finishedMove = true;
            }

            if (!finishedMove)
                yield return null;
        }

        // A TriggerForceWin raised by an earlier move takes effect here. The scene changes, the
        // palace stays blocked until the intro, and the rest of the move logic is skipped.
        if (TriggerForceWin)
        {
            StartCoroutine(m_currentPlayerSquare.ChangeScene(1));
            blockPalaceBeforeIntro = true;
            DuringMove = false;
            yield break;
        }
        // Landing on a force-win square only raises the flag; the scene change waits for the next
        // MoveCR to reach the check above.
        if (m_currentPlayerSquare.TriggerForceWin)
            TriggerForceWin = true; // on le fait bcp plus tard mais ça laisse le temps au joueur de jdr

        m_hasMoved[CurrentPlayerIndex] = true;
        CurrentPlayer.Moving = false;
        tutoTargets.OnMove();

        

        UpdateGauges();
        MenuManager.SetDustParticleSystemPosition(to, m_currentPlayerSquare, null, m_lateSkipAttack);
        m_currentPlayerSquare.AudioEmitter.OnEnter();

        StopWingEffect(wingEffect);
        StopCartEffect(cartEffect);

        // Landing on a portal whose sibling is Free moves the character there in two 0.5 s steps
        // under the palace lock. The entry portal falls, the sibling becomes Occupied, and the
        // character is placed on it.
        if (m_currentPlayerSquare.CheckPortal())
        {
            var otherPortal = GetSiblingPortal(m_currentPlayerSquare);

            if (otherPortal != null && otherPortal.State == SquareController.eState.Free)
            {
                GameManager.PalaceIsLocked = true;

                CurrentPlayer.TakePortal(true);
                yield return new WaitForSeconds(0.5f);

                // After a jump m_currentPreviousSquare is the entry portal, so the later check
                // against the current square no longer finds the character unmoved.
                m_currentPreviousSquare = m_currentPlayerSquare;
                m_currentPreviousSquare.SetState(SquareController.eState.Down, playAnimation: true, playSound: true);
                m_currentPlayerSquare = otherPortal;
                m_currentPlayerSquare.State = SquareController.eState.Occupied;

                CurrentPlayer.gameObject.transform.position = otherPortal.transform.position;
                CurrentPlayer.TakePortal(false);

                yield return new WaitForSeconds(0.5f);

                GameManager.PalaceIsLocked = false;
            }
        }
        m_currentPlayerHasMoved = true;
        CurrentPlayer.Move(m_currentPlayerSquare, false);
        MenuManager.UIPalaceController.playerGauges.PlayerMoved(CurrentPlayer);

        // Only a human player in Adventure mode records progress. A beetle square writes 1 in
        // column 2 of the current level's progress row, and a fragment square writes 1 in column
        // 4.
        if(GameManager.GameMode == GameManager.eGameMode.Adventure && !m_currentPlayerIsAI)
        {
            if (m_currentPlayerSquare.CheckBeetle())
            {
                SaveManager.AdventureSaveInfo.GetSaveLevelProgress(m_binaryMode)[LevelManager.CurrentLevelNumber, 2] = 1;
            }
            if (m_currentPlayerSquare.CheckFragment())
            {
                SaveManager.AdventureSaveInfo.GetSaveLevelProgress(m_binaryMode)[LevelManager.CurrentLevelNumber, 4] = 1;
                MenuManager.UIPalaceController.dialogs.questAnims.TakeFragment();
            }
            m_currentPlayerSquare.CheckWinOnDeath();
        }

        // Unlock Attack
        if (m_currentPlayerSquare == m_unlockAttack)
        {
            m_attackLocked = false;
            m_currentPlayerHasAttacked = false;
            // The one-time flag makes UpdateGauges(true) run only on the first unlock.
            if (updateGaugeOnTheFirstTime)
            {
                updateGaugeOnTheFirstTime = false;
                UpdateGauges(true);
            }
            AttributeOrb(AllPlayers[0], 0);
            
            if (m_binaryMode)
                AttributeOrb(AllPlayers[1], 0);
        }

        GameManager.PalaceIsLocked = false;

        if (GameManager.GameMode == GameManager.eGameMode.Adventure || GameManager.GameMode == GameManager.eGameMode.Secret)
        {
            // When CheckNextLevel accepts the square, the coroutine stops here. The turn number is
            // updated unless the room is a duel room, and no attack or turn end is chosen.
            if (m_currentPlayerSquare.CheckNextLevel(CurrentPlayer))
            {
                MenuManager.UIPalaceController.DuringStairsOrDeath = true;

                if (!LevelManager.LevelInfos.duelRoom)
                    MenuManager.UpdateTurnNumber(m_nbMoves + 1, CurrentPlayer.IsLocalPlayer, false, true);
                DuringMove = false;

                yield break;
            }

            // In binary Adventure mode, stepping on a real (non-FakeWin) stair takes the character
            // out. The stair falls, the character is marked dead, and m_lateSkipAttack makes the
            // code below skip the attack phase.
            if (m_binaryMode && m_stair.Count > 0 && GameManager.GameMode != GameManager.eGameMode.Secret)
            {
                for (int i = 0; i < m_stair.Count; i++)
                {
                    if (m_currentPlayerSquare == m_stair[i] && !m_stair[i].FakeWin)
                    {
                        m_currentPlayerSquare.SetState(SquareController.eState.Down, playAnimation: true, playSound: true);
                        CurrentPlayer.End(true);
                        SoundManager.PlayClip(SoundManager.Adventure_stair);
                        m_isDead[m_currentPlayerIndex] = true;

                        m_lateSkipAttack = true;
                    }
                }
            }
            m_currentPlayerSquare.CheckDisplayBubble(m_currentPlayerIndex);
        }


        m_currentPlayerSquare.CheckUnlock();





        // With no attack possible, or with a late skip, m_lateSkipAttack is reset first so it does
        // not carry over to the next move. Then the same die, switch or end logic as after an
        // attack applies.
        if (!CanAttackAfterMove() || m_lateSkipAttack)
        {
            m_lateSkipAttack = false;
            if (m_currentPreviousSquare == m_currentPlayerSquare)
                Die(m_currentPlayerIndex);

            if (CanSwitchCharacterAfterMove())
                SwitchCharacter(false, false, false);
            else
                EndTurn();
        }
        else
        {
            // The hop direction is the vector from square [0,0] to square [0,1], one grid step
            // along the length index.
            m_hopCoroutines.Hop(m_squares[0, 1].transform.position - m_squares[0, 0].transform.position);
            if (CurrentPlayer.IsLocalPlayer && !m_currentPlayerHasAttacked)
                MenuManager.AttackPhase(true);

            MenuManager.InActionChange(true);
        }

        if (GameManager.GameMode == GameManager.eGameMode.Construction)
        {
            m_previousStates = Utils.SpecialPush(m_previousStates, m_currentState, 10);
            m_currentState = GenerateGameState(false);
        }

        if (GameManager.GameMode == GameManager.eGameMode.Construction)
            MenuManager.UIConstructionController.m_previousMoveButton.interactable = !m_constructionAIIsPlaying;

        DuringMove = false;
    }

    /// <summary>
    /// Returns whether the feather effect was started, so that StopWingEffect acts only in that
    /// case.
    /// </summary>
    private bool TestWingEffect()
    {
        var t = CurrentPlayer.currentOccupiedSquare.Type == SquareController.eType.Wings;
        if (t)
        {
            CurrentPlayer.featherParticles.gameObject.SetActive(true);
            ParticleSystem.EmissionModule emission = CurrentPlayer.featherParticles.emission;
            // A multiplier of 12 emits feathers as the character travels; StopWingEffect sets it
            // to 0, which stops new feathers while the existing ones remain.
            emission.rateOverDistanceMultiplier = 12;

            CurrentPlayer.featherParticles.Clear();
            CurrentPlayer.featherParticles.Play();
        }
        return t;
    }

    private void StopWingEffect(bool wingEffect)
    {
        if (wingEffect)
        {
            ParticleSystem.EmissionModule emission = CurrentPlayer.featherParticles.emission;
            emission.rateOverDistanceMultiplier = 0;
        }
    }

    /// <summary>
    /// The wave is turned to face the direction of travel, with Atan2 giving degrees from the x
    /// axis, plus 180 when the screen is spun. Example: from (0,0) to (0,5) gives 90°, or 270° when
    /// spun. The Vector3 arguments lose their z when passed as Vector2.
    /// </summary>
    private bool TestCartEffect(Vector2 from, Vector2 to)
    {
        var t = CurrentPlayer.currentOccupiedSquare.Type == SquareController.eType.Cart;
        if (t)
        {
            float angle = Mathf.Atan2(to.y - from.y, to.x - from.x) * Mathf.Rad2Deg + (MenuManager.UIPalaceController.ScreenIsSpun ? 180 : 0);

            CurrentPlayer.compressionWave.gameObject.SetActive(true);
            CurrentPlayer.compressionWave.transform.localRotation = Quaternion.Euler(Vector3.forward * angle);
            // Rebind restarts the animator, so each cart move plays the wave from the start.
            CurrentPlayer.compressionWave.Rebind();
        }
        return t;
    }

    private void StopCartEffect(bool cartEffect)
    {
        if (cartEffect)
        {
            CurrentPlayer.compressionWave.SetTrigger("stop");
        }
    }


    /// <summary>
    /// Shows the cross for half a second, counted with Time.deltaTime, and plays the
    /// impossible-move sound.
    /// </summary>
    private IEnumerator MakeQuickCrossAppearCR(Image cross)
    {
        Debug.LogError("SHOULD BE DELETED ?");

        SoundManager.PlayClip(SoundManager.Match_impossibleMvtAtt);

        float timeToShow = 0.5f;
        float elapsedTime = 0;
        cross.gameObject.SetActive(true);
        while (elapsedTime < timeToShow)
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        cross.gameObject.SetActive(false);
    }

    /// <summary>
    /// Leaves the attack phase in the menu and clears the highlights on every square of the grid.
    /// </summary>
    private void DeactivateAllAccessible()
    {
        MenuManager.AttackPhase(false);

        foreach (var item in m_squares)
        {
            item.DeactivateAccessible();
        }
    }


    /// <summary>
    /// Always clears everything first. A dead or invisible character then shows nothing. Move
    /// targets are shown only before this character has moved, and never for a shadow vizir.
    /// </summary>
    private void DisplayMovables()
    {
        DeactivateAllAccessible();

        if (m_isDead[CurrentPlayerIndex])
            return;
        if (!CurrentPlayer.Visible)
            return;
        MenuManager.AttackPhase(false);

        if (!m_currentPlayerHasMoved && !CurrentPlayer.Vizir.shadow)
        {
            PlayerCanMove(m_currentPlayerIndex, out List<SquareController> squares,out _);

            int range = GetMoveRange(CurrentPlayer);
            foreach (var item in squares)
            {
                item.ActivateMovableOn(m_currentPlayerSquare, range);
            }
        }
    }

    /// <summary>
    /// Clears all highlights only if none of the attackable squares is already activated, then
    /// activates every attackable square with the current attack range. An attacker that has
    /// already attacked gets nothing.
    /// </summary>
    private void DisplayAttackables()
    {
        if (CurrentPlayer.IsLocalPlayer && !m_currentPlayerHasAttacked)
            MenuManager.AttackPhase(true);

        if (!m_currentPlayerHasAttacked)
        {
            PlayerCanAttack(CurrentPlayerIndex, out List<SquareController> squares,out _);
            bool displayerables = false;
            foreach (var item in squares)
            {
                if (item.AttackableIsActivated())
                    displayerables = true;
            }
            if (!displayerables)
                DeactivateAllAccessible();
            int range = GetAttackRange(CurrentPlayer);
            foreach (var item in squares)
            {
                item.ActivateAttackableOn(m_currentPlayerSquare, range);
            }
        }
    }

    #endregion
    #region SWITCH

    /// <summary>
    /// The active player in the gauges is updated at once; the visual sequence runs as a coroutine.
    /// </summary>
    private void GraphicalNewPlayerInitiative(bool playVoice, float firstWait = 0, bool waitForEndHop = false)
    {
        MenuManager.UIPalaceController.playerGauges.UpdateActivePlayer(GameManager.instance.PalaceController.CurrentPlayer);
        StartCoroutine(GraphicalNewPlayerInitiativeCR(playVoice, firstWait, waitForEndHop));
    }

    private IEnumerator GraphicalNewPlayerInitiativeCR(bool playVoice, float firstWait, bool waitForEndHop)
    {

        // An invisible character gets no sequence at all, and the palace is not locked for it.
        if (!CurrentPlayer.Visible)
            yield break;

        CurrentPlayer.transform.SetAsLastSibling();

        ReinitArrow();

        GameManager.PalaceIsLocked = true;

        // When waitForEndHop is set, the current hop is asked to stop smoothly, and the coroutine
        // waits until it has ended before playing the voice.
        if (waitForEndHop)
            m_hopCoroutines.SmoothStopCurrentHoping();

        yield return new WaitForSeconds(firstWait);

        if (waitForEndHop)
        {
            while (m_hopCoroutines.IsHoping)
                yield return null;
        }
               
        if (playVoice)
            SoundManager.PlayClip(new VoiceClip(CurrentPlayer.Vizir.voice.shortClip));

        GameManager.PalaceIsLocked = false;

        // The player is remembered before the enlarge animation. If the turn changes during that
        // animation or the 0.1 s wait, no hop starts for the new character.
        PlayerController beginningCurrentPlayer = CurrentPlayer;
        if (!CurrentPlayer.Enlarging)
            yield return CurrentPlayer.StartCoroutine(CurrentPlayer.QuickEnlargeCR(playVoice));
        yield return new WaitForSeconds(0.1f);

        if(beginningCurrentPlayer == CurrentPlayer &&!CurrentPlayer.IsMoving)
            m_hopCoroutines.Hop(m_squares[0, 1].transform.position - m_squares[0, 0].transform.position);


    }

    #region SUICIDE

    /// <summary>
    /// Releases the lock in every case, whatever the answer; only a yes ends the turn.
    /// </summary>
    private void SuicideResponse(bool yes)
    {
        GameManager.PalaceIsLocked = false;
        if (yes)
        {
            ManualEndTurn();
        }
    }

    #endregion
    #region SWITCH

    /// <summary>
    /// Answers the dialog opened by CheckSwitchCharacter, which locked the palace. Yes switches
    /// with the character's death.
    /// </summary>
    private void SwitchResponse(bool yes)
    {
        GameManager.PalaceIsLocked = false;
        if (yes)
        {
            ManualSwitchCharacter(true, true);
        }
    }

    /// <summary>
    /// Switching before the current character has moved kills it (suicide), so that is confirmed
    /// first unless noConfirmation. In a cantSwitch room the player can not pick which character
    /// plays first.
    /// </summary>
    private void CheckSwitchCharacter(bool noConfirmation, bool suicide)
    {
        // In a preventSwitch room, switching before moving only flashes a cross on the partner's
        // square.
        if (LevelManager.LevelInfos.preventSwitch && !m_currentPlayerHasMoved)
        {
            m_partnerPlayerSquare.AppearIssueCross();
            return;
        }

        // A switch without suicide, or one that needs no confirmation, happens at once.
        if (!suicide || noConfirmation)
        {
            ManualSwitchCharacter(suicide, true);
            return;
        }

        GameManager.PalaceIsLocked = true;
        // Falls back to false when there is no palace UI controller, so the dialog is shown
        // unspun.
        bool spun = MenuManager.UIPalaceController ? MenuManager.UIPalaceController.ScreenIsSpun : false;
        MenuManager.DisplayChoiceMessage("EXAMPLES_MOVES", "EXAMPLES_TITLE", SwitchResponse, UI_InfoPanelController.eMainChoice.SuicideOnSwitch, spun);
    }

    /// <summary>
    /// A switch asked by the player: recorded for the clues, and sent to both clients online.
    /// </summary>
    private void ManualSwitchCharacter(bool forceSuicide, bool playVoice)
    {
        // The snapshot is taken before the switch, so going back restores the state from before
        // it.
        if (GameManager.GameMode == GameManager.eGameMode.Construction)
        {
            m_previousStates = Utils.SpecialPush(m_previousStates, m_currentState, 10);
            m_currentState = GenerateGameState();
        }

        // Passes whether the partner is the first character of its team.
        SwitchEvent(PartnerPlayer.PlayerNbInTeam == 0);
        // forceSuicide is handed on as given; the third argument false means this is not an AI
        // switch before playing.
        NetworkedSwitchCharacter(forceSuicide, playVoice, false);
    }

    /// <summary>
    /// Binary mode: the partner takes over the turn. forceSuicide kills the character left behind.
    /// AIswitchBeforePlaying is the AI starting with its second character, so its first move is
    /// not over yet; any other switch during an AI turn ends the AI's first move.
    /// </summary>
    private void SwitchCharacter(bool forceSuicide, bool playVoice, bool AIswitchBeforePlaying)
    {
        // The character left behind dies before anything else changes, while m_currentPlayerIndex
        // still points to it.
        if (forceSuicide)
            Die(m_currentPlayerIndex);

        CurrentPlayer.ActivateBall(false, true);
        DeactivateAllAccessible();

        // Flips the team slot between 0 and 1. The new character's starting square becomes
        // m_currentPreviousSquare, which the die checks after a move or attack compare against.
        m_currentPlayerNbInTeam = 1 - m_currentPlayerNbInTeam;
        m_currentPreviousSquare = m_currentPlayerSquare;
        ReinitMoveImage();

        // A switch that ends the AI's first move sets m_firstMoveIsFinished, which lets
        // WaitToPlaySecondMove go on.
        if (m_nextSwitchIsAI && !AIswitchBeforePlaying)
        {
            m_nextSwitchIsAI = false;
            m_firstMoveIsFinished = true;
        }

        GraphicalNewPlayerInitiative(playVoice, 0f, true);
        DisplayMovables();
        // The ball shows attack only if the character has an attack range and has not attacked
        // yet, and shows move if it has a move range.
        CurrentPlayer.ActivateBall(CurrentAttackRange > 0 && !m_currentPlayerHasAttacked, CurrentMoveRange > 0);
        // && binds tighter than ||, so the auras appear in a local Duel or in any Construction
        // game.
        if (GameManager.GameMode == GameManager.eGameMode.Duel && GameManager.Local || GameManager.GameMode == GameManager.eGameMode.Construction)
            ActivateActiveCharacterAuras();
    }

    #endregion

    #endregion
    #region IA

    #region AI

    /// <summary>
    /// Outside Construction the positions pass through unchanged. In Construction, while the main
    /// player is playing, the order changes: binary [a,b,c,d] becomes [c,d,a,b], and otherwise the
    /// array is reversed.
    /// </summary>
    private SquareController[] GetAdaptedPositions(SquareController[] originals)
    {
        if (GameManager.GameMode != GameManager.eGameMode.Construction)
            return originals;

        if (m_currentPlayerIsMainPlayer)
            return m_binaryMode ? new SquareController[] { originals[2], originals[3], originals[0], originals[1] } : originals.Reverse().ToArray();

        return originals;
    }

    /// <summary>
    /// The index follows the reordering of GetAdaptedPositions. In Construction binary mode 0
    /// becomes 2 and 1 becomes 3, while other values stay. In Construction without binary mode the
    /// result is always 1.
    /// </summary>
    private int GetAdaptedIndex(int index)
    {
        if (GameManager.GameMode != GameManager.eGameMode.Construction)
            return index;

        if (!m_binaryMode)
            return 1;

        return index >= 0 && index <= 1 ? index + 2 : index;
    }

    /// <summary>
    /// A null move counts as neither moving nor attacking, so the character switches with its death
    /// or the turn ends. A move whose charMove is null ends the turn with ignoreDeath set.
    /// </summary>
    private void PlayOneMove(AI.Move move)
    {
        Debug.Log("Playing one AI move : " + (move == null ? "null" : move.ToString()));

        bool shouldMove;
        bool shouldAttack;

        if (move == null)
        {
            shouldMove = false;
            shouldAttack = false;
        }
        else
        {
            if (move.charMove == null)
            {
                ignoreDeath = true;
                EndTurn();
                return;
            }

            // The character counts as moving only when the target square's height or length
            // differs from the square it stands on.
            shouldMove = move.charMove.height != m_currentPlayerSquare.Height || move.charMove.length != m_currentPlayerSquare.Length;
            shouldAttack = move.charAttack != null;
        }

        

        if (!shouldAttack && !shouldMove)
        {
            if (CanSwitchCharacterAfterMove())
                SwitchCharacter(true, false, false);
            else
                EndTurn();
        }
        else if (!shouldAttack && shouldMove)
        {
            StartCoroutine(MoveAndAttackAI(m_squares[move.charMove.height, move.charMove.length], null));
        }
        else if (shouldAttack && !shouldMove)
        {
            StartCoroutine(AttackAndMoveAI(m_squares[move.charAttack.height, move.charAttack.length], null));
        }
        else
        {
            // A test position, with the attacked square's state set to 1, is used to check which
            // order can be played.
            var testAI = AIManager.CreatePosition(m_squares, GetAdaptedPositions(m_allPlayersSquares), (short)GetAdaptedIndex(m_currentPlayerIndex));
            testAI.squareStates[move.charAttack.height, move.charAttack.length] = 1;

            bool firstWithMove;
            bool firstWithAttack;

            var charType = AIManager.GetAiType(m_currentPlayerSquare.Type);

            // For MoveType.Any, firstWithMove needs two things: the attack must be reachable from
            // the current square, and charMove must be a legal move in the test position.
            // firstWithAttack needs the attack to be reachable from the destination, judged by the
            // destination square's type.
            if (move.moveOrder == AI.MoveType.Any)
            {
                firstWithMove = AI.IsSquareAttackableFrom(move.charAttack, new AI.Square((short)m_currentPlayerSquare.Height, (short)m_currentPlayerSquare.Length), charType, true)
                    && AI.GetCharMoves(testAI, GetAdaptedIndex(m_currentPlayerIndex)).Exists(x => x.Equals(move.charMove));
                firstWithAttack = AI.IsSquareAttackableFrom(move.charAttack, AI.GetMovedTo(testAI, move.charMove), AIManager.GetAiType(m_squares[move.charMove.height, move.charMove.length].Type), true);
            }
            else
            {
                firstWithMove = move.moveOrder == AI.MoveType.MoveFirst;
                firstWithAttack = move.moveOrder == AI.MoveType.AttackFirst;
            }

            // If both orders work, a portal destination always attacks first, and otherwise a coin
            // flip chooses. When only firstWithMove holds, AttackAndMoveAI runs; when only
            // firstWithAttack holds, MoveAndAttackAI runs.
            if (firstWithMove && firstWithAttack)
            {
                if(testAI.squareTypes[move.charMove.height, move.charMove.length]== (int)SquareController.eType.Portal)
                {
                    StartCoroutine(AttackAndMoveAI(m_squares[move.charAttack.height, move.charAttack.length], m_squares[move.charMove.height, move.charMove.length]));
                }
                else
                {
                    if (UnityEngine.Random.value < 0.5f)
                        StartCoroutine(MoveAndAttackAI(m_squares[move.charMove.height, move.charMove.length], m_squares[move.charAttack.height, move.charAttack.length]));
                    else
                        StartCoroutine(AttackAndMoveAI(m_squares[move.charAttack.height, move.charAttack.length], m_squares[move.charMove.height, move.charMove.length]));
                }
                
            }
            else if (firstWithMove && !firstWithAttack)
                StartCoroutine(AttackAndMoveAI(m_squares[move.charAttack.height, move.charAttack.length], m_squares[move.charMove.height, move.charMove.length]));
            else if (!firstWithMove && firstWithAttack)
                StartCoroutine(MoveAndAttackAI(m_squares[move.charMove.height, move.charMove.length], m_squares[move.charAttack.height, move.charAttack.length]));
            else
                Debug.LogError("Impossible move ?");
        }
    }

    /// <summary>
    /// The AI's turn: a scripted room (forceAIMove, forceAIAttack) gives the moves of each AI turn,
    /// the first AI's then the second's; otherwise the AI searches. In a 1v2 the second opponent is
    /// given to the search in the first opponent's place.
    /// </summary>
    private void AskAIToPlay()
    {
        LevelManager.LevelInfo infos = LevelManager.LevelInfos;
        AI.Move forced1 = GetForcedAIMove(infos.forcedAIMoves_p1, infos.forceAIAttacks_p1);
        AI.Move forced2 = GetForcedAIMove(infos.forcedAIMoves_p2, infos.forceAIAttacks_p2);
        bool secondOpponent = solo1v2 && m_currentTeam == 2;

        // In binary mode any forced move for either character plays the scripted pair. Otherwise
        // only the current opponent's entry counts. Without scripted moves the search is asked,
        // and for the second opponent of a 1v2 the player list is given as [0,2,1].
        if (m_binaryMode ? forced1 != null || forced2 != null : (secondOpponent ? forced2 : forced1) != null)
            PlayMoveAI(secondOpponent ? forced2 : forced1, m_binaryMode ? forced2 : null, false);
        else
            AIManager.RequestAiMove(m_squares, secondOpponent ? new SquareController[] { m_allPlayersSquares[0], m_allPlayersSquares[2], m_allPlayersSquares[1] } : m_allPlayersSquares,
                (short)m_nbMoves, m_isFirstTurnOfGame, GameManager.EasyModeAI, solo1v2);
    }

    /// <summary>
    /// The scripted move of this AI turn (the player's turns are counted, so the AI's first turn
    /// is entry 0), or null. With aiAttackFirst the AI attacks from the square it stands on before
    /// moving, which PlayOneMove reads as MoveFirst.
    /// </summary>
    private AI.Move GetForcedAIMove(LevelManager.Square[] moves, LevelManager.Square[] attacks)
    {
        // Example: m_nbMoves 1 reads entry 0. A count of 0, or one past the array, returns null. A
        // missing or shorter attacks array gives a move with no attack.
        int turn = m_nbMoves - 1;
        if (moves == null || turn < 0 || turn >= moves.Length)
            return null;

        LevelManager.Square attack = attacks != null && turn < attacks.Length ? attacks[turn] : null;
        return new AI.Move(new AI.Square((short)moves[turn].height, (short)moves[turn].length),
            attack == null ? null : new AI.Square((short)attack.height, (short)attack.length),
            LevelManager.LevelInfos.aiAttackFirst && attack != null ? AI.MoveType.MoveFirst : AI.MoveType.Any);
    }

    public void PlayMoveAI(AI.Move move1, AI.Move move2, bool move2MustBeFirst)
    {
        StartCoroutine(WaitAndPlayMoveAiCR(move1,move2,move2MustBeFirst));
    }

    /// <summary>
    /// Waits 0.1 s and for any Adventure dialog to close. Outside binary mode only move1 plays, and
    /// in binary mode a single non-null move plays alone.
    /// </summary>
    private IEnumerator WaitAndPlayMoveAiCR(AI.Move move1, AI.Move move2, bool move2MustBeFirst)
    {
        yield return new WaitForSeconds(0.1f);

        while (GameManager.GameMode == GameManager.eGameMode.Adventure && MenuManager.UIPalaceController.dialogs.DialogActive)
            yield return null;

        Debug.Log("Playing AI moves : " + (move1 == null ? "null" : move1.ToString()) + ", " + (move2 == null ? "null" : move2.ToString()));

        if (!m_binaryMode)
        {
            PlayOneMove(move1);
        }
        else if (move1 == null)
        {
            PlayOneMove(move2);
        }
        else if (move2 == null)
        {
            PlayOneMove(move1);
        }
        else
        {
            // Both characters play. Either move1 goes first, or with move2MustBeFirst the AI
            // switches first, with AIswitchBeforePlaying true so that switch does not count as the
            // end of the first move.
            m_firstMoveIsFinished = false;
            m_nextSwitchIsAI = true;

            if (!move2MustBeFirst)
            {
                PlayOneMove(move1);
                StartCoroutine(WaitToPlaySecondMove(move2));
            }
            else
            {
                yield return new WaitForSeconds(0.8f);
                SwitchCharacter(false, false, true);

                yield return new WaitForSeconds(1f);

                PlayOneMove(move2);
                StartCoroutine(WaitToPlaySecondMove(move1));
            }
        }
    }

    /// <summary>
    /// Waits until a switch has marked the first move finished and the palace is unlocked. It then
    /// pauses 1 s, lets any Adventure dialog close, and plays the other move.
    /// </summary>
    private IEnumerator WaitToPlaySecondMove(AI.Move move)
    {
        while (!m_firstMoveIsFinished || GameManager.PalaceIsLocked)
            yield return null;

        yield return new WaitForSeconds(1f);

        while (GameManager.GameMode == GameManager.eGameMode.Adventure && MenuManager.UIPalaceController.dialogs.DialogActive)
            yield return null;

        PlayOneMove(move);
    }

    /// <summary>
    /// The walk happens first, and a portal jump is waited out. If no attack is allowed afterwards,
    /// the coroutine stops, because MoveCR has already switched or ended the turn.
    /// </summary>
    private IEnumerator MoveAndAttackAI(SquareController toMove, SquareController toAttack)
    {
        Move(m_currentPlayerSquare, toMove);

        if (m_currentPlayerSquare.CheckPortal())
        {
            while (CurrentPlayer.InPortal || CurrentPlayer.Moving)
                yield return null;
        }

        if (!CanAttackAfterMove())
        {
            if (toAttack != null)
                Debug.LogError("Was supposed to attack after move and can actually not ?");
            yield break;
        }

        yield return null;

        // Waits one frame and until the lock is free, then holds the lock through the 1.5 s pause
        // so nothing else starts. With no target the lock is released and the turn passes.
        while (GameManager.PalaceIsLocked)
            yield return null;

        GameManager.PalaceIsLocked = true;
        yield return new WaitForSeconds(1.5f);

        if (toAttack != null)
        {
            Attack(toAttack);
        }
        else
        {
            GameManager.PalaceIsLocked = false;
            if (CanSwitchCharacterAfterMove())
                SwitchCharacter(false, false, false);
            else
                EndTurn();
        }
    }

    /// <summary>
    /// Like MoveAndAttackAI in the opposite order: a 1 s pause, the attack, then a check that a
    /// move is still allowed before waiting for the lock and pausing again.
    /// </summary>
    private IEnumerator AttackAndMoveAI(SquareController toAttack, SquareController toMove)
    {
        MenuManager.InActionChange(true);
        yield return new WaitForSeconds(1f);
        Attack(toAttack);

        if (!CanMoveAfterAttack())
        {
            if (toMove != null)
                Debug.LogError("Was supposed to move after attack and can actually not ?");
            yield break;
        }


        yield return null;

        while (GameManager.PalaceIsLocked)
            yield return null;

        GameManager.PalaceIsLocked = true;

        yield return new WaitForSeconds(1f);

        if (toMove != null)
        {
            Move(m_currentPlayerSquare, toMove);
        }
        else
        {
            GameManager.PalaceIsLocked = false;
            if (CanSwitchCharacterAfterAttack())
                SwitchCharacter(false, false, false);
            else
                EndTurn();
        }
    }

    #endregion

    #region CONSTRUCTION

    /// <summary>
    /// Always returns true. m_constructionAIIsPlaying keeps the previous-move button disabled after
    /// the AI's actions.
    /// </summary>
    public bool MakeAiPlayNextMove()
    {
        m_constructionAIIsPlaying = true;
        // Construction mode uses the CanMoveLessNotAttack AI only on the first turn of the game and the Normal
        // AI after that.
        AIManager.CurrentAI = m_isFirstTurnOfGame ? AIManager.eType.CanMoveLessNotAttack : AIManager.eType.Normal;
        AIManager.RequestAiMove(m_squares, GetAdaptedPositions(m_allPlayersSquares), (short)m_nbMoves, m_isFirstTurnOfGame, false, solo1v2);
        return true;
    }

    #endregion
    #endregion

    #region NETWORK SYNCHRO

    #region NETWORK QUEUEING

    /// <summary>
    /// Testing every Update that we are not during any action and have an action queued to execute (which is an RPC reception made by other client).
    /// RPCs might not be executable immediately because some time is required to execute actions (including animations)
    /// </summary>
    private void UpdateQueuingNetworkActions()
    {
        // Runs at most one queued action per call, and only when m_duringAction is false, so
        // received moves play one after another.
        if (!m_duringAction && networkActions.Count > 0)
            networkActions.Dequeue().Invoke();
    }
    /// <summary>
    /// Queue the RPC action
    /// </summary>
    private void EnqueueNetworkAction(System.Action a)
    {
        networkActions.Enqueue(a);
    }
    /// <summary>
    /// Should be called after a pause at the Post Match state
    /// </summary>
    public void ClearQueuedNetworkActions()
    {
        networkActions.Clear();
    }

    #endregion

    #region MOVE

    #region REQUESTS

    /// <summary>
    /// The RPC goes to all clients, including the sender, so the sender also moves through
    /// RpcMoveOnClients and the queue. The team is attached for the receiver's check.
    /// </summary>
    private void RequestMove(SquareController squareFrom, SquareController squareTo)
    {
        if (!MadeRequestIsLegit()) return;

        Debug.Log("SENDING Move : From " + squareFrom.DisplayCoordinates() + " to " + squareTo.DisplayCoordinates());
        photonView.RPC("RpcMoveOnClients", PhotonTargets.All, squareFrom.Height, squareFrom.Length, squareTo.Height, squareTo.Length, m_currentTeam);
    }

    #endregion
    #region RECEPTION RPCS

    /// <summary>
    /// Coordinates are checked against the grid before being captured in the queued action, which
    /// indexes m_squares when it runs.
    /// </summary>
    [PunRPC]
    private void RpcMoveOnClients(int heightFrom, int lengthFrom, int heightTo, int lengthTo, int fromTeam)
    {
        string debugInfos = Utils.ConcatDebugInfos("Move",
            new Utils.InfoValuePair("heightFrom", heightFrom),
            new Utils.InfoValuePair("lengthFrom", lengthFrom),
            new Utils.InfoValuePair("heightTo", heightTo),
            new Utils.InfoValuePair("lengthTo", lengthTo)
            );
        if (!ReceivedRequestIsLegit(debugInfos, fromTeam)) return;

        if (!SquareIndexIsOnBoard(heightFrom, lengthFrom) || !SquareIndexIsOnBoard(heightTo, lengthTo))
        {
            Debug.LogError("Move coordinates are outside of the palace. Debug Infos : " + debugInfos);
            return;
        }

        Debug.Log("RECEIVING Move : From " + SquareController.DisplayCoordinates(heightFrom, lengthFrom) + " to " + SquareController.DisplayCoordinates(heightTo, lengthTo));
        EnqueueNetworkAction(() =>
        {
            Debug.Log("Actually starting Move : From " + SquareController.DisplayCoordinates(heightFrom, lengthFrom) + " to " + SquareController.DisplayCoordinates(heightTo, lengthTo) + ". Frame " + Time.frameCount);
            Move(m_squares[heightFrom, lengthFrom], m_squares[heightTo, lengthTo]);
        });
    }

    #endregion
    #endregion

    #region ATTACK

    #region REQUESTS

    /// <summary>
    /// Sent to every client, including the sender, with the sending team attached.
    /// </summary>
    private void RequestAttack(eDirection direction, int strength)
    {
        if (!MadeRequestIsLegit()) return;

        Debug.Log("SENDING Attack : direction " + direction + ", strength " + strength);
        photonView.RPC("RpcRequestAttack", PhotonTargets.All, direction, strength, m_currentTeam);
    }

    #endregion
    #endregion
    #region CUSTOM

    /// <summary>
    /// Checks that the given coordinates designate a square of the palace grid
    /// </summary>
    private bool SquareIndexIsOnBoard(int height, int length)
    {
        // Dimension 0 of m_squares is height and dimension 1 is length. Example: a 5×7 grid
        // accepts heights 0–4 and lengths 0–6.
        return m_squares != null
            && height >= 0 && height < m_squares.GetLength(0)
            && length >= 0 && length < m_squares.GetLength(1);
    }

    /// <summary>
    /// Checks that the palace controller is online and thus, handles request
    /// </summary>
    private bool MadeRequestIsLegit()
    {
        if (!GameManager.Online)
        {
            Debug.LogError("Not supposed to make request on offline mode !");
            return false;
        }
        // Back in a duel, the board is a placeholder until the opponent's state comes: nothing is sent before.
        return !NetworkManager.IAmRequestingPalaceState;
    }
    /// <summary>
    /// Checks that the request has to be executed by this client and that the palace controller is online
    /// </summary>
    /// <param name="fromTeam">The team field is in the request to make sure the two clients have the same Palace Controller index. If they don't, problem</param>
    public bool ReceivedRequestIsLegit(string debugInfos, int fromTeam = -1)
    {
        // Rejects in this order: offline play, a pending palace-state request, then a team
        // mismatch. The default fromTeam of -1 skips the team check.
        if (!GameManager.Online)
        {
            Debug.LogError("Not supposed to receive request on offline mode !");
            return false;
        }


        if (NetworkManager.IAmRequestingPalaceState)
        {
            Debug.LogWarning("We are requesting palace state after a pause. Not gonna execute RPCs");
            return false;
        }
        if (fromTeam != -1 && fromTeam != m_currentTeam)
        {
            Debug.LogError("This is a request sent by other team (" + fromTeam + "). Not gonna execute team on current team. This obviously should not happen. Debug Infos : " + debugInfos);
            return false;
        }


        return true;
    }

    #endregion

    #endregion
}
