/*
 * Shows the icon of the secret at the given index, and shows the extra text only once that secret
 * is finished.
 */
using UnityEngine;
using UnityEngine.UI;

public class SecretUnlocked : MonoBehaviour
{
    public Image icon;
    public GameObject encoreText;

    public void SetSecret(int number)
    {
        icon.sprite = Secrets_Manager.instance.secret_list[number].icone_secret;
        encoreText.SetActive(SaveManager.PlayerSaveInfo.HasFinishedSecret(number));
    }
}
