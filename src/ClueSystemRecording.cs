/*
 * Holds an ordered list of move, attack and character-switch events, each with grid coordinates
 * and a main-character flag, together with six clue bounds. ToString and Parse convert the events
 * to and from text. Events are joined by ';' and each is written as "type,x,y,flag", with the type
 * stored as 0, 1 or 2.
 */
using System.Collections.Generic;

public class ClueSystemRecording
{
    public enum eClueEventType { move, attack, charSwitch };

    /// <summary>
    /// These fixed codes are the ones used in the text form, and the two maps must stay inverse to
    /// each other.
    /// </summary>
    private static Dictionary<int, eClueEventType> intToType = new Dictionary<int, eClueEventType>() { { 0, eClueEventType.move }, { 1, eClueEventType.attack }, { 2, eClueEventType.charSwitch } };
    private static Dictionary<eClueEventType, int> typeToInt = new Dictionary<eClueEventType, int>() { { eClueEventType.move, 0 }, { eClueEventType.attack, 1 }, { eClueEventType.charSwitch, 2 } };

    public struct ClueCoords
    {
        public int x;
        public int y;
        public override string ToString()
        {
            return x + " ; " + y;
        }
    };

    public class ClueSystemEvent
    {
        public eClueEventType eventType;
        public ClueCoords coords;
        public bool mainCharacter;

        public ClueSystemEvent(eClueEventType type, ClueCoords coords, bool mainChar)
        {
            eventType = type;
            this.coords = coords;
            mainCharacter = mainChar;
        }

        public override string ToString()
        {
            return typeToInt[eventType] + "," + coords.x + "," + coords.y + "," + mainCharacter.ToInt();
        }
    }

    private List<ClueSystemEvent> events;

    /// <summary>
    /// Three (low, high) pairs of event indices, one pair for each clue range slider. The recording
    /// never fills this itself; GetSkeletonClues gives a default to assign.
    /// </summary>
    public int[] clueBounds;

    public ClueSystemRecording()
    {
        events = new List<ClueSystemEvent>();
    }   

    public int EventsCount { get { return events.Count; } }

    public void PopulateEvent()
    {
        // Spawn height becomes x and length becomes y. In binary mode a second, non-main character
        // starts at spawnPlayers[2].
        AddEvent(eClueEventType.move, LevelManager.LevelInfos.spawnPlayers[0].height, LevelManager.LevelInfos.spawnPlayers[0].length, true);
        if (GameManager.BinaryMode)
        {
            AddEvent(eClueEventType.move, LevelManager.LevelInfos.spawnPlayers[2].height, LevelManager.LevelInfos.spawnPlayers[2].length, false);
        }
    }

    public void AddEvent(eClueEventType eventType, string x, string y, string mainChar)
    {
        // The flag is true only for the exact string "1"; int.Parse throws on text that is not a
        // number.
        AddEvent(eventType, int.Parse(x), int.Parse(y), mainChar == "1");
    }

    public void AddEvent(eClueEventType eventType, int x, int y, bool mainChar)
    {
        events.Add(new ClueSystemEvent(eventType, new ClueCoords() { x = x, y = y }, mainChar));
    }

    public ClueSystemEvent GetEvent(int i)
    {
        if (i >= events.Count)
        {
            return null;
        }
        return events[i];
    }

    public int[] GetSkeletonClues()
    {
        // Each pair spans every event, so 10 events give {0, 9, 0, 9, 0, 9}.
        return new int[] { 0, events.Count - 1, 0, events.Count - 1, 0, events.Count - 1 };
    }

    public override string ToString()
    {        
        string content = string.Empty;
        foreach(ClueSystemEvent e in events)
        {
            content += e.ToString() + ";";
        }
        // Removes the trailing ';' that the loop adds after the last event.
        return content.Substring(0, content.Length - 1);
    }

    public static ClueSystemRecording Parse(string content)
    {
        ClueSystemRecording recording = new ClueSystemRecording();
        string[] lignes = content.Split(';');
        for(int i = 0; i< lignes.Length; i++)
        {
            string[] values = lignes[i].Split(',');
            // An unknown type code throws KeyNotFoundException, and a line with fewer than four
            // fields throws IndexOutOfRangeException.
            recording.AddEvent(intToType[int.Parse(values[0])], values[1], values[2], values[3]);

        }
        return recording;
    }
}
