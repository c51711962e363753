/*
 * Keeps one quest's room texts in static dictionaries while they are edited. LoadRooms reads
 * numbered text assets from Resources. AddRoomAt and DeleteRoomAt shift the 0-based indices in
 * RoomOrder, and BuildRoomsInOrder rebuilds the ordered list from those indices after each change.
 * A base room may carry _a/_b variation texts or _s1/_s2 branch texts under suffixed keys, but
 * only base names have an order. SaveAllToFiles renumbers rooms from 1 in that order, adds or
 * strips fadein, fadeout and questName lines, and rewrites the .bytes files. Instance must be set
 * by Awake before loading or saving, since both read its paths.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using System;

public class CurrentEditedQuest : MonoBehaviour
{
    public static CurrentEditedQuest Instance { get; private set; }

    private static string modeTag;
    private static int questNumber;

    /// <summary>
    /// Static counter, so names made by AddRoomAt stay distinct for the whole session, even across
    /// LoadRooms calls.
    /// </summary>
    private static int newLevelID = 0;

    public string pathToFiles = "UnlocalizedLevels/";
    public string pathToInput = "Assets/Resources/UnlocalizedLevels/";

    public static Dictionary<string, string> AllRooms { get; private set; }
    public static Dictionary<string, int> RoomOrder { get; private set; }
    public static List<string> AllRoomsInOrder { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    public static void LoadRooms(string modeTag, int questNumber)
    {
        AllRooms = new Dictionary<string, string>();
        RoomOrder = new Dictionary<string, int>();

        CurrentEditedQuest.modeTag = modeTag;
        CurrentEditedQuest.questNumber = questNumber;

        // Reads rooms _1, _2 and so on until the first missing number. For example, mode "B" with
        // quest 3 starts at "UnlocalizedLevels/lvlB3_1", while quest 11 starts at
        // "UnlocalizedLevels/secret_1". Keys keep the path prefix.
        for (int i = 1; i < 1000; i++)
        {
            string name = Instance.pathToFiles + (questNumber == 11 ? "secret" : ("lvl" + modeTag + questNumber)) + "_" + i;
            TextAsset file = Resources.Load<TextAsset>(name);

            if (file == null)
            {
                break;
            }

            AllRooms.Add(name, file.text);

            // Whenever _a is found, _b is loaded alongside it, and likewise _s2 alongside _s1.
            // Only the base name gets an index, i - 1.
            TextAsset fileA = Resources.Load<TextAsset>(name + "_a");
            
            if (fileA != null)
            {
                AllRooms.Add(name + "_a", fileA.text);
                AllRooms.Add(name + "_b", Resources.Load<TextAsset>(name + "_b").text);
            }

            TextAsset fileB = Resources.Load<TextAsset>(name + "_s1");

            if (fileB != null)
            {
                AllRooms.Add(name + "_s1", fileB.text);
                AllRooms.Add(name + "_s2", Resources.Load<TextAsset>(name + "_s2").text);
            }

            RoomOrder.Add(name, i - 1);
        }

        BuildRoomsInOrder();
    }

    public static string AddRoomAt(string roomFrom, string newRoomContent, bool after)
    {
        // Suffixed names are reduced to their base room, because only base names have an entry in
        // RoomOrder.
        if(roomFrom.EndsWith("_a") || roomFrom.EndsWith("_b"))
        {
            roomFrom = roomFrom.Substring(0, roomFrom.Length - 2);
        }
        if(roomFrom.EndsWith("_s1") || roomFrom.EndsWith("_s2"))
        {
            roomFrom = roomFrom.Substring(0, roomFrom.Length - 3);
        }

        string newRoomName = "newLevel" + newLevelID++;
        AllRooms.Add(newRoomName, newRoomContent);
        int newIndex = RoomOrder[roomFrom];

        if (after)
        {
            newIndex++;
        }

        // Moves every room at or after the insertion point up one place. With A=0, B=1, C=2,
        // inserting after B gives newIndex 2, so C becomes 3 and the new room takes 2. The keys
        // are copied first because changing values while enumerating the dictionary's own key
        // collection can throw.
        List<string> keys = new List<string>(RoomOrder.Keys);
        foreach (string key in keys)
        {
            if (RoomOrder[key] >= newIndex)
            {
                RoomOrder[key] = RoomOrder[key] + 1;
            }
        }

        RoomOrder.Add(newRoomName, newIndex);

        BuildRoomsInOrder();
        return newRoomName;
    }

    public static void DeleteRoomAt(string roomFrom)
    {
        if (roomFrom.EndsWith("_a") || roomFrom.EndsWith("_b"))
        {
            roomFrom = roomFrom.Substring(0, roomFrom.Length - 2);
        }
        if (roomFrom.EndsWith("_s1") || roomFrom.EndsWith("_s2"))
        {
            roomFrom = roomFrom.Substring(0, roomFrom.Length - 3);
        }

        // Rooms after the removed one move down one place, so indices stay 0..Count-1 with no gap.
        int oldIndex = RoomOrder[roomFrom];

        List<string> keys = new List<string>(RoomOrder.Keys);
        foreach (string key in keys)
        {
            if (RoomOrder[key] > oldIndex)
            {
                RoomOrder[key] = RoomOrder[key] - 1;
            }
        }

        AllRooms.Remove(roomFrom);
        RoomOrder.Remove(roomFrom);

        BuildRoomsInOrder();
    }

    public static void MakeBranchAt(string level)
    {
        // A room that has _a/_b variations gets no branches. Otherwise any missing _s1 or _s2
        // starts as a copy of the base text.
        if (!LevelHasVariations(level))
        {
            string[] extensions = new string[] { "_s1", "_s2" };
            for (int j = 0; j < extensions.Length; j++)
            {
                if (!AllRooms.ContainsKey(level + extensions[j]))
                {
                    AllRooms.Add(level + extensions[j], AllRooms[level]);
                }
            }
        }
    }

    private static void BuildRoomsInOrder()
    {
        AllRoomsInOrder = new List<string>();

        for (int i = 0; i < RoomOrder.Count; i++)
        {
            // DialogUtils.FindKeyByValue supplies the key stored with index i. A null result ends
            // the list at that point, so a gap in RoomOrder cuts it short.
            string level = DialogUtils.FindKeyByValue(RoomOrder, null, i);
            if (level == null) { return; }

            AllRoomsInOrder.Add(level);
        }
    }

    public static bool LevelHasVariations(string s)
    {
        return AllRooms.ContainsKey(s + "_a") && AllRooms.ContainsKey(s + "_b");
    }
    public static bool LevelIsBranching(string s)
    {
        return AllRooms.ContainsKey(s + "_s1") && AllRooms.ContainsKey(s + "_s2");
    }

    public static void CreateVariationsIfNeeded(string level)
    {
        if (LevelIsBranching(level)) { return; }

        // Works on the next room: the last one or two digits of the name are read and incremented,
        // so "..._7" becomes "..._8", "..._9" becomes "..._10" and "..._12" becomes "..._13". The
        // early return above checks the given room, not this next one.
        int numOfDigits = int.Parse(level[level.Length - 1].ToString());
        if (Char.IsDigit(level[level.Length - 2]))
        {
            numOfDigits += int.Parse(level[level.Length - 2].ToString()) * 10;
        }
        level = level.Substring(0, level.Length - (numOfDigits >= 10 ? 2 : 1)) + (numOfDigits + 1);

        string[] extensions = new string[] { "_a", "_b" };
        for (int i = 0; i < extensions.Length; i++)
        {
            if (!AllRooms.ContainsKey(level + extensions[i]))
            {
                string tentativeContent;
                // The text comes from the next room if it exists, otherwise from the first entry
                // in AllRooms. What LevelParser.ExtractRoomInfos returns, plus "variation",
                // becomes each missing _a and _b.
                string content = AllRooms.TryGetValue(level, out tentativeContent) ? tentativeContent : AllRooms.First().Value;

                string newContent = LevelParser.ExtractRoomInfos(level, content) + "variation";
                AllRooms.Add(level + extensions[i], newContent);
            }
        }
    }

    public static bool IsCorridor(string s)
    {
        return SearchFor(s, "corridor");
    }

    public static bool IsDuelRoom(string s)
    {
        return SearchFor(s, "duelRoom");
    }
    
    public static bool HasBeetle(string s)
    {
        return SearchFor(s, "beetle");
    }

    public static bool HasTurnLimit(string s)
    {
        return SearchFor(s, "limitTurn");
    }

    public static bool HasAI(string s)
    {
        return SearchFor(s, "typeAI") || SearchFor(s, "spawnPlayer2");
    }

    static bool SearchFor(string level, string s)
    {
        // A string with no newline is treated as a room key, and its stored text is searched (an
        // unknown key gives false). Otherwise the string itself is the text. Lines match by
        // prefix.
        string[] paramLines = level.Split('\n');

        if (paramLines.Length == 1)
        {
            if (!AllRooms.ContainsKey(level))
            {
                return false;
            }

            string[] lines = AllRooms[level].Split('\n');
            foreach (string l in lines)
            {
                if (l.StartsWith(s))
                {
                    return true;
                }
            }
        }
        else
        {
            foreach(string l in paramLines)
            {
                if (l.StartsWith(s))
                {
                    return true;
                }
            }
        }

        return false;
    }

    static string RemoveCommands(string str)
    {
        string result = string.Empty;

        string[] strSplit = str.Split('\n');
        for (int i = 0; i < strSplit.Length; i++)
        {
            // Every kept line gets a trailing newline, including the final fragment after the last
            // split.
            if (!strSplit[i].StartsWith("fadein") && !strSplit[i].StartsWith("fadeout") && !strSplit[i].StartsWith("questName"))
            {
                result += strSplit[i] + "\n";
            }
        }

        return result;
    }

    static string PadContent(int i, string content)
    {
        // The added newline makes SearchFor treat content as text rather than as a room key, even
        // for a one-line room.
        content += "\n";

        if (i == 0)
        {
            if (!SearchFor(content, "fadein"))
            {
                content += "fadein\n";
            }

            if (!SearchFor(content, "questName"))
            {
                if(questNumber != 11)
                {
                    // For example, quest 3 in mode "B" gets
                    // "questName|MAINADVENTURE_LEVELNAME_3_BINARY"; any other mode tag gives
                    // _SIMPLE.
                    content += "questName|MAINADVENTURE_LEVELNAME_" + questNumber + (modeTag == "B" ? "_BINARY" : "_SIMPLE") + "\n";
                }
                else
                {
                    // i is 0 in this branch, so the secret quest always gets SECRETS_TITLE_1.
                    content += "questName|SECRETS_TITLE_" + (i + 1) + "\n";
                }
            }
        }
        if (i == AllRoomsInOrder.Count - 1 && !SearchFor(content, "fadeout"))
        {
            content += "fadeout\n";
        }

        return content;
    }

    public static void SaveAllToFiles()
    {
        Dictionary<string, string> data = new Dictionary<string, string>();

        // Output names drop the resource path prefix and are numbered by position, so inserted
        // "newLevel" rooms take the number of their place.
        string nameTag = (questNumber == 11 ? "secret_" : "lvl" + modeTag + questNumber + "_");

        for (int i = 0; i < AllRoomsInOrder.Count; i++)
        {
            string finalName = nameTag + (i + 1);

            if (AllRooms.ContainsKey(AllRoomsInOrder[i] + "_a"))
            {
                // Variation and branch texts are padded and then stripped, so they end up with no
                // fadein, fadeout or questName lines, unlike the base text.
                data.Add(finalName + "_a", RemoveCommands(PadContent(i, AllRooms[AllRoomsInOrder[i] + "_a"])));
            }
            if (AllRooms.ContainsKey(AllRoomsInOrder[i] + "_b"))
            {
                data.Add(finalName + "_b", RemoveCommands(PadContent(i, AllRooms[AllRoomsInOrder[i] + "_b"])));
            }
            if (AllRooms.ContainsKey(AllRoomsInOrder[i] + "_s1"))
            {
                data.Add(finalName + "_s1", RemoveCommands(PadContent(i, AllRooms[AllRoomsInOrder[i] + "_s1"])));
            }
            if (AllRooms.ContainsKey(AllRoomsInOrder[i] + "_s2"))
            {
                data.Add(finalName + "_s2", RemoveCommands(PadContent(i, AllRooms[AllRoomsInOrder[i] + "_s2"])));
            }

            string contentCommon = RemoveCommands(AllRooms[AllRoomsInOrder[i]]);
            // Pads the stripped text, so only the first and last rooms get the commands.
            contentCommon = PadContent(i, contentCommon);
            data.Add(finalName, contentCommon);
        }

        // Old files are deleted from _1 upward until the first missing one. A quest that now has
        // fewer rooms then leaves no stale higher-numbered file for LoadRooms to read.
        for (int i = 0; i < 1000; i++)
        {
            string path = Instance.pathToInput + nameTag + (i + 1);

            if (File.Exists(path + ".bytes"))
            {
                File.Delete(path + ".bytes");
                if (File.Exists(path + "_a.bytes"))
                {
                    File.Delete(path + "_a.bytes");
                }
                if (File.Exists(path + "_b.bytes"))
                {
                    File.Delete(path + "_b.bytes");
                }
                if (File.Exists(path + "_s1.bytes"))
                {
                    File.Delete(path + "_s1.bytes");
                }
                if (File.Exists(path + "_s2.bytes"))
                {
                    File.Delete(path + "_s2.bytes");
                }
            }
            else
            {
                break;
            }
        }

        foreach (KeyValuePair<string, string> entry in data)
        {
            string path = Instance.pathToInput + entry.Key + ".bytes";
            // Deleting first matters because FileMode.OpenOrCreate does not truncate, so a shorter
            // text would keep the old file's trailing bytes.
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            FileStream fileStream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            StreamWriter sw = new StreamWriter(fileStream);
            
            foreach (string line in entry.Value.Split(new char[] { '\n' }))
            {
                // Empty lines are skipped. Each line is trimmed and stripped of carriage returns
                // before WriteLine adds the writer's own line ending.
                if (string.IsNullOrEmpty(line) || line.Trim() == "\n" || line.Trim() == "\r")
                {
                    continue;
                }
                sw.WriteLine(line.Trim().Replace("\n", string.Empty).Replace("\r", string.Empty));
            }

            sw.Close();
            fileStream.Close();
        }
    }

    public static string GetRoomNextTo(bool previous, string roomName)
    {
        // Any suffix is removed to find the base index. The method returns null at either end of
        // the order, otherwise the neighbouring base name.
        int currentRoomIndex = RoomOrder[roomName.Replace("_a", string.Empty).Replace("_b", string.Empty).Replace("_s1", string.Empty).Replace("_s2", string.Empty)];
        if ((previous && currentRoomIndex == 0) || (!previous && currentRoomIndex == (RoomOrder.Count - 1)))
        {
            return null;
        }

        currentRoomIndex += previous ? -1 : 1;
        return AllRoomsInOrder[currentRoomIndex];
    }
}
