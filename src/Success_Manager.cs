/*
 * Tracks the game's achievements, each with three thresholds, and keeps their in-memory state, the
 * saved tier numbers and the on-screen achievement list in step. Awake builds the achievement
 * records, and CreateAllSuccessItems later spawns one UI item per record, marks loading as
 * finished and pulls counts and tiers from SaveManager. Increments requested before that point
 * wait in coroutines until launch_finished is set. Achievements are matched by position in several
 * places, so the creation order in Awake, the UI item list, the save array Paliers_Success and the
 * load order in UpdateAllSuccessDataUsingSaveManager all have to agree.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

/// <summary>
/// Scene-wide singleton through MonoSingleton; other code reaches it through that base class rather
/// than by constructing it.
/// </summary>
public class Success_Manager : MonoSingleton<Success_Manager>
{
    /// <summary>
    /// Total number of tiers across all achievements, three per record; with the 19 records built
    /// in Awake this gives 57, which is shown as the "/total" label.
    /// </summary>
    public int iFirst_Objective_Success
    {
        get
        {
            return nb_success * 3;
        }
    }
    public Success_Prefab gPrefab_Success;
    private Success_Prefab gSuccess_Hierarchy;
    public List<Sprite> successSprites;
    /// <summary>
    /// Filled once in Awake, and its index is the achievement number used for keys, save slots and
    /// UI items.
    /// </summary>
    public List<Success> success_active_list = new List<Success>();
    public Stack<Success> success_to_show_in_bubble = new Stack<Success>();
    /// <summary>
    /// Holds one spawned UI item per entry of success_active_list, at the same index;
    /// UpdateAllSuccessItem and Up_Palier_Succes look items up by that index.
    /// </summary>
    public List<Success_Prefab> list_prefab_success = new List<Success_Prefab>();
    /// <summary>
    /// Sum of completed tiers over all achievements, reset and rebuilt on each full load from the
    /// save.
    /// </summary>
    public int iNumber_Success_Finished = 0;
    /// <summary>
    /// Gate for every UI refresh and queued increment; it turns true only at the end of
    /// CreateAllSuccessItems.
    /// </summary>
    public bool launch_finished = false;
    public int nb_success_waiting;

    public int nb_success
    {
        get
        {
            return success_active_list.Count;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // Each call appends a record, so the order of these lines fixes each achievement's index;
        // sprites are picked by explicit index from the inspector list, which must hold at least
        // 21 entries.
        CreateOneSuccessData(5, 25, 100, eSuccess.HoursPlayed, successSprites[0]);
        CreateOneSuccessData(10, 30, 99, eSuccess.Level, successSprites[1]);
        CreateOneSuccessData(15, 50, 150, eSuccess.DuelsAIWon, successSprites[2]);
        CreateOneSuccessData(15, 50, 150, eSuccess.DuelsLocalPlayed, successSprites[3]);
        CreateOneSuccessData(10, 50, 150, eSuccess.DuelsFriendPlayed, successSprites[4]);
        CreateOneSuccessData(30, 100, 300, eSuccess.DuelsRankedWon, successSprites[5]);
        CreateOneSuccessData(5, 20, 50, eSuccess.TournamentsParticipated, successSprites[6]);
        CreateOneSuccessData(3, 10, 30, eSuccess.TimesTop20, successSprites[7]);
        CreateOneSuccessData(1, 3, 5, eSuccess.TimesTop1, successSprites[8]);
        CreateOneSuccessData(5, 15, 30, eSuccess.PuzzlesSolved, successSprites[9]);
        CreateOneSuccessData(5, 10, 20, eSuccess.QuestsFinished, successSprites[10]);
        CreateOneSuccessData(5, 10, 20, eSuccess.BeetlesGet, successSprites[11]);
        CreateOneSuccessData(5, 10, 20, eSuccess.QuestsFinishedOptimally, successSprites[12]);
        CreateOneSuccessData(5, 11, 22, eSuccess.NonHiddenVizirsUnlocked, successSprites[15]);
        CreateOneSuccessData(3, 6, 12, eSuccess.HiddenVizirsUnlocked, successSprites[16]);
        CreateOneSuccessData(15, 60, 120, eSuccess.DevisesUnlocked, successSprites[17]);
        CreateOneSuccessData(100, 500, 1000, eSuccess.EmojisLaunched, successSprites[18]);
        CreateOneSuccessData(100, 500, 1000, eSuccess.BeetlesCrushed, successSprites[19]);
        CreateOneSuccessData(100, 500, 2000, eSuccess.AmethystsSpent, successSprites[20]);
    }

    /// <summary>
    /// Does nothing when no prefab is assigned, which leaves launch_finished false and holds every
    /// pending increment.
    /// </summary>
    public void CreateAllSuccessItems()
    {
        if (gPrefab_Success != null)
        {
            list_prefab_success.Clear();
            for (int i = 0; i < success_active_list.Count; i++)
            {
                gSuccess_Hierarchy = Instantiate(gPrefab_Success, MenuManager.UIMainController.Container_Success.transform.position, Quaternion.identity) as Success_Prefab;
                gSuccess_Hierarchy.transform.SetParent(MenuManager.UIMainController.Container_Success.transform);
                gSuccess_Hierarchy.transform.localScale = Vector3.one;
                // The item whose index equals SecretVizirs.EvvivelTrigger gets an extra trigger
                // component on its image, wired to the main UI controller's trigger.
                if (i == SecretVizirs.EvvivelTrigger)
                {
                    EvvivelSubTrigger evvivelSubTrigger = gSuccess_Hierarchy.image_success.gameObject.AddComponent<EvvivelSubTrigger>();
                    evvivelSubTrigger.Trigger = MenuManager.UIMainController.evvivelTrigger;
                }
                if (i == 1)
                {
                    gSuccess_Hierarchy.image_success.gameObject.AddComponent<EasterSatanTrigger>();
                }
                gSuccess_Hierarchy.thisSuccess = success_active_list[i];
                success_active_list[i].bDeployed = true;
                list_prefab_success.Add(gSuccess_Hierarchy);
            }
            // Set before loading from the save so that the UpdateAllSuccessItem call at the end of
            // that load is not skipped.
            launch_finished = true;
            UpdateAllSuccessDataUsingSaveManager();
        }
    }

    /// <summary>
    /// Starts the record at tier 1 with a total of 0, and its current objective is the first
    /// threshold.
    /// </summary>
    void CreateOneSuccessData(int _Palier1, int _Palier2, int _Palier3, eSuccess success, Sprite sprite)
    {
        Success newSuccess = new Success();
        newSuccess.iActual_objective = _Palier1;
        newSuccess.iActual_total = 0;
        newSuccess.value_palier[0] = _Palier1;
        newSuccess.value_palier[1] = _Palier2;
        newSuccess.value_palier[2] = _Palier3;
        newSuccess.successEnum = success;
        newSuccess.sprite = sprite;
        success_active_list.Add(newSuccess);
    }

    /// <summary>
    /// Returns at once; the real work runs in a coroutine, so the total changes on a later frame if
    /// the list is not built yet.
    /// </summary>
    public void IncrementSuccess(eSuccess success, int valueToIncrement = 1)
    {
        StartCoroutine(IncrementSuccessCR(success, valueToIncrement));
    }

    IEnumerator IncrementSuccessCR(eSuccess success, int valueToIncrement)
    {
        while (!launch_finished)
        {
            yield return null;
        }
        // Finds the first record with this enum value.
        Success s = success_active_list.Find(x => x.successEnum == success);
        // Runs before the addition because it compares the old total with the old total plus the
        // increment to spot a threshold being crossed.
        TestIfReachedStep(s, valueToIncrement);
        s.iActual_total += valueToIncrement;
        UpdateAllSuccessItem();
    }

    /// <summary>
    /// Skipped entirely until the UI items exist; updateText is passed through to each item.
    /// </summary>
    public void UpdateAllSuccessItem(bool updateText = true)
    {
        if(!launch_finished)
        {
            return;
        }
        if (success_active_list != null)
        {
            for (int i = 0; i < success_active_list.Count; i++)
            {
                // Assumes list_prefab_success has at least as many entries as success_active_list,
                // since it is read at the same index.
                if (list_prefab_success != null && list_prefab_success[i] != null)
                {
                    list_prefab_success[i].UpdateSuccessItem(updateText);
                }
            }
            if (MenuManager.UIMainController != null)
            {
                MenuManager.UIMainController.tnb_success_finished.text = iNumber_Success_Finished.ToString();
                MenuManager.UIMainController.tnb_success_total.text = "/" + iFirst_Objective_Success;
            }
        }
    }

    //Manage the palier's level_up
    public void Up_Palier_Succes(Success _succes)
    {
        for (int i = 0; i < success_active_list.Count; i++)
        {
            if (_succes.successEnum == success_active_list[i].successEnum)
            {
                // Reads value_palier[inb_Palier], the threshold after the one just reached; e.g.
                // going from tier 1 to 2 sets the objective to the second threshold.
                success_active_list[i].iActual_objective = success_active_list[i].value_palier[success_active_list[i].inb_Palier - 1 + 1];

                // Reward grows with the tier being left: 50 when leaving tier 1, 100 when leaving
                // tier 2.
                success_active_list[i].iXp_to_add += 50 * success_active_list[i].inb_Palier;
                success_active_list[i].inb_Palier = success_active_list[i].inb_Palier + 1;

                // New save //
                SaveManager.StatsSaveInfo.Paliers_Success[i] = success_active_list[i].inb_Palier;
                // The new tier is written to the save slot of the same index just before this,
                // keeping memory and save in step.
                iNumber_Success_Finished += 1;
                list_prefab_success[i].UpdateSuccessItem();
            }
        }
    }

    /// <summary>
    /// Rebuilds objective and reward from an already-loaded tier; tier 1 leaves the defaults from
    /// creation untouched.
    /// </summary>
    public void Update_Palier_By_SaveManager(Success _succes, bool alsoIncrementFinished)
    {
        if (_succes.inb_Palier > 1)
        {
            // Tier 2 uses the second threshold and tier 3 the third; tier 4 is clamped to index 2
            // because no fourth threshold exists.
            _succes.iActual_objective = _succes.value_palier[_succes.inb_Palier < 4 ? _succes.inb_Palier - 1 : 2];
            // Example: tier 3 gives 200, tier 4 gives 0, and tier 3 also adds 2 to the finished
            // count below.
            _succes.iXp_to_add = _succes.inb_Palier == 2 ? 100 : _succes.inb_Palier == 3 ? 200 : 0;
            if (alsoIncrementFinished)
            {
                iNumber_Success_Finished += _succes.inb_Palier - 1;
            }
        }
    }

    /// <summary>
    /// Needs the keys assigned by UpdateAllSuccessDataUsingSaveManager first; First throws when no
    /// record carries the key.
    /// </summary>
    private void UpdateOneSuccessData(int successNumber, int toLoad, bool alsoIncrementFinished = true)
    {
        Success s = success_active_list.Where(p => p.key == "TITLESUCCESS_" + successNumber).First();

        // A saved tier n means thresholds 1 to n-1 were reached, so threshold n-1 (index n-2) must
        // not exceed the loaded count; e.g. thresholds 5, 25, 100, saved tier 3 and a count of 10
        // fail this check.
        if(SaveManager.StatsSaveInfo.Paliers_Success[successNumber] > 1 && s.value_palier[SaveManager.StatsSaveInfo.Paliers_Success[successNumber] - 2] > toLoad)
        {
            Debug.LogError("Problem with success " + s.successEnum + ". Palier actuel : " + SaveManager.StatsSaveInfo.Paliers_Success[successNumber] + ". Valeur actuelle : " + toLoad);
            // The tier is recomputed from the count, so in that example GetHighestPalier(10) sets
            // it to 2.
            SaveManager.StatsSaveInfo.Paliers_Success[successNumber] = s.GetHighestPalier(toLoad);
        }

        s.iActual_total = toLoad;
        s.inb_Palier = SaveManager.StatsSaveInfo.Paliers_Success[successNumber];
        Update_Palier_By_SaveManager(s, alsoIncrementFinished);
    }

    public void UpdateAllSuccessDataUsingSaveManager()
    {
        for (int i = 0; i < success_active_list.Count; i++)
        {
            // Keys follow list position, which is how UpdateOneSuccessData finds each record by
            // number.
            success_active_list[i].key = "TITLESUCCESS_" + i;
            success_active_list[i].desc_key = "DESCRIPTION_SUCCESS_" + i;
        }

        int indice = 0;
        // Cleared because each UpdateOneSuccessData call below adds the completed tiers again.
        iNumber_Success_Finished = 0;  //Reinitiate succes finished number

        indice = 0;
        // Each call takes the next index, so these lines must stay in the same order as the
        // records in Awake; hours use integer division, so 7199 seconds count as 1.
        UpdateOneSuccessData(indice++, SaveManager.StatsSaveInfo.secondsInGame / 3600);
        UpdateOneSuccessData(indice++, SaveManager.PlayerSaveInfo.playerLevel);
        UpdateOneSuccessData(indice++, SaveManager.StatsSaveInfo.mediumAiMatchesWon);
        UpdateOneSuccessData(indice++, SaveManager.StatsSaveInfo.localMatchesFinished);
        UpdateOneSuccessData(indice++, SaveManager.StatsSaveInfo.friendMatchesFinished);
        UpdateOneSuccessData(indice++, SaveManager.StatsSaveInfo.rankedMatchesWon);
        UpdateOneSuccessData(indice++, Number_Tournaments());
        UpdateOneSuccessData(indice++, Number_Top20());
        UpdateOneSuccessData(indice++, Number_Top1());
        UpdateOneSuccessData(indice++, Number_Secrets_Opened());
        UpdateOneSuccessData(indice++, Number_Quest_Finished());
        UpdateOneSuccessData(indice++, Number_Quest_Beetles());
        UpdateOneSuccessData(indice++, Number_Game_Optimised());
        UpdateOneSuccessData(indice++, NumberNONhiddenVizirUnlocked());
        UpdateOneSuccessData(indice++, NumberHiddenVizirUnlocked());
        UpdateOneSuccessData(indice++, Number_Quotes_Unlocked());

        UpdateOneSuccessData(indice++, SaveManager.StatsSaveInfo.Emojis_Launched);
        UpdateOneSuccessData(indice++, SaveManager.StatsSaveInfo.sumCrushedBeetles);
        UpdateOneSuccessData(indice++, SaveManager.StatsSaveInfo.Money_Spent);

        Debug.Log("Succès terminés : " + iNumber_Success_Finished);
        UpdateAllSuccessItem();
    }

    public void UpdateMedalsRelatedSuccess()
    {
        StartCoroutine(UpdateMedalsRelatedSuccessCR());
    }

    /// <summary>
    /// Waits one frame, then reloads only the three medal-based achievements (indices 6 to 8).
    /// </summary>
    IEnumerator UpdateMedalsRelatedSuccessCR()
    {
        yield return null;

        // Passes false so these tiers are not added a second time to iNumber_Success_Finished.
        UpdateOneSuccessData(6, Number_Tournaments(), false);
        UpdateOneSuccessData(7, Number_Top20(), false);
        UpdateOneSuccessData(8, Number_Top1(), false);
    }

    /// <summary>
    /// Shows at most one notification per increment, even if one increment crosses several
    /// thresholds, and none when no main UI controller exists.
    /// </summary>
    private void TestIfReachedStep(Success success, int _nb_inc)
    {
        if (MenuManager.UIMainController != null)
        {
            for (int i = 0; i < 3; i++)
            {
                // Example with thresholds 5, 25, 100: a total of 4 plus 1 crosses 5 and triggers;
                // a total of 5 plus 1 does not.
                if (success.iActual_total < success.value_palier[i] && success.iActual_total + _nb_inc >= success.value_palier[i])
                {
                    MenuManager.UIMainController.successNotification.Show(success);
                    break;
                }
            }
        }
    }

    private int NumberNONhiddenVizirUnlocked()
    {
        int nbr = SaveManager.PlayerSaveInfo.AllNonHiddenAcquiredVizir.Count;
        return (nbr);
    }

    private int NumberHiddenVizirUnlocked()
    {
        int nbr = SaveManager.PlayerSaveInfo.AllHiddenAcquiredVizir.Count;
        return (nbr);
    }

    private int Number_Secrets_Opened()
    {
        int nbr = 0;
        if (SaveManager.PlayerSaveInfo.AllSecretsFinished != null)
        {
            nbr = SaveManager.PlayerSaveInfo.AllSecretsFinished.Count;
        }
        return (nbr);
    }

    private int Number_Quotes_Unlocked()
    {
        int nbr = 0;
        if (SaveManager.PlayerSaveInfo.AllAcquiredQuotes != null)
        {
            nbr = SaveManager.PlayerSaveInfo.AllAcquiredQuotes.Count;
        }
        // One acquired quote is left out of the count, and the result never goes below zero.
        return Mathf.Max(0, nbr - 1);
    }

    private int Number_Quest_Finished()
    {
        // Counts entries with progress above zero in both adventure progress arrays.
        return SaveManager.AdventureSaveInfo.adventureSimpleProgress.Count(x => x > 0) + SaveManager.AdventureSaveInfo.adventureBinaryProgress.Count(x => x > 0);
    }

    private int Number_Quest_Beetles()
    {
        return SaveManager.AdventureSaveInfo.adventureSimpleBeetleMedal.Count(x => x == true) + SaveManager.AdventureSaveInfo.adventureBinaryBeetleMedal.Count(x => x == true);
    }

    public static int Number_Top20()
    {
        if (SaveManager.PlayerSaveInfo.Player_Medals == null)
        {
            return 0;
        }
        // Parses the stored medal data into medal objects and counts those ranked 20 or better;
        // Number_Top1 and Number_Top100 work the same way with other rank limits.
        return Utils.ConvertStringToMedalList(SaveManager.PlayerSaveInfo.Player_Medals).Count(x => x.rankPlayer <= 20);
    }

    public static int Number_Top1()
    {
        if (SaveManager.PlayerSaveInfo.Player_Medals == null)
        {
            return 0;
        }
        return Utils.ConvertStringToMedalList(SaveManager.PlayerSaveInfo.Player_Medals).Count(x => x.rankPlayer == 1);
    }

    public static int Number_Top100()
    {
        if (SaveManager.PlayerSaveInfo.Player_Medals == null)
        {
            return 0;
        }
        return Utils.ConvertStringToMedalList(SaveManager.PlayerSaveInfo.Player_Medals).Count(x => x.rankPlayer <= 100);
    }

    public static int Number_Tournaments()
    {
        int result = 0;
        if (SaveManager.PlayerSaveInfo.Player_Medals != null)
        {
            // Each medal takes Medal.k_nbMedalsElements entries in the stored collection, so the
            // count divides by it; a partial trailing group is dropped by integer division.
            result = SaveManager.PlayerSaveInfo.Player_Medals.Count / Medal.k_nbMedalsElements;
        }
        return result;
    }

    private int Number_Game_Optimised()
    {
        return SaveManager.AdventureSaveInfo.adventureSimpleTurnMedal.Count(x => x == true) + SaveManager.AdventureSaveInfo.adventureBinaryTurnMedal.Count(x => x == true);
    }

    public Success_Manager()
    {
    }
}

[System.Serializable]
public class Success
{
    /// <summary>
    /// True once all three thresholds are passed, since inb_Palier counts from 1 and reaches 4.
    /// </summary>
    public bool bAchieved
    {
        get
        {
            return inb_Palier == 4;
        }
    }
    public int iActual_objective;
    /// <summary>
    /// Stored as a float although it is set and compared from int values.
    /// </summary>
    public float iActual_total;
    public eSuccess successEnum;
    public string key;
    public string desc_key;
    /// <summary>
    /// Tier 1 means no threshold is reached yet.
    /// </summary>
    public int inb_Palier = 1;
    public int iXp_to_add = 50;
    public bool bDeployed;
    public bool bNotified;
    public int[] tab_notif_palier = new int[3];
    /// <summary>
    /// Thresholds in rising order, set by CreateOneSuccessData; index k holds the count needed to
    /// leave tier k+1.
    /// </summary>
    public int[] value_palier = new int[3];
    public Sprite sprite;

    /// <summary>
    /// Returns one plus the number of thresholds reached; with thresholds 5, 25, 100, a total of 30
    /// returns 3 and 100 or more returns 4.
    /// </summary>
    public int GetHighestPalier(int actualTotal)
    {
        if(actualTotal < value_palier[0])
        {
            return 1;
        }
        else if(actualTotal >= value_palier[0] && actualTotal < value_palier[1])
        {
            return 2;
        }
        else if(actualTotal >= value_palier[1] && actualTotal < value_palier[2])
        {
            return 3;
        }
        else
        {
            return 4;
        }
    }
}
