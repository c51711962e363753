/*
 * Builds and drives the grid of daily reward cells from the serialized data list, one cell per
 * entry numbered from 1. Before each build, CheckData decides whether quote and vizir rewards must
 * be swapped for fixed XP rewards: 100 XP for a vizir and 50 for a quote. A quote is swapped when
 * all quotes can be unlocked, and a vizir when none is left to give. UpdateStates sets each cell's
 * state from the panel's counters. PrepareGift passes a cell's reward and the next vizir to
 * LoyaltyGift.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LoyaltyRewardGrid : MonoBehaviour
{
    [System.Serializable]
    public class LoyaltyRewardData
    {
        public eRewardType type;
        public int numberToAward;
    }

    public enum eRewardType
    {
        none
        , XP
        , amethyst_1
        , amethysts_3
        , amethysts_5
        , quote
        , vizir
    }

    public List<LoyaltyRewardData> data;
    Dictionary<eRewardType, LoyaltyRewardData> replacementRewards;
    Dictionary<eRewardType, bool> replacementNeeded;

    public LoyaltyRewardGridCell cellModel;
    List<LoyaltyRewardGridCell> allCells;
    public Vizir[] earlyVizirs;
    public Vizir[] randomVizirsWave1;
    public Vizir[] randomVizirsWave2;
    public Vizir[] lateVizirs;

    void BuildDics()
    {
        // The dictionaries are built once; the replacement flags are then refreshed by CheckData
        // on every Initialize.
        if (replacementNeeded != null && replacementRewards != null)
            return;

        replacementRewards = new Dictionary<eRewardType, LoyaltyRewardData>()
        {
            { eRewardType.vizir, new LoyaltyRewardData() { type = eRewardType.XP, numberToAward = 100 } },
            { eRewardType.quote, new LoyaltyRewardData() { type = eRewardType.XP, numberToAward =  50 } }
        };
        replacementNeeded = new Dictionary<eRewardType, bool>()
        {
            { eRewardType.vizir, false },
            { eRewardType.quote, false }
        };
    }

    public void Initialize()
    {
        // The first call instantiates cells under this transform; later calls reconfigure them by
        // position. The data list must therefore not outgrow the first build.
        bool firstInit = allCells == null;
        BuildDics();
        CheckData();
        
        if (firstInit)
            allCells = new List<LoyaltyRewardGridCell>();
        
        int i = 0;

        foreach (var d in data)
        {
            var dataTmp = GetData(d);

            if (firstInit)
                allCells.Add(Instantiate(cellModel, transform)
                             .SetUp(dataTmp.numberToAward, dataTmp.type, ++i, LoyaltyPanel.programDuration));
            else
                allCells[i].SetUp(dataTmp.numberToAward, dataTmp.type, ++i, LoyaltyPanel.programDuration);
        }
    }

    public void UpdateStates(int rewardPendingUpto, int rewardUnlockedUpTo, bool playSound)
    {
        // An unlocked count above the pending count is clamped: pending 3 and unlocked 5 become 3
        // and 3.
        rewardUnlockedUpTo = Mathf.Min(rewardPendingUpto, rewardUnlockedUpTo);
        Initialize();

        // Example with pending 5 and unlocked 2: cells 1–2 are unlocked, 3–5 pending, 6 available
        // and 7 onward locked. Only unlocked cells receive playSound.
        for (int i = 1; i <= allCells.Count; i++)
            if (i <= rewardUnlockedUpTo)
                allCells[i - 1].SetState(LoyaltyRewardGridCell.eRewardState.unlocked, false, playSound);

            else if (i <= rewardPendingUpto)
                allCells[i - 1].SetState(LoyaltyRewardGridCell.eRewardState.pending, false);

            else if (i == rewardPendingUpto + 1)
                allCells[i - 1].SetState(LoyaltyRewardGridCell.eRewardState.available, false);

            else
                allCells[i - 1].SetState(LoyaltyRewardGridCell.eRewardState.locked, false);
    }

    public void PrepareGift(int i, LoyaltyGift giftPanel, Action callback)
    {
        // i is 1-based. GetNextVizir reshuffles its waves on each call, so the vizir offered here
        // can differ from the one CheckData found.
        giftPanel.AwardLoyaltyGift(allCells[i - 1].Type, allCells[i - 1].NumberToAward, callback, GetNextVizir());
    }

    public void ResetStateOf(int i, LoyaltyRewardGridCell.eRewardState toState)
    {
        // Indexes here are 0-based. Out-of-range ones, such as the -1 produced at the end of the
        // reset, are ignored.
        if (i < 0 || i >= allCells.Count)
            return;

        allCells[i].SetState(toState);
    }

    public void ForceResetAll() { foreach (var c in allCells) c.ForceReset(); }

    /************************************************************/

    LoyaltyRewardData GetData(LoyaltyRewardData d)
    {
        // Only vizir and quote entries can be swapped, and only when their flag is set.
        return replacementRewards.ContainsKey(d.type) && replacementNeeded[d.type] ? replacementRewards[d.type] : d;
    }

    void CheckData()
    {
        replacementNeeded[eRewardType.quote] = ItemSaveWrapper.CanUnlockAllQuotes();
        replacementNeeded[eRewardType.vizir] = GetNextVizir() == null;
    }

    Vizir GetNextVizir()
    {
        var list = new List<Vizir>();

        // Early vizirs keep their order, both waves are shuffled by random sort keys, and late
        // vizirs come last. The first vizir that is available and neither acquired nor unlocked is
        // returned.
        if (earlyVizirs != null) list.AddRange(earlyVizirs);
        if (randomVizirsWave1 != null) list.AddRange(randomVizirsWave1.OrderBy(x => UnityEngine.Random.value));
        if (randomVizirsWave2 != null) list.AddRange(randomVizirsWave2.OrderBy(x => UnityEngine.Random.value));
        if (lateVizirs != null) list.AddRange(lateVizirs);

        foreach (var v in list)
        {
            if (!ItemSaveWrapper.HasAcquiredItem(ItemSaveWrapper.eTypeItem.Vizir, v.index)
             && !ItemSaveWrapper.HasUnlockedItem(ItemSaveWrapper.eTypeItem.Vizir, v.index)
             && v.isAvailable)
                return v;
        }

        return null;
    }
}
