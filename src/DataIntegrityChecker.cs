/*
 * Repairs store lists loaded from the save. Ids found in both the acquired and unlocked lists stay
 * only in acquired. Vizirs marked unavailable are dropped from both lists, and from the equipped
 * slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DataIntegrityChecker
{
    public static void CheckStoreData(ref List<string> acquiredItems, ref List<string> unlockedItems)
    {
        // Acquired {A,B} and unlocked {B,C} leave unlocked as {C}. Intersect yields each shared id
        // once, and Remove drops one copy.
        List<string> idAcquiredAndUnlocked = acquiredItems.Intersect(unlockedItems).ToList();

        // These situation SHOULD NOT happen but if they do we make sure they don't stay
        foreach (var item in idAcquiredAndUnlocked)
        {
            unlockedItems.Remove(item);
            Debug.LogError(item + " was present in both lists. It's now repaired");
        }
    }

    public static void CheckUnavailableVizirs(ref List<string> acquiredItems, ref List<string> unlockedItems)
    {
        var unavailableVizirsOwned = new List<string>();
        var allOwnedVizirs = SaveManager.PlayerSaveInfo.AllAcquiredVizirs;

        allOwnedVizirs.AddRange(SaveManager.PlayerSaveInfo.AllUnlockedVizirs);

        foreach (var vizirId in allOwnedVizirs)
        {
            // Ids have the form "VIZIR_n", so "VIZIR_7" indexes vizirs[7]. Any other form makes
            // int.Parse throw.
            if (!VizirManager.instance.vizirs[int.Parse(vizirId.Replace("VIZIR_", string.Empty))].isAvailable)
                unavailableVizirsOwned.Add(vizirId);
        }

        // Removal is done in a separate loop so that no list changes while it is being enumerated.
        foreach (var unavailableOwnedVizir in unavailableVizirsOwned)
        {
            acquiredItems.Remove(unavailableOwnedVizir);
            unlockedItems.Remove(unavailableOwnedVizir);
            Debug.LogError("Unavailable vizir " + VizirManager.instance.vizirs[int.Parse(unavailableOwnedVizir.Replace("VIZIR_", string.Empty))].trueName + " was present in the player's roster. Removed.");
        }

        // An unavailable equipped skin falls back to index 0, and to 1 for the second slot.
        if (!VizirManager.instance.vizirs[SaveManager.PlayerSaveInfo.equipedSkin].isAvailable)
            SaveManager.PlayerSaveInfo.equipedSkin = 0;

        if (!VizirManager.instance.vizirs[SaveManager.PlayerSaveInfo.equipedSkin_Sec].isAvailable)
            SaveManager.PlayerSaveInfo.equipedSkin_Sec = 1;
    }
}
