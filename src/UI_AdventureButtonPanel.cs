/*
 * Shows or hides every GameObject in its content array with one call.
 */
using UnityEngine;

public class UI_AdventureButtonPanel : MonoBehaviour
{
    public GameObject[] content;

    public void SetContentVisible(bool visible)
    {
        for (int i = 0; i < content.Length; i++)
            content[i].SetActive(visible);
    }
}
