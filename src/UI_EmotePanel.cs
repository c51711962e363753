/*
 * Runs the in-match emote menu. Opening it greys out emotes the player does not own. Clicking an
 * emote closes the menu, plays the emote's voice clip and animator triggers on the matching
 * avatar, and in online games sends it to the other clients over Photon. In binary mode a selector
 * picks which of two vizirs emotes, and a dead pick falls back to its teammate. playingOneEmote
 * blocks further clicks until the emote coroutine ends, an online emote starts a 10 s button
 * cooldown, and AI duels answer with a delayed reply drawn from aiResponses.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_EmotePanel : MonoBehaviour 
{

    public Animator emoteBubblePanel;
    public GameObject emoteContainerPanel;
    public Button emoteButton;
    public Text emoteBubbleText;
    public GameObject getEmotesText;
    public GameObject muteOpponentStreak;
    /// <summary>
    /// When true, emotes arriving from the online opponent are dropped before they animate.
    /// </summary>
    bool opponentMuted;
    bool forceMuteButton;
    public GameObject VizirSelector;
    public GameObject firstVizir;
    public GameObject secondVizir;
    /// <summary>
    /// firstVizirIsSelected follows every selector click and picks the avatar that emotes.
    /// firstVizirSelected changes only when the highlight actually switches, and it decides which
    /// avatar is highlighted when the selector reopens.
    /// </summary>
    public bool firstVizirIsSelected = true;
    bool firstVizirSelected = true;
    bool waitingforEmoteMenu;
    /// <summary>
    /// Seconds left on the post-emote cooldown; it is reset to 10 whenever the timer is switched on
    /// or off.
    /// </summary>
    float waitingtimer = 10;
    public GameObject emoteButtonImage;
    int aiResponse;
    bool playingOneEmote;

    /// <summary>
    /// Values 0 to 11 span the same range as the emoteTrigger indices and the aiResponses rows.
    /// </summary>
    public Dictionary<string, int> Emotes = new Dictionary<string, int>() {
        {
            "laugh", 0
        }, {
            "oops", 1
        }, {
            "happy", 2
        }, {
            "sad", 3
        }, {
            "surprised", 4
        }, {
            "angry", 5
        }, {
            "hum", 6
        }, {
            "bored", 7
        }, {
            "mocking", 8
        }, {
            "perplex", 9
        }, {
            "kiss", 10
        }, {
            "tribal", 11
        }
    };

    
    /// <summary>
    /// Row n lists the emotes the AI may answer emote n with. For example, emote 2 draws one of 3,
    /// 5 or 11. A row must exist for every emoteTrigger from 0 to 11.
    /// </summary>
    int[][] aiResponses = new int[][] {
        new int[] {5, 8, 0, 1},
        new int[] {0, 2, 10, 7},
        new int[] {3, 5, 11},
        new int[] {0, 2, 4, 10},
        new int[] {4, 0, 9},
        new int[] {0, 8, 10},
        new int[] {6, 7, 3, 5},
        new int[] {0, 10, 9},
        new int[] {6, 5, 9, 3},
        new int[] {10, 0, 8},
        new int[] {10, 8, 5, 4},
        new int[] {5, 6, 0, 2, 8, 10}
    };

    void Awake() {
        // The selector height uses the same online-or-forceMuteButton test that adds the "_online"
        // trigger suffix when the panel opens.
        VizirSelector.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-366.9f, GameManager.Online || forceMuteButton ? 1214.9f : 1025.65f);
    }

    public void OnClickEmoteMenu() {
        // Palace button clicks are disabled first, even in local games, which go to the
        // lock-screen spin instead of opening the menu.
        MenuManager.UIPalaceController.ClickingButtons(false);

        if (GameManager.Local) {
            MenuManager.UIPalaceController.OnClickLockScreenSpin();
            return;
        }

        var emotesOwned = 0;
        // Assumes the container's first 12 children match the store's emoji entries one to one.
        for (var i = 0; i < 12; i++) {
            var emoteImg = emoteContainerPanel.transform.GetChild(i).GetComponent<Image>();
            if (!MonoSingleton<StoreManager>.instance.emoji[i].Article_Owned) {
                emoteImg.transform.GetChild(0).GetComponent<LocalizedText>().enabled = false;
                // The LocalizedText is disabled before the label is blanked. Owned entries
                // re-enable it and refresh the text.
                emoteImg.transform.GetChild(0).GetComponent<Text>().text = string.Empty;
                emoteImg.GetComponent<Button>().interactable = false;
                emoteImg.color = new Color32(0x00, 0x00, 0x00, 0xE6);
            }
            else {
                emoteImg.transform.GetChild(0).GetComponent<LocalizedText>().enabled = true;
                emoteImg.transform.GetChild(0).GetComponent<LocalizedText>().UpdateText();
                emoteImg.GetComponent<Button>().interactable = true;
                emotesOwned++;
                emoteImg.color = new Color32(0xFF, 0xFF, 0xFF, 0xFF);
            }
        }

        getEmotesText.SetActive(emotesOwned == 0);
        // An active third child of the bubble panel is taken to mean the menu is open, so the same
        // click closes it.
        if (emoteBubblePanel.transform.GetChild(2).gameObject.activeInHierarchy) {
            if (GameManager.BinaryMode) {
                StartCoroutine(CloseEmotePanelInBinaryCR());
            }
            else {
                emoteBubblePanel.SetTrigger("Off");
            }

            GameManager.PalaceIsLocked = false;
        }
        else if (emoteButton.interactable && !emoteBubblePanel.transform.GetChild(2).gameObject.activeInHierarchy) {
            // The selector coroutine is skipped when PalaceController reports a dead character on
            // the player's team, which leaves the plain panel.
            if (GameManager.BinaryMode && !MonoSingleton<GameManager>.instance.PalaceController.AtLeastOneCharacterOfPlayerTeamIsDead()) {
                StartCoroutine(OpenEmotePanelInBinaryCR());
            }
            else {
                emoteBubblePanel.SetTrigger("On" + (GameManager.Online ? "_online" : forceMuteButton ? "_online" : string.Empty));
            }

            // The palace stays locked while the menu is open. ClosePanel unlocks it except in
            // Adventure and Secret modes.
            GameManager.PalaceIsLocked = true;
        }


    }

    IEnumerator OpenEmotePanelInBinaryCR() {
        emoteBubblePanel.SetTrigger("On" + (GameManager.Online ? "_online" : forceMuteButton ? "_online" : string.Empty));
        // Skins are applied to the two avatars only while this object's Animator has Enabled off.
        if (!GetComponent<Animator>().GetBool("Enabled") && !GetComponent<Animator>().GetBool("Enabled")) {
            firstVizir.GetComponent<VizirAvatarController>().ApplySkin(VizirManager.MainVizir);
            secondVizir.GetComponent<VizirAvatarController>().ApplySkin(VizirManager.SecondaryVizir);
        }

        // The selector appears 0.5 s after the bubble starts opening and highlights the vizir
        // chosen last.
        yield return new WaitForSeconds(0.5f);
        VizirSelector.SetActive(true);
        VizirSelector.GetComponent<Animator>().SetTrigger("Open");
        if (firstVizirSelected) {
            firstVizir.GetComponent<Animator>().SetBool("Enabled", true);
            secondVizir.GetComponent<Animator>().SetBool("Enabled", false);
        }
        else {
            firstVizir.GetComponent<Animator>().SetBool("Enabled", false);
            secondVizir.GetComponent<Animator>().SetBool("Enabled", true);
        }
    }

    IEnumerator CloseEmotePanelInBinaryCR() {
        VizirSelector.GetComponent<Animator>().SetTrigger("Close");
        // The selector closes and is hidden 0.2 s before the bubble's Off trigger fires.
        yield return new WaitForSeconds(0.2f);
        VizirSelector.SetActive(false);
        emoteBubblePanel.SetTrigger("Off");
    }

    public void OnClickEmote(int emoteTrigger) {
        // EmoteAnimCR releases this guard when it finishes.
        if (playingOneEmote) {
            return;
        }

        playingOneEmote = true;
        if (GameManager.Online) {
            // Sends the index, false and this client's vizir choice to the other clients. The copy
            // below plays here with local true.
            NetworkManager.instance.photonView.RPC("RpcSendEmote", PhotonTargets.Others, emoteTrigger, false, firstVizirIsSelected);
        }

        PlayEmote(emoteTrigger, true, firstVizirIsSelected);
        SaveManager.StatsSaveInfo.Emojis_Launched++;
    }

    public void PlayEmote(int emoteTrigger, bool local, bool firstVizir, bool ignorePanel = false, int forcedPlayer = -1) {
        if (!ignorePanel && local) {
            ClosePanel();
        }

        // BinaryMode is read now and handed over, so the delay and avatar lookup follow the mode
        // at call time.
        StartCoroutine(EmoteAnimCR(emoteTrigger, GameManager.BinaryMode, local, firstVizir, ignorePanel, forcedPlayer));
    }

    public void ClosePanel() {
        if (GameManager.BinaryMode) {
            StartCoroutine(CloseEmotePanelInBinaryCR());
        }
        else {
            emoteBubblePanel.SetTrigger("Off");
        }

        if (GameManager.GameMode != GameManager.eGameMode.Adventure && GameManager.GameMode != GameManager.eGameMode.Secret) {
            GameManager.PalaceIsLocked = false;
        }
    }

    IEnumerator EmoteAnimCR(int emoteTrigger, bool binary, bool local, bool firstVizir, bool ignorePanel, int forcePlayer) {
        if (!ignorePanel) {
            // Delays the avatar animation by 0.25 s in binary mode and 0.5 s otherwise; with
            // ignorePanel only one frame passes.
            yield return new WaitForSeconds(binary ? 0.25f : 0.5f);
        }
        else {
            yield return null;
        }

        // Muting filters only incoming online emotes; the player's own emotes still play.
        if (GameManager.Online && !local && opponentMuted) {
            yield break;
        }

        // The reply goes through PlayEmote with local false, so it never triggers another AI
        // reply.
        if (GameManager.VsAI && GameManager.GameMode == GameManager.eGameMode.Duel && local) {
            PlanAIEmoteResponse(emoteTrigger);
        }

        PlayerController playerSkin = null;
        var playerSkinIndex = -1;
        if (forcePlayer < 0) {
            var allPlayers = MonoSingleton<GameManager>.instance.PalaceController.AllPlayers;
            // The last matching player wins. Its ownership must equal local, and in binary mode it
            // must be the primary vizir when firstVizir is true and the secondary otherwise.
            for (var i = 0; i < allPlayers.Length; i++) {
                if (allPlayers[i] != null && allPlayers[i].IsMine == local) {
                    if (!binary || allPlayers[i].IsSecondary != firstVizir) {
                        playerSkin = allPlayers[i];
                        playerSkinIndex = i;
                    }
                }
            }
        }
        else {
            // A forced player skips the search and leaves playerSkinIndex at -1, so the teammate
            // fallback below does not apply.
            playerSkin = MonoSingleton<GameManager>.instance.PalaceController.AllPlayers[forcePlayer];
        }

        if (playerSkin != null && binary && !MonoSingleton<GameManager>.instance.PalaceController.PlayerIsAlive(playerSkin) && playerSkinIndex >= 0) {
            // In binary mode a dead pick hands the emote to its teammate. Indices 0 and 1 pair up,
            // as do 2 and 3, so a dead player 2 passes the emote to player 3.
            playerSkin = MonoSingleton<GameManager>.instance.PalaceController.AllPlayers[new int[] {
                1, 0, 3, 2
            }[playerSkinIndex]];
        }

        // Nothing plays if no player matched or the final pick is also dead.
        if (playerSkin != null && MonoSingleton<GameManager>.instance.PalaceController.PlayerIsAlive(playerSkin)) {
            SoundManager.PlayClip(new EmoteClip(VizirManager.GetVizir(playerSkin.VizirIndex).voice.emotes[emoteTrigger]));
            // The emote index as a string, such as "4", is the trigger name on both the avatar's
            // third child and the player itself.
            playerSkin.m_rectTransform.GetChild(2).GetComponent<Animator>().SetTrigger(emoteTrigger + string.Empty);
            playerSkin.GetComponent<Animator>().SetTrigger(emoteTrigger + string.Empty);
        }

        if (GameManager.Online && local) {
            MonoSingleton<Success_Manager>.instance.IncrementSuccess(eSuccess.EmojisLaunched);
            // Starts the 10 s cooldown that disables the emote button.
            SetEmoteTimerActive(true);
        }

        playingOneEmote = false;
    }

    public void OnClickVizirSelector(int vizir) {
        firstVizirIsSelected = vizir == 0;
        // Animator bools change only when the tapped vizir was not already highlighted.
        if (vizir == 0 && !firstVizir.GetComponent<Animator>().GetBool("Enabled")) {
            firstVizir.GetComponent<Animator>().SetBool("Enabled", true);
            secondVizir.GetComponent<Animator>().SetBool("Enabled", false);
            firstVizirSelected = true;
        }

        if (vizir == 1 && !secondVizir.GetComponent<Animator>().GetBool("Enabled")) {
            firstVizir.GetComponent<Animator>().SetBool("Enabled", false);
            secondVizir.GetComponent<Animator>().SetBool("Enabled", true);
            firstVizirSelected = false;
        }
    }

    public void WaitForEmoteMenu() {
        // Counts down only while waiting, in the palace and not paused. It subtracts
        // Time.deltaTime, so it must be called once per frame to count real seconds.
        if (!waitingforEmoteMenu || !GameManager.IsPlayingPalace || GameManager.IsPausing) {
            return;
        }

        waitingtimer = waitingtimer - Time.deltaTime;
        if (waitingtimer <= 0) {
            SetEmoteTimerActive(false);
        }

        // Truncating and adding one shows 10 at 9.3 s and 1 at 0.2 s.
        emoteBubbleText.text = ((int) waitingtimer + 1).ToString();
    }

    void SetEmoteTimerActive(bool active) {
        waitingtimer = 10;
        waitingforEmoteMenu = active;
        // While active, the button's Animator is stopped, the button is blocked and its image is
        // swapped for the countdown bubble. Inactive restores all of these.
        emoteButton.gameObject.GetComponent<Animator>().enabled = !active;
        emoteButton.interactable = !active;
        emoteBubbleText.transform.parent.gameObject.SetActive(active);
        emoteButtonImage.SetActive(!active);
    }

    public void OnClickMuteOpponent() {
        // The assignment toggles the flag and shows muteOpponentStreak only while muted.
        muteOpponentStreak.SetActive(opponentMuted = !opponentMuted);
        muteOpponentStreak.transform.parent.gameObject.GetComponent<Animator>().SetTrigger("click");
        StartCoroutine(WaitAndClosePanel());
    }

    IEnumerator WaitAndClosePanel() {
        // Gives the click animation 0.33 s before the menu closes.
        yield return new WaitForSeconds(0.33f);
        ClosePanel();
    }

    void PlanAIEmoteResponse(int emoteTrigger) {
        // Random.Range with ints excludes the maximum, so every entry in the row can be picked.
        aiResponse = aiResponses[emoteTrigger][Random.Range(0, aiResponses[emoteTrigger].Length)];
        // The reply fires 1 to 2.5 s later, from the first or second vizir chosen at random.
        Utils.WaitAndMakeAction(Random.Range(1f, 2.5f), () => PlayEmote(aiResponse, false, Random.Range(0, 2) == 0));
    }
}
