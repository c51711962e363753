/*
 * Loads level text resources, parses each into a LevelInfo grid plus scripted settings, and keeps
 * the current adventure quest, room and secret indices as shared static state. Awake counts the
 * default, simple and binary levels by probing resource names. It also builds the reverse
 * character tables that GenerateLevelContent needs to write a grid back to text. LoadLevelByName
 * picks a branch or variation name, then takes content from Resources, the save data, a download
 * or the "default" level, and LoadLevel stores both the raw text and the parsed LevelInfo. Moving
 * between rooms runs ChangeAdventureRoom, then HasNextLevel, which calls OnReloadRoom to start the
 * chosen room or OnQuestFinished to award medals and close the quest.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using UnityEngine.SceneManagement;
using System;
using System.Text;

/// <summary>
/// lvl : level
/// room : room of a level
/// </summary>
public class LevelManager : MonoSingleton<LevelManager> 
{
    /// <summary>
    /// Room count of each simple level, indexed by zero-based level number; Awake sizes and fills
    /// it by probing "lvl{n}_{r}" resources, and HasNextLevel compares the current room index
    /// against it in story mode.
    /// </summary>
    public static int[] NbRoomsPerSimpleLevels { get; set; }
    /// <summary>
    /// Same as NbRoomsPerSimpleLevels for the binary levels, probed under the "lvlB{n}_{r}" names.
    /// </summary>
    public static int[] NbRoomsPerBinaryLevels { get; set; }
    /// <summary>
    /// Count of contiguous "empty_N" resources starting at N = 1, found in Awake;
    /// GetRandomStringBasicLevel draws a number from 1 up to this value.
    /// </summary>
    public static int NbDefaultLevels { get; private set; }
    /// <summary>
    /// Spawn squares handed in for an online empty level; GetLevelInfo copies them into the parsed
    /// level and then sets this back to null, so each set is used for one parse only.
    /// </summary>
    public static LevelManager.Square[] OnlineRandomPositions { get; set; }
    /// <summary>
    /// Fixed at 10; OnQuestFinished plays the epilogue only when CurrentLevelNumber equals
    /// NumberOfQuests - 1, the last zero-based quest index.
    /// </summary>
    public static int NumberOfQuests
    {
        get { return 10; }
    }
    /// <summary>
    /// Cleared by ChangeAdventureRoom at the start of every room change, so it has to be set again
    /// after each change to keep any effect.
    /// </summary>
    public static bool ForceQuestOpening { get; set; }
    /// <summary>
    /// Used when a sublevel exists.
    /// </summary>
    public static string LevelVariation
    {
        get
        {
            return levelVariation;
        }
        set
        {
            levelVariation = value;
        }
    }

    /// <summary>
    /// Parsed form of the level most recently given to LoadLevel; it is null after ResetLevelInfos,
    /// from the start of LoadLevelByName until parsing ends, during a pending download, and when
    /// GetLevelInfo returned null for missing spawn points.
    /// </summary>
    public static LevelManager.LevelInfo LevelInfos { get { return m_levelInfos; } }
    /// <summary>
    /// Raw text last passed to LoadLevel, kept unparsed so it can be saved as it stands, as
    /// OnFirstLoad does.
    /// </summary>
    public static string LevelContent { get { return m_levelContent; } }
    /// <summary>
    /// Zero-based quest index; it indexes the save progress rows, the medal arrays and
    /// NbRoomsPerSimpleLevels or NbRoomsPerBinaryLevels, so it must stay below their lengths.
    /// </summary>
    public static int CurrentLevelNumber { get { return m_currentLevelNumber; } set { m_currentLevelNumber = value; } }
    /// <summary>
    /// Zero-based room index inside the current quest; OnReloadRoom adds the offset chosen by
    /// HasNextLevel and stores the result in column 0 of the quest's progress row.
    /// </summary>
    public static int CurrentRoomNumber { get { return m_currentRoomNumber; } set { m_currentRoomNumber = value; } }
    /// <summary>
    /// Secret number and room that ReloadSecret passes back to GameManager.StartSecretGame when a
    /// secret is restarted.
    /// </summary>
    public static int CurrentSecretNumber { get { return m_currentSecretNumber; } set { m_currentSecretNumber = value; } }
    public static int CurrentSecretRoom { get { return m_currentSecretRoom; } set { m_currentSecretRoom = value; } }
    public static int NbSimpleLevels { get { return m_nbSimpleLevels; } }
    public static int NbBinaryLevels { get { return m_nbBinaryLevels; } }
    /// <summary>
    /// Name exactly as passed to LoadLevelByName, with any ".bytes" ending and without branch or
    /// variation suffixes; the parser's unknown-keyword warning quotes it.
    /// </summary>
    public static string CurrentLevelFile { get; set; }
    /// <summary>
    /// False from the start of LoadLevelByName until content is parsed; on the download path it
    /// turns true only inside the download callback.
    /// </summary>
    public static bool LevelIsLoaded { get { return m_levelIsLoaded; } }

    /// <summary>
    /// TextAssets assigned on the component; OnFirstLoad parses and saves each one as a certified
    /// level, and the default-level name check compares level names against their asset names.
    /// </summary>
    public List<TextAsset> defaultMellarelLevel = new List<TextAsset>();

    private static LevelInfo m_levelInfos;
    private static string m_levelContent;
    private static int m_currentLevelNumber;
    private static int m_currentRoomNumber;
    private static int m_currentSecretNumber;
    private static int m_currentSecretRoom;

    /// <summary>
    /// Lengths of the two room-count arrays, copied once in Awake and exposed read-only.
    /// </summary>
    private static int m_nbSimpleLevels;
    private static int m_nbBinaryLevels;

    /// <summary>
    /// Adventure levels whose content depends on the ending reached; LoadLevelByName appends "_s1"
    /// when the matching endGame save flag is true and "_s2" otherwise, using the binary flag for
    /// names that contain "B".
    /// </summary>
    private static List<string> branchingLevels = new List<string>() { "lvl10_14", "lvl10_15", "lvlB10_12", "lvlB10_13" };
    /// <summary>
    /// Keyed by the AI type number read from a typeAI line; for a listed type the parser fills
    /// vizirPlayer2 and vizirPlayer4 with the mapped value when the level has not set them already.
    /// </summary>
    private static Dictionary<int, int> skinByIAType = new Dictionary<int, int>()
    {
        {2, -3},
        {3, -2},
        {4, -1}
    };

    private static bool m_levelIsLoaded = false;
    /// <summary>
    /// Suffix appended to the resource name by the next LoadLevelByName call and cleared right
    /// after that lookup, so a variation applies to a single load; OnReloadRoom also clears it on a
    /// retry and HasNextLevel clears it when corridors are skipped.
    /// </summary>
    private static string levelVariation = "";

    private static System.Action<int> OnRetryFail;
    private static System.Action OnFirstFail;
    private static System.Action OnMostRecentRoomFinishedFail;
    private static System.Action OnQuestFinishedFail;

    /// <summary>
    /// Characters of the level grid that map to a bare square type with no decoration, item or
    /// door; GetLevelInfo tries this table before the others, and Awake inverts it for
    /// GenerateLevelContent.
    /// </summary>
    private static Dictionary<char, SquareController.eType> lookUpType = new Dictionary<char, SquareController.eType>()
    {
        //Basic tiles
        {'x', SquareController.eType.Empty}, //empty
        {'#', SquareController.eType.Wall}, //wall
        {'.', SquareController.eType.Ground}, //Ground
        {'w', SquareController.eType.Water}, //water
        {'h', SquareController.eType.Hill}, //Hill
        {'p', SquareController.eType.Peak}, //Peak
        {'7', SquareController.eType.Wings}, //wings
        {'a', SquareController.eType.Ankh}, //ankh
        {'t', SquareController.eType.Torch}, //torch
        {'o', SquareController.eType.Portal}, //portal
        {'8', SquareController.eType.Cart}, //Player teleport
        {'c', SquareController.eType.Cannon}, //Enemy teleport
        {'d', SquareController.eType.Void} //empty in which the player cannot be taken by another player
    };

    /// <summary>
    /// Inverse of lookUpType filled in Awake; Dictionary.Add throws on a repeated key, so each
    /// square type may appear only once in lookUpType.
    /// </summary>
    private static Dictionary<SquareController.eType, char> lookUpCharType = new Dictionary<SquareController.eType, char>();

    /// <summary>
    /// Decoration characters; GetLevelInfo turns each into a Wall square carrying that decoration,
    /// and GenerateLevelContent writes the decoration character back in preference to the square
    /// type.
    /// </summary>
    private static Dictionary<char, SquareController.Decoration_Case> lookUpDecoCase = new Dictionary<char, SquareController.Decoration_Case>()
    {
        { 'A', SquareController.Decoration_Case.Dirt },
        { 'B', SquareController.Decoration_Case.Skull },
        { 'C', SquareController.Decoration_Case.Leaf },
        { 'D', SquareController.Decoration_Case.Hole },
        { 'E', SquareController.Decoration_Case.Vase },
        { 'K', SquareController.Decoration_Case.SmallFountain },
        { 'L', SquareController.Decoration_Case.Battlement },
        { 'M', SquareController.Decoration_Case.Reeds },
        { 'N', SquareController.Decoration_Case.Debris1 },
        { 'O', SquareController.Decoration_Case.Debris2 },
        { 'P', SquareController.Decoration_Case.Column },
        { 'Q', SquareController.Decoration_Case.LargeFountain },
        { 'R', SquareController.Decoration_Case.Throne },
        { 'S', SquareController.Decoration_Case.BattlementL },
        { 'T', SquareController.Decoration_Case.BattlementR }
    };
    /// <summary>
    /// Inverse of lookUpDecoCase, filled in Awake for GenerateLevelContent.
    /// </summary>
    private static Dictionary<SquareController.Decoration_Case, char> lookUpCharDecoCase = new Dictionary<SquareController.Decoration_Case, char>();

    /// <summary>
    /// Wall decoration characters; a square parsed from one of these gets type Empty with the
    /// decoration stored in centralDecoWalls.
    /// </summary>
    private static Dictionary<char, SquareController.Decoration_Wall> lookUpDecoWall = new Dictionary<char, SquareController.Decoration_Wall>()
    {
        { 'F', SquareController.Decoration_Wall.Wall_Type_1 },
        { 'G', SquareController.Decoration_Wall.Wall_Type_2 },
        { 'H', SquareController.Decoration_Wall.Wall_Type_3 },
        { 'I', SquareController.Decoration_Wall.Wall_Type_4 },
        { 'J', SquareController.Decoration_Wall.Wall_Type_5 }
    };
    /// <summary>
    /// Inverse of lookUpDecoWall, filled in Awake for GenerateLevelContent.
    /// </summary>
    private static Dictionary<SquareController.Decoration_Wall, char> lookUpCharDecoWall = new Dictionary<SquareController.Decoration_Wall, char>();

    /// <summary>
    /// Pickup characters placed on a Ground square; no inverse table exists, so
    /// GenerateLevelContent writes such a square back as the plain ground character and the item is
    /// not kept.
    /// </summary>
    private static Dictionary<char, SquareController.eUnlockItem> lookUpUnlockItem = new Dictionary<char, SquareController.eUnlockItem>()
    {
        { 'i', SquareController.eUnlockItem.Switch },
        { 'k', SquareController.eUnlockItem.Key },
        { '$', SquareController.eUnlockItem.Sapphire }
    };
    /// <summary>
    /// Door and stair characters; the square becomes Ground and the door type plus its position is
    /// appended to LevelInfo.doors. These squares also come back as plain ground in
    /// GenerateLevelContent.
    /// </summary>
    private static Dictionary<char, SquareController.eDoor> lookUpDoor = new Dictionary<char, SquareController.eDoor>()
    {
        { 's', SquareController.eDoor.Stair },
        { '@', SquareController.eDoor.DoorKey },
        { '&', SquareController.eDoor.DoorSapphire },
        { 'b', SquareController.eDoor.StairBinary }
    };

    /// <summary>
    /// Runs the singleton setup first, then counts levels by probing Resources and builds the
    /// inverse lookup tables; the static counts it sets are read by HasNextLevel and
    /// GetRandomStringBasicLevel.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        //Find how much default level exist.
        NbDefaultLevels = 1;
        // Probing stops at the first missing number and the decrement after the loop removes that
        // miss: with empty_1 to empty_3 present the loop exits at 4 and the count becomes 3.
        while (LevelExists("empty_" + NbDefaultLevels))
        {
            NbDefaultLevels++;
        }
        NbDefaultLevels--;

        //Find how much level and room exist for each level (simple and binary levels)
        //First find number of level
        for (int level = 1; LevelExists("lvl" + level + "_1"); level++)
        {
            // Each existing "lvl{n}_1" reallocates the array with length n, so the final length is
            // the highest level number reached without a gap; with lvl1_1 through lvl10_1 present
            // the length is 10.
            NbRoomsPerSimpleLevels = new int[level];
        }
        //Then find number of room in each level
        for (int level = 0; level < NbRoomsPerSimpleLevels.Length; level++)
        {
            // The last assignment wins, giving the highest contiguous room number: with lvl3_1 to
            // lvl3_5 present, entry 2 becomes 5.
            for (int room = 1; LevelExists("lvl" + (level + 1) + "_" + room); room++)
            {
                NbRoomsPerSimpleLevels[level] = room;
            }
        }
        //count number of simple levels
        m_nbSimpleLevels = NbRoomsPerSimpleLevels.Length;
        //Repeat for binary levels
        for (int level = 1; LevelExists("lvlB" + level + "_1"); level++)
        {
            // Same sizing as for simple levels, using the "lvlB" prefix.
            NbRoomsPerBinaryLevels = new int[level];
        }
        for (int level = 0; level < NbRoomsPerBinaryLevels.Length; level++)
        {
            for (int room = 1; LevelExists("lvlB" + (level + 1) + "_" + room); room++)
            {
                NbRoomsPerBinaryLevels[level] = room;
            }
        }
        m_nbBinaryLevels = NbRoomsPerBinaryLevels.Length;

        // Inverting the tables here means GenerateLevelContent can only run after Awake; a
        // duplicate value in any source table would make Add throw.
        foreach (var itemType in lookUpType)
        {
            lookUpCharType.Add(itemType.Value, itemType.Key);
        }

        foreach (var deco in lookUpDecoCase)
        {
            lookUpCharDecoCase.Add(deco.Value, deco.Key);
        }

        foreach (var decoWall in lookUpDecoWall)
        {
            lookUpCharDecoWall.Add(decoWall.Value, decoWall.Key);
        }
    }

    private void Start()
    {
        // Registers OnFirstLoad with the global first-load event through its Do method.
        Mellarel.Global.Events.OnFirstLoad.Do(OnFirstLoad);
    }

    private void OnFirstLoad()
    {
        // Parses each assigned asset and stores it in the save data as a certified level, keeping
        // the favourite flag the player already set for that name. Each pass overwrites LevelInfos
        // and LevelContent, so afterwards they hold the last asset's data.
        foreach (var item in defaultMellarelLevel)
        {
            // The save key carries ".bytes", while LoadLevelByName strips that ending before
            // looking in Resources.
            var levelName = item.name + ".bytes";
            // Spawn randomising is off because only the content and names are needed for saving.
            LoadLevelByName(levelName, false);
            SaveManager.SaveLevel(levelName, LevelManager.LevelInfos.roomName, LevelManager.LevelInfos.numberDuelRoom, m_levelContent, false, "mellarel", SaveManager.eLevelType.Certified, SaveManager.PlayerKnowsLevel(levelName) ? SaveManager.GetLevelInfo(levelName).isFavorite : false, "30:07:2018:15:38:11");
        }
    }

    void Update()
    {
    }

    /// <summary>
    /// Cheat function to launch previous level while playing secrets.
    /// </summary>
    public static void CheatPreviousLevel()
    {
        // Both cheats act only in the Palace scene and move with cheat set, which skips the record
        // update in ChangeAdventureRoom; stepping back is refused at room index 0.
        if (SceneManager.GetActiveScene().buildIndex == Utils.GetSceneNumber(Utils.eScene.Palace))
        {
            if (m_currentRoomNumber != 0)
            {
                ChangeAdventureRoom(-1, true);
            }
        }
    }

    /// <summary>
    /// Cheat function to launch next level while playing secrets.
    /// </summary>
    public static void CheatNextLevel()
    {
        if (SceneManager.GetActiveScene().buildIndex == Utils.GetSceneNumber(Utils.eScene.Palace))
        {
            ChangeAdventureRoom(1, true);
        }
    }

    private static TextAsset GetLevelTextAsset(string folder, string file)
    {
        // Loads Resources/Levels/{folder}/{file}; the cast yields null when the asset is missing
        // or not a TextAsset, which LevelExists relies on.
        return Resources.Load("Levels/" + folder + "/" + file) as TextAsset;
    }

    /// <summary>
    /// Reset levelprogress on a given level. ONLY USE WHILE PLAYING SECRET (currentRoom = 0) !
    /// </summary>
    public static void ResetQuestProgress(int quest, bool mode)
    {
        // Resets the quest's progress row to its starting values: column 0 is the room index and
        // column 3 the timer saved by OnReloadRoom, column 1 is the optimal-turn flag that starts
        // at 1 and is cleared when a room takes too many moves, column 2 is read as the beetle
        // flag and column 4 as the fragment flag.
        SaveManager.AdventureSaveInfo.GetSaveLevelProgress(mode)[quest, 0] = 0;
        SaveManager.AdventureSaveInfo.GetSaveLevelProgress(mode)[quest, 1] = 1;
        SaveManager.AdventureSaveInfo.GetSaveLevelProgress(mode)[quest, 2] = 0;
        SaveManager.AdventureSaveInfo.GetSaveLevelProgress(mode)[quest, 3] = 0;
        SaveManager.AdventureSaveInfo.GetSaveLevelProgress(mode)[quest, 4] = 0;
    }

    public static bool PlayerIsCurrentlyInHisLastRoom()
    {
        // True only in adventure mode inside the palace while the quest's progress counter is
        // still 0, that is before OnQuestFinished has incremented it for the current quest index.
        return (
        GameManager.GameMode == GameManager.eGameMode.Adventure && 
        GameManager.IsPlayingPalace && 
        SaveManager.AdventureSaveInfo.GetProgress(GameManager.BinaryMode)[m_currentLevelNumber] == 0);
    }

    public static void ReloadSecret()
    {
        // PalaceSceneIsLoaded is cleared before the palace scene is requested, then
        // StartSecretGame runs with the stored secret number and room.
        GameManager.PalaceSceneIsLoaded = false;
        SceneManager.LoadScene(Utils.GetSceneNumber(Utils.eScene.Palace));
        GameManager.instance.StartSecretGame(GameManager.BinaryMode, m_currentSecretNumber, m_currentSecretRoom);
    }

    /// <summary>
    /// Launch action for changing adventure room.
    /// </summary>
    /// <param name="change">Change amount, can be negative, null or positive (: next room, 0: same room)</param>
    public static void ChangeAdventureRoom(int change, bool cheat = false)
    {
        // Flags cleared on every change, whatever its direction.
        GameManager.PalaceSceneIsLoaded = false;
        GameManager.ForceSoloMode = false;
        ForceQuestOpening = false;

        // Only a forward move counts as finishing the room: records, fragment, medal eligibility
        // and analytics are updated here before the next room is chosen.
        if (change == 1)
        {
            GameManager.ShowTurnLimit = true;
            ClueSystemPlayerInterface.ResetTimer();
            // Records are kept only for real rooms: cheats, corridors and duel rooms are skipped.
            // The name is rebuilt one-based, e.g. binary quest index 2, room index 4 gives
            // "lvlB3_5".
            if (!cheat && !LevelInfos.corridor && !LevelInfos.duelRoom)
            {
                string levelName = string.Concat("lvl", GameManager.BinaryMode ? "B" : "", (m_currentLevelNumber + 1), "_", (m_currentRoomNumber + 1));
                SaveRecords.UpdateRecord(!GameManager.BinaryMode, m_currentLevelNumber, LevelInfos.actualRoomNumber - 1, U_Analytics.GetLastTryMovesLastRoom(GameManager.BinaryMode), levelName);
            }

            // A nonzero column 4 in the progress row marks the quest's fragment as collected.
            if (SaveManager.AdventureSaveInfo.GetSaveLevelProgress(GameManager.BinaryMode)[m_currentLevelNumber, 4] != 0)
            {
                SaveManager.AdventureSaveInfo.GetFragmentCollected(GameManager.BinaryMode)[m_currentLevelNumber] = true;
            }

            // optimalTurns of -1 (unset) or 0 disables the check; otherwise exceeding it clears
            // column 1, which OnQuestFinished reads for the turn medal. With optimalTurns 12, a
            // finishing try of 14 moves loses that medal until ResetQuestProgress sets column 1
            // back to 1.
            if (U_Analytics.GetLastTryMovesLastRoom(GameManager.BinaryMode) > LevelInfos.optimalTurns && LevelInfos.optimalTurns != -1 && LevelInfos.optimalTurns != 0)
            {
                Debug.LogWarning("PLUS EN LICE POUR LA MEDAILLE !");
                SaveManager.AdventureSaveInfo.GetSaveLevelProgress(GameManager.BinaryMode)[m_currentLevelNumber, 1] = 0;
            }
            // Analytics for the newest room are sent only while the quest is not yet completed and
            // the room is not a corridor.
            if (PlayerIsCurrentlyInHisLastRoom() && !LevelInfos.corridor)
            {
                OnMostRecentRoomFinished();
            }
        }
        // Offset 0 counts as a retry for analytics; any other offset clears the record of seen
        // dialogs.
        if (change == 0)
        {
            OnRetry();
        }
        else
        {
            GameManager.AlreadySeenDialogs.Clear();
        }
        // HasNextLevel calls OnReloadRoom with the chosen offset or OnQuestFinished at the end of
        // the quest; the save runs after either has changed the progress data.
        HasNextLevel(change, OnReloadRoom, OnQuestFinished);
        SaveManager.SaveEverything(false);
    }

    /// <summary>
    /// Evaluate if next level exists
    /// </summary>
    public static bool HasNextLevel(int change = 1, System.Action<int> ifSo = null, System.Action ifNot = null)
    {
        // Chooses the room offset to load and reports whether such a room exists, calling ifSo
        // with the offset or ifNot when none exists. Story mode moves by the given change
        // directly; free play skips corridor rooms.
        bool hasNextRoom = true;
        int change_ = 0;
        
        if (!GameManager.IgnoreStory)//Story mode
        {
            // In story mode only a forward step from the last room ends the quest: with 6 rooms,
            // room index 5 gives 5 + 1 == 6. Backward and same-room changes pass through
            // unchanged.
            if (change == 1 && ((GameManager.BinaryMode && m_currentRoomNumber + 1 == NbRoomsPerBinaryLevels[m_currentLevelNumber])
                || (!GameManager.BinaryMode && m_currentRoomNumber + 1 == NbRoomsPerSimpleLevels[m_currentLevelNumber])))
            {
                hasNextRoom = false;
            }
            else
            {
                hasNextRoom = true;
                change_ = change;
            }
        }
        else//Free games
        {
            // In free play, a retry, a step back from room 0, or a step back from room 1 when room
            // 0 is a corridor all keep the current room with offset 0.
            if (change == 0 || (change == -1 && (m_currentRoomNumber == 0 || (m_currentRoomNumber == 1 && IsLevelCorridor(GameManager.instance.GetLevelName(m_currentLevelNumber, 0)) ))))
            {
                hasNextRoom = true;
                change_ = 0;
            }
            else if (change != 0)
            {
                // Steps further in the requested direction while the candidate room exists and is
                // a corridor. From room 2 moving forward, with room 3 a corridor and room 4 a
                // plain room, add ends at 2 and the offset is 2.
                string nextLevel = null;
                int add = 1;
                // The null check makes the first pass run; afterwards the loop ends on a missing
                // room, which means no next room, or on an existing room that is not a corridor.
                while (nextLevel == null || LevelExists(nextLevel) && IsLevelCorridor(nextLevel))
                {
                    nextLevel = GameManager.instance.GetLevelName(m_currentLevelNumber, m_currentRoomNumber + change * add);
                    if (LevelExists(nextLevel))
                    {
                        if (IsLevelCorridor(nextLevel))
                        {
                            add ++;
                        }
                        else
                        {
                            hasNextRoom = true;
                            change_ = change * add;
                        }
                    }
                    else
                    {
                        hasNextRoom = false;
                    }
                }
                // Skipping at least one corridor drops any pending variation so it is not applied
                // to the room reached.
                if (add >= 2)
                {
                    LevelVariation = "";
                }
            }
        }

        // At most one callback runs, and only when it was supplied; the result is also returned
        // for callers that just test for a next room.
        if (hasNextRoom && ifSo != null) ifSo(change_);
        else if (!hasNextRoom && ifNot != null) ifNot();

        return hasNextRoom;
    }

    private static void OnRetry()
    {
        //Analytics
        U_Analytics.SetLastTrySecondsLastRoom(GameManager.BinaryMode, 0);
        // Starts a new try: last-try seconds and moves go back to 0 and the saved try count grows
        // by one.
        U_Analytics.SetLastTryMovesLastRoom(GameManager.BinaryMode, 0);
        SaveManager.AdventureSaveInfo.SetNbTriesLastRoom(GameManager.BinaryMode, SaveManager.AdventureSaveInfo.GetNbTriesLastRoom(GameManager.BinaryMode) + 1);
    }

    private static void OnMostRecentRoomFinished()
    {
        //Analytics
        int room = m_currentLevelNumber;
        // actualRoomNumber stays -1 unless the level file has a roomNumber line; a negative value
        // logs and returns before anything is sent or reset.
        int actualRoom = LevelInfos.actualRoomNumber;
        if (LevelInfos.actualRoomNumber < 0)
        {
            Debug.LogError("Room number is negative. Fix it dammit!");
            return;
        }
        // Totals come from the save data and last-try values from the analytics store; the quest
        // index is sent one-based as room + 1.
        int totalSecondsLastRoom = (int)SaveManager.AdventureSaveInfo.GetTotalSecondsLastRoom(GameManager.BinaryMode);
        int lastTrySecondsLastRoom = (int)U_Analytics.GetLastTrySecondsLastRoom(GameManager.BinaryMode);
        int totalMovesLastRoom = SaveManager.AdventureSaveInfo.GetTotalMovesLastRoom(GameManager.BinaryMode);
        int lastTryMovesLastRoom = U_Analytics.GetLastTryMovesLastRoom(GameManager.BinaryMode);
        int nbTries = SaveManager.AdventureSaveInfo.GetNbTriesLastRoom(GameManager.BinaryMode);
        // The help flag is true when CluesAvailable is nonzero, and that same count is sent as the
        // number of helps.
        bool eventHelp = ClueSystemPlayerInterface.CluesAvailable != 0;
        int nbHelps = ClueSystemPlayerInterface.CluesAvailable;
        U_Analytics.Send_Level_Information(room + 1, actualRoom, totalSecondsLastRoom, lastTrySecondsLastRoom, totalMovesLastRoom, lastTryMovesLastRoom, nbTries, GameManager.BinaryMode, eventHelp, nbHelps);
        // Counters reset for the next room; the try count restarts at 1 and OnRetry adds one per
        // retry, so it counts the try in progress.
        SaveManager.AdventureSaveInfo.SetTotalSecondsLastRoom(GameManager.BinaryMode, 0);
        U_Analytics.SetLastTrySecondsLastRoom(GameManager.BinaryMode, 0);
        SaveManager.AdventureSaveInfo.SetTotalMovesLastRoom(GameManager.BinaryMode, 0);
        U_Analytics.SetLastTryMovesLastRoom(GameManager.BinaryMode, 0);
        SaveManager.AdventureSaveInfo.SetNbTriesLastRoom(GameManager.BinaryMode, 1);
    }

    private static void OnQuestFinished()
    {
        // Awards the medals earned in the quest's progress row, advances quest progress, resets
        // the row and plays the closing animation, or the epilogue after the last quest.
        bool hasBeetleMedal = false;
        bool hasOptimalTurnMedal = false;
        // Column 2 nonzero earns the beetle medal; IncrementSuccess is called only when this quest
        // did not yet have it, because the flag is checked before being set.
        if (SaveManager.AdventureSaveInfo.GetSaveLevelProgress(GameManager.BinaryMode)[m_currentLevelNumber, 2] != 0)//Si la room est faite avec un beetle ramassé
        {
            hasBeetleMedal = true;
            if (!SaveManager.AdventureSaveInfo.GetBeetleMedal(GameManager.BinaryMode)[m_currentLevelNumber])
            {
                Success_Manager.instance.IncrementSuccess(eSuccess.BeetlesGet);
            }
            SaveManager.AdventureSaveInfo.GetBeetleMedal(GameManager.BinaryMode)[m_currentLevelNumber] = true;
        }
        // Column 1 still at 1 means no finishing room went over optimalTurns, which earns the turn
        // medal, again counted only when the quest did not yet have it.
        if (SaveManager.AdventureSaveInfo.GetSaveLevelProgress(GameManager.BinaryMode)[m_currentLevelNumber, 1] == 1)//Si la room est faite en moins de nbTurnOptimal
        {
            hasOptimalTurnMedal = true;
            if (!SaveManager.AdventureSaveInfo.GetTurnMedal(GameManager.BinaryMode)[m_currentLevelNumber])
            {
                Success_Manager.instance.IncrementSuccess(eSuccess.QuestsFinishedOptimally);
            }
            SaveManager.AdventureSaveInfo.GetTurnMedal(GameManager.BinaryMode)[m_currentLevelNumber] = true;
        }

        //Pass next quests
        SaveManager.AdventureSaveInfo.GetProgress(GameManager.BinaryMode)[m_currentLevelNumber]++;
        // The row reset comes after the medals are read, because it sets column 2 back to 0 and
        // column 1 back to 1.
        ResetQuestProgress(m_currentLevelNumber, GameManager.BinaryMode);
        MenuManager.UIPalaceController.dialogs.FadeOutAdventure();
        // Palace is locked and paused while the closing sequence plays.
        GameManager.PalaceIsLocked = true;
        GameManager.IsPausing = true;

        Success_Manager.instance.IncrementSuccess(eSuccess.QuestsFinished);

        // After 0.75 seconds the closing quest number shows one-based; the medal booleans are
        // captured by value in the closures, so later changes to the progress row do not affect
        // what is shown.
        Utils.WaitAndMakeAction(0.75f, () =>
        {
            MenuManager.UIPalaceController.dialogs.questAnims.closingQuestNumber.UpdateText(CurrentLevelNumber + 1);
            // With 10 quests, index 9 is the last and leads to the epilogue 0.15 seconds later;
            // any other index closes the quest animation directly.
            if (LevelManager.CurrentLevelNumber == LevelManager.NumberOfQuests - 1)
            {
                Utils.WaitAndMakeAction(0.15f, () =>
                {
                    PlayEpilogue(hasBeetleMedal, hasOptimalTurnMedal);
                });
            }
            else
            {
                MenuManager.UIPalaceController.dialogs.questAnims.Close(hasBeetleMedal, hasOptimalTurnMedal, MenuManager.UpdateUIPalaceToReward);
            }
        });
    }

    private static void PlayEpilogue(bool hasBeetleMedal, bool hasOptimalTurnMedal)
    {
        // Fades music and looping effects out, hides the palace's first root object and loads the
        // epilogue additively, so the palace scene stays loaded underneath.
        SoundManager.StopSoundWithFade(TypeAudioSource.Music, 1);
        SoundManager.StopSoundWithFade(TypeAudioSource.MFXLoop, 1);
        Utils.GetLoadedScene(Utils.eScene.Palace).GetRootGameObjects()[0].SetActive(false);
        SceneManager.LoadScene(Utils.GetSceneNumber(Utils.eScene.Epilogue), LoadSceneMode.Additive);

        // When EpilogueManager invokes this, it destroys the epilogue's first root object, shows
        // the palace again and, 0.2 seconds later, closes the quest with the medals passed in.
        EpilogueManager.ActionOnEnd = () =>
        {
            MenuManager.UIPalaceController.dialogs.BlackOutAdventure(false);
            Destroy(Utils.GetLoadedScene(Utils.eScene.Epilogue).GetRootGameObjects()[0]);
            Utils.GetLoadedScene(Utils.eScene.Palace).GetRootGameObjects()[0].SetActive(true);
            Utils.WaitAndMakeAction(0.2f, () =>
            {
                MenuManager.UIPalaceController.dialogs.questAnims.Close(hasBeetleMedal, hasOptimalTurnMedal, MenuManager.UpdateUIPalaceToReward);
            });
        };
    }

    private static void OnReloadRoom(int change)
    {
        //Changer de niveau
        m_currentRoomNumber += change;
        // Applies the offset chosen by HasNextLevel, saves the room index and timer to columns 0
        // and 3 of the progress row and starts the adventure in that room; a retry also drops any
        // variation.
        if (change == 0)
        {
            LevelVariation = "";
        }
        SaveManager.AdventureSaveInfo.GetSaveLevelProgress(GameManager.BinaryMode)[m_currentLevelNumber, 0] = m_currentRoomNumber;
        // The int cast truncates the timer to a whole number.
        SaveManager.AdventureSaveInfo.GetSaveLevelProgress(GameManager.BinaryMode)[m_currentLevelNumber, 3] = (int)GameManager.instance.PalaceController.Timer;
        GameManager.instance.StartAdventure(GameManager.BinaryMode, m_currentLevelNumber, m_currentRoomNumber, false);
    }

    private static string GetFolderName(string file)
    {
        // Maps a file name to its Resources folder by prefix; checks run in order, and every other
        // name, including "default", falls to DuelRooms.
        if (file.StartsWith("empty_"))
        {
            return "Empty";
        }
        else if (file.StartsWith("lvl"))
        {
            return "Aventure";
        }
        else if (file.StartsWith("secret_"))
        {
            return "Secrets";
        }
        else
        {
            return "DuelRooms";
        }
    }

    public static bool LevelExists(string levelFile)
    {
        // True when Resources holds a TextAsset for the name; the name must not carry ".bytes",
        // because Resources paths omit file extensions.
        return GetLevelTextAsset(GetFolderName(levelFile), levelFile) != null;
    }

    public static bool IsBasicLevel(string levelFile)
    {
        // Only the "empty_" prefix counts; those are the default levels counted into
        // NbDefaultLevels.
        return levelFile.StartsWith("empty_");
    }

    public static bool IsDefaultMellarelDuelLevel(string levelFile)
    {
        // Compares against the asset names of the assigned list through the singleton instance, so
        // the manager must exist; asset names carry no extension, so a name ending in ".bytes"
        // does not match.
        return instance.defaultMellarelLevel.Exists(x=>x.name == levelFile);
    }

    public static bool IsLevelCorridor(string levelName)
    {
        // Always reads from the Aventure folder after stripping ".bytes", and the asset must exist
        // because its text is read directly; the corridor loop in HasNextLevel tests LevelExists
        // before each candidate it passes here.
        TextAsset levelContent = GetLevelTextAsset("Aventure", levelName.Replace(".bytes", ""));
        string[] lines = levelContent.text.Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            // Any line that trims to exactly "corridor" counts, the same keyword the parser uses
            // to set LevelInfo.corridor.
            if (lines[i].Trim() == "corridor")
            {
                return true;
            }
        }
        return false;
    }

    public static void LoadLevelByName(string levelFile, bool needRandomSpawnPositions = true)
    {
        // Resources names have no extension, so ".bytes" is stripped here, while CurrentLevelFile
        // and the save and download lookups keep the name as given.
        string levelFile_ = levelFile.Replace(".bytes", "");

        CurrentLevelFile = levelFile;

        if (branchingLevels.Contains(levelFile_))
        {
            // For example "lvlB10_12" with endGameBinary true becomes "lvlB10_12_s1"; if that
            // branch is missing the suffix is removed again and the base level loads.
            levelFile_ += (levelFile_.Contains("B") ? SaveManager.AdventureSaveInfo.endGameBinary : SaveManager.AdventureSaveInfo.endGameSimple) ? "_s1" : "_s2";

            if (!LevelExists(levelFile_))
            {
                Debug.LogError("Was Looking for a branch for level " + levelFile_ + ", didn't find it.");
                levelFile_ = levelFile_.Replace("_s1", "").Replace("_s2", "");
            }
        }

        // Cleared before loading so a stale LevelInfo is never taken for the new one, which
        // matters most on the download path where the result arrives later.
        m_levelInfos = null;
        m_levelIsLoaded = false;

        // The variation is appended for this lookup only and then cleared whether or not the asset
        // was found.
        TextAsset level = GetLevelTextAsset(GetFolderName(levelFile_), levelFile_ + LevelVariation);
        LevelVariation = "";


        if (level != null)
        {
            // Resource bytes are decoded as UTF-8 before parsing; after the Resources lookup come
            // the player's saved levels, a download when online and signed in, and finally the
            // "default" level.
            LoadLevel(Encoding.UTF8.GetString(level.bytes), needRandomSpawnPositions);
            m_levelIsLoaded = true;
        }
        else if (SaveManager.PlayerKnowsLevel(levelFile))//Check if level is saved
        {
            // Saved and downloaded levels are looked up by the original name, not the
            // branch-resolved one.
            SaveManager.LevelInfo levelInfo = SaveManager.GetLevelInfo(levelFile);
            LoadLevel(levelInfo.content, needRandomSpawnPositions);
            m_levelIsLoaded = true;
        }
        else if (GameManager.Online && NetworkManager.IsAuthenticated)
        {
            // Asynchronous: LevelInfos and LevelIsLoaded stay unset until the callback runs, and
            // the downloaded level is also passed to SaveManager.SaveLevel.
            NetworkManager.DownloadLevel(levelFile, (SaveManager.LevelInfo levelInfo) =>
            {
                LoadLevel(levelInfo.content, needRandomSpawnPositions);
                SaveManager.SaveLevel(levelInfo);
                m_levelIsLoaded = true;
            });
        }
        else
        {
            Debug.LogError("Error level : " + levelFile + ". Does it exist ? Loading default...");
            // The fallback keeps the same spawn setting; "default" resolves to the DuelRooms
            // folder through GetFolderName.
            LoadLevelByName("default", needRandomSpawnPositions);
        }
    }

    public static LevelManager.LevelInfo GetLevelInfo(string levelContent, bool needRandomSpawnPositions = true)
    {
        // Turns level text into a LevelInfo: a grid of characters first, then one command per
        // line. Besides filling the result it may set AI globals and the save's endGame flags, and
        // it returns null when a spawn point is required but cannot be found.
        levelContent = levelContent.Replace("\t", "");//remove tabs
        // Continuation lines that start with ">>" are joined to the line above with '|', so
        // "intro|Hello\n>>World" becomes "intro|Hello|World" and the text gains a second line.
        // Carriage returns are removed afterwards, so "\r\n>>" also joins cleanly.
        levelContent = levelContent.Replace("\n>>", "|");//remove >>
        levelContent = levelContent.Replace("\r", "");
        string[] lines = levelContent.Split('\n');

        List<string> linesL = lines.ToList();
        // Blank lines are dropped before counting, so they may sit anywhere, but line numbers
        // reported later refer to this cleaned list.
        linesL.RemoveAll(x => x.Trim() == "" || x.Trim() == "\n");//remove all lines that are empty
        lines = linesL.ToArray();

        for (int i = 0; i < lines.Length; ++i)//trim all lines (remove spaces at start/end)
        {
            lines[i] = lines[i].Trim();
        }

        int height = 0;
        // Every leading line without '|' is a grid row. The first line after the grid must
        // therefore contain '|', since a flag-only command such as corridor or a // comment placed
        // there would be read as another row.
        while (height < lines.Length && !lines[height].Contains("|"))//count height (= number of lines until there is '|')
        {
            height++;
        }

        // Row width comes from the first row with spaces removed, so spaces may separate grid
        // characters; a row of a different width only logs an error.
        int length = lines[0].Replace(" ", "").Length;//Length of level 
        LevelManager.LevelInfo level = new LevelInfo(height, length);

        for (int lineIndex = 0; lineIndex < height; ++lineIndex)
        {
            if (lines[lineIndex].Trim() == "" || lines[lineIndex].Trim() == "\n")
                continue;

            lines[lineIndex] = lines[lineIndex].Replace(" ", "");//delete all spaces in picture of level

            if (lines[lineIndex].Length != length)
            {
                Debug.LogError("File problem : Not every line has the same length");
            }

            for (int charIndex = 0; charIndex < lines[lineIndex].Length; charIndex++)
            {
                char currentChar = lines[lineIndex][charIndex];

                // Tables are tried in this order; a character found in none logs an error and
                // leaves the square at the array defaults.
                if (lookUpType.ContainsKey(currentChar))
                {
                    level.DefineSquare(lineIndex, charIndex, lookUpType[currentChar], SquareController.Decoration_Case.None, SquareController.eUnlockItem.None, SquareController.eDoor.None, SquareController.Decoration_Wall.None);
                }
                else if (lookUpUnlockItem.ContainsKey(currentChar))
                {
                    // Items and doors sit on Ground, case decorations on Wall and wall decorations
                    // on Empty, so the square type follows from the character alone.
                    level.DefineSquare(lineIndex, charIndex, SquareController.eType.Ground, SquareController.Decoration_Case.None, lookUpUnlockItem[currentChar], SquareController.eDoor.None, SquareController.Decoration_Wall.None);
                }
                else if (lookUpDoor.ContainsKey(currentChar))
                {
                    level.DefineSquare(lineIndex, charIndex, SquareController.eType.Ground, SquareController.Decoration_Case.None, SquareController.eUnlockItem.None, lookUpDoor[currentChar], SquareController.Decoration_Wall.None);
                }
                else if (lookUpDecoCase.ContainsKey(currentChar))
                {
                    level.DefineSquare(lineIndex, charIndex, SquareController.eType.Wall, lookUpDecoCase[currentChar], SquareController.eUnlockItem.None, SquareController.eDoor.None, SquareController.Decoration_Wall.None);
                }
                else if (lookUpDecoWall.ContainsKey(currentChar))
                {
                    level.DefineSquare(lineIndex, charIndex, SquareController.eType.Empty, SquareController.Decoration_Case.None, SquareController.eUnlockItem.None, SquareController.eDoor.None, lookUpDecoWall[currentChar]);
                }
                else
                {
                    Debug.LogError("Unknown character when parsing level file : " + currentChar);
                }
            }
        }

        // Command section: each line is keyword|argument|..., and lines starting with // are
        // skipped.
        if (lines.Length > height)//check if there is other lines after level drawing
        {
            // Shared by slabText and slabTextAI: each accepted command takes the next ID, all
            // squares of one rectangle share it, and slabTextTriggers is later sized to the final
            // count.
            int slabTextID = 0;

            for (int i = height; i < lines.Length; ++i)
            {
                if (lines[i].StartsWith("//") || lines[i].Trim() == "" || lines[i].Trim() == "\n") //if line is comment continue to next line, not parse it
                    continue;

                // Parts are trimmed and empty ones dropped, so "orb1| |5" reads as ["orb1", "5"];
                // no argument can be an empty string.
                string[] command = lines[i].Split('|');//split equals and get different parts 
                for (int i2 = 0; i2 < command.Length; i2++)
                {
                    command[i2] = command[i2].Trim();
                }

                List<string> commandL = command.ToList();
                commandL.RemoveAll(x => x == "");//remove all lines that are empty
                command = commandL.ToArray();

                switch (command[0])
                {
                    // Text commands keep every part after the keyword as one text line, each part
                    // coming from a '|' or a joined ">>" line.
                    case "intro":
                        string[] intro = new string[command.Length - 1];
                        for (int j = 1; j < command.Length; j++)
                        {
                            intro[j - 1] = command[j];
                        }
                        level.introText = intro;
                        break;

                    case "stolenKey":
                        string[] stolen = new string[command.Length - 1];
                        for (int j = 1; j < command.Length; j++)
                        {
                            stolen[j - 1] = command[j];
                        }
                        level.lostEnemyStoleKey = stolen;
                        break;

                    case "tooManyMoves":
                        string[] tooManyMoves = new string[command.Length - 1];
                        for (int j = 1; j < command.Length; j++)
                        {
                            tooManyMoves[j - 1] = command[j];
                        }
                        level.lostTooManyMoves = tooManyMoves;
                        break;

                    // orb1 to orb4 fill orbs[0] to orbs[3]; int.Parse throws on a non-number,
                    // which ends the whole parse.
                    case "orb1":
                        level.orbs[0] = int.Parse(command[1]);
                        break;
                    case "orb2":
                        level.orbs[1] = int.Parse(command[1]);
                        break;
                    case "orb3":
                        level.orbs[2] = int.Parse(command[1]);
                        break;
                    case "orb4":
                        level.orbs[3] = int.Parse(command[1]);
                        break;

                    case "slabText":
                        // The first part is a comma list: row,col; player,row,col; row,col,a,b for
                        // a rectangle; or player,row,col,a,b. Any other count adds nothing and
                        // uses no ID.
                        string[] slabTargetSquares = Utils.TrimExcessSpace(command[1].Split(','));
                        string[] theText = new string[command.Length - 2];
                        for (int j = 2; j < command.Length; j++)
                        {
                            theText[j - 2] = command[j];
                        }


                        if (slabTargetSquares.Length == 2)
                        {
                            level.slabsText.Add(new SlabText()
                            {
                                square = new LevelManager.Square(int.Parse(slabTargetSquares[0]), int.Parse(slabTargetSquares[1])),
                                text = theText,
                                ID = slabTextID++
                            });
                        }
                        if (slabTargetSquares.Length == 3)
                        {
                            level.slabsText.Add(new SlabText()
                            {
                                square = new LevelManager.Square(int.Parse(slabTargetSquares[1]), int.Parse(slabTargetSquares[2])),
                                text = theText,
                                ID = slabTextID++,
                                player = int.Parse(slabTargetSquares[0])
                            });
                        }
                        if (slabTargetSquares.Length == 4)
                        {
                            int height_ = int.Parse(slabTargetSquares[0]);
                            int length_ = int.Parse(slabTargetSquares[1]);
                            int square_height = int.Parse(slabTargetSquares[2]);
                            int square_length = int.Parse(slabTargetSquares[3]);
                            int id = slabTextID++;
                            // The fourth value bounds the rows and the third the columns, both
                            // clipped to the grid: "2,3,2,1" covers row 2, columns 3 and 4, giving
                            // two entries with one ID. The long cast keeps the sum from
                            // overflowing int.
                            for (int k = Math.Max(height_, 0); k < Math.Min((long)height_ + square_length, level.height); ++k)
                            {
                                for (int l = Math.Max(length_, 0); l < Math.Min((long)length_ + square_height, level.length); ++l)
                                {
                                    level.slabsText.Add(new SlabText()
                                    {
                                        square = new LevelManager.Square(k, l),
                                        text = theText,
                                        ID = id,
                                    });
                                }
                            }
                        }
                        if (slabTargetSquares.Length == 5)
                        {
                            int player_ = int.Parse(slabTargetSquares[0]);
                            int heigth_ = int.Parse(slabTargetSquares[1]);
                            int length_ = int.Parse(slabTargetSquares[2]);
                            int squareHeight = int.Parse(slabTargetSquares[3]);
                            int squareLenth = int.Parse(slabTargetSquares[4]);
                            int id = slabTextID++;
                            // Same rectangle rule with the player number first: the fifth value
                            // bounds the rows and the fourth the columns.
                            for (int k = Math.Max(heigth_, 0); k < Math.Min((long)heigth_ + squareLenth, level.height); ++k)
                            {
                                for (int l = Math.Max(length_, 0); l < Math.Min((long)length_ + squareHeight, level.length); ++l)
                                {
                                    level.slabsText.Add(new SlabText()
                                    {
                                        square = new LevelManager.Square(k, l),
                                        text = theText,
                                        ID = id,
                                        player = player_
                                    });
                                }
                            }
                        }
                        break;

                    case "slabTextAI":
                        // AI slab texts accept only the two-value square and the four-value
                        // rectangle, and draw IDs from the same counter as slabText.
                        string[] slabTargetSquaresAI = Utils.TrimExcessSpace(command[1].Split(','));
                        string[] theTextAI = new string[command.Length - 2];
                        for (int j = 2; j < command.Length; j++)
                        {
                            theTextAI[j - 2] = command[j];
                        }

                        if (slabTargetSquaresAI.Length == 2)
                        {
                            level.slabTextAI.Add(new SlabText()
                            {
                                square = new LevelManager.Square(int.Parse(slabTargetSquaresAI[0]), int.Parse(slabTargetSquaresAI[1])),
                                text = theTextAI,
                                ID = slabTextID++,
                            });
                        }
                        if (slabTargetSquaresAI.Length == 4)
                        {
                            int height_ = int.Parse(slabTargetSquaresAI[0]);
                            int length_ = int.Parse(slabTargetSquaresAI[1]);
                            int square_height = int.Parse(slabTargetSquaresAI[2]);
                            int square_length = int.Parse(slabTargetSquaresAI[3]);
                            int id = slabTextID++;
                            for (int k = Math.Max(height_, 0); k < Math.Min((long)height_ + square_length, level.height); ++k)
                            {
                                for (int l = Math.Max(length_, 0); l < Math.Min((long)length_ + square_height, level.length); ++l)
                                {
                                    level.slabTextAI.Add(new SlabText()
                                    {
                                        square = new LevelManager.Square(k, l),
                                        text = theTextAI,
                                        ID = id,
                                    });
                                }
                            }
                        }
                        break;

                    case "turnText":
                        // turnText|n|text... adds a text for turn n; several may be given and are
                        // kept in file order.
                        int turn = int.Parse(command[1]);
                        string[] turnText_ = new string[command.Length - 2];
                        for (int j = 2; j < command.Length; j++)
                        {
                            turnText_[j - 2] = command[j];
                        }
                        TurnText turnText = new TurnText()
                        {
                            turn = turn,
                            text = turnText_,
                        };
                        level.turnText.Add(turnText);
                        break;

                    case "stifleText":
                        {
                            // Each stifle variant replaces its field, so a repeated keyword keeps
                            // the last one.
                            string[] stifle = new string[command.Length - 1];
                            for (int j = 1; j < command.Length; j++)
                            {
                                stifle[j - 1] = command[j];
                            }
                            level.stifleText = stifle;
                        }
                        break;
                    case "stifleText1":
                        {
                            string[] stifle = new string[command.Length - 1];
                            for (int j = 1; j < command.Length; j++)
                            {
                                stifle[j - 1] = command[j];
                            }
                            level.stifleText1 = stifle;
                        }
                        break;
                    case "stifleText1_alt1":
                        {
                            string[] stifle = new string[command.Length - 1];
                            for (int j = 1; j < command.Length; j++)
                            {
                                stifle[j - 1] = command[j];
                            }
                            level.stifleText1_alt1 = stifle;
                        }
                        break;
                    case "stifleText1_alt2":
                        {
                            string[] stifle = new string[command.Length - 1];
                            for (int j = 1; j < command.Length; j++)
                            {
                                stifle[j - 1] = command[j];
                            }
                            level.stifleText1_alt2 = stifle;
                        }
                        break;

                    case "stifleText2":
                        {
                            string[] stifle = new string[command.Length - 1];
                            for (int j = 1; j < command.Length; j++)
                            {
                                stifle[j - 1] = command[j];
                            }
                            level.stifleText2 = stifle;
                        }
                        break;
                    case "stifleText2_alt1":
                        {
                            string[] stifle = new string[command.Length - 1];
                            for (int j = 1; j < command.Length; j++)
                            {
                                stifle[j - 1] = command[j];
                            }
                            level.stifleText2_alt1 = stifle;
                        }
                        break;
                    case "stifleText2_alt2":
                        {
                            string[] stifle = new string[command.Length - 1];
                            for (int j = 1; j < command.Length; j++)
                            {
                                stifle[j - 1] = command[j];
                            }
                            level.stifleText2_alt2 = stifle;
                        }
                        break;

                    case "stifleText_own1":
                        string[] stifleText_own1 = new string[command.Length - 1];
                        for (int j = 1; j < command.Length; j++)
                        {
                            stifleText_own1[j - 1] = command[j];
                        }
                        level.stifleText_own1 = stifleText_own1;
                        break;

                    case "stifleText_own2":
                        string[] stifleText_own2 = new string[command.Length - 1];
                        for (int j = 1; j < command.Length; j++)
                        {
                            stifleText_own2[j - 1] = command[j];
                        }
                        level.stifleText_own2 = stifleText_own2;
                        break;

                    case "doorText":
                        string[] doo = new string[command.Length - 1];
                        for (int j = 1; j < command.Length; j++)
                        {
                            doo[j - 1] = command[j];
                        }
                        level.doorText = doo;
                        break;

                    case "destroyText":
                        // destroyText|row,col|text... attaches a text to one square.
                        string[] Dtarget = Utils.TrimExcessSpace(command[1].Split(','));
                        string[] Dtext = new string[command.Length - 2];
                        for (int j = 2; j < command.Length; j++)
                        {
                            Dtext[j - 2] = command[j];
                        }
                        level.destroyTexts.Add(new DestroyText()
                        {
                            text = Dtext,
                            square = new LevelManager.Square(int.Parse(Dtarget[0]), int.Parse(Dtarget[1])),
                        });
                        break;

                    case "helpText":
                        // helpText|row,col|turn|text... is still stored, with a warning logged
                        // each time it appears.
                        string[] Htarget = Utils.TrimExcessSpace(command[1].Split(','));
                        string Ht = command[2];
                        string[] Htext = new string[command.Length - 3];
                        for (int j = 3; j < command.Length; j++)
                        {
                            Htext[j - 3] = command[j];
                        }
                        level.helpText.Add(new HelpText()
                        {
                            square = new LevelManager.Square(int.Parse(Htarget[0]), int.Parse(Htarget[1])),
                            turn = int.Parse(Ht),
                            text = Htext
                        });

                        Debug.LogWarning("helpText script command is deprecated. It won't work");
                        break;

                    case "fakeWin":
                        string[] faT;
                        // Each part after the keyword is a row,col pair, flattened then rebuilt:
                        // "fakeWin|1,2|3,4" gives [1,2,3,4] and then squares (1,2) and (3,4).
                        string[] fa = new string[command.Length * 2 - 2];
                        for (int j = 0; j < command.Length - 1; j++)
                        {
                            faT = Utils.TrimExcessSpace(command[j + 1].Split(','));
                            fa[j * 2] = faT[0];
                            fa[j * 2 + 1] = faT[1];
                        }
                        level.fakeWin = new LevelManager.Square[fa.Length / 2];
                        for (int j = 0; j < level.fakeWin.Length; j++)
                        {
                            level.fakeWin[j] = new LevelManager.Square(int.Parse(fa[j * 2]), int.Parse(fa[j * 2 + 1]));
                        }
                        break;

                    case "secretPassage":
                        string[] sePas = Utils.TrimExcessSpace(command[1].Split(','));
                        level.secretPassage = new LevelManager.Square(int.Parse(sePas[0]), int.Parse(sePas[1]));
                        break;

                    case "AIAttackFirst":
                        level.aiAttackFirst = true;
                        break;

                    case "corridor":
                        level.corridor = true;
                        break;

                    case "duelRoom":
                        level.duelRoom = true;
                        break;

                    case "cantSwitch":
                        level.preventSwitch = true;
                        break;

                    case "fadein":
                        // Fade-in is kept only when the game is in adventure mode at parse time.
                        if (GameManager.GameMode == GameManager.eGameMode.Adventure)
                        {
                            level.fadeIn = true;
                        }
                        break;

                    case "questName":
                        level.questName = command[1];
                        break;

                    case "roomName":
                        level.roomName = command[1];
                        break;

                    case "numberDuelRoom":
                        level.numberDuelRoom = int.Parse(command[1]);
                        break;

                    case "ignoreAIDeath":
                        level.ignoreAIDeath = true;
                        break;

                    case "music":
                        level.music = command[1];
                        break;

                    case "roomNumber":
                        // Sets actualRoomNumber, which OnMostRecentRoomFinished requires to be
                        // non-negative and ChangeAdventureRoom uses for records.
                        level.actualRoomNumber = int.Parse(command[1].Trim());
                        break;

                    case "lockStair":
                        level.stairLocked = true;
                        break;

                    case "leaveFakeStairsOpen":
                        level.leaveFakeStairsOpen = true;
                        break;

                    case "limitTurn":
                        string lTurn = command[1];
                        level.limitTurn = int.Parse(lTurn);
                        break;

                    case "appearIn":
                        level.playerAppearIn = int.Parse(command[1]);
                        break;

                    case "beetle":
                        string[] bee = Utils.TrimExcessSpace(command[1].Split(','));
                        level.beetle = new LevelManager.Square(int.Parse(bee[0]), int.Parse(bee[1]));
                        break;

                    case "fragment":
                        string[] frag = Utils.TrimExcessSpace(command[1].Split(','));
                        level.fragment = new LevelManager.Square(int.Parse(frag[0]), int.Parse(frag[1]));
                        break;

                    case "optimalTurns":
                        // optimalTurns stays -1 without this line, which turns off the medal check
                        // in ChangeAdventureRoom; a value of 0 also turns it off.
                        level.optimalTurns = int.Parse(command[1]);
                        break;

                    case "winOnDeath":
                        string[] won2 = Utils.TrimExcessSpace(command[1].Split(','));
                        level.winOnDeath = new LevelManager.Square(int.Parse(won2[0]), int.Parse(won2[1]));
                        break;

                    case "fireOrb":
                        string[] won3 = Utils.TrimExcessSpace(command[1].Split(','));
                        level.fireOrb = new LevelManager.Square(int.Parse(won3[0]), int.Parse(won3[1]));
                        break;

                    case "spawnPlayer":
                    case "spawnPlayer1":
                        // spawnPlayer and spawnPlayer1 both fill slot 0; a set slot 0 skips random
                        // spawn placement at the end of parsing.
                        string[] pl1 = Utils.TrimExcessSpace(command[1].Split(','));
                        level.spawnPlayers[0] = new LevelManager.Square(int.Parse(pl1[0]), int.Parse(pl1[1]));
                        break;

                    case "spawnPlayer2":
                        string[] pl2 = Utils.TrimExcessSpace(command[1].Split(','));
                        level.spawnPlayers[1] = new LevelManager.Square(int.Parse(pl2[0]), int.Parse(pl2[1]));
                        break;

                    case "spawnPlayer3":
                        string[] pl3 = Utils.TrimExcessSpace(command[1].Split(','));
                        level.spawnPlayers[2] = new LevelManager.Square(int.Parse(pl3[0]), int.Parse(pl3[1]));
                        break;

                    case "spawnPlayer4":
                        string[] pl4 = Utils.TrimExcessSpace(command[1].Split(','));
                        level.spawnPlayers[3] = new LevelManager.Square(int.Parse(pl4[0]), int.Parse(pl4[1]));
                        break;

                    case "vizirPlayer":
                    case "vizirPlayer1":
                        // Values are the first argument plus optional second and third, defaulting
                        // to 1 and 0: "vizirPlayer2|3" gives {3, 1, 0}.
                        int[] vs1 = new int[] { int.Parse(command[1]), 1, 0 };
                        if (command.Length > 2)
                        {
                            vs1[1] = int.Parse(command[2]);
                        }
                        if (command.Length > 3)
                        {
                            vs1[2] = int.Parse(command[3]);
                        }
                        level.vizirPlayer1 = vs1;
                        break;

                    case "vizirPlayer2":
                        vs1 = new int[] { int.Parse(command[1]), 1, 0 };
                        if (command.Length > 2)
                        {
                            vs1[1] = int.Parse(command[2]);
                        }
                        if (command.Length > 3)
                        {
                            vs1[2] = int.Parse(command[3]);
                        }
                        level.vizirPlayer2 = vs1;
                        break;

                    case "vizirPlayer3":
                        vs1 = new int[] { int.Parse(command[1]), 1, 0 };
                        if (command.Length > 2)
                        {
                            vs1[1] = int.Parse(command[2]);
                        }
                        if (command.Length > 3)
                        {
                            vs1[2] = int.Parse(command[3]);
                        }
                        level.vizirPlayer3 = vs1;
                        break;

                    case "vizirPlayer4":
                        vs1 = new int[] { int.Parse(command[1]), 1, 0 };
                        if (command.Length > 2)
                        {
                            vs1[1] = int.Parse(command[2]);
                        }
                        if (command.Length > 3)
                        {
                            vs1[2] = int.Parse(command[3]);
                        }
                        level.vizirPlayer4 = vs1;
                        break;

                    case "glitch":
                        level.useGlitch = true;
                        break;

                    case "hidePlayer":
                        string[] hp = Utils.TrimExcessSpace(command[1].Split(','));
                        if (hp.Length == 1)
                        {
                            level.hidePlayer = int.Parse(hp[0]);
                        }
                        else if (hp.Length == 2)
                        {
                            level.hidePlayerOnTurn = new int[] { int.Parse(hp[0]), int.Parse(hp[1]) };
                        }
                        break;

                    case "showPlayer":
                        string[] sp = Utils.TrimExcessSpace(command[1].Split(','));
                        level.showPlayerOnTurn = new int[] { int.Parse(sp[0]), int.Parse(sp[1]) };
                        break;

                    case "typeAI":
                    case "typeAi":
                        // Sets the global AI type as a side effect of parsing. For a type in
                        // skinByIAType, players 2 and 4 get the mapped value with the other two
                        // entries 0 unless a vizirPlayer line came earlier; a later vizirPlayer
                        // line replaces it anyway. Types 3 and 4 also set vsBeast.
                        AIManager.CurrentAI = (AIManager.eType)int.Parse(command[1]);

                        if (skinByIAType.ContainsKey(int.Parse(command[1])))
                        {
                            if (level.vizirPlayer2 == null)
                            {
                                level.vizirPlayer2 = new int[] { skinByIAType[int.Parse(command[1])], 0, 0 };
                            }
                            if (level.vizirPlayer4 == null)
                            {
                                level.vizirPlayer4 = new int[] { skinByIAType[int.Parse(command[1])], 0, 0 };
                            }
                            if (int.Parse(command[1]) == 3 || int.Parse(command[1]) == 4)
                            {
                                level.vsBeast = true;
                            }
                        }

                        break;

                    case "targetAI":
                        string[] targ = Utils.TrimExcessSpace(command[1].Split(','));
                        // Writes the global AI target directly; coordinates are parsed as short.
                        AIManager.TargetAI = new AI.Square(short.Parse(targ[0]), short.Parse(targ[1]));
                        break;

                    case "lockAttack":
                        level.attackLocked = true;
                        break;

                    case "unlockAttack":
                        string[] una = Utils.TrimExcessSpace(command[1].Split(','));
                        level.unlockAttack = new LevelManager.Square(int.Parse(una[0]), int.Parse(una[1]));
                        break;

                    case "forceWin":
                        string[] forw = Utils.TrimExcessSpace(command[1].Split(','));
                        level.forceWin = new LevelManager.Square(int.Parse(forw[0]), int.Parse(forw[1]));
                        break;

                    case "targetMove":
                        string[] targemT;
                        string[] targeM = new string[command.Length * 2 - 2];
                        for (int j = 0; j < command.Length - 1; j++)
                        {
                            targemT = Utils.TrimExcessSpace(command[j + 1].Split(','));
                            targeM[j * 2] = targemT[0];
                            targeM[j * 2 + 1] = targemT[1];
                        }
                        level.targetMove = new LevelManager.Square[targeM.Length / 2];
                        for (int j = 0; j < level.targetMove.Length; j++)
                        {
                            level.targetMove[j] = new LevelManager.Square(int.Parse(targeM[j * 2]), int.Parse(targeM[j * 2 + 1]));
                        }
                        break;

                    case "targetAttack":
                        string[] taT;
                        string[] ta = new string[command.Length * 2 - 2];
                        for (int j = 0; j < command.Length - 1; j++)
                        {
                            taT = Utils.TrimExcessSpace(command[j + 1].Split(','));
                            ta[j * 2] = taT[0];
                            ta[j * 2 + 1] = taT[1];
                        }
                        level.targetAttack = new LevelManager.Square[ta.Length / 2];
                        for (int j = 0; j < level.targetAttack.Length; j++)
                        {
                            level.targetAttack[j] = new LevelManager.Square(int.Parse(ta[j * 2]), int.Parse(ta[j * 2 + 1]));
                        }
                        break;

                    case "forbidAttack":
                        string[] forbi = Utils.TrimExcessSpace(command[1].Split(','));
                        level.forbidAttack = new LevelManager.Square(int.Parse(forbi[0]), int.Parse(forbi[1]));
                        break;

                    case "setEndGame":
                        // Any argument other than "false" counts as true. The save's endGame flag
                        // for the current mode is written during parsing, and LoadLevelByName
                        // later uses it to pick the _s1 or _s2 branch.
                        bool endGame = command[1] == "false" ? false : true;
                        if (GameManager.BinaryMode)
                        {
                            SaveManager.AdventureSaveInfo.endGameBinary = endGame;
                        }
                        else
                        {
                            SaveManager.AdventureSaveInfo.endGameSimple = endGame;
                        }
                        level.endGameConditionCandidate = endGame;
                        break;

                    case "forceAIMove":
                        string[] f1 = Utils.TrimExcessSpace(command);
                        // Each part after the keyword is a row,col square; the array has one slot
                        // per part.
                        level.forcedAIMoves_p1 = new LevelManager.Square[command.Length - 1];
                        for (int j = 1; j < f1.Length; j++)
                        {
                            string[] f2 = Utils.TrimExcessSpace(command[j].Split(','));
                            level.forcedAIMoves_p1[j - 1] = new LevelManager.Square(int.Parse(f2[0]), int.Parse(f2[1]));
                        }
                        break;
                        
                    case "forceAIAttack":
                        string[] f3 = Utils.TrimExcessSpace(command);
                        level.forceAIAttacks_p1 = new LevelManager.Square[command.Length - 1];
                        for (int j = 1; j < f3.Length; j++)
                        {
                            string[] f4 = Utils.TrimExcessSpace(command[j].Split(','));
                            level.forceAIAttacks_p1[j - 1] = new LevelManager.Square(int.Parse(f4[0]), int.Parse(f4[1]));
                        }
                        break;
                        
                    case "forceAIMove2":
                        string[] f5 = Utils.TrimExcessSpace(command);
                        level.forcedAIMoves_p2 = new LevelManager.Square[command.Length - 1];
                        for (int j = 1; j < f5.Length; j++)
                        {
                            string[] f6 = Utils.TrimExcessSpace(command[j].Split(','));
                            level.forcedAIMoves_p2[j - 1] = new LevelManager.Square(int.Parse(f6[0]), int.Parse(f6[1]));
                        }
                        break;
                        
                    case "forceAIAttack2":
                        string[] f7 = Utils.TrimExcessSpace(command);
                        level.forceAIAttacks_p2 = new LevelManager.Square[command.Length - 1];
                        for (int j = 1; j < f7.Length; j++)
                        {
                            string[] f8 = Utils.TrimExcessSpace(command[j].Split(','));
                            level.forceAIAttacks_p2[j - 1] = new LevelManager.Square(int.Parse(f8[0]), int.Parse(f8[1]));
                        }
                        break;

                    case "":
                        break;

                    default:
                        // Unknown keywords only warn; the reported number is i + 1 in the cleaned
                        // list, which can differ from the file once blank lines are dropped and
                        // ">>" lines merged.
                        Debug.LogWarning("Error parsing level file: '" + CurrentLevelFile + "'. Unknown keyword: '"+command[0]+"' on line " +(i+1)+ ".");
                        break;
                }
            }
            // Every slab text starts armed, with one true flag per ID handed out above.
            level.slabTextTriggers = new bool[slabTextID];
            for (int i = 0; i < slabTextID; ++i)
            {
                level.slabTextTriggers[i] = true;
            }
        }

        // The spawn fallback applies only when slot 0 is unset and the caller asked for random
        // positions; then only empty-type levels get positions, and other levels return null,
        // which LoadLevel stores in LevelInfos.
        if (level.spawnPlayers[0] == null)
        {
            if (needRandomSpawnPositions)
            {
                if (GameManager.TypeLevel == GameManager.eTypeLevel.Empty)
                {
                    if (!GameManager.Online)
                    {
                        // Offline, positions come from GetRandomPositions, which returns 2 or 4
                        // squares depending on the binary mode.
                        Square[] randomPositions = GetRandomPositions(GameManager.BinaryMode);
                        for (int i = 0; i < randomPositions.Length; i++)
                        {
                            level.spawnPlayers[i] = randomPositions[i];
                        }
                    }
                    else
                    {
                        // Online, positions handed in through OnlineRandomPositions are used once;
                        // without them the parse returns null when NetworkManager.JoinOrCreate is
                        // set, and otherwise slot i gets the placeholder square (i, i).
                        if (OnlineRandomPositions == null)
                        {
                            if (!GameManager.Online || NetworkManager.JoinOrCreate)
                            {
                                Debug.LogError("Pas de points de spawn online");
                                return null;
                            }
                            for (int i = 0; i < level.spawnPlayers.Length; i++)
                            {
                                level.spawnPlayers[i] = new Square(i, i);
                            }
                        }
                        else
                        {
                            for (int i = 0; i < OnlineRandomPositions.Length; i++)
                            {
                                level.spawnPlayers[i] = OnlineRandomPositions[i];
                            }
                            // Cleared so the next parse does not reuse them.
                            OnlineRandomPositions = null;
                        }
                    }
                }
                else
                {
                    Debug.LogError("Le fichier ne précise pas de point de spawn pour le joueur");
                    return null;
                }
            }
        }
        return level;
    }
    public static Square[] GetRandomPositions(bool binaryMode)
    {
        // Picks spawn squares as (row, column) pairs mirrored through the centre of rows 1 to 10
        // and columns 1 to 6, two in simple mode and four in binary mode, in random order. Being a
        // true constant, every DEBUGLOCALM ? a : b below takes the random branch.
        const bool DEBUGLOCALM = true;
        Square[] output = new Square[binaryMode ? 4 : 2];

        if (!binaryMode)
        {
            //Get size of available space for using [1..10].
            int[] x = new int[2] { DEBUGLOCALM ? UnityEngine.Random.Range(1, 5) : 1, 10 }; //Random for getting 2 different lines
            // The loop runs x[0] - 1 times, so x[1] = 11 - x[0]: a row of 3 pairs with row 8.
            for (int i = 1; i != x[0]; ++i) x[1]--;
            //Get size of available space for using [1..6]
            int[] y = new int[2] { DEBUGLOCALM ? UnityEngine.Random.Range(1, 7) : 1, 6 }; //Random for getting 2 different lines
            // Likewise y[1] = 7 - y[0]; with y[0] = 2 the partner column is 5, giving squares
            // (3,2) and (8,5).
            for (int i = 1; i != y[0]; ++i) y[1]--;

            //Get Players position
            int[] possibilities = new int[2] { DEBUGLOCALM ? UnityEngine.Random.Range(0, 2) : 1, DEBUGLOCALM ? UnityEngine.Random.Range(0, 2) : 0 };
            // Rerolls the second index until it differs, so the two players get the two squares in
            // random order.
            while (possibilities[1] == possibilities[0])
            {
                possibilities[1] = UnityEngine.Random.Range(0, 2);
            }
            output[0] = new Square(x[possibilities[0]], y[possibilities[0]]);
            output[1] = new Square(x[possibilities[1]], y[possibilities[1]]);
        }
        else
        {
            //Get size of available space for   : 7-10, 1-4, 7-10, 1-4.
            int[] x = new int[4] { DEBUGLOCALM ? UnityEngine.Random.Range(1, 5) : 1, DEBUGLOCALM ? UnityEngine.Random.Range(7, 11) : 7, 10, 10 };
            // Squares 0 and 1 are drawn in rows 1 to 4 and 7 to 10 with columns 1 to 3; the loops
            // below set square 3 to (11 - x[0], 7 - y[0]) and square 2 to (11 - x[1], 7 - y[1]),
            // their mirrors through the centre.
            int[] y = new int[4] { DEBUGLOCALM ? UnityEngine.Random.Range(1, 4) : 1, DEBUGLOCALM ? UnityEngine.Random.Range(1, 4) : 1, 6, 6 };
            for (int i = 1; i != x[0]; ++i) x[3]--;
            for (int i = 1; i != x[1]; ++i) x[2]--;
            for (int i = 1; i != y[0]; ++i) y[3]--;
            for (int i = 1; i != y[1]; ++i) y[2]--;

            //Get Players position
            int[] indexes = new int[4] { DEBUGLOCALM ? UnityEngine.Random.Range(0, 4) : 1, 0, 0, 0 };
            // indexes[1] is a neighbour of indexes[0] and the other two are each shifted by 2, so
            // the four form a permutation of 0 to 3: starting at 1 and stepping +1 gives 1, 2, 3,
            // 0. The + 4 keeps a step of -1 from 0 non-negative before the modulo, giving 3.
            indexes[1] = (indexes[0] + (UnityEngine.Random.value < 0.5f ? 1 : -1) + 4) % 4;
            indexes[2] = (indexes[0] + 2) % 4;
            indexes[3] = (indexes[1] + 2) % 4;
            try
            {
                output[0] = new Square(x[indexes[0]], y[indexes[0]]);
                output[1] = new Square(x[indexes[1]], y[indexes[1]]);
                output[2] = new Square(x[indexes[2]], y[indexes[2]]);
                output[3] = new Square(x[indexes[3]], y[indexes[3]]);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
        return output;
    }

    public static void LoadLevel(string levelContent, bool needRandomSpawnPositions = true)
    {
        // The raw text is stored before parsing, so LevelContent is updated even when GetLevelInfo
        // returns null.
        m_levelContent = levelContent;
        m_levelInfos = GetLevelInfo(levelContent, needRandomSpawnPositions);
    }

    public static string GenerateLevelContent(LevelManager.LevelInfo levelInfo)
    {
        // Writes a LevelInfo back as level text: one grid row per line, then one spawnPlayer line
        // per slot, with no newline after the last; no other setting is written.
        string content = "";

        for (int lineIndex = 0; lineIndex < levelInfo.height; lineIndex++)
        {
            for (int charIndex = 0; charIndex < levelInfo.length; charIndex++)
            {
                // A case decoration takes precedence over a wall decoration, and the square type
                // is used only when both are None; items and doors therefore come out as the
                // character of their Ground square.
                if (levelInfo.decoCases[lineIndex, charIndex] == SquareController.Decoration_Case.None && levelInfo.centralDecoWalls[lineIndex, charIndex] == SquareController.Decoration_Wall.None)
                {
                    content += lookUpCharType[levelInfo.types[lineIndex, charIndex]];
                }
                else if (levelInfo.decoCases[lineIndex, charIndex] != SquareController.Decoration_Case.None)
                {
                    content += lookUpCharDecoCase[levelInfo.decoCases[lineIndex, charIndex]];
                }
                else if(levelInfo.centralDecoWalls[lineIndex, charIndex] != SquareController.Decoration_Wall.None)
                {
                    content += lookUpCharDecoWall[levelInfo.centralDecoWalls[lineIndex, charIndex]];
                }
                else
                {
                    Debug.LogError("Not possible to generate char ? Type="+levelInfo.types[lineIndex, charIndex]+", DecoCase="+levelInfo.decoCases[lineIndex, charIndex]+", CentralDecoWall="+levelInfo.centralDecoWalls[lineIndex, charIndex]);
                }
            }
            content += '\n';
        }
        for (int i = 0; i < levelInfo.spawnPlayers.Length; i++)
        {
            // Every spawnPlayers slot is read, so all four must be non-null. The first of these
            // lines contains '|', which is what ends the grid when GetLevelInfo reads the text
            // back.
            content += "spawnPlayer" + (i + 1) + '|' + levelInfo.spawnPlayers[i].height + ',' + levelInfo.spawnPlayers[i].length;
            if (i != levelInfo.spawnPlayers.Length - 1) content += '\n';
        }

        return content;
    }

    public static void ResetLevelInfos()
    {
        m_levelInfos = null;
    }


    public static string GetRandomStringBasicLevel()
    {
        // Random.Range with int arguments excludes the upper bound, so this yields empty_1 to
        // empty_NbDefaultLevels.
        return ("empty_" + UnityEngine.Random.Range(1, NbDefaultLevels + 1));
    }

    public class SlabText
    {
        /// <summary>
        /// Square(-1, -1) marks an unset position throughout these classes.
        /// </summary>
        public Square square = new Square(-1, -1);
        public string[] text;
        public int ID;
        public int player = -1;//(-1 for all)
    }

    public class DestroyText
    {
        public Square square = new Square(-1, -1);
        public string[] text;
    }

    public class TurnText
    {
        public int turn = -1;
        public string[] text;
    }

    public class HelpText
    {
        public Square square = new Square(-1, -1);
        public int turn = -1;
        public string[] text;
    }

    [System.Serializable]
    public class Square
    {
        /// <summary>
        /// height is the row index and length the column index, the same order used by the grid
        /// arrays.
        /// </summary>
        public Square(int height, int length)
        {
            this.height = height;
            this.length = length;
        }

        /// <summary>
        /// Set only by the constructor, so a changed position needs a new Square.
        /// </summary>
        public int height { get; private set; }
        public int length { get; private set; }
        public override string ToString()
        {
            return "Square [" + height + ", " + length + "]";
        }
    }

    /// <summary>
    /// Parsed level: grid arrays sized height by length and indexed [row, column], plus every
    /// setting read from the command lines. Fields the constructor does not set keep the language
    /// defaults, so text arrays stay null until a command fills them.
    /// </summary>
    public class LevelInfo
    {
        /// <summary>
        /// Four slots, one per player; unset slots stay null, and GetLevelInfo checks slot 0 to
        /// decide whether spawn points must be generated.
        /// </summary>
        public Square[] spawnPlayers = new Square[4];
        public int height;
        public int length;
        public SquareController.eType[,] types;
        public SquareController.eUnlockItem[,] unlockItems;
        public List<KeyValuePair<SquareController.eDoor, Square>> doors;
        public string[] introText;
        public List<SlabText> slabsText;
        public List<SlabText> slabTextAI;
        /// <summary>
        /// Indexed by slab text ID, all true after parsing; it is created only when the level has
        /// command lines and otherwise stays null.
        /// </summary>
        public bool[] slabTextTriggers;
        public List<TurnText> turnText;
        public string[] stifleText;
        public string[] stifleText1;
        public string[] stifleText1_alt1;
        public string[] stifleText1_alt2;
        public string[] stifleText2;
        public string[] stifleText2_alt1;
        public string[] stifleText2_alt2;
        public string[] stifleText_own1;
        public string[] stifleText_own2;
        public string[] doorText;
        public List<HelpText> helpText;
        public List<DestroyText> destroyTexts;
        public Square unlockAttack;
        /// <summary>
        /// orbs[0] to orbs[3] come from orb1 to orb4 and default to 0.
        /// </summary>
        public int[] orbs = new int[4];
        public Square beetle;
        public Square fragment;
        public Square winOnDeath;
        public Square fireOrb;
        public Square forbidAttack;
        public Square forceWin;
        public Square[] fakeWin;
        public Square[] targetMove;
        public Square[] targetAttack;
        public Square secretPassage;
        public bool aiAttackFirst;
        public int[] vizirPlayer1;
        public int[] vizirPlayer2; // Index 0 : Size; Index 1 : Start; Index 2 : Stop;
        public int[] vizirPlayer3;
        public int[] vizirPlayer4;
        public bool attackLocked;
        public bool stairLocked;
        /// <summary>
        /// Stays 0 without a limitTurn line.
        /// </summary>
        public int limitTurn;
        public bool corridor;
        public bool duelRoom;
        public bool preventSwitch;
        public bool fadeIn;
        public bool vsBeast;
        public bool ignoreAIDeath;
        public int hidePlayer; // -1 : disabled ; 0 : player1 ; 1 : player2 ; 2 : player3 ; 3 : player4
        public bool useGlitch;
        public int[] showPlayerOnTurn;//Turn number, player
        public int[] hidePlayerOnTurn;//Turn number, player
        public int playerAppearIn;
        /// <summary>
        /// -1 when unset; ChangeAdventureRoom treats -1 and 0 as no limit for the turn medal.
        /// </summary>
        public int optimalTurns;
        public string questName;
        public string roomName;
        public int numberDuelRoom;
        public string music;
        /// <summary>
        /// -1 when unset; OnMostRecentRoomFinished stops on negative values.
        /// </summary>
        public int actualRoomNumber;
        
        /// <summary>
        /// Holds the same value that a setEndGame line writes to the save's endGame flag.
        /// </summary>
        public bool endGameConditionCandidate;
        
        public bool leaveFakeStairsOpen;
        
        public string[] lostEnemyStoleKey;
        public string[] lostTooManyMoves;
        
        public Square[] forcedAIMoves_p1;
        public Square[] forceAIAttacks_p1;
        
        public Square[] forcedAIMoves_p2;
        public Square[] forceAIAttacks_p2;
        
        public LevelInfo(int height, int length)
        {
            // Sizes the grid arrays and sets the defaults: -1 for unset squares and numbers, false
            // for flags, empty lists, and "Normal" music.
            this.height = height;
            this.length = length;

            types = new SquareController.eType[height, length];
            unlockItems = new SquareController.eUnlockItem[height, length];
            doors = new List<KeyValuePair<SquareController.eDoor, Square>>();

            unlockAttack = new Square(-1, -1);
            beetle = new Square(-1, -1);
            fragment = new Square(-1, -1);
            winOnDeath = new Square(-1, -1);
            fireOrb = new Square(-1, -1);
            corridor = false;
            duelRoom = false;
            aiAttackFirst = false;
            preventSwitch = false;
            fadeIn = false;
            vsBeast = false;
            useGlitch = false;
            endGameConditionCandidate = false;
            leaveFakeStairsOpen = false;
            ignoreAIDeath = false;
            hidePlayer = -1;
            actualRoomNumber = -1;
            playerAppearIn = -1;
            optimalTurns = -1;

            slabsText = new List<SlabText>();
            slabTextAI = new List<SlabText>();
            turnText = new List<TurnText>();
            helpText = new List<HelpText>();
            destroyTexts = new List<DestroyText>();
            lostEnemyStoleKey = null;
            lostTooManyMoves = null;

            decoCases = new SquareController.Decoration_Case[height, length];
            centralDecoWalls = new SquareController.Decoration_Wall[height, length];

            music = "Normal";

        }

        public void DefineSquare(int height, int length, SquareController.eType type, SquareController.Decoration_Case decoCase, SquareController.eUnlockItem unlockItem, SquareController.eDoor door, SquareController.Decoration_Wall decoWall)
        {
            // Overwrites the type, decorations and item of one cell, but a door is appended to
            // doors, so defining the same cell twice with a door lists it twice.
            types[height, length] = type;
            decoCases[height, length] = decoCase;
            unlockItems[height, length] = unlockItem;
            if (door != SquareController.eDoor.None)
            {
                doors.Add(new KeyValuePair<SquareController.eDoor, Square>(door, new Square(height, length)));
            }
            centralDecoWalls[height, length] = decoWall;
        }

        /// <summary>
        /// None in both arrays makes GenerateLevelContent fall back to the square type character.
        /// </summary>
        public SquareController.Decoration_Case[,] decoCases;
        public SquareController.Decoration_Wall[,] centralDecoWalls;
    }
}
