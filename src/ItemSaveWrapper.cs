/*
 * Tracks the player's items as string keys made from a type prefix and a number. The keys live in
 * two collections on SaveManager.PlayerSaveInfo: allItemsUnlocked holds items made available, and
 * allItems holds items the player owns. Unlocking adds a key to the first collection. Acquiring
 * removes the key from there and, except for bank rewards, adds it to the second. Every method
 * that changes a collection saves through SaveManager.SaveEverything and then runs
 * SaveManager.CheckData. A level-to-reward table, built once in the static constructor, decides
 * which bank reward a player level unlocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Purchasing;

public static class ItemSaveWrapper
{
    public enum eTypeItem
    {
        None = 0,
        Vizir = 1,
        Emoji = 2,
        Orb = 3,
        Quote = 4,
        Bank = 5
    }

    private static Dictionary<eTypeItem, string> m_dictionaryTypeString;
    private static Dictionary<int, int> m_rewardLevelDictionary;

    static ItemSaveWrapper()
    {
        // None has no entry here, so building a key for None throws KeyNotFoundException from the
        // indexer in GenerateItemString.
        m_dictionaryTypeString = new Dictionary<eTypeItem, string>()
        {
            { eTypeItem.Vizir, "VIZIR_" },
            { eTypeItem.Emoji, "EMOJI_" },
            { eTypeItem.Orb, "ORB_" },
            { eTypeItem.Quote, "DEVISE_" },
            { eTypeItem.Bank, "BANK_" },
        };

        m_rewardLevelDictionary = new Dictionary<int, int>();
        BuildRewardDictionary();
    }

    /// <summary>
    /// Keys are the prefix followed by the number; for example, Orb with 7 gives "ORB_7".
    /// </summary>
    static private string GenerateItemString(eTypeItem type, int number)
    {
        return m_dictionaryTypeString[type] + number;
    }

    /// <summary>
    /// Add an item for a consumable type or else.
    /// </summary>
    /// <param name="type">Type of item</param>
    /// <param name="number">Number of item or idOrb, idEmoji</param>
    static public void AcquireUnlockedItem(eTypeItem type, int number)
    {
        var gear = GenerateItemString(type, number);
        // Bank rewards only leave the unlocked collection and are never added to allItems, so that
        // branch saves on its own; the other types save inside AddItem.
        SaveManager.PlayerSaveInfo.allItemsUnlocked.Remove(gear);

        if (type != eTypeItem.Bank)
            AddItem(type, number);
        else
            SaveManager.SaveEverything();

        SaveManager.CheckData();
    }

    static public void AddItem(eTypeItem type, int number)
    {
        var gear = GenerateItemString(type, number);
        SaveManager.PlayerSaveInfo.allItems.Add(gear);

        SaveManager.SaveEverything();
        SaveManager.CheckData();
    }

    static public void UnlockVizir(int vizirID)
    {
        // Checks both collections so that a vizir the player already owns is not put back into the
        // unlocked set.
        if (!HasUnlockedOrAcquiredItem(eTypeItem.Vizir, vizirID))
            UnlockItem(eTypeItem.Vizir, vizirID);
    }

    static public void UnlockItem(eTypeItem type, int number)
    {
        var gear = GenerateItemString(type, number);
        // No duplicate check is made here; if the collection keeps repeated keys,
        // NbOfBankItemToUnlock counts each of them.
        SaveManager.PlayerSaveInfo.allItemsUnlocked.Add(gear);

        SaveManager.SaveEverything();
        SaveManager.CheckData();
    }

    static public bool HasUnlockedItem(eTypeItem type, int number)
    {
        var gear = GenerateItemString(type, number);
        return SaveManager.PlayerSaveInfo.allItemsUnlocked.Contains(gear);
    }

    static public bool HasUnlockedOrAcquiredItem(eTypeItem type, int number)
    {
        return HasUnlockedItem(type, number) || HasAcquiredItem(type, number);
    }

    static public int HasUnlockedItemType(eTypeItem type)
    {
        // Counts unlocked keys by prefix, for example every "EMOJI_" key for Emoji; the result is
        // a count, not a flag.
        return SaveManager.PlayerSaveInfo.allItemsUnlocked.Count(x => x.StartsWith(m_dictionaryTypeString[type]));
    }

    static public int HasUnlockedItemButType(eTypeItem type)
    {
        // Everything unlocked minus the given type; Mathf.Max keeps the result from dropping below
        // zero.
        return Mathf.Max(0, SaveManager.PlayerSaveInfo.allItemsUnlocked.Count - HasUnlockedItemType(type));
    }

    static public int NbOfBankItemToUnlock(int number)
    {
        var gear = GenerateItemString(eTypeItem.Bank, number);
        return SaveManager.PlayerSaveInfo.allItemsUnlocked.Count(x => x == gear);
    }


    static public bool HasAcquiredItem(eTypeItem type, int number)
    {
        var gear = GenerateItemString(type, number);
        return SaveManager.PlayerSaveInfo.allItems.Contains(gear);
    }

    public static bool CanUnlockAllQuotes()
    {
        // True when owned quotes plus pending quote unlocks reach the length of the store's
        // devises array; for example, 8 owned plus 2 pending against 10 devises gives true.
        return SaveManager.PlayerSaveInfo.AllAcquiredQuotes.Count + SaveManager.PlayerSaveInfo.nb_devises_to_unlock >= MonoSingleton<StoreManager>.instance.devises.Length;
    }

    static void BuildRewardDictionary()
    {
        // Maps player levels to a bank reward id: levels 5 and 10 give 0, 95 gives 1 and 100 gives
        // 2.
        m_rewardLevelDictionary.Add(5, 0);
        m_rewardLevelDictionary.Add(10, 0);
        m_rewardLevelDictionary.Add(95, 1);
        m_rewardLevelDictionary.Add(100, 2);

        // Fills levels 15 to 90: multiples of 10 give 1 and the rest give 0, so level 40 maps to 1
        // and level 45 to 0. These keys never collide with the four above, which Dictionary.Add
        // would reject.
        for (int i = 15; i <= 90; i += 5)
        {
            if(i % 10 == 0)
            {
                m_rewardLevelDictionary.Add(i, 1);
            }
            else if(i % 5 == 0)
            {
                m_rewardLevelDictionary.Add(i, 0);
            }
            else
            {
                Debug.LogError("Not supposed to happen, i = " + i);
            }
        }
    }

    static public int GetRewardBankItem(int level)
    {
        // Levels not in the table, such as 7 or 105, return -1.
        return m_rewardLevelDictionary.ContainsKey(level) ? m_rewardLevelDictionary[level] : -1;
    }

    static public void UpdateBankItems()
    {
        var level = SaveManager.PlayerSaveInfo.playerLevel;
        if (m_rewardLevelDictionary.ContainsKey(level))
        {
            // At level 40 this unlocks "BANK_1"; calling again at the same level repeats the
            // unlock.
            UnlockItem(eTypeItem.Bank, m_rewardLevelDictionary[level]);
        }
        // The bank display is refreshed only when a main UI controller is set; otherwise the
        // refresh is skipped.
        if (MenuManager.UIMainController != null)
            MenuManager.UIMainController.iapBank.UpdateArticlesDisplay();

        SaveManager.CheckData();
    }
}
