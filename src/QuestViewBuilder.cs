using UnityEngine;

/// <summary>
/// Lists the rooms of a quest, one TriButton per room with its _a/_b variations or _s1/_s2 branches,
/// and opens a room in the editor.
/// </summary>
public class QuestViewBuilder : MonoBehaviour
{
    public TriButton triButtonModel;
    public Transform buttonsParent;
    public PalaceGenerator generator;
    public DialogEditorPanel dialogEditor;

    /// <summary>
    /// modeTag is "" for the simple quests and "B" for the binary ones; quest 11 is the secrets.
    /// </summary>
    public void ShowQuest(string modeTag, int questNumber)
    {
        CurrentEditedQuest.LoadRooms(modeTag, questNumber);

        foreach (Transform child in buttonsParent)
        {
            Destroy(child.gameObject);
        }

        for (int i = 0; i < CurrentEditedQuest.AllRoomsInOrder.Count; i++)
        {
            string room = CurrentEditedQuest.AllRoomsInOrder[i];
            string[] others = CurrentEditedQuest.LevelHasVariations(room) ? new[] { "_a", "_b" } : CurrentEditedQuest.LevelIsBranching(room) ? new[] { "_s1", "_s2" } : null;

            TriButton triButton = Instantiate(triButtonModel, buttonsParent);
            triButton.SetUp((i + 1).ToString(), room, others == null ? null : room + others[0], others == null ? null : room + others[1], this);
            triButton.SetAsCorridor(CurrentEditedQuest.IsCorridor(room));
            triButton.button2.gameObject.SetActive(others != null);
            triButton.button3.gameObject.SetActive(others != null);
        }
    }

    /// <summary>
    /// The room left keeps its edits (its dialog areas are written before they are cleared).
    /// </summary>
    public void OpenRoom(string levelName)
    {
        generator.UpdateRoom();
        dialogEditor.ClearAll();
        generator.Generate(levelName);
    }
}
