/*
 * Runs the AI's move search on a background thread and hands the chosen move back to the game on
 * Unity's main thread. RequestAiMove checks the player count and collects each locked door with
 * the squares that unlock it. It then works out whether the AI may attack from the current profile
 * and game mode, converts the board into an AI.Position through the lookup tables, and starts the
 * thread with AI.LaunchAiThread, which stores the thread in m_thread. Each frame, Update checks
 * m_AiFinished. When it is set, Update clears the thread and passes AI.AiMove1 and AI.AiMove2 to
 * PalaceController, unless AbortAiMoveRequest was called while the thread was running. All the
 * shared state (profile, target square, thread, abort flag) is static, so every request shares it.
 */
using System;
using System.Threading;
using System.Collections.Generic;

public class AIManager : MonoSingleton<AIManager>
{
    /// <summary>
    /// Polled every frame; nothing happens until the finished flag is raised, and both flags are
    /// reset afterwards so the next request starts clean.
    /// </summary>
    private void Update()
    {
        if (m_AiFinished)
        {
            // Clearing the thread first makes AiIsRunning false, so an AbortAiMoveRequest call
            // from now on no longer sets the abort flag.
            m_thread = null;

            // Deallocate all managed memory
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // The second collection reclaims objects whose finalizers have just run during
            // WaitForPendingFinalizers.
            GC.Collect();

            // Lowered before the move is played so the next frame does not play the same move
            // again.
            m_AiFinished = false;

            // let's check we don't want to abort this request
            if (!m_abortAiMoveRequest)
            {
                // The result is read from AI's static fields rather than passed back from the
                // thread.
                MonoSingleton<GameManager>.instance.PalaceController.PlayMoveAI(AI.AiMove1, AI.AiMove2, AI.Move2MustBeFirst);
            }
            else
            {
                UnityEngine.Debug.LogWarning(
                    "Ai Move was aborted. It's not communicated to PalaceController");
            }

            // Cleared after either branch, so an abort drops only the one pending move.
            m_abortAiMoveRequest = false;
            
        }

    }

    private static bool AiIsRunning
    {
        get { return m_thread != null; }
    }

    /// <summary>
    /// Restores the Normal profile and drops the target square. Also clears the latched separation
    /// flag that otherwise keeps attacks disabled in duels.
    /// </summary>
    public static void ResetParameters()
    {
        m_currentAI = eType.Normal;
        m_targetAI = null;

        BoardAnalyzer.PlayersWereSeparated = false;
    }

    public static AIManager.eType CurrentAI
    {
        get
        {
            return m_currentAI;
        }
        set
        {
            m_currentAI = value;
        }
    }

    /// <summary>
    /// Write-only; the stored square goes to AI.LaunchAiThread on every request until
    /// ResetParameters clears it.
    /// </summary>
    public static AI.Square TargetAI
    {
        set
        {
            m_targetAI = value;
        }
    }

    public static void RequestAiMove(SquareController[,] position, SquareController[] currentPositions, short nbMoves, bool isFirstTurnOfGame, bool easyMode, bool solo1v2)
    {
        UnityEngine.Debug.Log("Request AI Move. Easy ? " + easyMode);

        // Valid counts are 2 or 4 positions when solo1v2 is false, and exactly 3 when it is true.
        // Any other count logs an error and returns without starting a thread, so Update never
        // plays a move for that request.
        if ( ((!solo1v2) && (currentPositions.Length != 2) && (currentPositions.Length != 4))
            || (solo1v2 && (currentPositions.Length != 3)) )
        {
            UnityEngine.Debug.LogError("Incorrect number of positions");
            return;
        }

        // In solo1v2 mode, 3 positions leave this false, so the position is built with player turn
        // 1 and only the first two player slots filled.
        bool currentPlayersPositionsFormat4 = (currentPositions.Length == 4);

        // All six eType values have an entry, so this lookup finds a profile for any value of
        // m_currentAI.
        StatsAI currentStats = lookUpStatsAI[m_currentAI];

        List<AI.DoorInfos> doorInformations = new List<AI.DoorInfos>();

        // Groups unlock squares by door. Each locked door gets one DoorInfos, and every square
        // whose ToUnlock is that door is appended to its list. For example, two switches both
        // pointing at the door at (3,5) give one entry with two unlock squares.
        foreach (SquareController square in position)
        {
            if (square.ToUnlock != null && square.ToUnlock.IsLocked == true)
            {
                // Doors are matched by their height and length coordinates, not by object
                // reference.
                Predicate<AI.DoorInfos> Predicate = delegate(AI.DoorInfos x)
                {
                    return x.door.height == square.ToUnlock.Height
                        && x.door.length == square.ToUnlock.Length;
                };
                if (doorInformations.Exists(Predicate))
                {
                    doorInformations.Find(Predicate).unlocksList.Add(new AI.Square((short)square.Height, (short)square.Length));
                }
                else
                {
                    AI.DoorInfos doorInfos = new AI.DoorInfos();
                    doorInfos.door = new AI.Square((short)square.ToUnlock.Height, (short)square.ToUnlock.Length);
                    doorInfos.unlocksList.Add(new AI.Square((short)square.Height, (short)square.Length));
                    doorInformations.Add(doorInfos);
                }
            }
        }

        // The arrays are built only after every square has been scanned, so each array holds the
        // door's complete unlock list.
        foreach(AI.DoorInfos infos in doorInformations)
        {
            infos.unlocksArray = infos.unlocksList.ToArray();
        }

        // Starts from the profile's permission; the overrides below can only turn attacking off,
        // never on.
        bool AIshouldAttack = currentStats.canAttack;
        // override attack ability if in Adventure mode in a corridor where attack is locked
        if ( (GameManager.GameMode == GameManager.eGameMode.Adventure) 
            && ((LevelManager.LevelInfos.corridor) && (LevelManager.LevelInfos.attackLocked)) )
        {
            AIshouldAttack = false;
        }

        // override attack ability if duel
        // or in an adventure duel room
        bool duel = GameManager.GameMode == GameManager.eGameMode.Duel;
        // An adventure duel room is handled the same way as Duel mode.
        bool twinkling = (GameManager.GameMode == GameManager.eGameMode.Adventure)
            && LevelManager.LevelInfos.duelRoom;

        if(duel || twinkling)
        {
            if (AIshouldAttack)
            {
                // PlayersWereSeparated stays true until ResetParameters, so once the players have
                // been found separated, the AI stops attacking for the rest of the duel.
                if (BoardAnalyzer.PlayersWereSeparated == true)
                {
                    AIshouldAttack = false;
                }
            }
        }


        // Player turn is 2 for four-position boards and 1 otherwise. The mode flag before
        // currentPlayersPositionsFormat4 (Adventure or Secret, outside a duel room) and the one
        // after easyMode are exact logical negations of each other.
        AI.LaunchAiThread(CreatePosition(position,
                                        currentPositions,
                                        nbMoves,
                                        ( (!currentPlayersPositionsFormat4) ? (short)1 : (short)2)),
                          (short)MonoSingleton<GameManager>.instance.PalaceController.GridHeight,
                          (short)MonoSingleton<GameManager>.instance.PalaceController.GridLength,

                          out m_thread,
                          currentStats.moveDiff,
                          currentStats.attackDiff,
                          AIshouldAttack,
                          false,
                          m_targetAI,

                          ((GameManager.GameMode == GameManager.eGameMode.Adventure) || (GameManager.GameMode == GameManager.eGameMode.Secret)) && (!LevelManager.LevelInfos.duelRoom),
                          currentPlayersPositionsFormat4,

                          isFirstTurnOfGame,
                          easyMode,

                          (GameManager.GameMode != GameManager.eGameMode.Adventure && GameManager.GameMode != GameManager.eGameMode.Secret)
                          || LevelManager.LevelInfos.duelRoom,
                          doorInformations
                          );
    }

    // creating a position from Palace's Position
    private static AI.Position CreatePosition(SquareController[,] position, SquareController[] currentPlayersPositions, short nbMoves, short player)
    {
        // The grid size comes from PalaceController, so the position array passed in must be at
        // least GridHeight by GridLength.
        AI.Position toBePopulated = new AI.Position(
            (short)MonoSingleton<GameManager>.instance.PalaceController.GridHeight,
            (short)MonoSingleton<GameManager>.instance.PalaceController.GridLength,
            currentPlayersPositions.Length == 4);
        toBePopulated.nbMoves = nbMoves;
        toBePopulated.playerTurn = player;


        for (int x = 0; x < MonoSingleton<GameManager>.instance.PalaceController.GridHeight; ++x)
        {
            for (int y = 0; y < MonoSingleton<GameManager>.instance.PalaceController.GridLength; ++y)
            {
                // Each square's type follows a priority: door, then unlock item, then plain type.
                // A door maps to 0 when locked, the same code as Wall, and to 1 when open, the
                // same code as Ground.
                toBePopulated.squareStates[x, y] = lookUpState[position[x, y].State];
                if (position[x, y].DoorType != SquareController.eDoor.None)
                {
                    toBePopulated.squareTypes[x, y] = lookUpLockedDoor[position[x,y].IsLocked];
                }
                else if (position[x, y].UnlockItem != SquareController.eUnlockItem.None)
                {
                    // Switch shares code 1 with Ground, and Sapphire and Key share 13. An unlock
                    // item missing from the table makes the dictionary indexer throw
                    // KeyNotFoundException.
                    toBePopulated.squareTypes[x, y] = lookUpUnlockItem[position[x, y].UnlockItem];
                }
                else
                {
                    toBePopulated.squareTypes[x, y] = lookUpType[position[x, y].Type];
                }
            }
        }

        // Original player position
        toBePopulated.playerPosition[0] = 
            new AI.Square(
                (short)currentPlayersPositions[0].Height,
                (short)currentPlayersPositions[0].Length);
        // Target player position
        toBePopulated.playerPosition[1] = 
            new AI.Square(
                (short)currentPlayersPositions[1].Height,
                (short)currentPlayersPositions[1].Length);

        // if there are 4 players
        if (currentPlayersPositions.Length == 4)
        {
            // Slots 2 and 3 are filled only for four players; a null controller in slot 3 is
            // stored as a null square.
            toBePopulated.playerPosition[2] =
                new AI.Square(
                    (short)currentPlayersPositions[2].Height,
                    (short)currentPlayersPositions[2].Length);

            toBePopulated.playerPosition[3] = 
                (currentPlayersPositions[3] != null) ?
                new AI.Square(
                    (short)currentPlayersPositions[3].Height,
                    (short)currentPlayersPositions[3].Length)
                : null;
        }

        return toBePopulated;
    }

    /// <summary>
    /// Public overload for callers that have no move count; nbMoves is set to 0.
    /// </summary>
    public static AI.Position CreatePosition(SquareController[,] position, SquareController[] currentPositions, short player)
    {
        return CreatePosition(position, currentPositions, 0, player);
    }

    public static short GetAiType(SquareController.eType type)
    {
        return lookUpType[type];
    }

    /// <summary>
    /// Does nothing when no thread is running, so it cannot suppress the move of a request made
    /// later.
    /// </summary>
    public static void AbortAiMoveRequest()
    {
        if (AiIsRunning)
        {
            // the running AI move will not be played once finished
            m_abortAiMoveRequest = true;
        }
    }

    /// <summary>
    /// Aborts a search still in progress so the background thread does not outlive the application.
    /// </summary>
    protected override void OnApplicationQuit()
    {
        if ( m_thread != null )
        {
            m_thread.Abort();
        }
        base.OnApplicationQuit();
    }

    #region SquareController Types Dictionnaries

    /// <summary>
    /// These tables translate SquareController enums into the short codes stored in AI.Position;
    /// Empty and Wall share code 0.
    /// </summary>
    private static Dictionary<SquareController.eState, short> lookUpState = new Dictionary<SquareController.eState, short>()
        {
            {SquareController.eState.Free, 0},
            {SquareController.eState.Down, 1},
            {SquareController.eState.Occupied, 2}
        };

    public static Dictionary<SquareController.eType, short> lookUpType = new Dictionary<SquareController.eType, short>()
        {
            {SquareController.eType.Empty, 0},
            {SquareController.eType.Wall, 0},
            {SquareController.eType.Ground, 1},
            {SquareController.eType.Peak, 2},
            {SquareController.eType.Hill, 3},
            {SquareController.eType.Water, 4},
            {SquareController.eType.Cannon, 5},
            {SquareController.eType.UsedCannon, 6},
            {SquareController.eType.Ankh, 7},
            {SquareController.eType.Wings, 8},
            {SquareController.eType.Torch, 9},
            {SquareController.eType.UsedTorch, 10},
            {SquareController.eType.Portal, 11},
            {SquareController.eType.Cart,12},
        };

    private static Dictionary<SquareController.eUnlockItem, short> lookUpUnlockItem = new Dictionary<SquareController.eUnlockItem, short>()
        {
            {SquareController.eUnlockItem.Switch, 1},
            {SquareController.eUnlockItem.Sapphire, 13},
            {SquareController.eUnlockItem.Key, 13},
        };

    /// <summary>
    /// Keyed by the door's IsLocked value.
    /// </summary>
    private static Dictionary<bool, short> lookUpLockedDoor = new Dictionary<bool, short>()
        {
            {true, 0},
            {false, 1},
        };

    #endregion


    #region static fields
    private static eType m_currentAI = eType.Normal;

    /// <summary>
    /// Volatile so that each Update reads the current value instead of a cached one.
    /// </summary>
    public static volatile bool m_AiFinished = false;

    public ushort m_depthAdventureSolo;
    public ushort m_depthAdventureFullBinary;
    public ushort m_depthAdventureBinarySolo;
    public ushort m_depthDuelSolo;
    public ushort m_depthDuelBinary;

    #endregion

    /// <summary>
    /// moveDiff and attackDiff go straight to AI.LaunchAiThread, and canAttack is the starting
    /// attack permission that RequestAiMove may override.
    /// </summary>
    private struct StatsAI
    {
        public short moveDiff;
        public short attackDiff;
        public bool canAttack;
    }

    /// <summary>
    /// Example: CanMoveLessNotAttack gives moveDiff -1 with attacks disabled, while
    /// OneMoveAttackLess lowers both moveDiff and attackDiff by 1 and keeps attacks enabled.
    /// </summary>
    private static Dictionary<eType, StatsAI> lookUpStatsAI = new Dictionary<eType, StatsAI>()
        {
            {
                eType.Normal,
                new StatsAI()
                {
                    moveDiff = 0,
                    attackDiff = 0,
                    canAttack = true
                }
            },
            {
                eType.OneMoveLess,
                new StatsAI()
                {
                    moveDiff = -1,
                    attackDiff = 0,
                    canAttack = true
                }
            },
            {
                eType.OneAttackLess,
                new StatsAI()
                {
                    moveDiff = 0,
                    attackDiff = -1,
                    canAttack = true
                }
            },
            {
                eType.CanNotAttack,
                new StatsAI()
                {
                    moveDiff = 0,
                    attackDiff = 0,
                    canAttack = false
                }
            },
            {
                eType.CanMoveLessNotAttack,
                new StatsAI()
                {
                    moveDiff = -1,
                    attackDiff = 0,
                    canAttack = false
                }
            },
            {
                            eType.OneMoveAttackLess,
                new StatsAI()
                {
                    moveDiff = -1,
                    attackDiff = -1,
                    canAttack = true
                }
            }
        };

    public enum eType
    {
        Normal,
        OneMoveLess,    // 1 Less Movement
        OneAttackLess,  // 1 Less Attack
        CanNotAttack,   // can not attack at all
        CanMoveLessNotAttack,    // 1 Less while it can not attack
        OneMoveAttackLess,   // 1 less for attack and movement
    }

    #region UnityThread
    /// <summary>
    /// Set through LaunchAiThread's out parameter and cleared in Update; AiIsRunning is true
    /// exactly while it is non-null.
    /// </summary>
    private static Thread m_thread;
    private static bool m_abortAiMoveRequest;

    private static AI.Square m_targetAI;
    #endregion
}
