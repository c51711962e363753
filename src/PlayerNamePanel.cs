/*
 * Shows the name, badges and latest medal of whichever player's turn it is, above the gauges.
 * UpdateName picks the local player or the opponent from PalaceController.MyTurn and colours the
 * text to match. When online it fills the badges from network data, and offline from save data.
 * Every frame, Update copies the rotation of the Transform in CopyRotation onto the text and
 * icons, and hides the panel while the opponent is disconnected. Adventure and Secret modes keep
 * it hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerNamePanel : MonoBehaviour
{
    public Text playerNameText;
    public GameObject lastMedal;
    public GameObject mellarelPlayer;
    public GameObject vipPlayer;
    public Image medalImage;

    public Sprite platinum;
    public Sprite gold;
    public Sprite silver;
    public Sprite bronze;
    public Sprite lead;

    public Color myTurncolor;
    public Color theirTurnColor;

    /// <summary>
    /// Set by PlayerGauges to the first gauge's transform.
    /// </summary>
    public Transform CopyRotation { private get; set; }
    /// <summary>
    /// Cleared in Adventure and Secret modes so Update keeps the panel hidden.
    /// </summary>
    private bool shouldBeActive = true;

    public void UpdateName()
    {
        if (GameManager.GameMode == GameManager.eGameMode.Adventure
             || GameManager.GameMode == GameManager.eGameMode.Secret)
        {
            shouldBeActive = false;
            return;
        }

        shouldBeActive = true;

        // Calling Update directly applies rotation and visibility at once. This includes showing
        // the panel again, which Unity's own Update loop does not do while the object is inactive.
        Update();
        playerNameText.color = MonoSingleton<GameManager>.instance.PalaceController.MyTurn ? myTurncolor : theirTurnColor;

        if (MonoSingleton<GameManager>.instance.PalaceController.MyTurn)
        {
            SayMyName();
        }
        else
        {
            SayTheirName();
        }
    }

    public void Center(Transform center)
    {
        // Only x follows the center; y and z stay where they are.
        transform.position = new Vector3(center.position.x, transform.position.y, transform.position.z);
    }

    private void Update()
    {
        if(CopyRotation)
        {
            DoCopyRotation();
        }

        if (shouldBeActive)
        {
            // Visibility follows OpponentIsDisconnected in both directions, but only while
            // shouldBeActive is true.
            if (gameObject.activeSelf && MenuManager.UIPalaceController.OpponentIsDisconnected)
            {
                gameObject.SetActive(false);
            }
            if (!gameObject.activeSelf && !MenuManager.UIPalaceController.OpponentIsDisconnected)
            {
                gameObject.SetActive(true);
            }
        }
        else if (gameObject.activeInHierarchy)
        {
            gameObject.SetActive(false);
        }
    }

    private void SayMyName()
    {
        playerNameText.text = SaveManager.PlayerSaveInfo.pseudo;

        if (GameManager.Online)
        {
            HandleOnlineBadgesFor(GameManager.Myself);
        }
        else
        {
            mellarelPlayer.SetActive(SaveManager.MoreData.PlayerOwnsBadge(NetworkManager.eBadge.Mellarel));
            vipPlayer.SetActive(SaveManager.MoreData.PlayerOwnsBadge(NetworkManager.eBadge.VIP));
            // The medal icon is shown only when the latest medal is not None; the sprite is set
            // either way and is null for None.
            lastMedal.SetActive(SaveManager.PlayerSaveInfo.GetLatestMedalType(!GameManager.BinaryMode) != Medal.Medal_Type.None);
            medalImage.sprite = GetMedalSprite(SaveManager.PlayerSaveInfo.GetLatestMedalType(!GameManager.BinaryMode));
        }
    }

    private void SayTheirName()
    {
        if (GameManager.Online)
        {
            playerNameText.text = GameManager.Opponent.Pseudo;
            HandleOnlineBadgesFor(GameManager.Opponent);
        }
        else
        {
            // If neither Local nor VsAI holds, the text keeps its previous value.
            if (GameManager.Local)
            {
                playerNameText.text = SaveManager.SettingsSaveInfo.opponentName;
            }
            else if (GameManager.VsAI)
            {
                playerNameText.text = LocalizationManager.GetLocalizedText(GameManager.EasyModeAI ? "MAINDUEL_AI_EASY" : "MAINDUEL_AI_MEDIUM");
            }

            // Offline opponents never show badges or a medal, and medalImage is left unchanged.
            mellarelPlayer.SetActive(false);
            vipPlayer.SetActive(false);

            lastMedal.SetActive(false);
        }
    }

    private void HandleOnlineBadgesFor(NetworkedNecroPlayer player)
    {
        mellarelPlayer.SetActive(player.IsMellarel);
        vipPlayer.SetActive(player.IsVIP);

        lastMedal.SetActive(player.LastMedal != Medal.Medal_Type.None);
        medalImage.sprite = GetMedalSprite(player.LastMedal);
    }

    private Sprite GetMedalSprite(Medal.Medal_Type lastMedal)
    {
        // None and any unlisted type give a null sprite.
        switch (lastMedal)
        {
            case Medal.Medal_Type.Platine:
                return platinum;
            case Medal.Medal_Type.Or:
                return gold;
            case Medal.Medal_Type.Argent:
                return silver;
            case Medal.Medal_Type.Bronze:
                return bronze;
            case Medal.Medal_Type.Plomb:
                return lead;
            case Medal.Medal_Type.None:
            default:
                return null;
        }
    }

    private void DoCopyRotation()
    {
        // Each assignment falls back to identity when CopyRotation is unset or its object has been
        // destroyed.
        playerNameText.transform.localRotation = CopyRotation ? CopyRotation.localRotation : Quaternion.identity;
        lastMedal.transform.localRotation = CopyRotation ? CopyRotation.localRotation : Quaternion.identity;
        mellarelPlayer.transform.localRotation = CopyRotation ? CopyRotation.localRotation : Quaternion.identity;
        vipPlayer.transform.localRotation = CopyRotation ? CopyRotation.localRotation : Quaternion.identity;
    }
}
