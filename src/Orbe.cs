using UnityEngine;
/// <summary>
/// Orbe class which contains all the needed information about Orbes.
/// </summary>
[System.Serializable]
public class Orbe : Article
{
    //-------------------
    //-------------------
    //  MEMBERS
    //-------------------
    //-------------------
    [HideInInspector]
	public string title;
    [HideInInspector]
	public int levelToUnlock;
    [HideInInspector]
	public bool notified;

    [HideInInspector]
	public bool Equipped
	{
		// Only one orb is equipped at a time; equality with the saved orb number decides it.
		get { return SaveManager.PlayerSaveInfo.iOrbEquiped == Number; }
	}
}
