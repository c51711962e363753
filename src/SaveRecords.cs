/*
 * Keeps the best (lowest) record per quest and room for two modes, simple and binary, in static
 * 10x10 tables saved to a text file under persistentDataPath. Awake builds the path and deletes
 * the file if the stored version is older than currentVersion. Start fills both tables with -1
 * placeholders and then reads the file. UpdateRecord lets any code submit a result, and Write runs
 * on quit and on pause. UpdateRecord needs some instance's Start to have allocated the tables.
 */
using System.IO;
using UnityEngine;

public class SaveRecords : MonoBehaviour
{
	public string filename;

    private string path;

    /// <summary>
    /// Shared by all instances; a second instance's Start replaces them with fresh tables.
    /// </summary>
    private static RecordData[,] recordsSimple, recordsBinary;

    private struct RecordData
    {
        public int record;
        public string fileName;

        public RecordData(int record, string fileName)
        {
            this.record = record;
            this.fileName = fileName;
        }
    }

    /// <summary>
    /// Table bounds; quests and rooms are 0-based in memory and 1-based in the file.
    /// </summary>
    const int questNumber = 10, roomNumbers = 10;

    //Increment this to reset records when changing states
    const float currentVersion = 1.01f;

    void Awake()
    {
        path = Application.persistentDataPath + "/" + filename + ".txt";

        float version;
        if (PlayerPrefs.HasKey("recordsVersion"))
        {
            version = PlayerPrefs.GetFloat("recordsVersion");
        }
        else
        {
            // With no stored version, 0 is used, so any existing file is deleted.
            version = 0;
        }

        if (version < currentVersion && File.Exists(path))
        {
            File.Delete(path);
        }
        // Saved on every launch, so the file is reset only once per raise of currentVersion.
        PlayerPrefs.SetFloat("recordsVersion", currentVersion);
    }

    void Start()
    {
        recordsSimple = new RecordData[questNumber, roomNumbers];
        recordsBinary = new RecordData[questNumber, roomNumbers];
        for (int i = 0; i < questNumber; i++)
        {
            for (int j = 0; j < roomNumbers; j++)
            {
                recordsSimple[i, j] = new RecordData(-1, "unknown");
                recordsBinary[i, j] = new RecordData(-1, "unknown");
            }
        }

        if (!File.Exists(path))
        {
            // Creates an empty file and closes its handle at once so later reads and writes can
            // open it.
            File.CreateText(path).Dispose();
        }
        else
        {
            Read();
        }
    }

    void OnApplicationQuit()
    {
        Write();
    }

    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            // Pausing, such as sending the app to the background, saves as well as quitting does.
            OnApplicationQuit();
        }
    }

    public static void UpdateRecord(bool simple, int quest, int room, int record, string levelName)
    {
        // Only quest is bounds-checked; room, and quest below 0, must already lie in 0..9.
        if (quest > 9)
        {
            return;
        }

        RecordData[,] mode = simple ? SaveRecords.recordsSimple : SaveRecords.recordsBinary;

        // -1 marks an empty slot. A lower record replaces the stored one, and an equal record
        // keeps the earlier file name. For example, stored 12 and new 9 saves 9, while new 12
        // changes nothing.
        if (mode[quest, room].record == -1 || mode[quest, room].record > record)
        {
            mode[quest, room].record = record;
            mode[quest, room].fileName = levelName;
        }
    }

    private void Write()
    {
        string fileContents = string.Empty;

        //Simple records
        fileContents += "----SIMPLE-----";
        for (int i = 0; i < questNumber; i++)
        {
            for (int j = 0; j < roomNumbers; j++)
            {
                // Empty slots are left out; quest index 2, room index 1, record 14 is written as
                // "S;3;2;14;name".
                if (recordsSimple[i, j].record != -1)
                {
                    fileContents += "\nS;" + (i + 1) + ";" + (j + 1) + ";" + recordsSimple[i, j].record + ";" + recordsSimple[i, j].fileName;
                }
            }
        }

        //Binary records
        fileContents += "\n\n----BINARY-----";
        for (int i = 0; i < questNumber; i++)
        {
            for (int j = 0; j < roomNumbers; j++)
            {
                if (recordsBinary[i, j].record != -1)
                {
                    fileContents += "\nB;" + (i + 1) + ";" + (j + 1) + ";" + recordsBinary[i, j].record + ";" + recordsBinary[i, j].fileName;
                }
            }
        }

        // A failed write only logs a warning; the tables in memory are unchanged.
        try
        {
            File.WriteAllText(path, fileContents);
        }
        catch
        {
            Debug.LogWarning("Can not write data");
        }
    }

    private void Read()
    {
        string fileContents = File.ReadAllText(path);

        string[] lines = fileContents.Split('\n');

        foreach (string l in lines)
        {
            // Header and blank lines have no ';' and are skipped.
            if (!l.Contains(";"))
            {
                continue;
            }

            string[] registers = l.Split(';');

            // Any prefix other than "S" is treated as binary, and only the first five fields are
            // read.
            bool isSimple = registers[0] == "S";
            int quest = int.Parse(registers[1]) - 1; //remove offset
            int room = int.Parse(registers[2]) - 1; //remove offset
            int record = int.Parse(registers[3]);
            string fileName = registers[4];

            if (isSimple)
            {
                recordsSimple[quest, room].record = record;
                recordsSimple[quest, room].fileName = fileName;
            }
            else
            {
                recordsBinary[quest, room].record = record;
                recordsBinary[quest, room].fileName = fileName;
            }
        }
    }
}
