/*
 * Builds and drives one or two PlayerGauge instances for the active players, and slides the panel
 * out and back in when they must be rebuilt. UpdateGauges either reassigns the existing gauges in
 * place or, on forceRefresh, runs a coroutine. The coroutine waits for the hide slide to end,
 * destroys the old gauges, instantiates new ones from the prefab, points the name panel at the
 * first one and slides back in. gaugesReady and gaugesDisappearing track the panel animation
 * between Slide and OnEndSlide. Greying, attack and move events go to whichever gauge holds the
 * given player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerGauges : MonoBehaviour
{
    /// <summary>
    /// Sprites for one square type; FindRelevantInfos hands these to gauges.
    /// </summary>
    [System.Serializable]
    public struct GaugeTileInfo
    {
        public SquareController.eType type;
        public Sprite moveSprite;
        public Sprite attackSprite;
    }

    public PlayerGauge playerGaugePrefab;
    public Animator panelAnimator;
    public PlayerNamePanel playerNamePanel;
    /// <summary>
    /// Holds one or two entries once built and is null before the first forced refresh;
    /// player1Gauge and player2Gauge read from it.
    /// </summary>
    private PlayerGauge[] playerGauges;

    public Transform oneGaugeCenter;
    public Transform twoGaugesCenter;

    private PlayerGauge player1Gauge { get { return playerGauges[0]; } }
    private PlayerGauge player2Gauge { get { return playerGauges.Length > 1 ? playerGauges[1] : null; } }

    public List<GaugeTileInfo> tileInfos;

    /// <summary>
    /// Built once in Awake from tileInfos for lookup by square type.
    /// </summary>
    private Dictionary<SquareController.eType, GaugeTileInfo> infosDic;

    /// <summary>
    /// False from each Slide call until OnEndSlide runs.
    /// </summary>
    private bool gaugesReady;
    private bool gaugesDisappearing;

    private void Awake()
    {
        infosDic = new Dictionary<SquareController.eType, GaugeTileInfo>();
        foreach (GaugeTileInfo teInfo in tileInfos)
        {
            // A type listed twice in tileInfos makes Dictionary.Add throw, so each type may appear
            // only once.
            infosDic.Add(teInfo.type, teInfo);
        }
    }

    public void UpdateGauges(List<PlayerController> activePlayers, int[] ranges, PlayerController activePlayer, bool forceRefresh)
    {
        // Nothing is refreshed while the active player's Vizir is in shadow.
        if(activePlayer != null && activePlayer.Vizir != null && activePlayer.Vizir.shadow)
        {
            return;
        }

        // An empty list is refilled from the current gauges, which also changes the caller's list;
        // before any gauge exists the call does nothing.
        if (activePlayers.Count == 0)
        {
            if (playerGauges == null)
            {
                return;
            }

            activePlayers.Add(player1Gauge.Player);
    

            if (player2Gauge != null)
            {
                activePlayers.Add(player2Gauge.Player);
            }
        }

        if (forceRefresh)
        {
            // Only the first two players are used: with three or more entries pc2 is null, so a
            // single gauge is built. For example, a list of two gives pc1 = activePlayers[0] and
            // pc2 = activePlayers[1].
            StartCoroutine(UpdateGauges(activePlayers.Count >= 1 ? activePlayers[0] : null, activePlayers.Count == 2 ? activePlayers[1] : null, ranges, activePlayer));
        }
        else
        {
            AssignGauges(activePlayers.Count >= 1 ? activePlayers[0] : null, activePlayers.Count == 2 ? activePlayers[1] : null, ranges, activePlayer, true);
        }
    }

    private IEnumerator UpdateGauges(PlayerController pc1, PlayerController pc2, int[] ranges, PlayerController activePlayer)
    {
        if(playerGauges != null)
        {
            Slide(false);

            // Waits until OnEndSlide marks the hide slide finished; until it is called the
            // coroutine stays here.
            while (!gaugesReady)
            {
                yield return null;
            }

            for(int i = 0; i < playerGauges.Length; i++)
            {
                Destroy(playerGauges[i].gameObject);
            }
        }

        // Two gauges are built when a second player is given, otherwise one.
        playerGauges = pc2 != null ? 
            new PlayerGauge[] { Instantiate(playerGaugePrefab, transform), Instantiate(playerGaugePrefab, transform) } : 
            new PlayerGauge[] { Instantiate(playerGaugePrefab, transform) };

        playerNamePanel.CopyRotation = player1Gauge.transform;
        playerNamePanel.UpdateName();
        playerNamePanel.Center(playerGauges.Length > 1 ? twoGaugesCenter : oneGaugeCenter);

        // keepGreyedIfSo is false for freshly built gauges and true for in-place updates.
        AssignGauges(pc1, pc2, ranges, activePlayer, false);

        Slide(true);
    }

    private void AssignGauges(PlayerController pc1, PlayerController pc2, int[] ranges, PlayerController activePlayer, bool keepGreyedIfSo = false)
    {
        try
        {
            // ranges[0] and ranges[1] feed the first gauge and ranges[2] and ranges[3] the second,
            // so a two-player update needs four entries.
            if (pc1 != null && player1Gauge != null)
            {
                player1Gauge.Assign(this, pc1, ranges[0], ranges[1], keepGreyedIfSo);
            }

            if (pc2 != null && player2Gauge != null)
            {
                player2Gauge.Assign(this, pc2, ranges[2], ranges[3], keepGreyedIfSo);
            }

            UpdateActivePlayer(activePlayer);
        }
        catch
        {
            Debug.LogError("Exception caught. pc1 : " + pc1 + " ; pc2 : " + pc2 + " ; ranges : " + ranges + " ; activePlayer : " + activePlayer + " ; keepGreyedIfSo : " + keepGreyedIfSo);
        }
    }

    public void UpdateActivePlayer(PlayerController activePlayer)
    {
        // Only the gauge whose player equals activePlayer is marked active; null deactivates both
        // unless a gauge has no player.
        if(playerGauges != null)
        {
            if (player1Gauge != null)
            {
                player1Gauge.SetPlayerActive(activePlayer == player1Gauge.Player);
            }

            if (player2Gauge != null)
            {
                player2Gauge.SetPlayerActive(activePlayer == player2Gauge.Player);
            }
        }      
    }

    public void GreyOutPlayer(PlayerController pc)
    {
        PlayerGauge playerGauge = FindRelevantGauge(pc);

        if (playerGauge == null)
        {
            return;
        }

        playerGauge.GreyOutVizir();
    }

    public void PlayerAttacked(PlayerController pc)
    {
        PlayerGauge playerGauge = FindRelevantGauge(pc);

        if (playerGauge == null)
        {
            return;
        }

        playerGauge.EmptyAttackGauge();
    }

    public void PlayerMoved(PlayerController pc)
    {
        PlayerGauge playerGauge = FindRelevantGauge(pc);

        if (playerGauge == null)
        {
            return;
        }

        playerGauge.EmptyMoveGauge();
    }

    /// <summary>
    /// Returns null when no gauge is built or pc matches neither gauge, so GreyOutPlayer,
    /// PlayerAttacked and PlayerMoved then do nothing.
    /// </summary>
    private PlayerGauge FindRelevantGauge(PlayerController pc)
    {
        if (playerGauges != null)
        {
            if (player1Gauge != null && pc == player1Gauge.Player)
            {
                return player1Gauge;
            }
            else if (player2Gauge != null && player2Gauge.Player == pc)
            {
                return player2Gauge;
            }
        }

        return null;
    }

    /// <summary>
    /// Unlisted square types fall back to the Ground entry; if Ground itself is missing, the
    /// indexer throws KeyNotFoundException.
    /// </summary>
    public GaugeTileInfo FindRelevantInfos(SquareController sc)
    {
        if(infosDic.ContainsKey(sc.Type))
        {
            return infosDic[sc.Type];
        }

        return infosDic[SquareController.eType.Ground];
    }

    private void Slide(bool appear)
    {
        // Clearing gaugesReady lets the coroutine and SpinGauges see that an animation is running
        // until OnEndSlide.
        gaugesDisappearing = !appear;
        gaugesReady = false;
        panelAnimator.SetTrigger(appear ? "appear" : "disappear");
    }

    public void OnEndSlide()
    {
        gaugesReady = true;
    }

    public void End()
    {
        Slide(false);
    }


    public void SpinGauges()
    {
        // Spinning is skipped only while a hide slide is still playing; during an appear slide it
        // goes ahead.
        if (!gaugesReady && gaugesDisappearing)
        {
            return;
        }

        if(player1Gauge != null)
        {
            player1Gauge.Spin();
        }

        if(player2Gauge != null)
        {
            player2Gauge.Spin();
        }
    }
}
