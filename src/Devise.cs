using UnityEngine;

/// <summary>
/// Devise class which contains all the needed information about devises.
/// </summary>
[System.Serializable]
public class Devise : Article
{
    //-------------------
    //-------------------
    //  Methods
    //-------------------
    //-------------------
    [HideInInspector]
    public bool Equipped
    {
        // Only one quote can be equipped, so this is true for the single number stored in the
        // save.
        get { return SaveManager.PlayerSaveInfo.iQuoteEquiped == Number; }
    }
}
