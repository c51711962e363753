/*
 * Synchronises a turn-based palace duel over Photon and handles the touch input that drives it.
 * Each local Request* method first passes MadeRequestIsLegit and then sends an RPC tagged with
 * m_currentTeam. The matching Rpc* handler passes ReceivedRequestIsLegit and usually defers the
 * game change through EnqueueNetworkAction, so sender and receiver run it by the same route. A
 * ping loop driven by the shared flag m_isPendingPing reports the opponent as disconnected or
 * reconnected, and a PalaceState snapshot is rebuilt and applied once the grid exists to resume a
 * duel after reconnection. A stack of GameState snapshots supports undo, while swipe, click and
 * double-click handlers turn gestures into aim, attack, move, skip, switch and end-turn requests.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Photon;

public partial class PalaceController : PunBehaviour
{



    /// <summary>
    /// Base turn length in seconds. ResumePalaceFromState doubles it in binary mode while the
    /// partner lives and divides it by 6 in sudden death, e.g. 30 * 2 / 6 = 10 seconds.
    /// </summary>
    private static float m_basicTimerPerTurn = 30f;

    /// <summary>
    /// Target spacing between our pings in WaitForOpponentPingCR. After a ping arrives, the
    /// coroutine waits out whatever is left of these 4 seconds before it answers.
    /// </summary>
    private static float m_secondsBetweenPings = 4;
    /// <summary>
    /// Extra grace on top of m_secondsBetweenPings. A bounded wait gives up after 4 + 2 = 6 seconds
    /// without a ping and then reports the opponent as disconnected.
    /// </summary>
    private static float m_timeToGetPing = 2;
    /// <summary>
    /// Static, so all instances share it. WaitForOpponentPingCR sets it to true when a wait begins,
    /// and RpcGetPing clears it when the opponent's ping arrives, which ends that wait.
    /// </summary>
    private static bool m_isPendingPing = true;


    /// <summary>
    /// Runs on each receiving client. After the legitimacy check, the attack is only queued, and
    /// the frame number is logged at the moment the queued delegate really calls Attack.
    /// </summary>
    [PunRPC]
    private void RpcRequestAttack(eDirection direction, int strength, int fromTeam)
    {
        string infos = Utils.ConcatDebugInfos("Attack", new Utils.InfoValuePair("direction", direction), new Utils.InfoValuePair("strength", strength));
        if (!ReceivedRequestIsLegit(infos, fromTeam))
        {
            return;
        }

        Debug.Log("RECEIVING Attack : direction " + direction + ", strength " + strength);

        EnqueueNetworkAction(
            delegate
            {
                Debug.Log("Actually starting Attack : direction " + direction + ", strength " + strength + ". Frame " + Time.frameCount);
                Attack(direction, strength);
            });
    }

    /// <summary>
    /// Sends to PhotonTargets.All, which includes the sender, so the local client also ends its
    /// turn through RpcEndTurnOnClients rather than directly.
    /// </summary>
    private void RequestEndTurn()
    {
        if (!MadeRequestIsLegit())
        {
            return;
        }

        Debug.Log("SENDING EndTurn");
        photonView.RPC("RpcEndTurnOnClients", PhotonTargets.All, m_currentTeam);
    }
    /// <summary>
    /// The team sent along with the request is checked twice: once for legitimacy now, and once
    /// against the live turn when the queued delegate runs.
    /// </summary>
    [PunRPC]
    private void RpcEndTurnOnClients(int fromTeam)
    {
        if (!ReceivedRequestIsLegit(Utils.ConcatDebugInfos("EndTurn"), fromTeam))
        {
            return;
        }
        Debug.Log("RECEIVING EndTurn");

        EnqueueNetworkAction(
            delegate
            {
                // Between receipt and execution the turn may already have passed, for example when
                // two end-turn requests are queued, so the delegate only ends the turn if the
                // requesting team still holds it.
                if (fromTeam == m_currentTeam)
                {
                    Debug.Log("Actually Ending Turn. Frame " + Time.frameCount);
                    EndTurn();
                }
                else
                {
                    Debug.Log("Not actually ending turn. Team already changed. Frame " + Time.frameCount);
                }
            });
    }
    /// <summary>
    /// Broadcasts an aim change to every client, the sender included. previousStrengthWasZero is
    /// forwarded unchanged to AimSquare.
    /// </summary>
    private void RequestAimSquare(eDirection direction, int strength, bool previousStrengthWasZero)
    {
        if (!MadeRequestIsLegit())
        {
            return;
        }
        photonView.RPC("RpcAimSquareOnClients", PhotonTargets.All, direction, strength, previousStrengthWasZero, m_currentTeam);
    }
    /// <summary>
    /// Unlike attack, end turn and switch, the aim is applied straight away in the handler instead
    /// of going through EnqueueNetworkAction.
    /// </summary>
    [PunRPC]
    private void RpcAimSquareOnClients(eDirection direction, int strength, bool previousStrengthWasZero, int fromTeam)
    {
        string infos = Utils.ConcatDebugInfos("AimSquare", new Utils.InfoValuePair("direction", direction), new Utils.InfoValuePair("strength", strength), new Utils.InfoValuePair("previousStrengthWasZero", previousStrengthWasZero));

        if (!ReceivedRequestIsLegit(infos, fromTeam))
        {
            return;
        }

        AimSquare(direction, strength, previousStrengthWasZero);
    }

    /// <summary>
    /// Broadcasts a switch to the partner character. The three flags reach SwitchCharacter on every
    /// client unchanged.
    /// </summary>
    private void RequestSwitchCharacter(bool forceSuicide, bool playVoice, bool AIswitchBeforePlaying)
    {
        if (!MadeRequestIsLegit())
        {
            return;
        }

        photonView.RPC("RpcSwitchCharacter", PhotonTargets.All, forceSuicide, playVoice, AIswitchBeforePlaying, m_currentTeam);
    }

    /// <summary>
    /// The switch is queued like the other turn-changing actions, so it runs in order with any
    /// attack or end turn already waiting.
    /// </summary>
    [PunRPC]
    private void RpcSwitchCharacter(bool forceSuicide, bool playVoice, bool AIswitchBeforePlaying, int fromTeam)
    {
        string infos = Utils.ConcatDebugInfos("SwitchCharacter", new Utils.InfoValuePair("forceSuicide", forceSuicide), new Utils.InfoValuePair("playVoice", playVoice), new Utils.InfoValuePair("AIswitchBeforePlaying", AIswitchBeforePlaying));

        if (!ReceivedRequestIsLegit(infos, fromTeam))
        {
            return;
        }


        EnqueueNetworkAction(
            delegate
            {
                SwitchCharacter(forceSuicide, playVoice, AIswitchBeforePlaying);
            });
    }

    /// <summary>
    /// Broadcasts a skip-attack request to all clients, tagged with the current team.
    /// </summary>
    private void RequestSkipAttack()
    {
        if (!MadeRequestIsLegit())
        {
            return;
        }

        Debug.Log("SENDING Skip Attack");
        photonView.RPC("RpcRequestSkipAttack", PhotonTargets.All, m_currentTeam);
    }

    [PunRPC]
    private void RpcRequestSkipAttack(int fromTeam)
    {
        if (!ReceivedRequestIsLegit(Utils.ConcatDebugInfos("SkipAttack"), fromTeam))
        {
            return;
        }

        Debug.Log("RECEIVING Skip Attack");

        //Here we don't enqueue because we must assure ourselves that the other character has moved
        StartCoroutine(WaitForMoveRPCToSkipAttack());

    }

    /// <summary>
    /// Polls once per frame until the current player is either moving or has finished moving.
    /// SkipAttack then covers both cases: a move still in progress only marks a late skip.
    /// </summary>
    private IEnumerator WaitForMoveRPCToSkipAttack()
    {
        //We are sure that the computer has received the move nextFrame
        while (!CurrentPlayer.IsMoving && !m_currentPlayerHasMoved)
        {
            yield return null;
        }
        Debug.Log("Actually skipping attack. Frame " + Time.frameCount);
        SkipAttack();

    }

    /// <summary>
    /// Returns false without changing anything when the request is refused. Otherwise it marks the
    /// local player as the one who abandoned and records game stats at once.
    /// </summary>
    public bool RequestAbandon()
    {
        if (!MadeRequestIsLegit())
        {
            return false;
        }
        m_playerHasAbandoned = true;
        OpponentHasAbandoned = false;
        // Targets Others, so only the opponent runs OpponentAbandon. The local client does not
        // treat itself as the abandoned side.
        photonView.RPC("RpcAbandon", PhotonTargets.Others);
        HandleStatsGame();
        return true;

    }

    [PunRPC]
    private void RpcAbandon()
    {
        // Unlike the turn requests, this check receives -1 as the team, because the abandon RPC
        // carries no team.
        if (!ReceivedRequestIsLegit(Utils.ConcatDebugInfos("Abandon"), -1))
        {
            return;
        }
        EnqueueNetworkAction(
            delegate
            {
                OpponentAbandon();
            });
    }

    /// <summary>
    /// Asks the opponent to confirm that it is connected. No ping is sent once the game has ended.
    /// </summary>
    private void PingOpponent()
    {
        if (!MadeRequestIsLegit())
        {
            return;
        }

        if (MenuManager.UIPalaceController.gameHasEnded)
        {
            return;
        }


        // Only the opponent receives the ping. Its RpcGetPing clears the pending flag on its side.
        photonView.RPC("RpcGetPing", PhotonTargets.Others);
    }

    [PunRPC]
    private void RpcGetPing()
    {
        // Receiving a ping is the only place where m_isPendingPing becomes false. That ends the
        // waiting loop in WaitForOpponentPingCR.
        if (!ReceivedRequestIsLegit(Utils.ConcatDebugInfos("GetPing"), -1))
        {
            return;
        }

        if (MenuManager.UIPalaceController.gameHasEnded)
        {
            return;
        }


        m_isPendingPing = false;
    }

    /// <summary>
    /// Called once a resumed state has been applied. It starts an unbounded wait for the opponent's
    /// ping and then pings the opponent itself.
    /// </summary>
    public void OnReconnection()
    {
        Debug.Log("J'ai été déconnecté. Je ping puis j'attends");
        MenuManager.UIPalaceController.OpponentReconnected();
        // StartCoroutine runs the coroutine synchronously up to its first yield, so
        // m_isPendingPing is already true when the ping below is sent.
        StartCoroutine(WaitForOpponentPingCR(true));

        //L'objectif ici est de savoir quand ma déconnexion aura fonctionné : seulement lorsque j'aurai reçu le ping de l'adversaire. Pour cela c'est très simple : je veux attendre dans une coroutine, je lance la coroutine seulement quand je me reconnecte. Dans cette coroutine j'envoie des pings jusqu'à savoir que l'adversaire s'est reconnecté. Je stoppe la coroutine quand j'ai reçu le ping
        PingOpponent();
    }

    /// <summary>
    /// With infiniteWait the loop waits as long as it takes for a ping. Otherwise it stops after
    /// m_secondsBetweenPings + m_timeToGetPing seconds. Each received ping is answered with one
    /// ping of our own and a new bounded wait, so the exchange keeps going only while pings keep
    /// arriving.
    /// </summary>
    private IEnumerator WaitForOpponentPingCR(bool infiniteWait)
    {
        m_isPendingPing = true;
        var elapsedTime = 0f;
        while (m_isPendingPing && (infiniteWait || elapsedTime < m_secondsBetweenPings + m_timeToGetPing))
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        if (!m_isPendingPing)
        {
            // This paces the answers. For example, if the ping came after 1.5 s, we wait 2.5 s
            // more before answering. If it came after 5 s, the value is negative and we answer at
            // once.
            var remainingTimeToWait = m_secondsBetweenPings - elapsedTime;
            if (remainingTimeToWait > 0)
            {
                yield return new WaitForSeconds(remainingTimeToWait);
            }
            MenuManager.UIPalaceController.OpponentReconnected();
            PingOpponent();
            StartCoroutine(WaitForOpponentPingCR(false));
        }
        else
        {
            // A timeout shows the opponent as disconnected and switches to an unbounded wait. No
            // ping is sent here, so the next reply depends on the opponent pinging first.
            if (!MenuManager.UIPalaceController.gameHasEnded)
            {
                Debug.Log("Opponent ping did NOT get");
                MenuManager.UIPalaceController.OpponentDisconnected();
                StartCoroutine(WaitForOpponentPingCR(true));
            }
        }
    }

    /// <summary>
    /// Receives a full palace snapshot and copies each array into a new PalaceState. The snapshot
    /// is not applied yet, because the local grid may still be building.
    /// </summary>
    [PunRPC]
    private void RpcSetPalaceState(int CurrentTeam, int CurrentPlayerNbOfTeam, bool[] PlayersHasMoved, bool[] PlayersHasAttacked, bool[] PlayerIsDead, int NbActions, int[] CurrentPlayersPositionsHeight, int[] CurrentPlayersPositionsLength, int[] CurrentDownCasesHeight, int[] CurrentDownCasesLength, int PreviousSquareHeight, int PreviousSquareLength, int Nbmoves, float Timer, float CountDown, bool gameIsFinished,bool giveBackMasterClient, bool opponentHasWon, bool opponentCongratulatedPlayer, bool playerCongratulatedOpponent)
    {
        Debug.Log("Getting Palace State from opponent. Building state. Not setting it yet");
        if (giveBackMasterClient)
        {
            // The sender can hand master-client status back through this flag. It is only ever set
            // to true here, never cleared.
            NetworkManager.WasIMasterClient = true;
        }
        NetworkManager.IAmRequestingPalaceState = false;
        var state = new PalaceState();

        state.CurrentTeam = CurrentTeam;

        state.CurrentPlayerNbOfTeam = CurrentPlayerNbOfTeam;

        state.PlayerHasMoved = new bool[PlayersHasMoved.Length];
        for (int i = 0; i < PlayersHasMoved.Length; i++)
        {
            state.PlayerHasMoved[i] = PlayersHasMoved[i];
        }

        state.PlayerHasAttacked = new bool[PlayersHasAttacked.Length];
        for (int i = 0; i < PlayersHasAttacked.Length; i++)
        {
            state.PlayerHasAttacked[i] = PlayersHasAttacked[i];
        }

        state.PlayerIsDead = new bool[PlayerIsDead.Length];
        for (int i = 0; i < PlayerIsDead.Length; i++)
        {
            state.PlayerIsDead[i] = PlayerIsDead[i];
        }

        state.NbActions = NbActions;

        state.CurrentPlayersPositionsHeight = new int[CurrentPlayersPositionsHeight.Length];
        for (int i = 0; i < CurrentPlayersPositionsHeight.Length; i++)
        {
            state.CurrentPlayersPositionsHeight[i] = CurrentPlayersPositionsHeight[i];
        }
        state.CurrentPlayersPositionsLength = new int[CurrentPlayersPositionsLength.Length];
        for (int i = 0; i < CurrentPlayersPositionsLength.Length; i++)
        {
            state.CurrentPlayersPositionsLength[i] = CurrentPlayersPositionsLength[i];
        }

        state.CurrentDownCasesHeight = new int[CurrentDownCasesHeight.Length];
        for (int i = 0; i < CurrentDownCasesHeight.Length; i++)
        {
            state.CurrentDownCasesHeight[i] = CurrentDownCasesHeight[i];
        }

        state.CurrentDownCasesLength = new int[CurrentDownCasesLength.Length];
        for (int i = 0; i < CurrentDownCasesLength.Length; i++)
        {
            state.CurrentDownCasesLength[i] = CurrentDownCasesLength[i];
        }

        state.PreviousSquareHeight = PreviousSquareHeight;
        state.PreviousSquareLength = PreviousSquareLength;

        state.NbMoves = Nbmoves;

        state.Timer = Timer;
        state.CountDown = CountDown;

        // Both waits are started on NetworkManager.instance rather than on this component, so
        // ResumePalaceFromState's StopAllCoroutines, which stops only this behaviour's coroutines,
        // does not cancel them.
        NetworkManager.instance.StartCoroutine(WaitForGridInitializedToResumePalaceFromState(state));
        // The sender's game is over but ours is not. The object is reactivated before the
        // end-panel coroutine starts.
        if (gameIsFinished && !MenuManager.UIPalaceController.gameHasEnded)
        {
            gameObject.SetActive(true);
            NetworkManager.instance.StartCoroutine(WaitForGridInitializedToResumeEndPanel(opponentHasWon, playerCongratulatedOpponent, opponentCongratulatedPlayer));
        }
    }

    /// <summary>
    /// After the grid is ready it waits two more frames, then marks the game as ended, records
    /// stats and switches the UI to the reward screen. In ranked games it also shows the
    /// congratulations state using the saved room info.
    /// </summary>
    private IEnumerator WaitForGridInitializedToResumeEndPanel( bool opponentHasWon, bool playerCongratulatedOpponent, bool opponentCongratulatedPlayer)
    {
        while (!m_gridInitialized)
        {
            yield return null;
        }

        yield return null;
        yield return null;
        MenuManager.UIPalaceController.gameHasEnded = true;
        HandleStatsGame();
        MenuManager.UpdateUIPalaceToReward();
        if (NetworkManager.Ranked)
        {
            var roomInfos = SaveManager.LoadRoomInfo();
            MenuManager.UIPalaceController.duelPanelEnd.GetComponent<UI_DuelEndPanelController>().ParseCongrats(playerCongratulatedOpponent, opponentCongratulatedPlayer, roomInfos.receivedCongratulations);
        }
    }

    /// <summary>
    /// Applies the snapshot once the grid exists. OnReconnection then restarts the ping loop, which
    /// the StopAllCoroutines inside ResumePalaceFromState has just stopped, but only if the game is
    /// still running.
    /// </summary>
    private IEnumerator WaitForGridInitializedToResumePalaceFromState(PalaceState state)
    {
        while (!m_gridInitialized)
        {
            yield return null;
        }

        ResumePalaceFromState(state);
        if (!MenuManager.UIPalaceController.gameHasEnded)
        {
            OnReconnection();
        }
    }

    /// <summary>
    /// Rejects a snapshot that fails PalaceStateIsValid and leaves the local game untouched.
    /// Otherwise it stops pending timers, ping loops and hops, overwrites turn, flags, positions,
    /// fallen squares, move count and timers, and then rebuilds the UI, balls, highlights and turn
    /// timer from the new values.
    /// </summary>
    public void ResumePalaceFromState(PalaceState state)
    {
        Debug.Log("Resuming Palace From State : Actually setting state");
        if (!PalaceStateIsValid(state))
        {
            Debug.LogError("Received Palace State does not match the local palace. Not setting it");
            return;
        }
        StopAllCoroutines();
        m_hopCoroutines.StopAllCoroutines();


        m_currentTeam = state.CurrentTeam;
        m_currentPlayerNbInTeam = state.CurrentPlayerNbOfTeam;


        //Setting booleans back to their place
        for (int i = 0; i < state.PlayerHasMoved.Length; i++)
        {
            // Only as many entries as the snapshot carries are copied. Any remaining local entries
            // keep their old values.
            m_hasMoved[i] = state.PlayerHasMoved[i];
        }
        for (int i = 0; i < state.PlayerHasAttacked.Length; i++)
        {
            m_hasAttacked[i] = state.PlayerHasAttacked[i];
        }
        for (int i = 0; i < state.PlayerIsDead.Length; i++)
        {
            m_isDead[i] = state.PlayerIsDead[i];
        }

        m_nbActions = state.NbActions;

        //-- Switch all players back to free state (stairs can't occupy them) --
        foreach (var square in m_squares)
        {
            if (square.State == SquareController.eState.Occupied)
            {
                square.State = SquareController.eState.Free;
            }
        }
        //-- Placing all players at their right place (only free squares are available) --
        for (int i = 0; i < state.CurrentPlayersPositionsHeight.Length; i++)
        {
            // The row index comes from the Height array and the column index from the Length
            // array, at the same i for each player. The square, the player's transform,
            // m_allPlayersSquares and currentOccupiedSquare are all set to agree.
            m_squares[state.CurrentPlayersPositionsHeight[i], state.CurrentPlayersPositionsLength[i]].State = SquareController.eState.Occupied;
            m_allPlayersController[i].transform.position = m_squares[state.CurrentPlayersPositionsHeight[i], state.CurrentPlayersPositionsLength[i]].transform.position;
            m_allPlayersSquares[i] = m_squares[state.CurrentPlayersPositionsHeight[i], state.CurrentPlayersPositionsLength[i]];
            m_allPlayersController[i].currentOccupiedSquare = m_allPlayersSquares[i];
        }
        for (int i = 0; i < state.CurrentDownCasesHeight.Length; i++)
        {
            // Fallen squares are applied after the players are placed. This only adds Down states;
            // squares that are not listed keep their current state.
            m_squares[state.CurrentDownCasesHeight[i], state.CurrentDownCasesLength[i]].SetState(SquareController.eState.Down, true, true);
        }


        m_currentPreviousSquare = m_squares[state.PreviousSquareHeight, state.PreviousSquareLength];


        m_nbMoves = state.NbMoves;

        MenuManager.UpdateTurnNumber(m_nbMoves, CurrentPlayer.IsLocalPlayer, true, false);

        m_timer = state.Timer;
        m_countDown = state.CountDown;
        MenuManager.UpdateInfoRelativeToInitiativePlayer(CurrentPlayer.IsLocalPlayer,false);
        foreach (var playa in m_allPlayersController)
        {
            playa.ActivateBall(false, true);
        }
        // The attack ball is shown only if the player has not attacked and has some attack range,
        // and the move part only if there is move range and no move has been made yet.
        CurrentPlayer.ActivateBall((!m_currentPlayerHasAttacked && CurrentAttackRange > 0), CurrentMoveRange > 0 && !m_currentPlayerHasMoved);
        if (GameManager.BinaryMode)
            PartnerPlayer.ActivateBall(false, true);

        MenuManager.InActionChange(m_currentPlayerHasMoved);
        // Recomputed rather than taken from the snapshot, because it depends on local mode, the
        // partner's death and sudden death.
        m_timePerTurn = ((m_binaryMode && !m_partnerIsDead) ? m_basicTimerPerTurn * 2f : m_basicTimerPerTurn) / (suddenDeath ? 6f : 1f);
        MenuManager.UpdateCountDown(m_countDown, m_timePerTurn, CurrentPlayer.IsLocalPlayer);

        DeactivateAllAccessible();
        if (!m_currentPlayerHasMoved)
        {
            DisplayMovables();
        }
        m_hopCoroutines.IsHoping = false;
        GraphicalNewPlayerInitiative(false, 0.25f, false);
        UpdateGauges(true);
        ActivatePlayerAuras();


        StartTimer();
    }

    /// <summary>
    /// Checks that a row and column pair lies inside m_squares. For example, on a 5 by 7 grid, (5,
    /// 0) and (0, 7) both fail.
    /// </summary>
    private bool SquareIndexIsValid(int height, int length)
    {
        return height >= 0 && height < m_squares.GetLength(0) && length >= 0 && length < m_squares.GetLength(1);
    }

    /// <summary>
    /// Checks every index that ResumePalaceFromState will use: no null arrays, flag arrays no
    /// longer than the local ones, paired height and length arrays of equal size, and all squares
    /// inside the grid.
    /// </summary>
    private bool PalaceStateIsValid(PalaceState state)
    {
        if (state == null || m_squares == null || state.PlayerHasMoved == null || state.PlayerHasAttacked == null || state.PlayerIsDead == null
            || state.CurrentPlayersPositionsHeight == null || state.CurrentPlayersPositionsLength == null
            || state.CurrentDownCasesHeight == null || state.CurrentDownCasesLength == null)
        {
            return false;
        }
        if (state.PlayerHasMoved.Length > m_hasMoved.Length || state.PlayerHasAttacked.Length > m_hasAttacked.Length || state.PlayerIsDead.Length > m_isDead.Length)
        {
            return false;
        }
        if (state.CurrentPlayersPositionsHeight.Length != state.CurrentPlayersPositionsLength.Length
            || state.CurrentPlayersPositionsHeight.Length > m_allPlayersController.Length
            || state.CurrentPlayersPositionsHeight.Length > m_allPlayersSquares.Length)
        {
            return false;
        }
        for (int i = 0; i < state.CurrentPlayersPositionsHeight.Length; i++)
        {
            if (!SquareIndexIsValid(state.CurrentPlayersPositionsHeight[i], state.CurrentPlayersPositionsLength[i]))
            {
                return false;
            }
        }
        if (state.CurrentDownCasesHeight.Length != state.CurrentDownCasesLength.Length)
        {
            return false;
        }
        for (int i = 0; i < state.CurrentDownCasesHeight.Length; i++)
        {
            if (!SquareIndexIsValid(state.CurrentDownCasesHeight[i], state.CurrentDownCasesLength[i]))
            {
                return false;
            }
        }
        if (!SquareIndexIsValid(state.PreviousSquareHeight, state.PreviousSquareLength))
        {
            return false;
        }
        if (state.CurrentTeam < 0 || state.CurrentPlayerNbOfTeam < 0 || state.CurrentPlayerNbOfTeam >= m_nbPlayersPerTeam)
        {
            return false;
        }
        // This mirrors how the current player is indexed. For example, in binary mode with 2
        // players per team, team 1 and player 1 give index 3, which needs at least 4 controllers.
        // Outside binary mode the team number is the index.
        int playerIndex = m_binaryMode ? state.CurrentTeam * m_nbPlayersPerTeam + state.CurrentPlayerNbOfTeam : state.CurrentTeam;
        return playerIndex < m_allPlayersController.Length;
    }

    /// <summary>
    /// Captures the same fields that ResumePalaceFromState applies. Every array is copied, so later
    /// changes to the game do not alter the snapshot.
    /// </summary>
    public PalaceState GetPalaceState()
    {
        var state = new PalaceState();

        state.CurrentTeam = m_currentTeam;

        state.CurrentPlayerNbOfTeam = m_currentPlayerNbInTeam;

        state.PlayerHasMoved = new bool[m_hasMoved.Length];
        for (int i = 0; i < m_hasMoved.Length; i++)
        {
            state.PlayerHasMoved[i] = m_hasMoved[i];
        }

        state.PlayerHasAttacked = new bool[m_hasAttacked.Length];
        for (int i = 0; i < m_hasAttacked.Length; i++)
        {
            state.PlayerHasAttacked[i] = m_hasAttacked[i];
        }

        state.PlayerIsDead = new bool[m_isDead.Length];
        for (int i = 0; i < m_isDead.Length; i++)
        {
            state.PlayerIsDead[i] = m_isDead[i];
        }

        state.NbActions = m_nbActions;

        state.CurrentPlayersPositionsHeight = new int[m_allPlayersSquares.Length];
        state.CurrentPlayersPositionsLength = new int[m_allPlayersSquares.Length];
        for (int i = 0; i < m_allPlayersSquares.Length; i++)
        {
            state.CurrentPlayersPositionsHeight[i] = m_allPlayersSquares[i].Height;
            state.CurrentPlayersPositionsLength[i] = m_allPlayersSquares[i].Length;
        }
        var DownCasesHeight = new List<int>();
        var DownCasesLength = new List<int>();
        // Iterating the 2D array visits it row by row. Each fallen square adds its row and column
        // at the same position of the two lists, keeping them paired.
        foreach (var square in m_squares)
        {
            if (square.State == SquareController.eState.Down)
            {
                DownCasesHeight.Add(square.Height);
                DownCasesLength.Add(square.Length);
            }
        }
        state.CurrentDownCasesHeight = DownCasesHeight.ToArray();
        state.CurrentDownCasesLength = DownCasesLength.ToArray();

        state.PreviousSquareHeight = m_currentPreviousSquare.Height;
        state.PreviousSquareLength = m_currentPreviousSquare.Length;

        state.NbMoves = m_nbMoves;

        state.Timer = m_timer;
        state.CountDown = m_countDown;


        return state;
    }

    /// <summary>
    /// Undo: restores the most recent GameState from the stack. An empty stack logs a warning and
    /// changes nothing.
    /// </summary>
    public void CancelLastMove()
    {
        if (m_previousStates.Count == 0)
        {
            Debug.LogWarning("No previous states, can't cancel");
            return;
        }
        m_currentState = m_previousStates.Pop();
        SetGameState(m_currentState);
    }

    /// <summary>
    /// Rewrites every square's slab type and state, moves all players and hides their orbs, then
    /// restores the turn, flags and dead players from the snapshot before refreshing the balls,
    /// auras and highlights.
    /// </summary>
    private void SetGameState(GameState gameState)
    {
        for (int height = 0; height < m_gridHeight; height++)
        {
            for (int length = 0; length < m_gridLength; length++)
            {
                m_squares[height, length].SetSlab(gameState.types[height, length]);
                m_squares[height, length].SetState(gameState.states[height, length], true, true);
            }
        }
        for (int i = 0; i < gameState.players.Length; i++)
        {
            m_allPlayersSquares[i] = m_squares[gameState.players[i].height, gameState.players[i].length];
            m_allPlayersController[i].transform.position = m_allPlayersSquares[i].transform.position;
            m_allPlayersController[i].player_orb.transform.gameObject.SetActive(false);
        }

        m_nbActions = gameState.nbActions;
        if (m_binaryMode)
        {
            // playerTurn is a flat player index. For example, with 2 players per team, index 3
            // gives team 3 / 2 = 1 and player 3 % 2 = 1.
            m_currentTeam = gameState.playerTurn / m_nbPlayersPerTeam;
            m_currentPlayerNbInTeam = gameState.playerTurn % m_nbPlayersPerTeam;
        }
        else
        {
            m_currentTeam = gameState.playerTurn;
            m_currentPlayerNbInTeam = 0;
        }
        // The loop is bounded by the local array sizes, so the snapshot's hasMoved and hasAttacked
        // arrays must be at least as long.
        for (int i = 0; i < m_hasMoved.Length; i++)
        {
            m_hasMoved[i] = gameState.hasMoved[i];
        }

        for (int i = 0; i < m_hasAttacked.Length; i++)
        {
            m_hasAttacked[i] = gameState.hasAttacked[i];
        }
        ActivatePlayerAuras();

        CurrentPlayer.ActivateBall((m_currentPlayerSquare.Type != SquareController.eType.Ankh && CurrentAttackRange > 0 && !m_currentPlayerHasAttacked), !m_currentPlayerHasMoved);
        CurrentPlayer.GreyedOut(false);



        MenuManager.InActionChange(m_currentPlayerHasMoved);

        m_currentPreviousSquare = m_squares[gameState.currentPreviousSquare.height, gameState.currentPreviousSquare.length];

        //Resurrects players if neccessary
        for (int i = 0; i < m_isDead.Length; i++)
        {
            // A player who is dead now but alive in the snapshot is brought back before the flag
            // is overwritten. Players dead in the snapshot are only flagged.
            if (m_isDead[i] && !gameState.isDead[i])
            {
                //The player is not dead anymore
                m_allPlayersController[i].Resurrect();
            }
            m_isDead[i] = gameState.isDead[i];
        }


        // Play resumes only if both teams still have a living player after the restore.
        GameManager.IsPlayingPalace = !OneTeamIsDead();

        DeactivateAllAccessible();
        if (!m_currentPlayerHasMoved)
        {
            DisplayMovables();
        }
        m_hopCoroutines.WildStopCurrentHoping();
        GraphicalNewPlayerInitiative(false, 0f, false);
    }

    /// <summary>
    /// Builds an undo snapshot of the whole grid and all players. With firstPosition set, players
    /// are recorded on their starting squares instead of their current ones.
    /// </summary>
    private GameState GenerateGameState(bool firstPosition = false)
    {
        var gameState = new GameState(m_gridHeight, m_gridLength, m_allPlayersSquares.Length);
        for (int height = 0; height < m_gridHeight; height++)
        {
            for (int length = 0; length < m_gridLength; length++)
            {
                gameState.types[height, length] = m_squares[height, length].Type;
                gameState.states[height, length] = m_squares[height, length].State;
            }
        }
        for (int i = 0; i < m_allPlayersSquares.Length; i++)
        {
            if (firstPosition)
            {
                gameState.players[i] = new GameState.Square { height = m_allStartingSquares[i].Height, length = m_allStartingSquares[i].Length };
            }
            else
            {
                gameState.players[i] = new GameState.Square { height = m_allPlayersSquares[i].Height, length = m_allPlayersSquares[i].Length };
            }
        }
        // Stores the flat current-player index, which SetGameState splits back into a team and a
        // slot within the team.
        gameState.playerTurn = m_currentPlayerIndex;
        for (int i = 0; i < gameState.hasMoved.Length; i++)
        {
            gameState.hasMoved[i] = m_hasMoved[i];
        }
        for (int i = 0; i < gameState.hasAttacked.Length; i++)
        {
            gameState.hasAttacked[i] = m_hasAttacked[i];
        }
        gameState.currentPreviousSquare = new GameState.Square { height = m_currentPreviousSquare.Height, length = m_currentPreviousSquare.Length };
        for (int i = 0; i < gameState.isDead.Length; i++)
        {
            gameState.isDead[i] = m_isDead[i];
        }
        gameState.nbActions = m_nbActions;

        return gameState;
    }

    /// <summary>
    /// Any slight drag marks the gesture as a slide and closes the attack image if one is open.
    /// </summary>
    public void OnSlightSlide(Vector2 startPosition, Vector2 position)
    {
        m_madeASlightSlide = true;
        if (m_currentAttackImage != null)
            m_currentAttackImage.Close();
    }

    /// <summary>
    /// Turns a swipe into an attack direction and strength. It does nothing on an Ankh square,
    /// during a move, or when the current player is dead.
    /// </summary>
    public void TryToAim(Vector2 startPosition, Vector2 position)
    {
        if (m_currentPlayerSquare.Type == SquareController.eType.Ankh || DuringMove || m_isDead[CurrentPlayerIndex])
        {
            return;
        }
        Vector2 directionVector = position - startPosition;
        // Atan2 returns an angle in (-π, π], which is split into eight sectors of π/4 centred on
        // the axes. For example, a swipe of (1, 1) gives π/4, about 0.785, which falls between π/8
        // and 3π/8 and so means TopRight. Where sectors meet, the first matching branch wins.
        float angle = Mathf.Atan2(directionVector.y, directionVector.x);
        eDirection newDirection = eDirection.None;
        // An angle of exactly 0, from a zero-length swipe or a perfectly horizontal one to the
        // right, leaves the direction as None.
        if (angle != 0)
        {
            if (Mathf.PI * (7.0f / 8.0f) >= angle && angle >= Mathf.PI * (5.0f / 8.0f))
            {
                newDirection = eDirection.TopLeft;
            }
            else if (Mathf.PI * (5.0f / 8.0f) >= angle && angle >= Mathf.PI * (3.0f / 8.0f))
            {
                newDirection = eDirection.Top;
            }
            else if (Mathf.PI * (3.0f / 8.0f) >= angle && angle >= Mathf.PI * (1.0f / 8.0f))
            {
                newDirection = eDirection.TopRight;
            }
            else if (Mathf.PI * (1.0f / 8.0f) >= angle && angle >= Mathf.PI * (-1.0f / 8.0f))
            {
                newDirection = eDirection.Right;
            }
            else if (Mathf.PI * (-1.0f / 8.0f) >= angle && angle >= Mathf.PI * (-3.0f / 8.0f))
            {
                newDirection = eDirection.BottomRight;
            }
            else if (Mathf.PI * (-3.0f / 8.0f) >= angle && angle >= Mathf.PI * (-5.0f / 8.0f))
            {
                newDirection = eDirection.Bottom;
            }
            else if (Mathf.PI * (-5.0f / 8.0f) >= angle && angle >= Mathf.PI * (-7.0f / 8.0f))
            {
                newDirection = eDirection.BottomLeft;
            }
            else if (Mathf.PI * (-7.0f / 8.0f) >= angle && angle >= Mathf.PI * (-8.0f / 8.0f)
                       || Mathf.PI * (8.0f / 8.0f) >= angle && angle >= Mathf.PI * (7.0f / 8.0f))
            {
                newDirection = eDirection.Left;
            }
            else Debug.LogError("Angle non prévu. Rad : " + angle + ", Deg : " + angle * Mathf.Rad2Deg);
        }
        int newStrength = -1;
        var distance = MonoSingleton<InputManager>.instance.m_distanceToIncreaseStrength;
        if (newDirection == eDirection.TopLeft || newDirection == eDirection.TopRight || newDirection == eDirection.BottomLeft || newDirection == eDirection.BottomRight)
        {
            // A diagonal swipe must be √2 times longer for each strength step.
            distance *= 1.4142f;
        }
        if (directionVector.magnitude < distance)
        {
            newStrength = 0;
        }

        int maxStrength = 11;

        // Strength is the number of whole steps in the swipe length. For example, with a step of
        // 50 on a Right swipe, a length of 130 lies between 100 and 150, so the strength is 2.
        // Anything shorter than 50 gives 0, and 550 or more gives 11.
        for (int i = 1; i <= maxStrength - 1 && newStrength == -1; i++)
        {
            if (i * distance <= directionVector.magnitude && directionVector.magnitude < (i + 1) * distance)
            {
                newStrength = i;
            }
        }
        if (newStrength == -1 && maxStrength * distance <= directionVector.magnitude)
        {
            newStrength = maxStrength;
        }
        if (newStrength == -1)
        {
            Debug.LogError("Problème de calcul de la force; magnitude = " + directionVector.magnitude + ", distanceToIncreaseStrength = " + distance);
        }

        // The result is finally capped to the current player's attack range.
        newStrength = Mathf.Clamp(newStrength, 0, CurrentAttackRange);

        // A new aim is sent only when the strength changes, or when the direction changes with a
        // nonzero strength, so a change of direction at zero strength is never broadcast.
        if ((newDirection != m_lastDirectionRequest && newStrength != 0) || newStrength != m_lastStrengthRequest)
        {
            NetworkedAimSquare(newDirection, newStrength, m_lastStrengthRequest == 0);
        }
    }

    /// <summary>
    /// Releasing the swipe clears the slide flag and sends the last aimed direction and strength as
    /// an attack. It does nothing on an Ankh square or during a move.
    /// </summary>
    public void TryToAttack()
    {
        m_madeASlightSlide = false;
        if (m_currentPlayerSquare.Type == SquareController.eType.Ankh || DuringMove)
        {
            return;
        }
        NetworkedAttack(m_lastDirectionRequest, m_lastStrengthRequest);
    }

    private void Attack(eDirection direction, int strength)
    {
        // A release with no direction or zero strength cancels the attack instead.
        if (direction != eDirection.None && strength != 0)
        {
            MonoSingleton<GameManager>.instance.PalaceController.CheckSquareAttack(direction, strength);
            //-- Position the arrows as if the Attack was canceled --
            m_lastDirectionRequest = eDirection.None;
            // -1 can never equal a clamped strength of 0 or more, so the next TryToAim always
            // sends a fresh aim.
            m_lastStrengthRequest = -1;
        }
        else
        {
            CancelAttack();
        }
    }

    /// <summary>
    /// Returns the first square whose RectTransform contains the screen point, seen through the
    /// main camera. It returns null before the grid exists or when the point misses every square.
    /// </summary>
    private SquareController GetClickedOn(Vector2 mousePosition)
    {
        if (m_squares == null)
        {
            return null;
        }
        foreach (var square in m_squares)
        {
            if (RectTransformUtility.RectangleContainsScreenPoint((RectTransform)square.transform, mousePosition, Camera.main))
            {
                return square;
            }
        }
        return null;
    }

    /// <summary>
    /// Ignored during stairs or a death. While a tutorial target is set, the double click passes
    /// only when the current player stands on the level's forbidAttack square and is in the middle
    /// of a turn.
    /// </summary>
    public void OnDoubleClick()
    {
        if (MenuManager.UIPalaceController.DuringStairsOrDeath)
        {
            return;
        }

        if (tutoTargets.HasTarget)
        {
            if (CurrentPlayer.currentOccupiedSquare.IsAt(LevelManager.LevelInfos.forbidAttack))
            {
                if (!IsInMiddleOfTurn())
                {
                    return;
                }
            }
            else
            {
                return;
            }
        }

        // A double click inside the short window after a move started counts as a skip of the
        // attack. Any other double click ends the turn, or in binary mode switches to a partner
        // that can still act.
        if (m_possibleSkip && m_clickedOn != null)
        {
            if (m_currentPlayerHasAttacked)
            {
                return;
            }
            SoundManager.PlayClip(SoundManager.Match_flashMove, 0f);
            // The skip is sent only if no action has happened since the move and the same player
            // is still current, so a late second click cannot skip for someone else.
            if (m_currentPossibleSkipAction == m_nbActions && m_currentPlayerIndexAbleToSkip == CurrentPlayerIndex)
            {
                NetworkedSkipAttack();
            }
        }
        else
        {
            MenuManager.UIPalaceController.OnDoubleClickEffect();
            SoundManager.PlayClip(SoundManager.Match_endTurn, 0f);
            if (m_binaryMode)
            {
                if ((!m_partnerPlayerHasAttacked || m_attackLocked) && !m_partnerPlayerHasMoved && !m_partnerIsDead)
                {
                    CheckSwitchCharacter(false, !m_currentPlayerHasMoved);
                }
                else
                {
                    CheckEndTurn();
                }
            }
            else
            {
                CheckEndTurn();
            }
        }

    }

    /// <summary>
    /// Waits up to the input click time for SkipAttack to set the flag. If it does not, tutorial
    /// dialog bubbles are shown. The flag is cleared on exit.
    /// </summary>
    private IEnumerator WaitForSkipAttackCR()
    {
        m_hasSkippedAttack = false;
        var elapsedTime = 0f;
        while (elapsedTime < MonoSingleton<InputManager>.instance.m_clicTime && !m_hasSkippedAttack)
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        if (!m_hasSkippedAttack)
        {
            MenuManager.UIPalaceController.dialogs.DisplayBubbleText(new string[] {"DIALOG_LVL1_6_6", "DIALOG_LVL1_6_7"}, false, null);
        }
        m_hasSkippedAttack = false;
    }

    /// <summary>
    /// Sets the flag that WaitForSkipAttackCR watches. If the player is still moving, the skip is
    /// only recorded as late. Once the move is done, it switches to the partner if possible and
    /// otherwise ends the turn.
    /// </summary>
    private void SkipAttack()
    {
        m_hasSkippedAttack = true;
        if (CurrentPlayer.IsMoving)
        {
            m_lateSkipAttack = true;
        }
        else
        {
            if (m_currentPlayerHasMoved)
            {
                m_lateSkipAttack = false;
                MenuManager.PlaceParticleSystemAt(CurrentPlayer.transform.position, 9);
                if (CanSwitchCharacterAfterMove())
                {
                    SwitchCharacter(false, false, false);
                }
                else
                {
                    EndTurn();
                }
            }
            else
            {
                Debug.LogError("Skip attack but neither the player is moving or has moved. Should be impossible");
            }
        }
    }

    /// <summary>
    /// Handles a click at once. m_delayClickIsAuthorized starts true and is cleared when this click
    /// is used for a move or a partner switch, so the delayed handler knows the click was already
    /// used.
    /// </summary>
    public void OnSimpleClickNoDelay(Vector2 mousePosition)
    {
        m_delayClickIsAuthorized = true;
        m_clickedOn = GetClickedOn(mousePosition);
        if (m_clickedOn == null)
        {
            return;
        }
        if (CurrentPlayer.IsMoving)
        {
            return;
        }
        var currentPlayerIndex = CurrentPlayerIndex;
        if (!m_currentPlayerHasMoved && CheckMove(m_clickedOn))
        {

            m_delayClickIsAuthorized = false;
            // Opens the double-click skip window and records the player index and action count
            // that OnDoubleClick compares against.
            StartCoroutine(PossibleToSkipAttackCR());
            m_currentPlayerIndexAbleToSkip = currentPlayerIndex;
            m_currentPossibleSkipAction = m_nbActions;
        }
        else if (m_binaryMode && m_clickedOn != null && m_partnerPlayerSquare == m_clickedOn)
        {

            m_delayClickIsAuthorized = false;
            // The partner is switched to only while it can still act. Otherwise the click shows an
            // error cross on its square and replays the turn indicator.
            if ((!m_partnerPlayerHasAttacked || m_attackLocked) && !m_partnerPlayerHasMoved && !m_partnerIsDead)
            {
                CheckSwitchCharacter(false, false);
            }
            else
            {
                m_partnerPlayerSquare.AppearIssueCross();
                GraphicalNewPlayerInitiative(false, 0f, true);
            }
        }
    }

    /// <summary>
    /// Keeps m_possibleSkip true for 0.2 seconds. Each call starts its own timer, and any earlier
    /// timer still running clears the flag at its own deadline.
    /// </summary>
    private IEnumerator PossibleToSkipAttackCR()
    {
        m_possibleSkip = true;
        yield return new WaitForSeconds(0.2f);
        m_possibleSkip = false;
    }

    /// <summary>
    /// The delayed half of a click. When the immediate handler has used the click, it only re-arms
    /// the flag for the next one.
    /// </summary>
    public void OnSimpleClickAfterDelay(Vector2 position)
    {
        if (!m_delayClickIsAuthorized)
        {
            m_delayClickIsAuthorized = true;
            return;
        }
    }

    /// <summary>
    /// Set by OpponentAbandon and reset by RequestAbandon when the local player is the one who
    /// leaves.
    /// </summary>
    public bool OpponentHasAbandoned { get; private set; }

    /// <summary>
    /// Locks the palace and stops play, closes the choice and option panels, kills every remote
    /// player who is still alive, and starts the end-of-duel sequence 1.5 seconds later.
    /// </summary>
    private void OpponentAbandon()
    {
        OpponentHasAbandoned = true;
        MenuManager.IgnoreLobby = true; // for real accuracy, we should use a callback. But here we start a new room just after, we need IgnoreLobby to be true just after
        MenuManager.DeactivateChoicePanel();
        MenuManager.UIPalaceController.optionMenuPanel.GetComponent<UI_OptionPanel>().ForceClose();
        GameManager.IsPlayingPalace = false;
        GameManager.PalaceIsLocked = true;
        for (int i = 0; i < m_allPlayersController.Length; i++)
        {
            if (!m_allPlayersController[i].IsLocalPlayer && !m_isDead[i])
            {
                Die(i);
            }
        }
        Utils.WaitAndMakeAction(1.5f, () =>
        {
            StartCoroutine(EndDuelGameCR());
        });
    }
}
