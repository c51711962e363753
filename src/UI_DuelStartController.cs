/*
 * Runs the countdown before a duel. Each time it is enabled, it shows both players' ratings and
 * ranks in ranked games, plays the preparation music and starts a coroutine that starts the game
 * after 4.3 seconds. An Invoke at 4.35 seconds checks gameHasStarted and starts the game if the
 * coroutine has not. HandleLastMedal is static and also used by the end panel.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;


public class UI_DuelStartController : MonoBehaviour
{
    public Text eloOpponentText;
    public Text rankOpponentText;
    public Text eloPlayerText;
    public Text rankPlayerText;

    public Text vizirName1;
    public Text vizirName2;

    public Image m_lastMedal1;
    public Image m_mellarelMedal1;
    public Image m_lastMedal2;
    public Image m_mellarelMedal2;

    bool gameHasStarted = false;

    public AudioClip loterySound;

    private void OnEnable()
    {
        gameHasStarted = false;
        if (GameManager.Ranked)
        {
            eloOpponentText.text = GameManager.Opponent.Elo + "★";
            eloPlayerText.text = GameManager.Myself.Elo + "★";
            // A rank of 0 shows the localized unranked text; any other rank shows the number
            // followed by "e".
            rankOpponentText.text = GameManager.Opponent.Rank == 0 ? LocalizationManager.GetLocalizedText("TOURNAMENT_UNRANKED_PLAYER", true) : GameManager.Opponent.Rank + "e";
            rankPlayerText.text = GameManager.Myself.Rank == 0 ? LocalizationManager.GetLocalizedText("TOURNAMENT_UNRANKED_PLAYER", true) : GameManager.Myself.Rank + "e";
        }
        StartCoroutine(WaitAndStartGame());
        // The backup fires 0.05 s after the coroutine's target, so it normally finds
        // gameHasStarted already true.
        Invoke("CheckIfGameDidStart", 43.5f/10f);
        SoundManager.PlayClip(SoundManager.Music_preparation);
    }

    IEnumerator WaitAndStartGame()
    {
        float counter = 0;
        float targetTime = 43f / 10f;

        // The counter grows by each frame's delta time until it reaches 4.3 s.
        while ((counter += Time.deltaTime) < targetTime)
        {
            yield return null;
        }
        StartGame();
    }

    void CheckIfGameDidStart()
    {
        if (!gameHasStarted)
        {
            StartGame();
            Debug.LogWarning("GAME STARTED ON REDUNDANCY!");
        }
    }

    public void StartGame()
    {
        gameHasStarted = true;
        MenuManager.UIPalaceController.StartGame();
    }

    public void SetVizirNames(string vizir1, string vizir2)
    {
        vizirName1.text = vizir1;
        vizirName2.text = vizir2;
    }

    /// <summary>
    /// Hides the medal image for None; any other type sets its sprite from SpriteManager.
    /// </summary>
    public static void HandleLastMedal(Image lastMedal, Medal.Medal_Type type)
    {
        lastMedal.gameObject.SetActive(type != Medal.Medal_Type.None);
        if(type != Medal.Medal_Type.None)
            lastMedal.sprite = SpriteManager.GetSprite(type);
    }

    public void SetMedals(Medal.Medal_Type type1, bool isMellarelPlayer1, Medal.Medal_Type type2, bool isMellarelPlayer2)
    {
        HandleLastMedal(m_lastMedal1, type1);
        HandleLastMedal(m_lastMedal2, type2);
        m_mellarelMedal1.gameObject.SetActive(isMellarelPlayer1);
        m_mellarelMedal2.gameObject.SetActive(isMellarelPlayer2);
    }

    public void PlayLoterySound()
    {
        SoundManager.PlayClip(new SFXClip(loterySound));
    }
}
