/*
 * Serialized asset that stores one recording text and its clue bounds per level file ID. AddEntry
 * overwrites the entry that has the same ID or appends a new one. Every lookup goes through Find,
 * which returns the first entry whose fileID matches, or null. FindEntry turns a stored entry into
 * a parsed ClueSystemRecording that carries the saved bounds.
 */
using System.Collections.Generic;
using UnityEngine;

public class ClueRecordings : ScriptableObject
{
    [System.Serializable]
    class ClueIDedRecording
    {
        public string fileID;
        public string content;
        public int[] clueBounds;
        public ClueIDedRecording() { }
        public ClueIDedRecording(string fileName, string recording, int[] clues)
        {
           fileID = fileName;
           content = recording;
            clueBounds = clues;
        }
    }

    /// <summary>
    /// Serialized with the asset. AddEntry never adds a second entry for an ID already present.
    /// </summary>
    [SerializeField]
    List<ClueIDedRecording> recordings = new List<ClueIDedRecording>();

    //Enregistre l'enregistrement dans la base, et stocke les bornes générées avec.
    public void AddEntry(string fileName, string recording, int[] clues)
    {
        ClueIDedRecording existing;
        if ((existing = Find(fileName)) != null)
        {
            existing.content = recording;
            existing.clueBounds = clues;            
        }
        else recordings.Add(new ClueIDedRecording(fileName, recording, clues));
    }

    public bool EntryExists(string levelFile)
    {
        return Find(levelFile) != null;
    }
    
    //Utilisé pour directement remplacer l'enregistrement de base par une version "remplie"
    public ClueSystemRecording FindEntry(string levelFile)
    {
        ClueIDedRecording cir = Find(levelFile);
        if(cir == null)
        {
            return null;
        }
        // The entry's bounds are set after parsing, overriding any bounds Parse put on the result.
        ClueSystemRecording csr =ClueSystemRecording.Parse(cir.content);
        csr.clueBounds = cir.clueBounds;
        return csr;
    }

    /// <summary>
    /// Throws when no entry has this ID; EntryExists tells beforehand.
    /// </summary>
    public string Get(string levelFile)
    {
        return Find(levelFile).content;
    }

    ClueIDedRecording Find(string fileName)
    {
        return recordings.Find(r => r.fileID == fileName);
    }
}
