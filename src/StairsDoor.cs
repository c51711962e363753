/*
 * Switches the stair and door objects between their states by toggling them. In Secret game mode
 * it reskins them with the chest sprites and turns on the chest effects.
 */
using UnityEngine;
using UnityEngine.UI;

public class StairsDoor : MonoBehaviour
{
    public GameObject basicStairs, doors, openDoors, ankhSkin, chestFX, chestFX2;

    public Sprite openChestSprite;
    public Sprite closedChestSprite;

    public void Start()
    {
        if (GameManager.GameMode == GameManager.eGameMode.Secret)
        {
            basicStairs.GetComponent<Image>().sprite = openChestSprite;
            doors.GetComponent<Image>().sprite = closedChestSprite;
            openDoors.GetComponent<Image>().sprite = openChestSprite;

            chestFX.SetActive(true);
            chestFX2.SetActive(true);
        }
    }

    public void CloseDoors()
    {
        // Only shows the closed doors; openDoors is left as it was.
        doors.SetActive(true);
    }

    public void OpenDoors()
    {
        openDoors.SetActive(true);
        doors.SetActive(false);
    }

    public void ShowAsAnkh()
    {
        ankhSkin.SetActive(true);
        basicStairs.SetActive(false);
    }
}
