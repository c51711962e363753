/*
 * Shows the end-of-duel panel. Start works out the winner from the dead-player flags, then fills
 * in the names, medals, avatars and starting ratings, and hides the buttons that do not fit the
 * mode or level. FeedInfos writes the rating text from the fields that SetPlayerElos fills, so
 * those numbers only appear correctly if SetPlayerElos ran before Start. Update counts the ratings
 * once StartIncrementingWinnerElo or StartDecrementingLoserElo is called, spins the halos and
 * drives the hold-to-send report. SendCongrats handles this side's congratulations and sends a
 * network call, while ParseCongrats and ReceiveCongrats react to the opponent's.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;


public class UI_DuelEndPanelController : MonoBehaviour
{
    /// <summary>
    /// Applied to the send button's label and its first child label while no issue is ticked.
    /// </summary>
    private Color disabledTextColor = new Color(163.0f / 255.0f, 163.0f / 255.0f, 163.0f / 255.0f, 1);
    private Color playerTextColor = new Color(49.0f / 255.0f, 66.0f / 255.0f, 184.0f / 255.0f);

    public Button congratsButton;
    public Image congratsImage;
    public Button favoriteButton;
    public Button reportIssueButton;
    public Animator congratsText;
    public GameObject opponentLoserCongrats;
    public GameObject opponentWinnerCongrats;

    /// <summary>
    /// Hold-to-send state: counter adds up the seconds the send button is held, and the report goes
    /// out when it reaches sendReportTimeToCompletion (0.8 s).
    /// </summary>
    private bool isSendingReport = false;
    private bool reportSent = false;
    private float counter = 0;
    private float sendReportTimeToCompletion = 0.8f;
    public GameObject reportIssuePanel;
    public Button closeIssuesButton;
    public Button sendIssueButton;
    public GameObject[] issueTicks;
    public Image sendIssueFill;
    public Text sendReportText;
    public Text reportSentText;

    public LocalizedText continueButtonSubline;

    
    public Text winnerName;
    public Text loserName;

    public VizirAvatarController winnerAvatar;
    public VizirAvatarController loserAvatar;
    public DuelEndXPBubbles xpBubbles;

    /// <summary>
    /// Set from winner.IsLocalPlayer in FeedInfos, and MyAvatar and TheirAvatar pick their slot
    /// from it, so they only mean something after Start.
    /// </summary>
    private bool WinnerIsMe { get; set; } = false;
    public VizirAvatarController MyAvatar => WinnerIsMe ? winnerAvatar : loserAvatar;
    public VizirAvatarController TheirAvatar => WinnerIsMe ? loserAvatar : winnerAvatar;
    public bool HasCongratulatedOpponent { get; private set; } = false;
    public bool HasBeenCongratulated { get; private set; } = false;
    public bool HasMadePalaceFavorite { get; private set; } = false;

    public GameObject palaceMiniature;
    public RectTransform halo1;
    public RectTransform halo2;
    float halo1RotationSpeed = -5;
    float halo2RotationSpeed = -5.5f;

    public Animator vizirTalking = null;
    public Text bubbleText;
    
    public Text winnerElo;
    public Text winnerEloGained;
    /// <summary>
    /// Winner count-up state: winnerTempElo starts at the new rating minus the gain and rises by
    /// the whole gain over incrementTime seconds.
    /// </summary>
    bool incrementWinner = false;
    float incrementCounter = 0;
    float incrementTime = 1.5f;
    int winnerTargetElo = 0;
    float winnerTempElo = 0;
    
    public Text loserElo;
    public Text loserEloGained;
    /// <summary>
    /// Loser count-down state, the mirror of the winner's: loserTempElo starts at the new rating
    /// plus the loss and falls over incrementTimeLoser seconds.
    /// </summary>
    bool incrementLoser = false;
    float incrementCounterLoser = 0;
    float incrementTimeLoser = 1.2f;
    int loserTargetElo = 0;
    float loserTempElo = 0;
    
    public Image m_lastMedalWinner;
    public Image m_mellarelMedalWinner;
    public Image m_lastMedalLoser;
    public Image m_mellarelMedalLoser;

    /// <summary>
    /// Quote the winner speaks in WinnerTalkCR, chosen in AttributeWinnerLoser during Start.
    /// </summary>
    string winnerDevise = null;

    private bool eloSet = false;
    public bool EloSet
    {
        get { return eloSet; }
    }

    private int winnerDeltaElo = 0;
    private int loserDeltaElo = 0;

    /// <summary>
    /// Added to the end of every rating text this panel writes.
    /// </summary>
    char eloChar = '★';

    // Use this for initialization
    void Start()
    {
        // The congratulate and report buttons are only shown in online ranked duels.
        congratsButton.gameObject.SetActive(GameManager.Online && NetworkManager.Ranked);
        reportIssueButton.gameObject.SetActive(GameManager.Online && NetworkManager.Ranked);
        // An abandon disables congratulations before anything else is filled in, with the abandon
        // text and red color.
        if (MonoSingleton<GameManager>.instance.PalaceController.OpponentHasAbandoned)
        {
            DisableCongratulationButton(true);
        }
        
        FeedInfos();
        bubbleText.text = String.Empty;
        MonoSingleton<GameManager>.instance.PalaceController.EnableSuddenDeath(false);
        // With no XP given, the subline points to the main menu; with XP given, local games that
        // are not against the AI get the participation key and all others get the normal subline.
        if (!MenuManager.UIPalaceController.ShouldGiveXP)
            continueButtonSubline.UpdateKey("DUELS_END_CONTINUE_MAINMENU");
        else
            continueButtonSubline.UpdateKey((GameManager.Local && !GameManager.VsAI) ? "DUELS_END_CONTINUE_PARTICIPATION" : "DUELS_END_CONTINUE_SUBLINE");

        InstantiateMiniPalace();

        // The save flag is set before the message is shown, so the sudden-death explanation
        // appears only on the first end panel after sudden death has been seen.
        if (!SaveManager.StatsSaveInfo.HasSeenSuddenDeath && MonoSingleton<GameManager>.instance.PalaceController.HasSeenSuddenDeath)
        {
            SaveManager.StatsSaveInfo.HasSeenSuddenDeath = true;
            MenuManager.DisplayMessage("SUDDEN_DEATH_EXPLANATION", "SUDDEN_DEATH_TITLE");
        }

        // Online unranked games leave the room and flush the saved room info here; ranked games
        // keep the room.
        if (GameManager.Online && !NetworkManager.Ranked)
        {
            if (PhotonNetwork.connected)
            {
                NetworkManager.LeaveRoom(true);
                SaveManager.FlushRoomInfo();
            }
        }
    }

    public void SetPlayerElos(
        int winnerNewElo,
        int winnerDeltaElo,
        int loserNewElo,
        int loserDeltaElo)
    {
        // The loser's delta is stored as a positive amount because Update subtracts it. For
        // example, new 1480 with delta -20 becomes delta 20, so the display starts at 1500 and
        // counts down to 1480.
        loserDeltaElo = loserDeltaElo < 0 ? -loserDeltaElo : loserDeltaElo;

        winnerTargetElo = winnerNewElo;
        this.winnerDeltaElo = winnerDeltaElo;
        
        loserTargetElo = loserNewElo;
        this.loserDeltaElo = loserDeltaElo;
        
        // Display start values: winner new 1520 with delta 20 starts at 1500; the loser starts at
        // new plus loss.
        winnerTempElo = (float)winnerNewElo - (float)winnerDeltaElo;
        loserTempElo = (float)loserNewElo + (float)loserDeltaElo;

        eloSet = true;
    }

    /// <summary>
    /// Picks the two entries of AllPlayers by index and computes winnerDevise from the winner's
    /// flags, so the quote is ready before StartTalking.
    /// </summary>
    void AttributeWinnerLoser(ref PlayerController winner, ref PlayerController loser, int winnerIndex, int loserIndex)
    {
        winner = MonoSingleton<GameManager>.instance.PalaceController.AllPlayers[winnerIndex];
        loser = MonoSingleton<GameManager>.instance.PalaceController.AllPlayers[loserIndex];
        winnerDevise = GetWinnerDevise(winner.IsLocalPlayer, winner.IsMine);
    }

    void FeedInfos()
    {
        PlayerController winner = null;
        PlayerController loser = null;
        bool[] deadPlayers = MonoSingleton<GameManager>.instance.PalaceController.DeadPlayers;
        bool myselfIsWinner = true;

        // In normal mode, players 0 and 1 face each other and 0 wins unless it is dead.
        // myselfIsWinner is true whenever index 0 wins.
        if (!GameManager.BinaryMode)
        {
            if (!deadPlayers[0])
            {
                AttributeWinnerLoser(ref winner, ref loser, 0, 1);
                myselfIsWinner = true;
            }
            else
            {
                AttributeWinnerLoser(ref winner, ref loser, 1, 0);
                myselfIsWinner = false;
            }
        }
        else
        {
            // In binary mode, indices 0 and 2 are compared: 2 wins only when both 0 and 1 are
            // dead; otherwise 0 wins.
            if (deadPlayers[0] && deadPlayers[1])
            {
                AttributeWinnerLoser(ref winner, ref loser, 2, 0);
                myselfIsWinner = false;
            }
            else
            {
                AttributeWinnerLoser(ref winner, ref loser, 0, 2);
                myselfIsWinner = true;
            }
        }

        // If Vizirs are null, somehting might wrong !
        if (winner != null)
        {
            winnerAvatar.ApplySkin(winner.Vizir);
            WinnerIsMe = winner.IsLocalPlayer;
        }
        else
            Debug.LogWarning("Winner skin is not attributed. Problem ?");

        if (loser != null)
            loserAvatar.ApplySkin(loser.Vizir);
        else
            Debug.LogWarning("Loser skin is not attributed. Problem ?");
        
        // Stores the result on PalaceController for code that reads PlayerHasWon later.
        MonoSingleton<GameManager>.instance.PalaceController.PlayerHasWon = myselfIsWinner;

        Text winnerNameText;
        Text loserNameText;

        Image lastWinnerMedal;
        Image lastLoserMedal;

        Image mellarelWinnerMedal;
        Image mellarelLoserMedal;

        // Chooses which on-screen slots receive this side's and the other side's data: a loss
        // swaps the name and medal pairs.
        if (myselfIsWinner)
        {
            winnerNameText = winnerName;
            loserNameText = loserName;

            lastWinnerMedal = m_lastMedalWinner;
            lastLoserMedal = m_lastMedalLoser;

            mellarelWinnerMedal = m_mellarelMedalWinner;
            mellarelLoserMedal = m_mellarelMedalLoser;
        }
        else
        {
            winnerNameText = loserName;
            loserNameText = winnerName;

            lastWinnerMedal = m_lastMedalLoser;
            lastLoserMedal = m_lastMedalWinner;
            
            mellarelWinnerMedal = m_mellarelMedalLoser;
            mellarelLoserMedal = m_mellarelMedalWinner;
        }

        if (GameManager.Online)
        {
            // The master client swaps the pairs once more, so a loss on the master client cancels
            // both swaps and leaves the slots as they were.
            if (NetworkManager.WasIMasterClient)
            {
                Text temp = winnerNameText;
                winnerNameText = loserNameText;
                loserNameText = temp;

                Image tempMedal = lastWinnerMedal;
                lastWinnerMedal = lastLoserMedal;
                lastLoserMedal = tempMedal;

                tempMedal = mellarelWinnerMedal;
                mellarelWinnerMedal = mellarelLoserMedal;
                mellarelLoserMedal = tempMedal;
            }
        }

        // After the swaps, winnerNameText always holds this device's slot, so it gets the saved
        // pseudo and the player color whatever the result.
        winnerNameText.text = SaveManager.PlayerSaveInfo.pseudo;
        winnerNameText.color = playerTextColor;

        UI_DuelStartController.HandleLastMedal(lastWinnerMedal, SaveManager.PlayerSaveInfo.GetLatestMedalType(!GameManager.BinaryMode));
        mellarelWinnerMedal.gameObject.SetActive(SaveManager.MoreData.PlayerOwnsBadge(NetworkManager.eBadge.Mellarel));

        // Local games show the saved opponent name and AI games show the localized AI name, both
        // with no medals. Online games use the opponent's pseudo, last medal and badge.
        if (GameManager.VsAI || GameManager.Local)
        {
            loserNameText.text = GameManager.Local ? SaveManager.SettingsSaveInfo.opponentName : LocalizationManager.GetLocalizedText("DUELS_GENERIC_AI_NAME", true);
            lastLoserMedal.gameObject.SetActive(false);
            mellarelLoserMedal.gameObject.SetActive(false);
        }
        else if (GameManager.Online)
        {
            loserNameText.text = GameManager.Opponent.Pseudo;
            UI_DuelStartController.HandleLastMedal(lastLoserMedal, GameManager.Opponent.LastMedal);
            mellarelLoserMedal.gameObject.SetActive(GameManager.Opponent.IsMellarel);
        }

        // Starting texts match the temp values of SetPlayerElos: the loser shows target plus loss
        // and the winner shows target minus gain. The gained labels show the magnitudes.
        loserElo.text = (loserTargetElo + loserDeltaElo).ToString() + eloChar;
        loserEloGained.text = loserDeltaElo.ToString() + eloChar;

        winnerElo.text = (winnerTargetElo - winnerDeltaElo).ToString() + eloChar;
        winnerEloGained.text = winnerDeltaElo.ToString() + eloChar;

        string currentPalaceKey = PalaceController.CurrentLevelFile;
        // The favorite button is hidden for basic levels, unknown levels, non-certified levels,
        // levels already favorited and levels the player created. Because of short-circuit
        // evaluation, GetLevelInfo is only reached for known levels.
        if (LevelManager.IsBasicLevel(currentPalaceKey) || (!SaveManager.PlayerKnowsLevel(currentPalaceKey))
            || (SaveManager.GetLevelInfo(currentPalaceKey).type != SaveManager.eLevelType.Certified)
            || (SaveManager.IsFavorite(currentPalaceKey)) || (SaveManager.IsCreated(currentPalaceKey)))
        {
            favoriteButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Cases are checked in order: a local game too short for XP gets a special quote; online, a
    /// non-local winner speaks the opponent's quote; an AI or local winner that is not IsMine gets
    /// a random quote. Every other case falls back to the current quote.
    /// </summary>
    string GetWinnerDevise(bool winnerIsLocal, bool winnerIsMine)
    {
        if (GameManager.Local && !MenuManager.UIPalaceController.ShouldGiveXP)
        {
            return LocalizationManager.GetLocalizedText("DEVISE_SPECIAL_GAME_TOO_SHORT", true);
        }


        if (GameManager.Online)
            if(!winnerIsLocal)
                return LocalizationManager.GetLocalizedText(GameManager.Opponent.QuoteKey, true);

        if (GameManager.VsAI || GameManager.Local)
        {
            if (!winnerIsMine)
            {
                var ownedQuotes = SaveManager.PlayerSaveInfo.AllAcquiredQuotes;
                // A random quote is only drawn when more than one quote is owned. The AI draws
                // from the store's devises and a local opponent draws from the owned quotes.
                if (ownedQuotes.Count > 1)
                {
                    string aiQuote = null;
                    // check marks a candidate as needing another draw when it is null or equal to
                    // the current quote. randFunc draws one candidate, and both go to
                    // Utils.CheckLoopFinality.
                    Predicate<string> check = (s) => s == null || s == StoreManager.CurrentQuote;
                    Action randFunc = () =>
                    {
                        aiQuote = GameManager.VsAI ? MonoSingleton<StoreManager>.instance.devises[UnityEngine.Random.Range(0, MonoSingleton<StoreManager>.instance.devises.Length)].Id
                                                   : ownedQuotes[UnityEngine.Random.Range(0, ownedQuotes.Count)];
                    };

                    Utils.CheckLoopFinality(check, ref aiQuote, randFunc);
                    return LocalizationManager.GetLocalizedText(aiQuote, true);
                }
            }
        }

        // This is just a try, I don't know if it's fair enough.
        return LocalizationManager.GetLocalizedText(StoreManager.CurrentQuote, true);
    }

    /// <summary>
    /// Acts only when the opponent congratulated this player and no bonus has been received yet.
    /// </summary>
    public void ParseCongrats
        (bool playerCongratulatedOpponent,
            bool opponentCongratulatedPlayer,
            bool playerAlreadyReceivedBonus)
    {
        if (opponentCongratulatedPlayer && !playerAlreadyReceivedBonus)
            ReceiveCongrats();
    }

    /// <summary>
    /// Makes the button non-interactable and fades its child images to alpha 0.21 with their RGB
    /// kept; the button's own Image is skipped.
    /// </summary>
    void DisableButton(Button b)
    {
        b.interactable = false;
        Image[] buttonImageChildren = b.gameObject.GetComponentsInChildren<Image>();
        for (int i=0; i < buttonImageChildren.Length; i++)
            if (buttonImageChildren[i] != b.GetComponent<Image>())
                buttonImageChildren[i].color = new Color(buttonImageChildren[i].color.r, buttonImageChildren[i].color.g, buttonImageChildren[i].color.b, 0.21f);
    }

    /// <summary>
    /// Routes panel button clicks. The favorite button only acts while the palace is not yet
    /// favorited, and any other button only logs a warning.
    /// </summary>
    public void OnClick(Button b)
    {
        if (b == reportIssueButton)
        {
            reportIssuePanel.GetComponent<Animator>().SetTrigger("Open");
        }
        else if (b == closeIssuesButton)
        {
            reportIssuePanel.GetComponent<Animator>().SetTrigger("Close");
        }

        else if (b == favoriteButton && !HasMadePalaceFavorite)
        {
            StartCoroutine(FavoritePalaceCR());
        }
        else if (b == congratsButton)
        {
            SendCongrats();
        }
        else
        {
            Debug.LogWarning("Player clicked an unkown button: " + b);
        }
    }

    /// <summary>
    /// Local effects come first, then the call goes to the other clients. HasCongratulatedOpponent
    /// later stops OnOpponentLeftOnDuelEndPanel from disabling the button.
    /// </summary>
    public void SendCongrats()
    {
        DisableButton(congratsButton);
        congratsButton.gameObject.GetComponentInChildren<LocalizedText>().UpdateKey("DUELS_END_CONGRATS_YOUDID");
        congratsText.SetTrigger("Flash");

        MyAvatar.BeHappy();
        xpBubbles.GiveXP(WinnerIsMe);
        HasCongratulatedOpponent = true;


        NetworkManager.instance.photonView.RPC("RpcSendCongrats", PhotonTargets.Others);
    }

    /// <summary>
    /// Shows the opponent's congratulation object that matches their role, makes their avatar
    /// happy, and grants and saves 5 XP.
    /// </summary>
    public void ReceiveCongrats()
    {
        (WinnerIsMe ? opponentLoserCongrats : opponentWinnerCongrats).SetActive(true);
        TheirAvatar.BeHappy();
        xpBubbles.GiveXP(!WinnerIsMe);
        HasBeenCongratulated = true;

        SaveManager.ExperienceAdd(5);
        SaveManager.SaveCongratsReceived();
    }

    /// <summary>
    /// Once the report is sent, ticks no longer toggle. The send button and its two labels are
    /// enabled while at least one tick is on.
    /// </summary>
    public void OnClickIssue(int i)
    {
        if (reportSent)
        {
            return;
        }
        issueTicks[i].SetActive(!issueTicks[i].activeSelf);
        if (CountIssues() > 0)
        {
            sendIssueButton.interactable = true;
            sendIssueButton.gameObject.GetComponentInChildren<Text>().color = CustomColors.buttonBeige;
            sendIssueButton.gameObject.GetComponentInChildren<Text>().transform.GetChild(0).GetComponent<Text>().color = CustomColors.lightPurple;
        }
        else
        {
            sendIssueButton.interactable = false;
            sendIssueButton.gameObject.GetComponentInChildren<Text>().color = disabledTextColor;
            sendIssueButton.gameObject.GetComponentInChildren<Text>().transform.GetChild(0).GetComponent<Text>().color = disabledTextColor;

        }
    }

    /// <summary>
    /// A hold only starts while sending is enabled; OnRelease resets the fill and counter, so a
    /// release before 0.8 s cancels.
    /// </summary>
    public void OnHold(Button b)
    {
        if (sendIssueButton.interactable)
        {
            isSendingReport = true;
        }
    }

    public void OnRelease(Button b)
    {
        isSendingReport = false;
        sendIssueFill.fillAmount = 0;
        counter = 0;
    }


    void Update()
    {
        // Both halos turn around z at their speed in degrees per second, independent of frame
        // rate.
        halo1.Rotate(0, 0, halo1RotationSpeed * Time.deltaTime);
        halo2.Rotate(0, 0, halo2RotationSpeed * Time.deltaTime);

        if (incrementWinner)
        {
            incrementCounter += Time.deltaTime;
            // The gain is spread over incrementTime: with delta 20 over 1.5 s, a 0.015 s frame
            // adds 0.2. The final text snaps to the exact target because the summed floats can
            // miss it.
            float increment = winnerDeltaElo * Time.deltaTime / incrementTime;
            winnerTempElo += increment;
            winnerElo.text = Mathf.RoundToInt(winnerTempElo).ToString() + eloChar;
            if (incrementCounter >= incrementTime)
            {
                incrementWinner = false;
                winnerElo.text = winnerTargetElo.ToString() + eloChar;
            }
        }

        if (incrementLoser)
        {
            incrementCounterLoser += Time.deltaTime;
            // Same spread for the loss, subtracted; the text snaps to loserTargetElo when time
            // runs out.
            float increment = loserDeltaElo * Time.deltaTime / incrementTimeLoser;
            loserTempElo -= increment;
            loserElo.text = Mathf.RoundToInt(loserTempElo).ToString() + eloChar;
            if (incrementCounterLoser >= incrementTimeLoser)
            {
                incrementLoser = false;
                loserElo.text = loserTargetElo.ToString() + eloChar;
            }
        }

        if (isSendingReport)
        {
            counter += Time.deltaTime;
            sendIssueFill.fillAmount = counter/sendReportTimeToCompletion;
            // After 0.8 s of holding, the report sends the state of the first three ticks, so
            // issueTicks needs at least three entries. The button then stays disabled and
            // reportSent blocks further ticks.
            if (counter >= sendReportTimeToCompletion)
            {
                isSendingReport = false;
                NetworkManager.ReportEndGameIssue(issueTicks[0].activeSelf, issueTicks[1].activeSelf, issueTicks[2].activeSelf);
                sendIssueFill.fillAmount = 0;
                sendReportText.gameObject.SetActive(false);
                reportSentText.gameObject.SetActive(true);
                sendIssueButton.interactable = false;
                reportSent = true;
            }
        }
    }

    /// <summary>
    /// Counts the ticks that are active; OnClickIssue uses this count to enable or disable the send
    /// button.
    /// </summary>
    int CountIssues()
    {
        int output = 0;
        for (int i=0; i < issueTicks.Length; i++)
        {
            output += issueTicks[i].activeSelf ? 1 : 0;
        }
        return output;
    }

    /// <summary>
    /// These two only raise the flags; Update performs the counting.
    /// </summary>
    public void StartIncrementingWinnerElo()
    {
        incrementWinner = true;
    }

    public void StartDecrementingLoserElo()
    {
        incrementLoser = true;
    }

    public void StartTalking()
    {
        StartCoroutine(WinnerTalkCR());
    }

    /// <summary>
    /// Waits 0.2 s, starts the Speaking animation, plays the winner avatar's medium voice clip and
    /// writes winnerDevise. It then waits until the bubble has finished writing and 2 s more before
    /// stopping the animation.
    /// </summary>
    IEnumerator WinnerTalkCR()
    {
        yield return new WaitForSeconds(0.2f);
        vizirTalking.SetBool("Speaking", true);
        SoundManager.PlayClip(new VoiceClip(winnerAvatar.Vizir.voice.mediumClip));
        TextBubbleDisplay.WriteToBubble(bubbleText, winnerDevise);
        while (TextBubbleDisplay.IsWritingText)
            yield return null;
        
        yield return new WaitForSeconds(2f);
        vizirTalking.SetBool("Speaking", false);

    }


    IEnumerator CloseIssuesPanelCR()
    {
        yield return new WaitForSeconds(0.33f);
        reportIssuePanel.GetComponent<Animator>().SetTrigger("Close");
    }

    public UI_MiniPalace m_miniPalacePrefab;
    /// <summary>
    /// Created in Start by InstantiateMiniPalace; FavoritePalaceCR needs it to be non-null.
    /// </summary>
    UI_MiniPalace m_miniPalace = null;
    public RectTransform m_miniPalaceParent;

    /// <summary>
    /// Disables the button, shows the favoriting mini palace, saves the favorite and sets the flag.
    /// After 0.2 s it plays the miniature's Fav animation, hiding the mini palace background and
    /// showing it again after 1 s.
    /// </summary>
    IEnumerator FavoritePalaceCR()
    {
        DisableButton(favoriteButton);
        m_miniPalace.DisplayFavorisingMiniPalace(LevelManager.LevelInfos);
        SaveManager.MakePalaceFavorite(PalaceController.CurrentLevelFile);
        HasMadePalaceFavorite = true;
        yield return new WaitForSeconds(0.2f);
        palaceMiniature.SetActive(true);
        palaceMiniature.GetComponent<Animator>().SetTrigger("Fav");
        m_miniPalace.m_background.gameObject.SetActive(false);
        Utils.WaitAndMakeAction(1, () => m_miniPalace.m_background.gameObject.SetActive(true));
    }

    void InstantiateMiniPalace()
    {
        m_miniPalace = Instantiate(m_miniPalacePrefab);
        // With worldPositionStays false, the prefab keeps its local layout under the parent.
        m_miniPalace.transform.SetParent(m_miniPalaceParent, false);
    }

    /// <summary>
    /// Only ranked duels where this player has not yet congratulated get the opponent-left state.
    /// </summary>
    public void OnOpponentLeftOnDuelEndPanel()
    {
        if (NetworkManager.Ranked && !HasCongratulatedOpponent)
        {
            DisableCongratulationButton(false);
        }
    }

    /// <summary>
    /// Stops the Animator, then sets the text key, color and shadow: abandon uses the abandon key
    /// in red, and leaving uses the opponent-left key in beige.
    /// </summary>
    void DisableCongratulationButton(bool becauseOfAbandon)
    {
        congratsText.enabled = false;
        DisableButton(congratsButton);
        congratsText.GetComponent<LocalizedText>().UpdateKey(becauseOfAbandon ? "DUELS_END_ABANDON" : "DUELS_END_OPPONENTLEFT" );
        congratsText.GetComponent<Text>().color = becauseOfAbandon ? Color.red : CustomColors.buttonBeige;
        congratsText.GetComponent<Shadow>().enabled = true;
    }
}
