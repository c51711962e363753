using UnityEngine;
/// <summary>
/// Emoji class which contains all the needed information about Emojies.
/// </summary>
[System.Serializable]
public class Emoji : Article
{
    /// <summary>
    /// Sprite set in the inspector; the other fields are hidden and filled from code.
    /// </summary>
    public Sprite Image_Emoji;

    [HideInInspector]
    public bool bNotified;
    [HideInInspector]
    public string sTitle;
    [HideInInspector]
    public int level_to_unlock;
}
