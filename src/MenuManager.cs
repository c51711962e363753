/*
 * Acts as a static front for the menu and in-game UI. The scene's active UI_Controller registers
 * itself through RegisterUiController, and most static methods here simply forward to it. Message,
 * wait and choice dialogs instead go to a single info panel that is created from a prefab on first
 * use. The class also holds static values that survive scene changes, such as the skip target, a
 * snapshot of the player's level, XP and money, several mode flags, and items queued for later
 * reward or medal panels. The singleton instance supplies the prefab references and holds the
 * created info panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static GameManager;
using static UI_InfoPanelController;

public class MenuManager : MonoSingleton<MenuManager>
{
    /// <summary>
    /// Only one controller is held at a time; each registration replaces the previous one. The
    /// forwarding methods use whichever controller was registered last, so one must be registered
    /// before any of them is called.
    /// </summary>
    static UI_Controller m_currentUIController;

    #region References

    public UI_InfoPanelController m_uiInfoPanelControllerPrefab;
    private UI_InfoPanelController m_uiInfoPanelController;
    
    
    public UI_CreatedPalace m_createdPalacePrefab;
    public static UI_CreatedPalace CreatedPalacePrefab { get { return instance.m_createdPalacePrefab; } }

    #endregion

    #region GSProperties
    /// <summary>
    /// Reads the room name from the main menu's input field, so it needs the current controller to
    /// be a UI_MainController.
    /// </summary>
    public static string FriendRoomName { get { return UIMainController.m_friendRoomNameInputField.text; } }

    #endregion

    #region LocalProperties

    private static string skipTarget = null;
    public static string SkipTarget { get { return skipTarget; } set { skipTarget = value; } }

    /// <summary>
    /// Maps each of four game modes to a skip key string; SkipTarget is stored separately and stays
    /// null until it is set.
    /// </summary>
    public static Dictionary<eGameMode, string> skipTargets = new Dictionary<eGameMode, string>()
    {
        { eGameMode.Adventure, "skipToAdventure" },
        { eGameMode.Construction, "skipToCreation" },
        { eGameMode.Duel, "skipToDuels" },
        { eGameMode.Secret, "skipToSecrets" }
    };

    static public int GrantedXP { get; set; }
    static public int WasQuestNumber { get; set; }

    static public bool ReverseEntryAnimation { get; set; }

    static public bool IgnoreLobby { get; set; }

    static public string FavoriteStorePanel { get; set; }

    static public int PlayerWasLevel { get; set; }
    static public int PlayerHadXP { get; set; }
    static public int PlayerHadMonies { get; set; }

    /// <summary>
    /// Copies level, XP and virtual money from the current save into the PlayerWas/PlayerHad
    /// properties. These keep their values until the next call, even if the save changes
    /// afterwards.
    /// </summary>
    static public void RecordPlayerState()
    {
        PlayerWasLevel = SaveManager.PlayerSaveInfo.playerLevel;
        PlayerHadXP = SaveManager.PlayerSaveInfo.exp;
        PlayerHadMonies = SaveManager.PlayerSaveInfo.virtualMoney;
    }

    static public bool HasVintageEffect { get; set; }
    static public bool IlluminatiMode { get; set; }

    static public bool PerformanceFriendlyMode { get; set; }

    static public float SecretTimerSave { get; set; }

    #endregion

    public static UI_Controller CurrentUIController { get => m_currentUIController; }
    public static void RegisterUiController(UI_Controller controller)
    {
        m_currentUIController = controller;
    }

    static UI_Controller GetCurrentUIController()
    {
        return m_currentUIController;
    }
    #region Panel InfoPanel

    /// <summary>
    /// Creates the info panel from its prefab the first time it is needed, or again if the existing
    /// one was destroyed, since Unity's == null is true for destroyed objects; later calls return
    /// the same panel.
    /// </summary>
    public static UI_InfoPanelController GetInfoPanel()
    {
        if (instance.m_uiInfoPanelController == null)
        {
            instance.m_uiInfoPanelController = Instantiate(instance.m_uiInfoPanelControllerPrefab);
            // Forces canvas layout to rebuild at once, so the newly created panel is laid out
            // before it is used in the same frame.
            Canvas.ForceUpdateCanvases();
        }

        return instance.m_uiInfoPanelController;
    }

    /// <summary>
    /// These casts return null when the registered controller is of another type; the null checks
    /// in UpdateExperience, UpdateSkins and UpdateSavesInfo rely on that.
    /// </summary>
    public static UI_MainController UIMainController => CurrentUIController as UI_MainController;

    public static UI_PalaceController UIPalaceController => CurrentUIController as UI_PalaceController;

    public static UI_ConstructionController UIConstructionController => CurrentUIController as UI_ConstructionController;



    public static void RotateAllBoard(bool invert)
    {
        // invert flips the whole screen to upside-down portrait; false restores normal portrait.
        Screen.orientation = invert ? ScreenOrientation.PortraitUpsideDown : ScreenOrientation.Portrait;
    }

    public static void ActivateCorrectPanel()
    {
        // The flag passed to the controller is true only for the Adventure and Secret modes.
        GetCurrentUIController().ActivateCorrectPanel(GameManager.GameMode == eGameMode.Adventure || GameManager.GameMode == eGameMode.Secret);
    }

    public static void InitAdventureProgress()
    {
        GetCurrentUIController().InitAdventureProgress();
    }

    public static void UpdateCountDown(float countDown, float timePerTurn, bool localPlayer)
    {
        GetCurrentUIController().UpdateCountDown(countDown, timePerTurn, localPlayer);
    }

    public static void UpdateInfoRelativeToInitiativePlayer(bool localPlayer, bool refillBar)
    {
        GetCurrentUIController().UpdateInfoRelativeToInitiativePlayer(localPlayer, refillBar);
    }

    public static void UpdateTurnNumber(int number, bool localPlayer, bool first = false, bool end = false)
    {
        GetCurrentUIController().UpdateTurnNumber(number, localPlayer, first, end);
    }

    public static void UpdateTurnColor(Color color)
    {
        GetCurrentUIController().UpdateTurnColor(color);
    }

    public static void SpinLocalGame()
    {
        GetCurrentUIController().SpinLocalGame();
    }

    public static void SetExitAnim(bool toLeft)
    {
        GetCurrentUIController().SetExitAnim(toLeft);
    }

    public static void UpdateVisualEffects(bool attack, bool playerTurn)
    {
        GetCurrentUIController().UpdateVisualEffects(attack, playerTurn);
    }

    public static void OpponentTurn(bool active)
    {
        GetCurrentUIController().OpponentTurn(active);
    }

    public static void DisplayMovAttSquares(Image maskImg, float distance, int range)
    {
        GetCurrentUIController().DisplayMovAttSquares(maskImg, distance, range);
    }

    public static void SetDustParticleSystemPosition(Vector3 pos, SquareController sq, OrbsIdentifier orb, bool flashMove = false)
    {
        GetCurrentUIController().SetDustParticleSystemPosition(pos, sq, orb, flashMove);
    }

    public static void PlaceParticleSystemAt(Vector3 pos, int psIndex)
    {
        GetCurrentUIController().PlaceParticleSystemAt(pos, psIndex);
    }

    public static void SetBonusXpEmote()
    {
        GetCurrentUIController().SetBonusXpEmote();
    }

    public static void WaitForEmoteMenu()
    {
        GetCurrentUIController().WaitForEmoteMenu();
    }

    public static void AttackPhase(bool on)
    {
        GetCurrentUIController().AttackPhase(on);
    }

    public static void ActivateRandomPanel(int randomPlayer)
    {
        GetCurrentUIController().ActivateRandomPanel(randomPlayer);
    }

    public static void OnClickOption(bool toActivate)
    {
        GetCurrentUIController().OnClickOption(toActivate);
    }

    public static void OnClickGameBoard(bool localPlayerTurn, Vector3 pos)
    {
        GetCurrentUIController().OnClickGameBoard(localPlayerTurn, pos);
    }

    public static void OpenDoorEffect(Transform tr, SquareController.eDoor doorType)
    {
        GetCurrentUIController().OpenDoorEffect(tr, doorType);
    }

    public static void SetMainPC(PlayerController pc)
    {
        GetCurrentUIController().SetMainPC(pc);
    }

    public static void UpdateUIPalaceToReward()
    {
        GetCurrentUIController().UpdateUIPalaceToReward();
    }

    public static void InActionChange(bool b)
    {
        GetCurrentUIController().InActionChange(b);
    }

    public static void ActivateWaitPanel(string keyText, bool canCancel = false, string sName = "")
    {
        GetInfoPanel().ActivateWaitPanel(keyText, canCancel, sName);
    }

    public static void DeactivateWaitPanel()
    {
        GetInfoPanel().DeactivateWaitPanel();
    }

    public static bool InfoPanelIsActive()
    {
        return GetInfoPanel().InfoPanelIsActive();
    }

    public static void UpdateWaitingRankedText()
    {
        GetInfoPanel().UpdateWaitingRankedText();
    }

    public static void DisplayMessage(string textKey, string titleKey = "ERROR_DEFAULT_TITLE", Action onConfirm = null, bool closeOnOk = true, params object[] forcedArgs)
    {
        GetInfoPanel().DisplayMessage(textKey, titleKey, onConfirm, closeOnOk, forcedArgs);
    }

    public static void DisplayChoiceMessage(string messageKey, string titleKey, Action<bool> response, eMainChoice choice, bool reverse = false, bool mainChoice = true, bool closeOnYes = true, bool closeOnNo = true)
    {
        GetInfoPanel().DisplayChoiceMessage(messageKey, titleKey, response, choice, reverse, mainChoice, closeOnYes, closeOnNo);
    }

    /// <summary>
    /// Opens the choice dialog first, with no main choice and both buttons closing it, then fills
    /// the save choice panel with the local and distant save details. onSaveChosen receives the
    /// player's true or false answer.
    /// </summary>
    public static void DisplaySaveChoice(SaveManager.PlayerInfo local, SaveManager.PlayerInfo distant, Action<bool> onSaveChosen)
    {
        DisplayChoiceMessage("ERROR_SAVE_CONFLICT", "ERROR_DEFAULT_TITLE", onSaveChosen, eMainChoice.None, false, false, true, true);
        GetInfoPanel().ActivateSaveChoicePanel(local, distant);
    }

    public static void DeactivateLoadingPanel()
    {
        // Unlike the update methods below, this uses UIMainController without a null check, so it
        // may only run while the main menu controller is current.
        UIMainController.m_loadingPanel.gameObject.SetActive(false);
        UIMainController.m_logo.StartAnimationTitle();
    }

    public static void DeactivateChoicePanel()
    {
        GetInfoPanel().DeactivateChoicePanel();
    }

    #endregion

    public static void UpdateExperience()
    {
        if (UIMainController != null)
        {
            UIMainController.UpdateExperience();
        }
    }

    /// <summary>
    /// The vizirs are always set from the equipped skins; only the menu refresh is skipped when the
    /// main controller is not current.
    /// </summary>
    public static void UpdateSkins()
    {
        VizirManager.SetMainVizir(SaveManager.PlayerSaveInfo.equipedSkin);
        VizirManager.SetSecondaryVizir(SaveManager.PlayerSaveInfo.equipedSkin_Sec);

        if (UIMainController != null)
        {
            UIMainController.UpdateAllMenuVizirs(false);
        }
    }

    /// <summary>
    /// Pseudo and palace text are refreshed only on the main menu, but the experience and skin
    /// updates still run, each with its own check.
    /// </summary>
    public static void UpdateSavesInfo()
    {
        if (UIMainController != null)
        {
            UIMainController.ChangePseudo(SaveManager.PlayerSaveInfo.pseudo);
            UIMainController.UpdateCreatedPalaceText();
        }

        UpdateExperience();
        UpdateSkins();
    }

    /// <summary>
    /// Holds one level entry to show later on the certification reward panel; registering again
    /// overwrites it, and unregistering clears it to null.
    /// </summary>
    public static SaveManager.LevelInfo ToShowToCertifRewardPanel = null;
    public static void RegisterCertifRewardInfoPanel(SaveManager.LevelInfo toShow)
    {
        ToShowToCertifRewardPanel = toShow;
    }

    public static void UnregisterCertifRewardInfoPanel()
    {
        ToShowToCertifRewardPanel = null;
    }

    public static Queue<Medal> ToShowQueueEndTournament = null;
    /// <summary>
    /// Stores the given queue reference itself, so later changes to that queue are seen by whoever
    /// reads ToShowQueueEndTournament.
    /// </summary>
    public static void RegisterMedalsEndTournamentPanel(Queue<Medal> medals)
    {
        ToShowQueueEndTournament = medals;
    }


    /// <summary>
    /// Forwards the tint with its defaults unless overridden: maximum alpha 1, a 0.2 second effect
    /// time and sound on; OnEnd may be left null.
    /// </summary>
    public static void VisualTint(Color col, float maxAlpha = 1, Action OnEnd = null, float effectTime = 0.2F, bool playSound = true)
    {
        GetCurrentUIController().VisualTint(col, maxAlpha, OnEnd, effectTime, playSound);
    }
}
