using UnityEngine;

/// <summary>
/// One secret room, as set in Secrets_Manager.secret_list.
/// </summary>
[System.Serializable]
public class Info_Secret
{
    public int num_secret;
    public int lvl_to_unlock;
    public bool bUnlocked;
    public Sprite icone_secret;
    public float sizeOffset;
    public bool binary;
}
