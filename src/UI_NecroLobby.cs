/*
 * Runs a two-player friend duel lobby screen. It shows each side's presence, name, ready state and
 * avatar, and lets a player switch between the simple and binary mode and pick a level type on a
 * slider, with a mini palace preview. It also runs a chat and launches the game once both players
 * are ready. Local actions update this screen and then call NetworkManager request methods, while
 * the public On…, Set… and ToggleReady methods apply changes from the other side. Many steps are
 * spaced out with coroutines and timed waits. The ready button only becomes usable after a
 * handshake: both sides must finish showing their avatars and authorize each other.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using static Mellarel.Global.Events;

public class UI_NecroLobby : MonoBehaviour
{
    #region Sliders
    public UI_Slider m_sliderPrefab;
    public RectTransform m_sliderParent;
    /// <summary>
    /// Created from the prefab in Awake. Its selected choice is the level type that TypeLevelChange
    /// and WaitAndStartGame read.
    /// </summary>
    private UI_Slider m_slider;
    #endregion

    #region Palace
    public UI_MiniPalace m_miniPalacePrefab;
    public RectTransform m_miniPalaceParent;
    /// <summary>
    /// Preview of the chosen level. Awake hands it the slider.
    /// </summary>
    private UI_MiniPalace m_miniPalace;
    #endregion

    #region Texts
    public Image m_backgroundKeyboardOpen;
    public Text m_friendLobbyName;
    /// <summary>
    /// Stored by OnPlayerJoinedNecroLobbyCR and copied into m_friendLobbyName on the next OnEnable.
    /// </summary>
    private string m_lobbyName;

    public Text m_playerName;
    public GameObject m_waitPlayerImage;
    public Image m_playerIsReadyImage;
    public Image m_playerIsUnreadyImage;
    public Image m_waitPlayerInterrogationImage;
    /// <summary>
    /// Set by SetLobby when the player name is non-empty. ToggleReady shows the ready or unready
    /// image only while this is true.
    /// </summary>
    bool m_playerHere;

    public Text m_opponentName;
    public GameObject m_waitOpponentImage;
    public Image m_opponentIsReadyImage;
    public Image m_opponentIsUnreadyImage;
    public Image m_waitOpponentInterrogationImage;
    /// <summary>
    /// Same rule as m_playerHere, for the opponent slot.
    /// </summary>
    bool m_opponentHere;

    public LocalizedText m_readyText;

    /// <summary>
    /// The local and remote ready flags counted by NbPlayersReady. Every SetLobby, BinaryChange and
    /// TypeLevelChange call clears them.
    /// </summary>
    bool m_playerReady;
    bool m_opponentReady;
    #endregion

    #region Start Button
    public Image m_readyImageButton;
    #endregion

    #region Duel Mode
    public Animator m_duelModeAnimator;
    public Text[] m_simpleTextsNecroLobby;
    public Text[] m_binaryTextsNecroLobby;
    #endregion

    #region VaynaColors
    /// <summary>
    /// Colour for the name of an empty slot. SetLobby applies it to either name when that side is
    /// absent.
    /// </summary>
    public Color m_waitingOpponentColor;
    #endregion

    #region Vizir
    public VizirAvatarController localVizir;
    public VizirAvatarController opponentVizir;
    public Animator localVizirChatMarker;
    public Animator opponentVizirChatMarker;

    public Animator localVizirPanelAnimator;
    public Animator opponentVizirPanelAnimator;
    #endregion

    #region Coroutines
    /// <summary>
    /// The running BinaryChangeCR, kept so that a newer BinaryChange can stop it before starting
    /// another.
    /// </summary>
    private Coroutine binaryChangeCR;
    #endregion

    #region awake/enable
    private void Awake()
    {
        // The slider and the mini palace are instantiated once for the lifetime of this component.
        // Setting the slider callback routes a user's level type choice to OnTypeLevelChanged.
        m_slider = Instantiate(m_sliderPrefab);
        m_slider.transform.SetParent(m_sliderParent, false);
        m_slider.InitializeValues(true, false, true, false);
        m_slider.OnTypeLevelChanged = OnTypeLevelChanged;

        m_miniPalace = Instantiate(m_miniPalacePrefab);
        m_miniPalace.transform.SetParent(m_miniPalaceParent, false);
        m_miniPalace.DisplayBasicMiniPalace();
        m_miniPalace.Slider = m_slider;

        localVizir.SetScale(1f);
        opponentVizir.SetScale(1f);
    }

    /// <summary>
    /// Runs each time the lobby is shown again.
    /// </summary>
    private void OnEnable()
    {
        // Cleared so that opponent events arriving before the local join sequence ends leave the
        // player slot empty in SetLobby.
        m_playerJoinedAndSetLobby = false;

        GameManager.Online = true;
        // Shows the name stored by the last join. Before any join this is null.
        m_friendLobbyName.text = m_lobbyName;

        StartCoroutine(OnEnableCR());

        // When binary mode is already on, one step of the mode carousel is played so the binary
        // text comes into view.
        if (GameManager.BinaryMode)
        {
            MoveDuelModeNecroLobby(true);
        }
    }

    /// <summary>
    /// Waits until the slider has its choices. The Favorite choice is enabled only if at least one
    /// favorite level is saved.
    /// </summary>
    private IEnumerator OnEnableCR()
    {
        while (!m_slider.ChoicesSet) yield return null;

        m_slider.EnableChoice((int)GameManager.eTypeLevel.Favorite, SaveManager.FavoriteLevels.Count > 0);

        // Applies the values stored by WaitAndSetInfos exactly once. The opponent is shown as
        // already present, with iAmJoining true, so there is no join animation or chat message.
        // The mode follows 0.33 s later.
        if (waitAndSet)
        {
            OnOpponentHere(waitAndName, true);
            yield return new WaitForSeconds(0.33f);
            VisualChangeMode(waitAndBinary);
            waitAndSet = false;
        }
    }
    #endregion

    #region update
    /// <summary>
    /// Polls the touch keyboard every frame. This detects when a chat message is submitted and
    /// keeps the chat marker in sync with the keyboard.
    /// </summary>
    private void Update()
    {
        CheckSendChatMessage();
        CheckVirtualKeyboard();
    }
    #endregion

    #region Wait And Set
    private bool waitAndSet;
    private string waitAndName;
    private bool waitAndBinary;
    /// <summary>
    /// Only stores the values. OnEnableCR reads them, so they take effect on the next enable of the
    /// lobby.
    /// </summary>
    public void WaitAndSetInfos(string name, bool binary)
    {
        waitAndSet = true;
        waitAndName = name;
        waitAndBinary = binary;
    }
    #endregion

    #region Ready
    /// <summary>
    /// When the button is enabled, both permission flags are reset. SetLobby then redraws both
    /// names from the save and the opponent, which also marks both players unready. Disabling the
    /// button changes only its interactability.
    /// </summary>
    public void ActivateReadyButton(bool activate)
    {
        m_readyImageButton.GetComponent<Button>().interactable = activate;

        if (activate)
        {
            opponentCanToggleReady = false;
            playerCanToggleReady = false;

            SetLobby(SaveManager.PlayerSaveInfo.pseudo, GameManager.Opponent.Pseudo, true, true);
        }
    }

    /// <summary>
    /// Handshake flags. playerCanToggleReady is set in OnShowVizirEnd once an opponent is present,
    /// and opponentCanToggleReady is set in OpponentCanToggleReady. Whichever flag arrives second
    /// enables the ready button.
    /// </summary>
    private bool opponentCanToggleReady;
    private bool playerCanToggleReady;

    /// <summary>
    /// Counts ready players from 0 to 2. For example, player ready and opponent not gives 1;
    /// ToggleReady writes this count into m_readyText.
    /// </summary>
    int NbPlayersReady() { return (!m_playerReady && !m_opponentReady ? 0 : (m_playerReady && m_opponentReady ? 2 : 1)); }
    bool PlayersAreReady() { return NbPlayersReady() == 2; }

    /// <summary>
    /// Passes canStart false, so this never launches a game. A chat info line appears only for a
    /// side that was ready before.
    /// </summary>
    void MarkBothPlayerAsUnready()
    {
        ToggleReady(true, false, false);
        ToggleReady(false, false, false);
    }
    #endregion

    #region initialisation
    /// <summary>
    /// The coroutine runs on the NetworkManager instance, because Unity cannot start a coroutine on
    /// this object while it is inactive.
    /// </summary>
    public void InitNecroLobby(bool binary, GameManager.eTypeLevel mode)
    {
        Debug.Log("InitNecroLobby, " + binary + ", " + mode);
        NetworkManager.instance.StartCoroutine(InitNecroLobbyCR(binary, mode));
    }

    /// <summary>
    /// Waits up to 2 seconds, counted with Time.deltaTime, for the lobby to become active, and
    /// gives up with an error otherwise. It then applies the opponent's mode and level type without
    /// picking a local created or favorite level, and asks the opponent for its level.
    /// </summary>
    private IEnumerator InitNecroLobbyCR(bool binary, GameManager.eTypeLevel mode)
    {
        float elapsedTime = 0f;
        while(!gameObject.activeSelf && elapsedTime < 2f)
        {
            yield return null;
            elapsedTime += Time.deltaTime;
        }

        if(!gameObject.activeSelf)
        {
            Debug.LogError("Necro Lobby is still not active ?");
            yield break;
        }

        ResetOpponentSkin();
        localVizir.ApplySkin(VizirManager.MainVizir, null);

        BinaryChange(binary);

        TypeLevelChange(mode, false, true);
        GameManager.ReinitialiseLevelMemory();
        NetworkManager.RequestLevelFromOpponent();
    }

    /// <summary>
    /// Rebuilds both slots from the two names, where an empty or null name means the slot is
    /// absent. The ready images are hidden. The unready image shows for present sides, and the
    /// waiting images for absent ones. With the handle…Skin flags false, the avatars are left as
    /// they are.
    /// </summary>
    private void SetLobby(string playerName, string opponentName, bool handleLocalSkin, bool handleOpponentSkin)
    {
        m_playerHere = !string.IsNullOrEmpty(playerName);
        m_playerIsReadyImage.gameObject.SetActive(false);
        m_playerIsUnreadyImage.gameObject.SetActive(m_playerHere);
        m_waitPlayerImage.SetActive(!m_playerHere);
        m_waitPlayerInterrogationImage.gameObject.SetActive(!m_playerHere);

        m_opponentHere = !string.IsNullOrEmpty(opponentName);
        m_opponentIsReadyImage.gameObject.SetActive(false);
        m_opponentIsUnreadyImage.gameObject.SetActive(m_opponentHere);
        m_waitOpponentImage.SetActive(!m_opponentHere);
        m_waitOpponentInterrogationImage.gameObject.SetActive(!m_opponentHere);

        m_playerName.gameObject.SetActive(true);
        if (m_playerHere)
        {
            m_playerName.text = playerName;
            m_playerName.color = CustomColors.purple;
            if (handleLocalSkin) AttributePlayerSkin();
        }
        else
        {
            // An absent slot shows a localized waiting text. OnShowVizirEnd compares the opponent
            // name against that same localized string to decide whether the opponent is absent.
            m_playerName.GetComponent<LocalizedText>().UpdateKey("NECROLOBBY_WAITING");
            m_playerName.color = Color.black;
            if (handleLocalSkin) ResetPlayerSkin();
        }

        m_opponentName.gameObject.SetActive(true);
        if (m_opponentHere)
        {
            m_opponentName.text = opponentName;
            if (handleOpponentSkin) AttributeOpponentSkin();
        }
        else
        {
            m_opponentName.GetComponent<LocalizedText>().UpdateKey("NECROLOBBY_WAITING");
            if (handleOpponentSkin) ResetOpponentSkin();
        }

        m_playerName.fontStyle = (m_playerHere ? FontStyle.Normal : FontStyle.Italic);
        m_playerName.color = (m_playerHere ? CustomColors.localBlue : m_waitingOpponentColor);
        m_opponentName.fontStyle = (m_opponentHere ? FontStyle.Normal : FontStyle.Italic);
        m_opponentName.color = (m_opponentHere ? Color.black : m_waitingOpponentColor);

        // Any lobby rebuild clears both ready states.
        MarkBothPlayerAsUnready();
    }

    /// <summary>
    /// Sets one side's ready state and redraws the indicators. Chat info is posted only when the
    /// value actually changes, so a repeated state stays silent.
    /// </summary>
    public void ToggleReady(bool localPlayer, bool ready, bool canStart)
    {
        bool playerTookAction = false;
        bool opponentTookAction = false;

        if (localPlayer)
        {
            if(m_playerReady != ready) playerTookAction = true;
            m_playerReady = ready;
        }
        else
        {
            if(m_opponentReady != ready) opponentTookAction = true;
            m_opponentReady = ready;
        }

        m_playerIsReadyImage.gameObject.SetActive(m_playerHere && m_playerReady);
        m_playerIsUnreadyImage.gameObject.SetActive(m_playerHere && !m_playerReady);
        m_opponentIsReadyImage.gameObject.SetActive(m_opponentHere && m_opponentReady);
        m_opponentIsUnreadyImage.gameObject.SetActive(m_opponentHere && !m_opponentReady);
        m_readyText.UpdateText(NbPlayersReady().ToString());
        m_readyImageButton.color = (m_playerReady ? Color.yellow : Color.white);

        if (playerTookAction)
        {
            DisplayInfoChatMessage(m_playerName.text, m_playerReady ? UI_ChatMessageItem.eInfoMessage.Ready : UI_ChatMessageItem.eInfoMessage.Unready);
        }

        if (opponentTookAction)
        {
            DisplayInfoChatMessage(m_opponentName.text, m_opponentReady ? UI_ChatMessageItem.eInfoMessage.Ready : UI_ChatMessageItem.eInfoMessage.Unready);
        }

        // All clients show the launch panel and record the friend game. Only the Photon master
        // client chooses the level and starts. A local click passes canStart false, so a launch
        // depends on a caller that passes true.
        if (PlayersAreReady() && canStart)
        {
            MenuManager.ActivateWaitPanel("FRIENDDUEL_LAUNCHING_GAME", false);
            if (PhotonNetwork.isMasterClient) WaitAndStartGame();
            NetworkManager.RecordFriendGame();
        }
    }

    /// <summary>
    /// Stores the slider's level type, then acts after 1 s. Empty picks a random basic level.
    /// Favorite and Created load the content from the save if it is missing. New fetches this
    /// player's new levels and asks the opponent for theirs, and CrossNewLevelsListAndStartGame
    /// continues from there.
    /// </summary>
    void WaitAndStartGame()
    {
        var type = m_slider.GetSelected<GameManager.eTypeLevel>();
        GameManager.TypeLevel = type;

        Utils.WaitAndMakeAction(1f, () =>
        {
            switch (type)
            {
                case GameManager.eTypeLevel.Empty:
                    PalaceController.CurrentLevelFile = LevelManager.GetRandomStringBasicLevel();
                    CheckAndStartGame();
                    break;

                case GameManager.eTypeLevel.Favorite:
                case GameManager.eTypeLevel.Created:
                    if (string.IsNullOrEmpty(PalaceController.CurrentLevelContent)) PalaceController.CurrentLevelContent = SaveManager.GetLevelInfo(PalaceController.CurrentLevelFile).content;
                    CheckAndStartGame();
                    break;

                case GameManager.eTypeLevel.New:
                    GameManager.GetNewLevels((myNewLevels) =>
                    {
                        l_myNewLevels = myNewLevels;
                        NetworkManager.RequestOpponentNewLevels();
                    });
                    break;

                default:
                    Debug.LogError("unknow level type : " + type);
                    break;
            }
        });
    }

    /// <summary>
    /// This player's new levels, kept between the GetNewLevels callback and the opponent's reply.
    /// </summary>
    private List<string> l_myNewLevels = new List<string>();
    /// <summary>
    /// Chooses a level from both players' new-level lists. Example: mine {a, b} and the opponent's
    /// {b, c} share {b}, so b is used. With {a} and {c}, a random pick from {a, c} is used. If both
    /// lists are empty, a random certified level name is fetched after a connection check.
    /// </summary>
    public void CrossNewLevelsListAndStartGame(List<string> opponentNewLevels)
    {
        var res = l_myNewLevels.Intersect(opponentNewLevels).ToList();
        if (res.Count > 0)
        {
            PalaceController.CurrentLevelFile = Utils.GetRandomElementOfList(res);
            CheckAndStartGame();
        }
        else
        {
            // if no new level in common, we take one between each new levels
            if (l_myNewLevels.Count > 0 || opponentNewLevels.Count > 0)
            {
                PalaceController.CurrentLevelFile = Utils.GetRandomElementOfList(l_myNewLevels.Concat(opponentNewLevels).ToList());
                CheckAndStartGame();
            }
            else
            {
                // if no new level each from both joueurs, we take a certified one
                NetworkManager.CheckMellarelConnectionAndMakeAction(() =>
                {
                    NetworkManager.GetRandomCertifiedLevelName((levelName) =>
                    {
                        PalaceController.CurrentLevelFile = levelName;
                        CheckAndStartGame();
                    });
                }, true);
            }
        }
    }

    /// <summary>
    /// Stops with an error when neither level content nor file is set. Otherwise it starts only if
    /// both players are still ready, because a player may have unreadied during the delay or the
    /// fetch.
    /// </summary>
    void CheckAndStartGame()
    {
        if (string.IsNullOrEmpty(PalaceController.CurrentLevelContent) && string.IsNullOrEmpty(PalaceController.CurrentLevelFile))
        {
            Debug.LogError("Content and level still null or empty");
            return;
        }

        if (PlayersAreReady()) NetworkManager.StartFriendGame(!GameManager.BinaryMode, PalaceController.CurrentLevelFile, PalaceController.CurrentLevelContent);
    }

    /// <summary>
    /// The player slot is filled only once the local join sequence has finished. When this side is
    /// the one joining, the opponent panel appears at once. Otherwise the animated arrival runs on
    /// the GameManager instance, which does not depend on this object being active.
    /// </summary>
    public void OnOpponentHere(string opponentName, bool iAmJoining)
    {
        SetLobby(m_playerJoinedAndSetLobby ? SaveManager.PlayerSaveInfo.pseudo : string.Empty, opponentName, true, true);

        if(!iAmJoining)
            MonoSingleton<GameManager>.instance.StartCoroutine(OnOpponentComesCR(opponentName));
        else
            ShowVizirNow(false, true);
    }

    /// <summary>
    /// Hides the opponent's slot info, waits 0.5 s, then plays the show animation and posts the
    /// join message.
    /// </summary>
    IEnumerator OnOpponentComesCR(string opponentName)
    {
        DeactivatePlayerInfo(false);
        yield return new WaitForSeconds(0.5f);
        ShowVizir(false, true);
        DisplayInfoChatMessage(opponentName, UI_ChatMessageItem.eInfoMessage.Join);
    }

    bool m_playerJoinedAndSetLobby;
    /// <summary>
    /// Resets the join flag and disables the ready button. The sequence runs on NetworkManager
    /// because the lobby may still be inactive.
    /// </summary>
    public void OnPlayerJoinedNecroLobby(string lobbyName, string playerName, bool joiningFromMainMenu)
    {
        m_playerJoinedAndSetLobby = false;
        ActivateReadyButton(false);
        NetworkManager.instance.StartCoroutine(OnPlayerJoinedNecroLobbyCR(lobbyName, playerName, joiningFromMainMenu));
    }

    /// <summary>
    /// Stores the lobby name, closes the wait panel and clears the duel menu. After 0.15 s it
    /// triggers the canvas transition: two triggers when coming from the main menu, one when
    /// reopening after a game. The chat and both slots are then cleared.
    /// </summary>
    IEnumerator OnPlayerJoinedNecroLobbyCR(string lobbyName, string playerName, bool joiningFromMainMenu)
    {
        m_lobbyName = lobbyName;

        MenuManager.DeactivateWaitPanel();

        MenuManager.UIMainController.m_duelMenuPage.gameObject.GetComponent<DuelsMenuController>().DeactivateEverything();
        yield return new WaitForSeconds(0.15f);

        if (joiningFromMainMenu)
        {
            MenuManager.UIMainController.canvasAnimator.SetTrigger("fromDuals");
            MenuManager.UIMainController.canvasAnimator.SetTrigger("toSimpleDual");
        }
        else
        {
            MenuManager.UIMainController.canvasAnimator.SetTrigger("reopenLobby");
        }

        ReinitialiseChatScroll();
        SetLobby(string.Empty, string.Empty, true, true);

        // The setup comes from saved settings when arriving from the main menu with no opponent,
        // and from the last game when reopening. When arriving from the main menu with an opponent
        // already here, neither applies.
        if (!GameManager.Opponent.IsHere && joiningFromMainMenu)
        {
            PrepareLobbyAfterSettings();
        }

        else if (!joiningFromMainMenu)
        {
            PrepareLobbyAfterLastGame();
        }

        // After 1.25 s both names are filled in and the opponent is asked for its mode and level
        // type. The local avatar is then shown, and the join flag is set last.
        yield return new WaitForSeconds(1.25f);
        SetLobby(playerName, GameManager.Opponent.IsHere ? GameManager.Opponent.Pseudo : string.Empty, true, true);

        NetworkManager.RequestInfoToInitNecroLobby();
        DeactivatePlayerInfo(true);
        yield return new WaitForSeconds(0.5f);
        ShowVizir(true, true);
        DisplayInfoChatMessage(playerName, UI_ChatMessageItem.eInfoMessage.Join);
        localVizir.ApplySkin(VizirManager.MainVizir, null);
        m_playerJoinedAndSetLobby = true;
        yield return new WaitForSeconds(0.1f);
    }

    public void OnOpponentJoinedNecroLobby(string opponentName)
    {
        // Keeps the current player name text, but only if the local join has finished.
        SetLobby(m_playerJoinedAndSetLobby ? m_playerName.text : string.Empty, opponentName, true, true);
        DeactivatePlayerInfo(false);
    }

    public void GiveInfoToInitNecroLobby()
    {
        // Sends this side's mode and level type (as an int) so the other side can pass them to
        // InitNecroLobby.
        NetworkManager.RequestInitNecroLobby(GameManager.BinaryMode, (int)GameManager.TypeLevel);
    }

    /// <summary>
    /// Clears the opponent slot, hides its panel at once and posts a leave message.
    /// </summary>
    public void OnOpponentLeftNecroLobby(string opponentName)
    {
        ActivateReadyButton(false);
        SetLobby(m_playerJoinedAndSetLobby ? m_playerName.text : string.Empty, string.Empty, true, true);
        ShowVizirNow(false, false);
        DisplayInfoChatMessage(opponentName, UI_ChatMessageItem.eInfoMessage.Leave);

        var typeLevel = m_slider.GetSelected<GameManager.eTypeLevel>();

        // If Created or Favorite is selected but SelectedLevel is null, the lobby falls back to
        // Empty and resets the level memory.
        bool favOrCreatedSelected = typeLevel == GameManager.eTypeLevel.Created || typeLevel == GameManager.eTypeLevel.Favorite;
        if (favOrCreatedSelected && SelectedLevel == null)
        {
            TypeLevelChange(GameManager.eTypeLevel.Empty, true, true);
            GameManager.ReinitialiseLevelMemory();
        }

        ResetOpponentSkin();
        VizirManager.ResetOpponents();
    }

    void PrepareLobbyAfterSettings()
    {
        // The saved solo flag is inverted to get the binary mode.
        PrepareLobby(SaveManager.SettingsSaveInfo.typeLevel, !SaveManager.SettingsSaveInfo.solo, null);
    }

    void PrepareLobbyAfterLastGame()
    {
        PrepareLobby(GameManager.LastFriendGameLevelType, GameManager.LastFriendGameWasBinary, GameManager.LastFriendGameFavoriteLevel);
    }

    /// <summary>
    /// The outer PredicatedEvent is given activeInHierarchy as its condition, and the mode is
    /// applied in its action. The level type is applied in a nested PredicatedEvent conditioned on
    /// the slider's ChoicesSet. The favorite selection sits in the outer action, not the nested
    /// one.
    /// </summary>
    void PrepareLobby(GameManager.eTypeLevel levelType, bool binary, string favoriteName)
    {
        new PredicatedEvent(() =>
        {
            return gameObject.activeInHierarchy;
        }, () =>
        {
            BinaryChange(binary);

            new PredicatedEvent(() => { return m_slider.ChoicesSet; }, () => {
                TypeLevelChange(levelType, true, true);
                // If Favorite is requested with no saved favorites, the slider's Favorite stroke
                // is forced off.
                if(levelType == GameManager.eTypeLevel.Favorite && SaveManager.FavoriteLevels.Count == 0)
                {
                    m_slider.ForceStrokeOff(GameManager.eTypeLevel.Favorite);
                }
            });

            if (favoriteName != null) SelectFavoritePalace(favoriteName);
        });
    }

    void AttributeOpponentSkin()
    {
        // Without an opponent skin, the method returns and leaves the avatar's visibility
        // unchanged.
        if (VizirManager.MainOpponent.skin == null) return;

        opponentVizir.gameObject.SetActive(true);
        opponentVizir.ApplySkin(VizirManager.MainOpponent, null);
    }

    void ResetOpponentSkin()
    {
        opponentVizir.gameObject.SetActive(false);
    }
    void AttributePlayerSkin()
    {
        localVizir.gameObject.SetActive(true);
        localVizir.ApplySkin(VizirManager.MainVizir, null);
    }

    void ResetPlayerSkin()
    {
        localVizir.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides one side's unready image, name and waiting image before its show animation plays.
    /// </summary>
    void DeactivatePlayerInfo(bool me)
    {
        (me ? m_playerIsUnreadyImage : m_opponentIsUnreadyImage).gameObject.SetActive(false);
        (me ? m_playerName : m_opponentName).gameObject.SetActive(false);
        (me ? m_waitPlayerImage : m_waitOpponentImage).gameObject.SetActive(false);
    }
    #endregion

    #region BinaryChange
    /// <summary>
    /// Flips the local state with canStart false, sends the new state to the opponent, and plays a
    /// sound only when becoming ready.
    /// </summary>
    public void OnClickReadyNecroLobby()
    {
        ToggleReady(true, !m_playerReady, false);
        NetworkManager.RequestToggleReady(m_playerReady);

        if (m_playerReady)
            SoundManager.PlayClip(SoundManager.Necrolobby_ready,0);
    }

    /// <summary>
    /// The arrow only sets the carousel direction. The mode always flips and is sent to the
    /// opponent.
    /// </summary>
    public void OnClickArrowNecroLobby(bool left)
    {
        MoveDuelModeNecroLobby(left);
        bool newBinary = !GameManager.BinaryMode;
        BinaryChange(newBinary);
        NetworkManager.RequestBinaryChange(newBinary);
    }

    /// <summary>
    /// Applies a mode change only when it differs from the current one. Unlike BinaryChange, it
    /// does not mark players unready or check the visible text.
    /// </summary>
    public void VisualChangeMode(bool binary)
    {
        if (binary != GameManager.BinaryMode)
        {
            GameManager.BinaryMode = binary;
            MoveDuelModeNecroLobby(true);
        }
    }

    public void OnClickQuitNecroLobby()
    {
        MenuManager.UIMainController.OnClickReturnMainMenu();
    }

    /// <summary>
    /// Returns the first text with alpha exactly 1, searching the simple texts before the binary
    /// ones. It returns null while the animator is between texts.
    /// </summary>
    Text GetActiveModeText()
    {
        for (int i = 0; i < m_simpleTextsNecroLobby.Length; i++)
            if (m_simpleTextsNecroLobby[i].color.a == 1f) return m_simpleTextsNecroLobby[i];

        for (int i = 0; i < m_binaryTextsNecroLobby.Length; i++)
            if (m_binaryTextsNecroLobby[i].color.a == 1f) return m_binaryTextsNecroLobby[i];

        return null;
    }

    /// <summary>
    /// Stops the previous check so only the latest mode is verified, then marks both players
    /// unready.
    /// </summary>
    public void BinaryChange(bool binary)
    {
        GameManager.BinaryMode = binary;
        if (binaryChangeCR != null) StopCoroutine(binaryChangeCR);
        binaryChangeCR = StartCoroutine(BinaryChangeCR(binary));
        MarkBothPlayerAsUnready();
    }

    /// <summary>
    /// After 0.1 s, waits for a fully visible mode text. If that text belongs to the other mode,
    /// for example binary true while a simple text shows, the carousel moves in a random direction.
    /// </summary>
    private IEnumerator BinaryChangeCR(bool binary)
    {
        yield return new WaitForSeconds(0.1f);

        Text active = GetActiveModeText();
        while (active == null)
        {
            yield return null;
            active = GetActiveModeText();
        }

        if ((m_simpleTextsNecroLobby.Contains(active) && binary)
            || (m_binaryTextsNecroLobby.Contains(active) && !binary))
        {
            MoveDuelModeNecroLobby(UnityEngine.Random.value < 0.5f);
        }
    }

    void MoveDuelModeNecroLobby(bool left)
    {
        m_duelModeAnimator.SetTrigger(left ? "Left" : "Right");
    }
    #endregion

    #region LevelChange
    /// <summary>
    /// Static, so it is shared by every lobby instance. It is set whenever a created or favorite
    /// level is chosen on this side.
    /// </summary>
    public static SaveManager.LevelInfo SelectedLevel = null;
    /// <summary>
    /// Sets the global level type and the slider, marks both players unready, and updates the
    /// preview. With changeLevelIfCreatedOrFavorite false, Created and Favorite keep whatever level
    /// is already set.
    /// </summary>
    public void TypeLevelChange(GameManager.eTypeLevel typeLevel, bool changeLevelIfCreatedOrFavorite = true, bool reinitLevelMemory = true)
    {
        GameManager.TypeLevel = typeLevel;
        m_slider.SetSelectedWithoutCallback((int)typeLevel);
        MarkBothPlayerAsUnready();

        if (reinitLevelMemory)
            GameManager.ReinitialiseLevelMemory();

        switch (typeLevel)
        {
            case GameManager.eTypeLevel.Empty:
                m_miniPalace.DisplayBasicMiniPalace();
                break;

            case GameManager.eTypeLevel.Created:
                if (changeLevelIfCreatedOrFavorite)
                {
                    if (SaveManager.CreatedLevels.Count == 0)
                        Debug.LogError("No created levels. This should be not selectable");
                    else
                    {
                        // With 3 created levels, Random.Range(0, 3) returns 0, 1 or 2, so every
                        // index is valid.
                        var randomLevel = SaveManager.CreatedLevels[UnityEngine.Random.Range(0, SaveManager.CreatedLevels.Count)];
                        m_miniPalace.DisplayMiniPalaceContent(randomLevel, UI_MiniPalace.eMode.OpenSelection);
                        PalaceController.CurrentLevelFile = randomLevel.file;
                        PalaceController.CurrentLevelContent = randomLevel.content;
                        SelectedLevel = randomLevel;
                        NetworkManager.GiveLevelToOpponent(randomLevel);
                    }
                }
                break;
            case GameManager.eTypeLevel.Favorite:
                if (changeLevelIfCreatedOrFavorite)
                {
                    if (SaveManager.FavoriteLevels.Count > 0)
                    {
                        var mainPalace = MenuManager.UIMainController.FavoriteFavoritePalace;
                        // Prefers the main controller's FavoriteFavoritePalace and otherwise picks
                        // a random saved favorite.
                        SelectFavoritePalace(mainPalace != null ? mainPalace : SaveManager.FavoriteLevels[UnityEngine.Random.Range(0, SaveManager.FavoriteLevels.Count)]);
                    }
                    else
                    {
                        m_slider.ForceStrokeOff(GameManager.eTypeLevel.Favorite);
                    }
                }
                break;
            case GameManager.eTypeLevel.New:
                m_miniPalace.DisplayNewMiniPalace();
                break;
            default:
                Debug.LogError("Unknown type : " + typeLevel);
                break;
        }

        // Empty and New need no palace chooser, so an open one is closed.
        if (typeLevel == GameManager.eTypeLevel.Empty || typeLevel == GameManager.eTypeLevel.New)
        {
            if (MenuManager.UIMainController.choosePalace.IsOpen())
            {
                MenuManager.UIMainController.choosePalace.Close();
            }
        }
    }

    private void SelectFavoritePalace(string str)
    {
        SelectFavoritePalace(SaveManager.GetLevelInfo(str));
    }

    /// <summary>
    /// Updates the preview, the current level globals and SelectedLevel, then sends the level to
    /// the opponent.
    /// </summary>
    private void SelectFavoritePalace(SaveManager.LevelInfo level)
    {
        m_miniPalace.DisplayMiniPalaceContent(level, UI_MiniPalace.eMode.OpenSelection);
        PalaceController.CurrentLevelFile = level.file;
        PalaceController.CurrentLevelContent = level.content;
        SelectedLevel = level;
        NetworkManager.GiveLevelToOpponent(level);
    }

    /// <summary>
    /// The slider's callback picks a new level for the chosen type and tells the opponent about the
    /// type.
    /// </summary>
    void OnTypeLevelChanged()
    {
        var typelevel = m_slider.GetSelected<GameManager.eTypeLevel>();
        TypeLevelChange(typelevel, true, true);
        NetworkManager.RequestTypeLevelChange(typelevel);
    }

    /// <summary>
    /// Updates only the preview. The current level globals and SelectedLevel are left unchanged.
    /// </summary>
    public void SetMiniPalaceFromNetwork(string content, string fileName, SaveManager.eLevelType type)
    {
        m_miniPalace.DisplayMiniPalaceContent(content, UI_MiniPalace.eMode.OpenSelection, type, fileName);
    }

    public void SetMiniPalaceFromNetwork(SaveManager.LevelInfo level)
    {
        m_miniPalace.DisplayMiniPalaceContent(level, UI_MiniPalace.eMode.OpenSelection);
    }
    #endregion

    #region Chat
    public InputField chatInputField;
    public RectTransform m_chatMessageParentPanel;
    public UI_ChatMessageItem m_chatMessagePrefab;
    /// <summary>
    /// Holds every chat item created here, so that ReinitialiseChatScroll can destroy them.
    /// </summary>
    List<UI_ChatMessageItem> m_chatMessageList = new List<UI_ChatMessageItem>();

    TouchScreenKeyboard m_chatKeyboard;

    public RectTransform m_chatScrollView;
    public ScrollRect m_chatScrollRect;

    /// <summary>
    /// The typed text is read later by CheckSendChatMessage.
    /// </summary>
    public void OnClickAnswerChatMessage()
    {
        m_chatKeyboard = TouchScreenKeyboard.Open(string.Empty);
    }

    public void ReinitialiseChatScroll()
    {
        foreach (var mess in m_chatMessageList)
        {
            Destroy(mess.gameObject);
        }

        m_chatMessageList.Clear();
        // Resets the pivot to the top so a short chat starts at the top of the view.
        m_chatMessageParentPanel.pivot = new Vector2(0.5f, 1f);
    }

    /// <summary>
    /// Shows the dimming background while the keyboard is visible. When input is done, non-empty
    /// text is sent over the network and the keyboard is cleared so the text is sent once. It is
    /// not shown locally here; DisplayChatMessage does that.
    /// </summary>
    public void CheckSendChatMessage()
    {
        m_backgroundKeyboardOpen.gameObject.SetActive(m_chatKeyboard != null && m_chatKeyboard.status == TouchScreenKeyboard.Status.Visible);

        if(m_chatKeyboard != null && m_chatKeyboard.status == TouchScreenKeyboard.Status.Done)
        {
            if (!string.IsNullOrEmpty(m_chatKeyboard.text)) NetworkManager.RequestSendChatMessage(m_chatKeyboard.text);
            m_chatKeyboard = null;
        }
    }

    private void AddChatMessage(UI_ChatMessageItem message)
    {
        message.transform.SetParent(m_chatMessageParentPanel, false);
        m_chatMessageList.Add(message);

        // Forces the layout so the heights compared next are current.
        Canvas.ForceUpdateCanvases();

        // Once the content is taller than the view, the pivot moves to the bottom and the view
        // scrolls down so the newest message stays visible.
        if (m_chatMessageParentPanel.rect.height > m_chatScrollView.rect.height)
        {
            m_chatMessageParentPanel.pivot = new Vector2(0.5f, 0);
            m_chatScrollRect.verticalNormalizedPosition = 0;
        }
    }

    public void DisplayChatMessage(string pseudo, string message, bool fromMe)
    {
        StartCoroutine(DisplayChatMessageCR(pseudo, message, fromMe));
    }

    /// <summary>
    /// After 0.5 s the message is added and the speaking side's avatar plays its voice clip and
    /// talks for 1 s.
    /// </summary>
    IEnumerator DisplayChatMessageCR(string pseudo, string message, bool fromMe)
    {
        yield return new WaitForSeconds(0.5f);
        var newMessage = Instantiate(m_chatMessagePrefab);
        newMessage.SetChatMessage(pseudo, message);
        AddChatMessage(newMessage);
        VizirAvatarController speaking = fromMe ? localVizir : opponentVizir;
        SoundManager.PlayClip(new VoiceClip(speaking.Vizir.voice.shortClip), 0);
        SoundManager.PlayClip(SoundManager.Necrolobby_post, 0);
        speaking.SpeakForSeconds(1f, false);
    }

    /// <summary>
    /// Info messages appear at once, with no sound or avatar animation.
    /// </summary>
    void DisplayInfoChatMessage(string pseudo, UI_ChatMessageItem.eInfoMessage type)
    {
        var newMessage = Instantiate(m_chatMessagePrefab);
        newMessage.SetInfoMessage(pseudo, type);
        AddChatMessage(newMessage);
    }
    #endregion

    #region Vizir
    /// <summary>
    /// Animated show or hide of one side's avatar panel, with a join or leave sound.
    /// </summary>
    public void ShowVizir(bool me, bool show)
    {
        (me ? localVizirPanelAnimator : opponentVizirPanelAnimator).SetTrigger(show ? "Show" : "Hide");
        SoundManager.PlayClip(show ? SoundManager.Necrolobby_join : SoundManager.Necrolobby_leave,0);
    }

    /// <summary>
    /// The instant variant, with no sound.
    /// </summary>
    public void ShowVizirNow(bool me, bool show)
    {
        (me ? localVizirPanelAnimator : opponentVizirPanelAnimator).SetTrigger(show ? "ShowNow" : "HideNow");
    }

    /// <summary>
    /// Redraws both slots without touching the skins, treating an opponent name equal to the
    /// waiting text as absent, and enables the avatar's Animator. When an opponent is present, it
    /// authorizes the opponent to toggle ready. It enables the ready button if the opponent has
    /// already authorized this side.
    /// </summary>
    public void OnShowVizirEnd(bool me)
    {
        SetLobby(m_playerName.text, m_opponentName.text == LocalizationManager.GetLocalizedText("NECROLOBBY_WAITING") ? string.Empty : m_opponentName.text, false, false);
        
        (me ? localVizir : opponentVizir).GetComponent<Animator>().enabled = true;
        (me ? localVizir : opponentVizir).BeHappy();

        if(m_opponentName.text != LocalizationManager.GetLocalizedText("NECROLOBBY_WAITING"))
        { 
            NetworkManager.AuthorizeToggleReadyToOpponent();
            playerCanToggleReady = true;
            if (opponentCanToggleReady)
            {
                ActivateReadyButton(true);
            }
        }
    }

    /// <summary>
    /// The remote half of the handshake in OnShowVizirEnd.
    /// </summary>
    public void OpponentCanToggleReady()
    {
        opponentCanToggleReady = true;
        if (playerCanToggleReady)
        {
            ActivateReadyButton(true);
        }
    }

    bool KeyboardVisible { get { return TouchScreenKeyboard.visible; } }

    /// <summary>
    /// Syncs the local chat marker only while it is active and its visible flag differs from the
    /// real keyboard state.
    /// </summary>
    void CheckVirtualKeyboard()
    {
        if (localVizirChatMarker.gameObject.activeInHierarchy && localVizirChatMarker.GetBool("visible") != KeyboardVisible)
            ChangeVirtualKeyboardState(true, KeyboardVisible);
    }

    /// <summary>
    /// A local change is also sent to the other clients by RPC with local false. There it drives
    /// the opponent marker, and since remote calls pass false they do not send again.
    /// </summary>
    public void ChangeVirtualKeyboardState(bool local, bool open)
    {
        ChangePlayerKeyboardState(local, open);

        if (local) NetworkManager.instance.photonView.RPC("ChangeVirtualKeyboardState", PhotonTargets.Others, false, open);
    }

    public void ChangePlayerKeyboardState(bool local, bool open)
    {
        Animator marker = local ? localVizirChatMarker : opponentVizirChatMarker;
        marker.SetBool("visible", open);
    }

    #endregion
}
