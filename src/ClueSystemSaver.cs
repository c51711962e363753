/*
 * Keeps two pieces of clue data for each level id: the number of clues obtained, and whether the
 * next clue can be unlocked. Load takes both lists from SaveManager.MoreData once. Each setter
 * updates the first entry with a matching id, or appends a new one, then writes both lists back
 * and saves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ClueSystemSaver
{
    [Serializable]
    public class IDedSavedClue
    {
        public string id;
        public int data;
    }

    [System.Serializable]
    public class IDedUnlockableClue
    {
        public string id;
        public bool clueUnlockable;
    }

    static List<IDedSavedClue> savedClues;
    static List<IDedUnlockableClue> unlockableClues;

    public static void Load()
    {
        // The lists are fetched only on first use; later calls work on the same cached lists.
        if (savedClues == null)
        {
            savedClues = SaveManager.MoreData.Clues;
            unlockableClues = SaveManager.MoreData.UnlockableClues;
        }
    }

    static void Save()
    {
        SaveManager.MoreData.Clues = savedClues;
        SaveManager.MoreData.UnlockableClues = unlockableClues;
        SaveManager.SaveAdventureInfo();
    }

    public static int GetDataFor(string id)
    {
        Load();
        IDedSavedClue d = savedClues.Find((c) => c.id == id);
        // A missing id counts as 0 clues, and stored values above 3 are read back as 3.
        return Mathf.Min(3, d == null ? 0 : d.data);
    }

    public static bool GetUnlockableDataFor(string id)
    {
        Load();
        IDedUnlockableClue d = unlockableClues.Find((u) => u.id == id);
        // A level with no entry is treated as not unlockable.
        return d == null ? false : d.clueUnlockable;
    }

    public static void SetDataFor(string id, int data)
    {
        Load();
        IDedSavedClue d = savedClues.Find((c) => c.id == id);
        if (d != null)
        {
            d.data = data;
        }
        else
        {
            savedClues.Add(new IDedSavedClue() { id = id, data = data });
        }
        Save();
    }

    public static void SetUnlockableDataFor(string id, bool data)
    {
        Load();
        IDedUnlockableClue d = unlockableClues.Find((u) => u.id == id);
        if (d != null)
        {
            d.clueUnlockable = data;
        }
        else
        {
            unlockableClues.Add(new IDedUnlockableClue() { id = id, clueUnlockable = data });
        }
        Save();
    }
}
