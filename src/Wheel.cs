using UnityEngine;

/// <summary>
/// The adventure wheel after the quest buttons: one part per quest, shown once the quest's
/// fragment is collected.
/// </summary>
public class Wheel : MonoBehaviour
{
    public bool isBinary;
    public GameObject[] parts;

    public void ShowWheelPartUnlock()
    {
        bool[] fragments = SaveManager.AdventureSaveInfo.GetFragmentCollected(isBinary);
        for (int i = 0; i < parts.Length && i < fragments.Length; i++)
            parts[i].SetActive(fragments[i]);
    }
}
