/*
 * Keeps a preview copy of the player's piece on the emote screen and plays emote animations and
 * voice lines on it.
 */
using UnityEngine;

public class EmotePreviewHandler : MonoBehaviour
{
    public GameObject playerPiece;
    public GameObject playerPieceModel;
    public Transform playerPieceParent;
    public PlayerController playerController;

    private void OnEnable()
    {
        // Each time the object is enabled, the piece is rebuilt after a delay of 1 through
        // Utils.WaitAndMakeAction.
        Utils.WaitAndMakeAction(1, ReplacePlayerPiece);
    }

    public void ReplacePlayerPiece()
    {
        GameObject newPlayerPiece = GameObject.Instantiate(playerPieceModel);
        // The skin comes from the old controller, read before the old piece is destroyed and the
        // reference replaced.
        newPlayerPiece.GetComponent<PlayerController>().AttributeSkin(playerController.Vizir, false);

        Destroy(playerPiece);
        playerPiece = newPlayerPiece;

        playerPiece.transform.SetParent(playerPieceParent);
        playerPiece.name = "PlayerPiece";
        playerController = playerPiece.GetComponent<PlayerController>();
        RectTransform playerRect = playerPiece.GetComponent<RectTransform>();
        playerRect.anchoredPosition3D = new Vector3(162, -211, 0);
        playerRect.localScale = Vector3.one;
        playerPiece.SetActive(true);
    }

    public void PreviewEmoji(int emoteTrigger, bool playSound)
    {
        // Nothing plays while the piece is inactive.
        if (!playerController.gameObject.activeInHierarchy)
        {
            return;
        }

        if (playSound)
            SoundManager.PlayClip(new EmoteClip(VizirManager.GetVizir(playerController.VizirIndex).voice.emotes[emoteTrigger]), 0);

        // Triggers are named by the emote number as text, e.g. 3 fires trigger "3", on both the
        // piece's third child animator and its root animator.
        playerController.m_rectTransform.GetChild(2).GetComponent<Animator>().SetTrigger(emoteTrigger + string.Empty);
        playerController.GetComponent<Animator>().SetTrigger(emoteTrigger + string.Empty);
    }

    public void OnClickLeave()
    {
        SoundManager.StopSound(TypeAudioSource.Voice);
    }
}
