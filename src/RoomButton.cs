using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One room of the quest view: opens that room in the editor.
/// </summary>
public class RoomButton : MonoBehaviour
{
    public string levelName;
    public QuestViewBuilder questView;
    public Text buttonText;
    public GameObject corridorMark;

    public void SetAsCorridor(bool b)
    {
        corridorMark.SetActive(b);
    }

    public void OnClick()
    {
        questView.OpenRoom(levelName);
    }
}
