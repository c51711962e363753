/*
 * Runs the main menu scene. Awake and StartCR reset game-mode flags, rebuild the solo and binary
 * adventure level buttons, fill the store and bank displays, and show any pending reward panels.
 * When the scene reloads after a game with MenuManager.SkipTarget set, it jumps straight to that
 * page. Navigation handlers pick an Animator trigger from whichever page GameObject is active in
 * the hierarchy, so page activity is the state that steers every transition. Store buttons are
 * hold-to-confirm: the Waiting_To_* methods set pressed flags, Update passes those flags and their
 * fill images to UI_Utils each frame, and the purchase callbacks debit virtualMoney and refresh
 * the money texts. Game starts run GameManager actions after a ChangeScene transition coroutine,
 * and online actions run inside NetworkManager.CheckMellarelConnectionAndMakeAction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Global = Mellarel.Global;

public class UI_MainController : UI_Controller
{
    public RectTransform Container_Prefab_Secrets;

    /// <summary>
    /// Localization keys for the main menu bubble, filled in StartCR from
    /// LocalizationManager.GetMainMenuBubbleKeys and indexed by mainBubbleTextIndex.
    /// </summary>
    private List<string> m_repertoryMainBubbleText = new List<string>();
    public Sprite[] images_bank;

    /// <summary>
    /// Instance of the equipped orb prefab, parented under Avatar_Profile; Update_Orbe_Profile
    /// destroys and recreates it on each later call, so at most one lives at a time.
    /// </summary>
    OrbsIdentifier orb_avatar;

    /// <summary>
    /// Fill images of the hold-to-confirm buttons; the matching Waiting_To_* method sets them back
    /// to 0 when the hold is released.
    /// </summary>
    public Image fill_emote_progression;
    public Image fill_devise_progression;
    public Image fill_vizir_progression;
    public Image fill_orbe_progression;
    public Image fill_amethyste_progression;

    /// <summary>
    /// Hold flags set by the Waiting_To_* methods and read by Update every frame; each one pairs
    /// with the fill image of the same item type.
    /// </summary>
    private bool purchase_emoji_isPressed = false;
    private bool purchase_devise_isPressed = false;
    private bool purchase_orbe_isPressed = false;
    private bool purchase_amethyste_isPressed = false;

    public GameObject Nb_Notif_Stats_Success;
    public GameObject Nb_Notif_Store;

    public GameObject Ad_Profile;
    public GameObject Avatar_Profile;
    public Animator screenShaker;
    public LocalizedText Name_Principal;
    public LocalizedText Name_Sec;

    public Text Money_Bank;
    public Text Money_Bank_Profile;

    public Display_Bank_Amethystes iapBank;

    public Text tnb_success_finished;
    public Text tnb_success_total;

    public GameObject Container_Success;
    public UI_SuccessGranted successNotification;

    public Sprite Locked_Item;
    public Sprite Unlocked_Item;
    public Sprite Saphir;
    public Sprite Possessed;
    public Sprite Observe_Vizir;

    public Display_Devises displayDevises;
    public Display_Orbes display_orbe;
    public Display_Emojis display_emojis;
    public Display_Vizir display_vizir;
    
    public Animator purchaseQuoteButtonAnimator;

    public RectTransform m_mainMenuPage;
    public RectTransform m_simpleDuelPage;
    public RectTransform m_duelMenuPage;
    public UI_ProfilMenu m_profilPage;
    public RectTransform m_bankPage;
    public UI_SuccesMedalsMenu m_successMedalsPage;
    public RectTransform m_constructionPage;
    public RectTransform m_constructionPalaisCreatedPage;
    public Animator m_constructionPalaisCreatedSelectedPage;
    public Animator m_stratendPanelAnimator;

    /// <summary>
    /// One button script per binary adventure level, rebuilt by InitAdventureLevels; list index i
    /// is level number i, counted from zero.
    /// </summary>
    public List<UI_AdventureButton> m_adventureBinaryLevelsScripts = new List<UI_AdventureButton>();
    public RectTransform m_adventureMenuPage;
    public GameObject m_adventureLevelPrefab;
    public Sprite[] m_adventureLevelIcons;
    public RectTransform m_adventureSimpleContent, m_adventureBinaryContent;
    public List<UI_AdventureButton> m_adventureSimpleLevelsScripts;
    /// <summary>
    /// Set only by SkipMainMenu, and true only when the skip target is the adventure page; StartCR
    /// reads it to decide which level button plays the unlock effect.
    /// </summary>
    bool shouldPlayAdventureButtonEffect = false;

    public GameObject m_wheelPrefab;
    public GameObject m_wheelPanel;

    public GameObject m_NotificationPanel;
    public RewardPanel m_RewardPanel;
    public GameObject m_VizirPanel;
    public GameObject m_BlockRaycastImage;
    public List<Text> m_fragmentDescriptionTexts;

    public Button m_rewardButton;
    public GameObject m_textRewardFragmentButton;
    public GameObject m_xpTextAllFragmentFound;

    public RectTransform binaryScrollContentView;
    public RectTransform simpleScrollContentView;
    public RectTransform secretScrollContentView;

    public RectTransform m_shopPage;

    public LocalizedText m_playerLevelInBar;
    public LocalizedText m_playerLevelProfilMenu;
    public Image[] m_playerExpBarImage;
    public UI_StoreNotification mainMenuStoreNotification;

    public VizirAvatarController mainMenuVizir;
    public VizirAvatarController bubbleDeviseVizir;
    public VizirAvatarController profileSecondaryVizir;
    public VizirAvatarController profileMainVizir;
    public VizirAvatarController storeOrbsVizirPreview;
    public EmotePreviewHandler storeEmotesVizirPreview;
    public VizirAvatarController editVizirAvatar;
    public UI_ProfilPanel profilPanel;
    public Text m_createdPalaceText;

    public OnPurchaseFireworks fireworks;

    public DuelsMenuController duelMenuPanel;

    SaveManager.LevelInfo favoriteCreatedPalace;
    public SaveManager.LevelInfo FavoriteCreatedPalace { get { return favoriteCreatedPalace; } set { favoriteCreatedPalace = value; } }

    SaveManager.LevelInfo favoriteFavoritePalace;
    public SaveManager.LevelInfo FavoriteFavoritePalace { get { return favoriteFavoritePalace; } set { favoriteFavoritePalace = value; } }

    public Animator m_adventureLevelsAnim;
    public Animator m_profilAnim;
    public Animator m_medalSuccesPantheonAnim;
    public Animator m_boutiqueAnim;

    public GameObject m_blackOutOverlay;
    public UI_EffectsAndParallax m_mainEffectsScript;
    public XPAnims xpAnims;
    public UI_ProfilButton profilButton;
    public GameObject levelNoButton;
    public UI_PalaceRewardPanel m_palaceRewardPanel;
    public FabouTrigger fabouTrigger;
    public SecretVizirTrigger evvivelTrigger;
    public UI_EndTournamentPanel m_endTournamentPanel;
    /// <summary>
    /// Static, so it outlives a scene instance, but Awake sets it back to 0 on every load of this
    /// controller.
    /// </summary>
    static int m_currentLevelsPage = 0;
    public static int CurrentLevelsPage { get { return m_currentLevelsPage; } set { m_currentLevelsPage = value; } }

    /// <summary>
    /// Static store state; the purchase handlers below act on the item whose index is held in the
    /// matching Id_ field.
    /// </summary>
    public static float time_research = 0f;
    public static string sTime_Gaming = "";
    public static string times_left_before_actualisation;
    public static int Id_OrbItem = 0;
    public static int Id_Bankitem = 0;
    public static int Id_EmojiItem = 0;
    public static int Id_DeviseItem = 0;

    public RectTransform m_loadingPanel;
    public UI_Logo m_logo;

    public UI_FloatingPanelHandler m_floatingPanelHandler;
    public Gesture_Handler gestureHandler;

    private string[] m_repertoryConstructionBubbleText;
    /// <summary>
    /// True only when SkipMainMenu found XP granted by the last game; StartCR requires it before
    /// forcing a level unlock animation or the quest 10 message.
    /// </summary>
    private bool hasBeenGrantedXP;
    [HideInInspector] public bool revertAdventureAnimation;
    public ParticleSystem m_onClickParticleSystem, m_onClickButtonParticleSystem;
    public Button m_amethystButton;
    
    public InputField m_pseudoInputField;
    public Text m_pseudoText;
    /// <summary>
    /// Pseudo snapshot taken by CheckPseudoInputFieldFocus when editing starts;
    /// OnEndEditProfileName reverts to it and compares against it before sending a new pseudo.
    /// </summary>
    string m_previousPseudo;
    /// <summary>
    /// Keeps the snapshot from being overwritten on later frames of the same focus; cleared again
    /// when editing ends.
    /// </summary>
    bool m_wasFocusing;
    
    public InputField m_friendRoomNameInputField;

    public delegate string DelegateGetParam();

    public Text m_DeviseBubbleText;
    public UI_MainBubble mainBubble;
    /// <summary>
    /// Index of the bubble text shown; null makes MainBubbleCR draw a new random text, so
    /// ForceRefresh sets it null.
    /// </summary>
    public int? mainBubbleTextIndex;
    /// <summary>
    /// Becomes true through the DeviseBubbleHasOpenened callback once the devise bubble's first
    /// write finishes; Bubble_Store_Devise writes differently before and after.
    /// </summary>
    [HideInInspector] public bool deviseBubbleHasOpenened;

    public UI_NecroLobby m_necroLobby;
    public GameObject m_fireworksPrefab;

    public UI_CreatedPalace prefabPalaceCree;
    public UI_CreationController m_pageCreation;
    public UI_PF_CreatedPalace m_PFcreatedPalace;
    public Animator m_EvaluerPalaisWindow;

    /// <summary>
    /// Hold flags and fill images for the palace evaluation buttons, driven the same way as the
    /// store hold buttons.
    /// </summary>
    bool evaluationButtonIsPressed = false;
    public Image evaluationButtonProgression;

    bool cancelEvaluationButtonIsPressed = false;
    public Image cancelEvaluationButtonProgression;

    public RectTransform m_SecretsMenu;

    public Image m_progressionBar;
    public Text m_progessionText;

    public Text playerLevel;
    public UI_ChoosePalace choosePalace;

    protected override void Awake()
    {
        base.Awake();
        // Sounds stay off until ReactivateSounds restores the saved setting after the first load.
        SoundManager.useSounds = false;
        m_currentLevelsPage = 0;
        // Writes the current BinaryMode back through the same setter the binary toggle uses.
        OnClickBinary(GameManager.BinaryMode);
        GameManager.ForceStory = false;
        GameManager.AlreadySeenDialogs = null;
        GameManager.IgnoreOpening = false;
        GameManager.ShowTurnLimit = true;
        // Runs in Awake so the deferred settings copy is queued before Start queues StartCR.
        LoadSettings();//Send back 'ignore story' registered by user in outside session

        // A non-empty SkipTarget means the scene reloaded after a game. SkipMainMenu must run
        // here, before StartCR, because it sets shouldPlayAdventureButtonEffect and
        // hasBeenGrantedXP, which StartCR reads.
        if (!string.IsNullOrEmpty(MenuManager.SkipTarget))
        {
            SkipMainMenu();
        }
    }

    void Start()
    {
        MenuManager.SecretTimerSave = 0f;
        NetworkManager.GetRankingRequestHasBeenMade = false;
        // StartCR is queued on the first-load event instead of starting directly, so the save data
        // it reads comes through that event.
        Global.Events.OnFirstLoad.Do(() => { StartCoroutine(StartCR()); });
    }

    IEnumerator StartCR()
    {
        InputManager.m_currentHandler = gestureHandler;
        // The solo setting is saved as a flag, so binary mode is its inverse.
        GameManager.BinaryMode = !SaveManager.SettingsSaveInfo.solo;

        m_repertoryMainBubbleText = LocalizationManager.GetMainMenuBubbleKeys();

        // Players below the unlock level for binary play have the solo setting forced on.
        if (SaveManager.PlayerSaveInfo.playerLevel < LockedContent.GetUnlockLevelFor("binary"))
        {
            SaveManager.SettingsSaveInfo.solo = true;
        }
        // Below the binary adventure unlock level, both the live mode and the saved quest setting
        // are forced to solo.
        if (SaveManager.PlayerSaveInfo.playerLevel < LockedContent.GetUnlockLevelFor("adventureBinary"))
        {
            GameManager.BinaryMode = false;
            SaveManager.SettingsSaveInfo.questSolo = true;
        }

        // The level after the one just played, or -1 when no adventure effect is wanted. For
        // example, returning from adventure with CurrentLevelNumber 4 gives 5, the zero-based
        // index of the button to unlock; -1 matches no button index.
        int forceDeactivateLevel = shouldPlayAdventureButtonEffect ? LevelManager.CurrentLevelNumber+1 : -1;

        UpdateExperience();
        sTime_Gaming = Utils.ConvertNbSecondsToReadableTimeSpan(SaveManager.StatsSaveInfo.secondsInGame);
        
        // Only the track selected by questSolo receives the forced level, and only when XP was
        // granted; the other track gets -1 and builds its buttons normally.
        bool playButtonAnimationSimple = InitAdventureLevels(LevelManager.NbSimpleLevels, m_adventureSimpleContent, m_adventureSimpleLevelsScripts, SaveManager.AdventureSaveInfo.adventureSimpleProgress, m_adventureLevelIcons, SaveManager.AdventureSaveInfo.adventureSimpleBeetleMedal, SaveManager.AdventureSaveInfo.adventureSimpleTurnMedal, false, SaveManager.SettingsSaveInfo.questSolo && hasBeenGrantedXP? forceDeactivateLevel : -1);
        bool playButtonAnimationBinary =  InitAdventureLevels(LevelManager.NbBinaryLevels, m_adventureBinaryContent, m_adventureBinaryLevelsScripts, SaveManager.AdventureSaveInfo.adventureBinaryProgress, m_adventureLevelIcons, SaveManager.AdventureSaveInfo.adventureBinaryBeetleMedal, SaveManager.AdventureSaveInfo.adventureBinaryTurnMedal, true, !SaveManager.SettingsSaveInfo.questSolo && hasBeenGrantedXP ? forceDeactivateLevel : -1);
        
        // forceDeactivateLevel 10 means level index 9 was just played; when the current track's
        // progress for it is 1, the end-of-quest message plays after a 1 second wait instead of an
        // unlock effect.
        if (SaveManager.SettingsSaveInfo.questSolo && forceDeactivateLevel == 10 && hasBeenGrantedXP && SaveManager.AdventureSaveInfo.adventureSimpleProgress[9] == 1)
        {
            Utils.WaitAndMakeAction(1f, () => { StartCoroutine(PlayQuest10MummyMessage(false)); });
        }
        else if (!SaveManager.SettingsSaveInfo.questSolo && forceDeactivateLevel == 10 && hasBeenGrantedXP && SaveManager.AdventureSaveInfo.adventureBinaryProgress[9] == 1)
        {
            Utils.WaitAndMakeAction(1f, () => { StartCoroutine(PlayQuest10MummyMessage(true)); });
        }
        else if ((SaveManager.SettingsSaveInfo.questSolo && playButtonAnimationSimple) || (!SaveManager.SettingsSaveInfo.questSolo && playButtonAnimationBinary))
        {
            if (forceDeactivateLevel > 0 && hasBeenGrantedXP)
            {
                // With QuestBlockedOver 6: CurrentLevelNumber 4 gives 5 < 6 and plays the unlock
                // effect; CurrentLevelNumber 5 gives 6, not below 6, so the button shows its beta
                // text instead.
                if (!GameManager.QuestIsBlocked || LevelManager.CurrentLevelNumber + 1 < GameManager.QuestBlockedOver)
                {
                    PlayAdventureUnlockButtonEffect(forceDeactivateLevel, .5f);
                }
                else
                {
                    ActivateBetaText(forceDeactivateLevel);
                }
            }
        }

        
        // Store, profile quote, palace count and vizir skins are filled before the pending panels
        // below, which can open over them.
        Init_Boutique();
        SoundManager.PlayClip(SoundManager.Menu_transition);
        mainBubble.text = string.Empty;
        m_profilPage.LoadQuote();
        UpdateCreatedPalaceText();
        UpdateAllMenuVizirs();
        GameManager.ReinitialiseLevelMemory();
        // A pending certification reward is shown here; ActivateCertificationRewardPanel
        // unregisters it so it opens only once.
        if (MenuManager.ToShowToCertifRewardPanel != null)
        {
            ActivateCertificationRewardPanel(MenuManager.ToShowToCertifRewardPanel);
        }
        // Each StartCR dequeues at most one tournament result, and only when the panel is not
        // already open.
        if (MenuManager.ToShowQueueEndTournament != null && MenuManager.ToShowQueueEndTournament.Count > 0
            && !m_endTournamentPanel.gameObject.activeInHierarchy)
        {
            ActivateEndTournamentPanel(MenuManager.ToShowQueueEndTournament.Dequeue());
        }
        MainBubble();
        ChangePseudo(SaveManager.PlayerSaveInfo.pseudo);

        // Everything above is set up, then one frame passes before the loading panel is hidden;
        // MainLoader is told only when an instance exists.
        yield return null;
        MenuManager.DeactivateLoadingPanel();
        if (MainLoader.instance != null)
        {
            MainLoader.OnFinishedLoading();
        }
    } 

    void LoadSettings()
    {
        // Deferred to the first-load event: sets the AI text on the duel menu and copies the saved
        // ignore-story choice into GameManager.
        Global.Events.OnFirstLoad.Do(() =>
        {
            m_duelMenuPage.gameObject.GetComponent<DuelsMenuController>().SetAIText();
            GameManager.IgnoreStory = SaveManager.StatsSaveInfo.ignoreStory;
        });//Set during Gameplay session
    }

    public void PickStartAnimation()
    {
        // When MenuManager already exists the trigger depends on ReverseEntryAnimation, which is
        // cleared right after so the reverse entry plays once.
        if (MenuManager.instanceExists) //Everything but starting animation if it's the first time launching the game
        {
            canvasAnimator.SetTrigger(MenuManager.ReverseEntryAnimation ? "StartAfterGame" : "StartAfterLoad");
            MenuManager.ReverseEntryAnimation = false;
        }
        else //Starting animation
        {
            canvasAnimator.SetTrigger("StartAfterLoad");
        }
    }

    void SkipMainMenu()
    {
        // Returning to the secret page makes the main menu music skip its next play.
        if (MenuManager.SkipTarget == MenuManager.skipTargets[GameManager.eGameMode.Secret])
        {
            m_mainMenuPage.GetComponent<MusicMenu>().IgnoreNext = true;
        }
        // Both flags are true only for the adventure target; revertAdventureAnimation is public
        // for other code to read.
        revertAdventureAnimation = shouldPlayAdventureButtonEffect = MenuManager.SkipTarget == MenuManager.skipTargets[GameManager.eGameMode.Adventure];
        // The black-out overlay covers the jump; ReinitMainEffects hides it again.
        m_blackOutOverlay.SetActive(true);
        // The trigger name is the skip target with an "R" appended, so each target needs a
        // matching trigger in the canvas Animator.
        canvasAnimator.SetTrigger(MenuManager.SkipTarget + "R");
        // Granted XP is consumed here: profile button updates pause while xpAnims spawns the gain,
        // and GrantedXP goes back to 0 so the same gain is not animated again.
        if (MenuManager.GrantedXP > 0)
        {
            profilButton.AllowUpdates = false;
            xpAnims.WaitAndSpawn(MenuManager.SkipTarget, MenuManager.GrantedXP);
            MenuManager.GrantedXP = 0;
            hasBeenGrantedXP = true;
        }
        // Cleared so the next Awake does not skip again.
        MenuManager.SkipTarget = null;
        // The three level lists get back their saved vertical scroll; only y is restored and the
        // current x is kept.
        binaryScrollContentView.localPosition = new Vector3(binaryScrollContentView.localPosition.x, SaveManager.BinaryScrollPos);
        simpleScrollContentView.localPosition = new Vector3(simpleScrollContentView.localPosition.x, SaveManager.SimpleScrollPos);
        secretScrollContentView.localPosition = new Vector3(secretScrollContentView.localPosition.x, SaveManager.SecretScrollPos);
    }

    /// <summary>
    /// Calls ActivateBetaText on the button at that level index in the track chosen by questSolo.
    /// </summary>
    void ActivateBetaText(int level)
    {
        (SaveManager.SettingsSaveInfo.questSolo ? m_adventureSimpleLevelsScripts[level] : m_adventureBinaryLevelsScripts[level]).ActivateBetaText();
    }

    public void PlayAdventureUnlockButtonEffect(int level, float delay = .5f)
    {
        // Levels at or past the simple list count are ignored.
        if(level >= m_adventureSimpleLevelsScripts.Count)
        {
            return;
        }
        UI_AdventureButton button = null;
        // The first action picks the button from the track selected at call time; after the delay
        // its LevelButtonAppear component is enabled to play the effect.
        Utils.DoWaitDo(() => { 
            button = SaveManager.SettingsSaveInfo.questSolo ? m_adventureSimpleLevelsScripts[level] : m_adventureBinaryLevelsScripts[level];
        }, delay, () =>
        {
            button.gameObject.GetComponent<LevelButtonAppear>().enabled = true;
        });
    }

    /// <summary>
    /// Waits in turn for the success notification, the XP animation, and the level-up object to
    /// finish, then checks the success notification again since one may have started in the
    /// meantime.
    /// </summary>
    IEnumerator PlayQuest10MummyMessage(bool binary)
    {
        while (successNotification.IsShowing)
        {
            yield return null;
        }
        while (xpAnims.Busy)
        {
            yield return null;
        }
        while (xpAnims.levelUp.activeInHierarchy)
        {
            yield return null;
        }
        while (successNotification.IsShowing)
        {
            yield return null;
        }
        string[] message;
        // When the other track's level index 9 is still at 0, a second key is added. For example
        // binary true with simple progress[9] == 0 shows two keys; with it at 1, one key.
        if ((binary && SaveManager.AdventureSaveInfo.adventureSimpleProgress[9] == 0) || (!binary && SaveManager.AdventureSaveInfo.adventureBinaryProgress[9] == 0))
        {
            message = new string[] { binary ? "ADVENTURE_BINARY_OVER" : "ADVENTURE_SOLO_OVER", "ADVENTURE_QUEST_OVER_PART2" };
        }
        else
        {
            message = new string[] { binary ? "ADVENTURE_BINARY_OVER" : "ADVENTURE_SOLO_OVER" };
        }
        successNotification.ShowPlainMessage(message);
    }

    void Update()
    {
        // Each hold button passes its pressed flag, its fill image and the action to run to
        // UI_Utils every frame; the flags change only through the Waiting_To_* methods and the
        // actions themselves.
        UI_Utils.CheckButtonPressed(evaluationButtonIsPressed, evaluationButtonProgression, () => { SendEvaluation(); }, false);
        UI_Utils.CheckButtonPressed(cancelEvaluationButtonIsPressed, cancelEvaluationButtonProgression, () => { CancelEvaluation(); }, false);
        UI_Utils.CheckButtonPressed(m_cancelCertificationIsPressed, m_cancelCertificationProgression, () => { CancelCertification(); }, false);
        UI_Utils.CheckButtonPressedEmoji(purchase_emoji_isPressed, fill_emote_progression, () => { OnClick_Buy__Emoji(); });
        UI_Utils.CheckButtonPressedDevise(purchase_devise_isPressed, fill_devise_progression, () => { OnClick_Buy__Devise(); }); 
        UI_Utils.CheckButtonPressedOrbs(purchase_orbe_isPressed, fill_orbe_progression, () => { OnClick_Buy__Orbe(); }); 
        UI_Utils.CheckButtonPressed(purchase_amethyste_isPressed, fill_amethyste_progression, () => { OnClick_Buy_Amethyste_Or_No_Ads(); }, false); 
        // Success notifications update only while Success_Manager exists.
        if (Success_Manager.instanceExists)
        {
            successNotification.UpdateSuccess();
        }
        // Polled every frame to catch the first frame the pseudo field gains focus.
        CheckPseudoInputFieldFocus();
    }


    #region Boutique_Avatar_Orbe_Emojis
    /// <summary>
    /// Fills profile orb, money, success and secret items, then the devise, orb and emoji displays,
    /// each orb and emoji display syncing from saved ownership before Launch, and finally registers
    /// this controller with StoreManager.
    /// </summary>
    public void Init_Boutique()
    {
        Update_Orbe_Profile();
        Actualise_Money_UI();

        Success_Manager.instance.CreateAllSuccessItems();
        Secrets_Manager.instance.CreateAllSecrets(); 

        displayDevises.Launch();

        display_orbe.Update_Orbs_By_SaveManager();
        display_orbe.Launch(); 

        display_emojis.Update_Emojis_By_SaveManager();
        display_emojis.Launch();

        StoreManager.instance.Init_Store();
        StoreManager.Update_All_Store_Prefabs();

        StoreManager.sc_MainC = this;
    }

    public void Update_Orbe_Profile()
    {
        // The saved equipped orb index selects the prefab in prefab_anim_orbe.
        int index = SaveManager.PlayerSaveInfo.iOrbEquiped;
        if (orb_avatar == null)
        {
            // Particles simulate in local space so they follow the avatar as it moves; scale 50
            // and the fixed local offset place it inside Avatar_Profile.
            orb_avatar = Instantiate(display_orbe.prefab_anim_orbe[index], Avatar_Profile.transform.position, Quaternion.identity) as OrbsIdentifier;
            ParticleSystem.MainModule mainmodule = orb_avatar.transform.GetComponentInChildren<ParticleSystem>().main;
            mainmodule.simulationSpace = ParticleSystemSimulationSpace.Local;
            orb_avatar.transform.SetParent(Avatar_Profile.transform, false);
            orb_avatar.transform.localScale = Vector3.one * 50f;
            orb_avatar.transform.localPosition = new Vector3(102f, -140f, 0);
            // Only the first creation asks the profile page to activate the orb particles; later
            // replacements do not.
            m_profilPage.WaitAndActivateParticles(orb_avatar);
        }
        else
        {
            // The old avatar is destroyed before the new one is made, so only one orb sits under
            // Avatar_Profile.
            Destroy(orb_avatar.transform.gameObject);
            orb_avatar = Instantiate(display_orbe.prefab_anim_orbe[index], Avatar_Profile.transform.position, Quaternion.identity) as OrbsIdentifier;
            ParticleSystem.MainModule mainmodule = orb_avatar.transform.GetComponentInChildren<ParticleSystem>().main;
            mainmodule.simulationSpace = ParticleSystemSimulationSpace.Local;
            orb_avatar.transform.SetParent(Avatar_Profile.transform, false);
            orb_avatar.transform.localScale = Vector3.one * 50f;
            orb_avatar.transform.localPosition = new Vector3(102f, -140f, 0);
        }
    }
    #endregion

    public void UpdateExperience()
    {
        // The profile button gets level, exp and step every call; the bars below depend on the
        // level cap of 100.
        profilButton.UpdateXP(SaveManager.PlayerSaveInfo.playerLevel, SaveManager.PlayerSaveInfo.exp, SaveManager.StepLevelUp);
        if (SaveManager.PlayerSaveInfo.playerLevel < 100)
        {
            m_playerLevelInBar.UpdateText();
            for (int i = 0; i < m_playerExpBarImage.Length; i++)
            {
                // Fill is exp divided by the exp per level: exp 150 with StepLevelUp 600 gives
                // 0.25 on every bar image.
                m_playerExpBarImage[i].fillAmount = (float)SaveManager.PlayerSaveInfo.exp / (float)SaveManager.StepLevelUp;
            }
            m_playerLevelProfilMenu.UpdateText();
        }
        else
        {
            // At level 100 or more the label switches to the LEVEL_MAX key and every bar is full.
            m_playerLevelInBar.UpdateKey("LEVEL_MAX");
            for (int i = 0; i < m_playerExpBarImage.Length; i++)
            {
                m_playerExpBarImage[i].fillAmount = 1f;
            }
            m_playerLevelProfilMenu.UpdateText(100);
        }
    }

    /// <summary>
    /// Builds the level buttons of one adventure track under levelParent and returns true only when
    /// the forced level's button was set up for the unlock animation. Nothing is built, and false
    /// is returned, when m_adventureLevelPrefab is null.
    /// </summary>
    public bool InitAdventureLevels(int levelsCount, RectTransform levelParent, List<UI_AdventureButton> levelInstance, int[] levelsProgress, Sprite[] levelIcons, bool[] scarabMedals, bool[] turnMedals, bool isBinary, int forceDeactivateLevel)
    {
        bool playButtonAnimation = false;
        if (m_adventureLevelPrefab != null)
        {
            // The script list is refilled from scratch, so list indices match level numbers again.
            levelInstance.Clear();
            Utils.Randy = null;
            for (int i = 0; i < levelsCount; i++)
            {
                levelInstance.Add(Instantiate(m_adventureLevelPrefab, levelParent).GetComponent<UI_AdventureButton>());
                // A button is made for every level, but only levels with a progress entry get
                // their data and lock state.
                if (i < levelsProgress.Length)
                {
                    //Easter Eggs: Fishy
                    if (EasterEggsManager.fishLevelTrigger == i && !isBinary)
                    {
                        levelInstance[i].thisLevelIcon.raycastTarget = true;
                        levelInstance[i].thisLevelIcon.gameObject.AddComponent<FishyFishTrigger>();
                    }
                    levelInstance[i].m_levelProgress = levelsProgress[i];
                    levelInstance[i].m_levelNumber = i;
                    levelInstance[i].m_levelIcon = levelIcons[i];
                    // Name key from the 1-based number and track, for example index 2 on the
                    // binary track gives MAINADVENTURE_LEVELNAME_3_BINARY.
                    levelInstance[i].m_levelName = "MAINADVENTURE_LEVELNAME_" + (i + 1) + "_" + (isBinary ? "BINARY" : "SIMPLE");
                    levelInstance[i].m_scarabMedal = scarabMedals[i];
                    levelInstance[i].m_turnMedal = turnMedals[i];
                    // The forced level starts locked and plays its unlock animation when it is not
                    // started yet and the previous level's progress is exactly 1.
                    if(i == forceDeactivateLevel && forceDeactivateLevel < levelsCount && levelsProgress[i] <= 0 && levelsProgress[i-1] == 1)
                    {
                        levelInstance[i].CheckAdventureQuest(false);
                        playButtonAnimation = true;
                    }
                    else if((!isBinary && !SaveManager.SettingsSaveInfo.HasSeenSimpleAdventureLevels) || (isBinary && !SaveManager.SettingsSaveInfo.HasSeenBinaryAdventureLevels))
                    {
                        levelInstance[i].CheckAdventureQuest(false);
                    }
                    else
                    {
                        // Otherwise a level opens when it is the first one or the previous one has
                        // progress above 0. With progress {1, 1, 0}, indices 0 to 2 are open and
                        // index 3 is locked.
                        levelInstance[i].CheckAdventureQuest((i == 0 || levelsProgress[i - 1] > 0));
                    }
                }
            }
            //Create adventure wheel
            var wheel = Instantiate(m_wheelPrefab, levelParent);
            wheel.GetComponent<Wheel>().isBinary = isBinary;
            wheel.GetComponent<Wheel>().ShowWheelPartUnlock();
        }
        return playButtonAnimation;
    }

    public void UpdateAdventureJauges()
    {
        UpdateSimpleBinaryJauges(SaveManager.AdventureSaveInfo.adventureSimpleProgress, LevelManager.NbRoomsPerSimpleLevels, SaveManager.AdventureSaveInfo.adventureSimpleSaveLevelProgress, m_adventureSimpleLevelsScripts);
        UpdateSimpleBinaryJauges(SaveManager.AdventureSaveInfo.adventureBinaryProgress, LevelManager.NbRoomsPerBinaryLevels, SaveManager.AdventureSaveInfo.adventureBinarySaveLevelProgress, m_adventureBinaryLevelsScripts);
    }

    /// <summary>
    /// Shows a room gauge for each level whose saved last room, column 0 of lastRoomNumbers, is not
    /// 0; the fill is that room over the level's room count, so room 3 of 12 gives 0.25.
    /// </summary>
    public void UpdateSimpleBinaryJauges(int[] levelsProgress, int[] roomsCounts, int[,] lastRoomNumbers, List<UI_AdventureButton> levelInstanceScript)
    {
        for (int i = 0; i < levelInstanceScript.Count; i++)
        {
            if (i < levelsProgress.Length && lastRoomNumbers[i, 0] != 0)
            {
                levelInstanceScript[i].thisRoomJauge.gameObject.SetActive(true);
                levelInstanceScript[i].roomJauge.fillAmount = (float)lastRoomNumbers[i, 0] / (float)roomsCounts[i];
            }
        }
    }

    public void ReinitMainMenuAfterForceReturnToMain()
    {
        m_floatingPanelHandler.CloseAll();
    }

    public void PreviewEmoji(int emoteTrigger, bool playSound)
    {
        storeEmotesVizirPreview.PreviewEmoji(emoteTrigger, playSound);
    }

    public void OnClick_Vizir(bool principal)
    {
        // Opens the profile panel on the main or secondary vizir's index, then refreshes every
        // menu vizir.
        int vizirIndex = principal ? VizirManager.MainVizir.index : VizirManager.SecondaryVizir.index;
        profilPanel.OpenPanel(vizirIndex);
        UpdateAllMenuVizirs();
    }

    public void UpdateAllMenuVizirs(bool stallProfilPanelVizir = false)
    {
        // VizirManager refreshes both vizirs first, so the skins and name keys applied after it
        // are current.
        VizirManager.UpdateMainVizir();
        VizirManager.UpdateSecondaryVizir();
        profileMainVizir.ApplySkin(VizirManager.MainVizir);
        profileSecondaryVizir.ApplySkin(VizirManager.SecondaryVizir);

        Name_Principal.UpdateKey(VizirManager.MainVizir.NameKey);
        Name_Sec.UpdateKey(VizirManager.SecondaryVizir.NameKey);
        storeOrbsVizirPreview.ShowBust = false;
        storeOrbsVizirPreview.ApplySkin(VizirManager.MainVizir);
        storeEmotesVizirPreview.playerController.AttributeSkin(VizirManager.MainVizir, false);
        profilButton.Avatar.ApplySkin(VizirManager.MainVizir);
        displayDevises.vizir.ApplySkin(VizirManager.MainVizir);
    }

    public void PlaySlidePanelSound()
    {
        SoundManager.PlayClip(SoundManager.Menu_wooshReleased);
    }

    public void OnClickButtonEffect(bool optionButton)
    {
        ClickingButtons(optionButton);
    }

    public void ClickingButtons(bool optionButton)
    {
        // Each click resets the easter egg and secret vizir counters, so those counters only
        // advance through other handlers.
        EasterEggsManager.instance.ResetAllCounters();
        SecretVizirs.ResetAllCounters();
        // When EventSystem has a selected object the button particles play at the touch point;
        // otherwise OnClickEffects adds the tap particles, tap sound and beetle reaction.
        if (FindObjectOfType<EventSystem>().currentSelectedGameObject != null)
        {
            ShowClickEffect(m_onClickButtonParticleSystem, Camera.main.ScreenToWorldPoint(InputManager.GetTouchPosition()));
        }
        else
        {
            OnClickEffects();
        }
    }

    public void OnClickEffects()
    {
        OnClickEffects(true);
    }

    public void OnClickEffects(bool resetEasterEggsCounter)
    {
        // The overload without a flag resets the counters; passing false keeps them.
        if (resetEasterEggsCounter)
        {
            EasterEggsManager.instance.ResetAllCounters();
            SecretVizirs.ResetAllCounters();
        }
        ShowClickEffect(m_onClickParticleSystem, Camera.main.ScreenToWorldPoint(InputManager.GetTouchPosition()));
        SoundManager.PlayClip(SoundManager.Menu_screenTap);

        // A beetle spawner, when active, is told a click happened nearby.
        if(BeetleSpawner.ActiveSpawer != null)
        {
            BeetleSpawner.ActiveSpawer.OnClickNearby();
        }
    }

    public void ShowClickEffect(ParticleSystem ps, Vector2 pos)
    {
        // Turns the particle object on and enables emission, moves it to the touch point, forces
        // local z to -1, and clears then plays it so each tap restarts the burst.
        if (!ps.gameObject.activeSelf)
            ps.gameObject.SetActive(true);

        var emission = ps.emission;
        emission.enabled = true;
        ps.transform.position = pos;
        ps.transform.localPosition = new Vector3(ps.transform.localPosition.x, ps.transform.localPosition.y, -1f);
        ps.Clear();
        ps.Play();
    }

    public void Actualise_Money_UI(bool forceUpdate = true)
    {
        // The profile button receives the new amount on every call, while the bank texts and the
        // IAP bank update only when forced or while the profile button allows updates.
        profilButton.SetMonies(SaveManager.PlayerSaveInfo.virtualMoney.ToString());
        // AllowUpdates is set false during XP and reward animations, so a call with forceUpdate
        // false then leaves the bank displays for later.
        if (forceUpdate || profilButton.AllowUpdates)
        {
            Money_Bank.text = SaveManager.PlayerSaveInfo.virtualMoney.ToString();
            Money_Bank_Profile.text = SaveManager.PlayerSaveInfo.virtualMoney.ToString();
            iapBank.Money = SaveManager.PlayerSaveInfo.virtualMoney;
        }
    }



    #region utilisation_bouton_achats_orbe_emojis_vizir

    public void OnClick_Buy__Devise()
    {
        // Three button modes: paid purchase, free unlock from pending unlocks, or equip of the
        // selected devise.
        if (displayDevises.button_devises == Button_Mode.Purchase_Devise)
        {
            // A paid random devise costs 5; it needs enough money and at least one devise not yet
            // owned. With 7 money the purchase leaves 2, and 5 is added both to the spent-amethyst
            // success and to Money_Spent.
            int price = 5;
            if (SaveManager.PlayerSaveInfo.virtualMoney >= price && StoreManager.instance.NbQuotesAcquired < StoreManager.instance.devises.Length)
            {
                StoreManager.instance.Unlock_Random_Devise();
                SaveManager.PlayerSaveInfo.virtualMoney -= price;
                Actualise_Money_UI();
                Success_Manager.instance.IncrementSuccess(eSuccess.AmethystsSpent, price);
                SaveManager.StatsSaveInfo.Money_Spent += price;
                displayDevises.Update_Devises();
            }
            else if (SaveManager.PlayerSaveInfo.virtualMoney < price)
            {
                MenuManager.DisplayMessage("ERROR_NOT_ENOUGH_MONEY", "ERROR_DEFAULT_TITLE");
                Waiting_To_Buy_Devise(false);
            }
            else if (StoreManager.instance.NbQuotesAcquired >= StoreManager.instance.devises.Length)
            {
                MenuManager.DisplayMessage("ERROR_ALREADY_ALL_QUOTES", "ERROR_DEFAULT_TITLE");
                Waiting_To_Buy_Devise(false);
            }
        }
        else if (displayDevises.button_devises == Button_Mode.Unlock_Devise && StoreManager.instance.NbQuotesAcquired < StoreManager.instance.devises.Length)
        {
            StoreManager.instance.Unlock_Random_Devise();
            displayDevises.Update_Devises();

            if (SaveManager.PlayerSaveInfo.nb_devises_to_unlock > 0)
            {
                SaveManager.PlayerSaveInfo.UnlockNewDevises();
            }
            else
            {
                Debug.LogError("Was not supposed buttonMode to be 'Unlock' devise with " + SaveManager.PlayerSaveInfo.nb_devises_to_unlock + " 'nb_devises_to_unlock'");
            }
            // Test_gratis_quotes runs after the pending unlock count is changed.
            displayDevises.Test_gratis_quotes();

            SoundManager.PlayClip(SoundManager.Menu_buttonHeld);
        }
        else if (displayDevises.button_devises == Button_Mode.Equip_Devise)
        {
            Display_Devises.Equipe_Devise(Id_DeviseItem);
            displayDevises.Update_Devises();
        }
        else
        {
            Debug.LogError("No action on unlock / buy quote ?");
        }
    }

    /// <summary>
    /// Stops a held quote purchase: releases the hold, fires the Stop trigger, and sends a
    /// synthetic pointer-up to the button and its UI_EventAllButtons so both leave the pressed
    /// state.
    /// </summary>
    public void StopAutomaticQuotePurchasing()
    {
        Waiting_To_Buy_Devise(false);
        purchaseQuoteButtonAnimator.SetTrigger("Stop");
        PointerEventData data = new PointerEventData(EventSystem.current);
        purchaseQuoteButtonAnimator.GetComponent<Button>().OnPointerUp(data);
        purchaseQuoteButtonAnimator.GetComponent<UI_EventAllButtons>().OnPointerUp(data);
    }

    public void OnClick_Buy__Orbe()
    {
        if (display_orbe.button_orbs == Button_Mode.Purchase_Orb)
        {
            // An orb costs 30 when the display shows only purchasable items, otherwise 15.
            int price = display_orbe.m_onlyPurchasable ? 30 : 15;
            if (SaveManager.PlayerSaveInfo.virtualMoney >= price)
            {
                // The orb is added and the button switched before money is taken; the display then
                // refreshes for the bought orb and fireworks play.
                ItemSaveWrapper.AddItem(ItemSaveWrapper.eTypeItem.Orb, Id_OrbItem);
                display_orbe.Change_button_after_purchase(Id_OrbItem);
                SaveManager.PlayerSaveInfo.virtualMoney -= price;
                Actualise_Money_UI();
                Success_Manager.instance.IncrementSuccess(eSuccess.AmethystsSpent, price);
                SaveManager.StatsSaveInfo.Money_Spent += price;
                display_orbe.Update_Orbes(Id_OrbItem);
                MenuManager.UIMainController.fireworks.LaunchFireworks();
            }
            else
            {
                MenuManager.DisplayMessage("ERROR_NOT_ENOUGH_MONEY", "ERROR_DEFAULT_TITLE");
            }
        }
        else if (display_orbe.button_orbs == Button_Mode.Orb_Unlockable)
        {
            ItemSaveWrapper.AcquireUnlockedItem(ItemSaveWrapper.eTypeItem.Orb, Id_OrbItem);
            display_orbe.Change_button_after_purchase(Id_OrbItem);
            MenuManager.UIMainController.fireworks.LaunchFireworks();
        }
        else if (display_orbe.button_orbs == Button_Mode.Orb_Equip)
        {
            display_orbe.Equipe_Orbe(Id_OrbItem);
        }
    }

    public void OnClick_Buy__Emoji()
    {
        // The hold is released first, so the fill resets whatever the outcome.
        Waiting_To_Buy_Emoji(false);
        if (display_emojis.button_emojis == Button_Mode.Purchase_Emoji)
        {
            // An emote costs 25 when only purchasable items are shown, otherwise 15; unlockable
            // emotes are acquired free.
            int price = display_emojis.m_onlyPurchasable ? 25 : 15;
            if (SaveManager.PlayerSaveInfo.virtualMoney >= price)
            {
                ItemSaveWrapper.AddItem(ItemSaveWrapper.eTypeItem.Emoji, Id_EmojiItem);
                SaveManager.PlayerSaveInfo.virtualMoney -= price;
                Actualise_Money_UI();
                Success_Manager.instance.IncrementSuccess(eSuccess.AmethystsSpent, price);
                SaveManager.StatsSaveInfo.Money_Spent += price;
                display_emojis.Change_button_after_purchase(Id_EmojiItem);
                MenuManager.UIMainController.fireworks.LaunchFireworks();
            }
            else
            {
                MenuManager.DisplayMessage("ERROR_NOT_ENOUGH_MONEY", "ERROR_DEFAULT_TITLE");
            }
        }
        else if (display_emojis.button_emojis == Button_Mode.Emoji_Unlockable)
        {
            ItemSaveWrapper.AcquireUnlockedItem(ItemSaveWrapper.eTypeItem.Emoji, Id_EmojiItem);
            display_emojis.Change_button_after_purchase(Id_EmojiItem);
            MenuManager.UIMainController.fireworks.LaunchFireworks();
        }
    }

    public void OnClick_Buy_Amethyste_Or_No_Ads()
    {
        // Releases the hold and sends a synthetic pointer-up so the amethyst button leaves the
        // pressed state before the purchase runs.
        Waiting_To_Buy_Amethyste(false);
        PointerEventData data = new PointerEventData(EventSystem.current);
        m_amethystButton.OnPointerUp(data);
        m_amethystButton.GetComponent<UI_EventAllButtons>().OnPointerUp(data);
        // A bank item already unlocked is acquired and handled at once as a consumable, its index
        // cast to the product enum; no store purchase is made.
        if (ItemSaveWrapper.HasUnlockedItem(ItemSaveWrapper.eTypeItem.Bank, Id_Bankitem))
        {
            ItemSaveWrapper.AcquireUnlockedItem(ItemSaveWrapper.eTypeItem.Bank, Id_Bankitem);
            IAPManager.OnBuyingConsumable((IAPManager.eProduct)Id_Bankitem, Id_Bankitem);
            return;
        }

        // Otherwise the purchase of the selected bank item goes through IAPManager, after the
        // connection check.
        NetworkManager.CheckMellarelConnectionAndMakeAction(() =>
        {
            IAPManager.instance.Buy_Article(Id_Bankitem);
        });
    }

    public void Play_Pub_Volontary()
    {
        AdsManager.instance.Launch_Profile_Ad_IfPossible();
    }
    #endregion

    public void PlaySoundEffect()
    {
        SoundManager.PlayClip(SoundManager.Menu_transition);
    }

    void OnEnable()
    {
        // Level infos are reset each time this controller is enabled.
        LevelManager.ResetLevelInfos();
    }

    /// <summary>
    /// The parameter is ignored; the field's text is read. While pseudo changes are forbidden, any
    /// other text triggers the message and the field is set back to ForbiddenPseudo, truncated to
    /// CharPseudoLimit.
    /// </summary>
    public void OnNameChanged(string useless)
    {
        if (NetworkManager.IsForbiddenToChangePseudo && m_pseudoInputField.text != SaveManager.ForbiddenPseudo)
        {
            MenuManager.DisplayMessage("PROFILE_MESSAGE_FORBIDDEN_PSEUDO");
        }
        UpdateNameField(!NetworkManager.IsForbiddenToChangePseudo ? m_pseudoInputField.text : SaveManager.ForbiddenPseudo);
    }
    
    public void UpdateNameField(string name)
    {
        // Keeps at most CharPseudoLimit characters before writing to the field.
        name = Utils.KeepNFirstCharOfString(name, SaveManager.CharPseudoLimit, true);
        m_pseudoInputField.text = name;
    }

    void CheckPseudoInputFieldFocus()
    {
        // Snapshots the pseudo only on the first focused frame; OnEndEditProfileName clears
        // m_wasFocusing for the next edit.
        if (m_pseudoInputField.isFocused && !m_wasFocusing)
        {
            m_previousPseudo = m_pseudoInputField.text;
            m_wasFocusing = true;
        }
    }

    public void ChangePseudo(string name)
    {
        // The field shows the truncated name, and the saved pseudo receives name as passed in.
        UpdateNameField(name);
        SaveManager.PlayerSaveInfo.pseudo = name;
    }

    public void OnEndEditProfileName(string s)
    {
        // The snapshot guard is cleared so the next focus takes a fresh snapshot.
        m_wasFocusing = false;
        // An empty pseudo becomes SaveManager.DefaultPseudo in both the field and the save.
        if (s == string.Empty)
        {
            m_pseudoInputField.text = SaveManager.PlayerSaveInfo.pseudo = SaveManager.DefaultPseudo;
        }
        else if (!SaveManager.MoreData.PlayerOwnsBadge(NetworkManager.eBadge.Mellarel) && s.IndexOf("mellarel", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            m_pseudoInputField.text = m_previousPseudo;
        }
        else
        {
            m_pseudoInputField.text = s;
            // The accepted pseudo is truncated; a reserved nickname reverts to the snapshot,
            // otherwise the main vizir reacts, and the result is saved.
            s = Utils.KeepNFirstCharOfString(s, SaveManager.CharPseudoLimit, true);
            if (EasterEggsManager.CheckReservedNickname(s))
            {
                m_pseudoInputField.text = s = m_previousPseudo;
            }
            else
            {
                profileMainVizir.BeHappy();
            }
            SaveManager.PlayerSaveInfo.pseudo = s;
        }

        // The network gets the pseudo only when the field now differs from the snapshot and
        // NetworkManager exists. For example a previous "Ana" cleared to empty becomes the default
        // pseudo and is sent.
        if (m_previousPseudo != m_pseudoInputField.text && NetworkManager.instanceExists)
        {
            NetworkManager.SendNewPseudo(m_pseudoInputField.text);
        } 
    }

    public void OnClickBinary(bool binary)
    {
        GameManager.BinaryMode = binary; 
    }

    /// <summary>
    /// Transition before leaving the menu: ends the start panel if shown, plays the duels-to-game
    /// trigger when the duel page is visible, plays the sound, then waits 0.6 seconds. The
    /// overloads run their action after this wait.
    /// </summary>
    IEnumerator ChangeScene()
    {
        if (m_stratendPanelAnimator.gameObject.activeInHierarchy)
        {
            m_stratendPanelAnimator.SetTrigger("End");
        }
        if (m_duelMenuPage.gameObject.activeInHierarchy)
        {
            canvasAnimator.SetTrigger("fromDuelsToGame");
        }
        SoundManager.PlayClip(SoundManager.Menu_transition);
        yield return new WaitForSeconds(.6f);
    }

    IEnumerator ChangeScene(Action action)
    {
        yield return ChangeScene();
        action();
    }

    IEnumerator ChangeScene(Action<string> action, string level)
    {
        yield return ChangeScene();
        action(level);
    }

    
    void TestSelectorAndStartGame(bool local)
    {
        // Local and AI games take the same level argument; only the GameManager start method
        // differs.
        var StartGame = local ? new Action<string>(GameManager.instance.StartLocalGame) : new Action<string>(GameManager.instance.StartAiGame);
        switch (GameManager.TypeLevel)
        {
            // An empty level type starts with a null level.
            case GameManager.eTypeLevel.Empty:
                StartCoroutine(ChangeScene(StartGame, null));
                break;
            case GameManager.eTypeLevel.Favorite:
            case GameManager.eTypeLevel.Created:
                // Created and favorite types start with PalaceController.CurrentLevelFile; a null
                // file is logged and then passed on.
                if (PalaceController.CurrentLevelFile == null)
                {
                    Debug.LogError("Should not be possible to have no level selected on Created or Favorite");
                }
                StartCoroutine(ChangeScene(StartGame, PalaceController.CurrentLevelFile));
                break;
            case GameManager.eTypeLevel.New:
                // A new level is fetched through a callback, so the duel panel is cleared and the
                // scene change starts only once a level arrives.
                GameManager.GetNewLevelIfPossible((string level) =>
                {
                    MenuManager.UIMainController.duelMenuPanel.DeactivateEverything();
                    StartCoroutine(ChangeScene(StartGame, level));
                });
                break;
            default:
                Debug.LogError("Unknown level type : " + GameManager.TypeLevel);
                break;
        }
    }

    public void OnClickAiGame()
    {
        TestSelectorAndStartGame(false);
    }

    public void OnClickLocalGame()
    {
        TestSelectorAndStartGame(true);
    }

    public void OnClickOnlineFriendGame(bool fromMainMenu)
    {
        Debug.Log("OnClickOnlineFriendGame. From Main menu ? " + fromMainMenu);
        // Opponents are reset and the join origin stored before the room name is chosen.
        VizirManager.ResetOpponents();
        NetworkManager.JoiningNecroLobbyFromMainMenu = fromMainMenu;
        // From the main menu the name comes from MenuManager, when reopening a lobby from the
        // saved settings.
        string roomName = fromMainMenu ? MenuManager.FriendRoomName : SaveManager.SettingsSaveInfo.friendRoomName;
        // An empty name stops here with a message; when reopening a lobby the canvas also gets the
        // cantReopenLobby trigger.
        if (string.IsNullOrEmpty(roomName))
        {
            MenuManager.DisplayMessage("MAINDUEL_MENU_TAB_ONLINE_EMPTY_NAME");
            if (!fromMainMenu)
            {
                Debug.LogError("Not supposed to happen. Wants to join back a NecroLobby with empty name ? How could that happen ? Fallback case to Main menu anyway");
                canvasAnimator.SetTrigger("cantReopenLobby");
            }
            return;
        }
        NetworkManager.CheckMellarelConnectionAndMakeAction(() =>
        {
            // Inside the connection check: the join timer is reset, the wait panel shows only for
            // joins from the main menu, then Photon connects and joins the room.
            NetworkManager.joinFriendRoomTime = 0f;
            if (fromMainMenu)
            {
                MenuManager.ActivateWaitPanel("JOINING_PALACE", false, roomName);
            }
            NetworkManager.ConnectPhotonAndJoinRoom(true, roomName);
        });
    }

    public void OnClickOnlineRankedGame()
    {
        if (NetworkManager.IsAuthenticated)
        {
            // When authenticated and ranks were already requested this session, the search starts
            // at once; otherwise ranks are updated first.
            if (NetworkManager.GetRankingRequestHasBeenMade)//Only ask for the first time session. Fast search afterwards
            {
                SearchForRankedGame();
            }
            else
            {
                duelMenuPanel.rankPanel.UpdateRanks(true);
            }
        }
        else
        {
            NetworkManager.CheckMellarelConnectionAndMakeAction(() =>
            {
                duelMenuPanel.rankPanel.UpdateRanks(true);
            });
        }
    }

    public void SearchForRankedGame()
    {
        // Banned players get a message and no search.
        if (NetworkManager.IsBanned)
        {
            Debug.LogWarning("Cheater wants to start a ranked game. Forbidden");
            MenuManager.DisplayMessage("ONLINE_CHEAT");
            return;
        }
        m_duelMenuPage.GetComponent<DuelsMenuController>().waitPanel.Open();
        // IsSeakingRanked is set before the connection check runs CheckSeakRanked.
        NetworkManager.IsSeakingRanked = true;
        NetworkManager.CheckMellarelConnectionAndMakeAction(NetworkManager.CheckSeakRanked);
    }

    public void OnClickProfilWindow()
    {
        string triggerToUse = string.Empty;
        // The first active page in this order gives the source trigger; with none active the
        // trigger stays empty but is still set.
        if (m_mainMenuPage.gameObject.activeInHierarchy)
        {
            triggerToUse = "fromMain";
        }
        else if (m_adventureMenuPage.gameObject.activeInHierarchy)
        {
            triggerToUse = "fromAdventure";
        }
        else if (m_duelMenuPage.gameObject.activeInHierarchy)
        {
            triggerToUse = "fromDuals";
        }
        else if (m_constructionPage.gameObject.activeInHierarchy)
        {
            triggerToUse = "fromCreation";
        }
        else if (m_constructionPalaisCreatedPage.gameObject.activeInHierarchy)
        {
            triggerToUse = "fromCreatedPalace";
        }
        else if (m_SecretsMenu.gameObject.activeInHierarchy)
        {
            triggerToUse = "fromSecrets";
        }
        else if (m_simpleDuelPage.gameObject.activeInHierarchy)
        {
            triggerToUse = "fromSimpleDual";
        }
        else if (m_successMedalsPage.gameObject.activeInHierarchy)
        {
            triggerToUse = "fromSuccesMedailles";
        }
        // Leaving the duels page first clears its content and waits 0.25 seconds before the
        // profile opens.
        if (triggerToUse == "fromDuals")
        {
            StartCoroutine(StallProfileOpeningCR(triggerToUse));
        }
        else DoOpenProfile(triggerToUse);
    }

    void DoOpenProfile(string trigger)
    {
        // Two triggers: the source page trigger, then toProfile.
        m_transitionAnimator.SetTrigger(trigger);
        m_transitionAnimator.SetTrigger("toProfile");
    }

    IEnumerator StallProfileOpeningCR(string trigger)
    {
        m_duelMenuPage.gameObject.GetComponent<DuelsMenuController>().DeactivateEverything();
        yield return new WaitForSeconds(.25f);
        DoOpenProfile(trigger);
    }

    public override void OnClickReturnMainMenu()
    {
        // While the bank is shown and the option panel's quit text is not, back only slides the
        // profile left and goes no further.
        if (iapBank.gameObject.activeInHierarchy && !optionMenuPanel.GetComponent<UI_OptionPanel>().m_quitLocalizedText.gameObject.activeInHierarchy)
        {
            m_profilAnim.SetTrigger("Left");
            return;
        }

        bool stallAnimation = false;
        string triggerToUse = string.Empty;
        // The first active page in this order chooses the back trigger; only the duels page stalls
        // for its content to be cleared.
        if (m_adventureMenuPage.gameObject.activeInHierarchy)
        {
            triggerToUse = "adventureBackToMain";
        }
        else if (m_duelMenuPage.gameObject.activeInHierarchy)
        {
            stallAnimation = true;
            triggerToUse = "dualsBackToMain";
        }
        else if (m_constructionPage.gameObject.activeInHierarchy)
        {
            triggerToUse = "creationBackToMain";
        }
        else if (m_constructionPalaisCreatedPage.gameObject.activeInHierarchy)
        {
            triggerToUse = "palaceCreatedBackToCreation";
        }
        else if (m_SecretsMenu.gameObject.activeInHierarchy)
        {
            triggerToUse = "secretsBackToMain";
        }
        else if (m_simpleDuelPage.gameObject.activeInHierarchy)
        {
            // Leaving the simple duel page also leaves the necro lobby.
            triggerToUse = "rankedBackToDuals";
            NetworkManager.LeaveNecroLobby();
        }
        else if (m_profilPage.gameObject.activeInHierarchy || m_bankPage.gameObject.activeInHierarchy)
        {
            triggerToUse = "profileBackToMain";
        }
        else if (m_shopPage.gameObject.activeInHierarchy)
        {
            triggerToUse = "shopBackToProfile";
        }
        else if (m_successMedalsPage.gameObject.activeInHierarchy)
        {
            triggerToUse = "succesMedaillesBackToProfile";
        }

        if (stallAnimation)
        {
            StallReturnToMainMenu(triggerToUse);
        }
        else
        {
            DoReturnToMainMenu(triggerToUse);
        }
    }

    public void OnClickConnect()
    {
        // Empty action: only the connection check runs.
        NetworkManager.CheckMellarelConnectionAndMakeAction(() => { });
    }

    void DoReturnToMainMenu(string trigger)
    {
        // An empty trigger skips the animation, but vizirs and level memory are still refreshed.
        if (trigger != string.Empty)
        {
            m_transitionAnimator.SetTrigger(trigger);
        }
        UpdateAllMenuVizirs();
        GameManager.ReinitialiseLevelMemory();
    }

    void StallReturnToMainMenu(string trigger)
    {
        // Clears the duel menu content, then returns to main after 0.25 seconds.
        m_duelMenuPage.gameObject.GetComponent<DuelsMenuController>().DeactivateEverything();
        Utils.WaitAndMakeAction(.25f, () => { DoReturnToMainMenu(trigger); });
    }

    public void ReopenNecrolobby()
    {
        OnClickOnlineFriendGame(false);
    }

    public void ReturnMain()
    {
        string trigger = string.Empty;
        string fallbackTrigger = "toMain";

        // These pages, and the necro lobby, have their own back path, so the call goes through
        // OnClickReturnMainMenu.
        if (m_adventureMenuPage.gameObject.activeInHierarchy
            || m_duelMenuPage.gameObject.activeInHierarchy
            || m_constructionPage.gameObject.activeInHierarchy
            || m_SecretsMenu.gameObject.activeInHierarchy
            || m_profilPage.gameObject.activeInHierarchy
            || PlayerIsInNecroLobby)
        {
            OnClickReturnMainMenu();
            return;
        }

        bool stallAnimation = false;

        // The pages left pick a trigger here; success and shop pages stall, so they do not get the
        // toMain fallback.
        if (m_constructionPalaisCreatedPage.gameObject.activeInHierarchy)
        {
            trigger = "fromCreatedPalace";
        }
        else if (m_simpleDuelPage.gameObject.activeInHierarchy)
        {
            trigger = "fromSimpleDual";
            NetworkManager.LeaveNecroLobby();
        }
        else if (m_successMedalsPage.gameObject.activeInHierarchy)
        {
            trigger = "succesBackToMain";
            stallAnimation = true;
        }
        else if(m_boutiqueAnim.gameObject.activeInHierarchy)
        {
            trigger = "shopBackToMain";
            stallAnimation = true;
        }

        // Nothing happens when no page matched; otherwise the bubble text is refreshed after the
        // transition triggers.
        if (trigger != string.Empty)
        {
            m_transitionAnimator.SetTrigger(trigger);
            if (!stallAnimation)
            {
                m_transitionAnimator.SetTrigger(fallbackTrigger);
            }
            MainBubble();
        }
    }

    public void ReinitializeChatViewInLobby()
    {
        m_necroLobby.ReinitialiseChatScroll();
    }

    public IEnumerator ReinitScrollbars()
    {
        yield return new WaitForEndOfFrame();
    }

    void ForceRefresh()
    {
        // Clearing the index makes MainBubbleCR draw a new random text.
        mainBubbleTextIndex = null;
        MainBubble();
    }
    
    public void MainBubble()
    {
        // Deferred to the first-load event, and then run as a coroutine.
        Global.Events.OnFirstLoad.Do(() => { StartCoroutine(MainBubbleCR()); } );
    }
    
    IEnumerator MainBubbleCR()
    {
        // Waits one frame, then until no floating panel is open, before showing and restarting the
        // bubble.
        yield return null;
        while(m_floatingPanelHandler.OnePanelIsActive())
        {
            yield return null;
        }
        mainBubble.gameObject.SetActive(true);
        mainBubble.text = string.Empty;
        mainBubble.animator.Play(0);
        if (mainBubbleTextIndex == null)
        {
            // Draws random indices until the key is not one of the two last shown and
            // LocalizationManager can display it, so the list needs at least one such key.
            do
            {
                mainBubbleTextIndex = UnityEngine.Random.Range(0, m_repertoryMainBubbleText.Count);
            } while (SaveManager.TwoLastsTextsMainMenu.Contains(m_repertoryMainBubbleText[(int)mainBubbleTextIndex]) || !LocalizationManager.CanDisplay(m_repertoryMainBubbleText[(int)mainBubbleTextIndex]));
            // Two-slot history of recent texts: with {A, B} and a new pick C it becomes {C, A}.
            SaveManager.TwoLastsTextsMainMenu[1] = SaveManager.TwoLastsTextsMainMenu[0];
            SaveManager.TwoLastsTextsMainMenu[0] = m_repertoryMainBubbleText[(int)mainBubbleTextIndex];
        }
        TextBubbleDisplay.LocalizedWriteToBubble(m_repertoryMainBubbleText[(int)mainBubbleTextIndex], mainBubble.textComponent);
        // Keys containing MUMMY show the mummy; others show a random acquired vizir, parsed from
        // entries such as VIZIR_3 to index 3, or the main vizir when none are acquired.
        if(m_repertoryMainBubbleText[(int)mainBubbleTextIndex].Contains("MUMMY"))
        {
            mainMenuVizir.ApplySkin(VizirManager.Mummy);
        }
        else
        {
            List<string> list = SaveManager.PlayerSaveInfo.AllAcquiredVizirs;
            if (list.Count == 0)
            {
                mainMenuVizir.ApplySkin(VizirManager.MainVizir);
            }
            else
            {
                mainMenuVizir.ApplySkin(VizirManager.GetVizir(int.Parse(list[UnityEngine.Random.Range(0, list.Count)].Replace("VIZIR_", string.Empty))));
            }
        }
    }

    /// <summary>
    /// Rewrites the current text; mainBubbleTextIndex must not be null here, because the cast to
    /// int throws on null.
    /// </summary>
    public void RetrieveMainBubble()
    {
        TextBubbleDisplay.LocalizedWriteToBubble(m_repertoryMainBubbleText[(int)mainBubbleTextIndex], mainBubble.textComponent);
    }

    public void Bubble_Store_Devise(string key, Text text)
    {
        // A hidden bubble is shown and marked not yet opened. A visible one has its text cleared,
        // and when it has not finished opening, writing stops and the bubble is toggled off and on
        // to restart.
        if (!displayDevises.bubble_devise.activeSelf)
        {
            displayDevises.bubble_devise.SetActive(true);
            deviseBubbleHasOpenened = false;
        }
        else
        {
            text.text = string.Empty;
            if (!deviseBubbleHasOpenened)
            {
                TextBubbleDisplay.StopWriting();
                displayDevises.bubble_devise.SetActive(false);
                displayDevises.bubble_devise.SetActive(true);
            }
        }
        // Once opened the key is written with 0f; before that it is written with .8f and the
        // DeviseBubbleHasOpenened callback, which sets the flag for later calls.
        if (deviseBubbleHasOpenened)
        {
            TextBubbleDisplay.LocalizedWriteToBubble(key, text, Color.white, 0f, null, true);
        }
        else
        {
            TextBubbleDisplay.LocalizedWriteToBubble(key, text, Color.white, .8f, DeviseBubbleHasOpenened, true);
        }
    }

    public void DeviseBubbleHasOpenened()
    {
        deviseBubbleHasOpenened = true;
    }

    public void  CreationBubble()
    {
            
    }

    public void OnClickChangeAdventure(bool right)
    {
        // The direction only picks the slide animation; the mode flips either way and the saved
        // quest setting stays its inverse.
        m_adventureLevelsAnim.SetTrigger(right ? "Right" : "Left");
        GameManager.BinaryMode = !GameManager.BinaryMode;
        SaveManager.SettingsSaveInfo.questSolo = !GameManager.BinaryMode;
    }

    public void OnClickChangeProfil(bool right)
    {
        m_profilAnim.SetTrigger(right ? "Right" : "Left");
    }

    public void OnClickChangeMedalSuccesPantheon(bool right)
    {
        m_medalSuccesPantheonAnim.SetTrigger(right ? "Right" : "Left");
    }

    public void OnClickChangeBoutique(bool right)
    {
        m_boutiqueAnim.SetTrigger(right ? "Right" : "Left");
    }

    public bool PlayerIsInNecroLobby
    {
        get { return m_necroLobby.gameObject.activeInHierarchy; }
    }

    public override bool OnMainMenuPage()
    {
        return m_mainMenuPage.gameObject.activeInHierarchy;
    }

    public void OnClickMenuFlottantButtonInstant(GameObject menu)
    {
        // Toggles the given menu's active state.
        menu.SetActive(!menu.activeInHierarchy);
    }

    public void ActivateCertificationRewardPanel(SaveManager.LevelInfo level)
    {
        // Profile button updates pause while the reward panel shows.
        MenuManager.UIMainController.xpAnims.profileButton.AllowUpdates = false;
        m_palaceRewardPanel.Open();
        m_palaceRewardPanel.Feed(level);
        // Unregistered right after opening, so StartCR does not show the same reward again.
        MenuManager.UnregisterCertifRewardInfoPanel();
        // Fireworks play only for certified palaces.
        if (level.type == SaveManager.eLevelType.Certified)
        {
            StartCoroutine(ActivateCertificationRewardPanelCR(level));
        }
    }

    IEnumerator ActivateCertificationRewardPanelCR(SaveManager.LevelInfo level)
    {
        // After 1 second, spawns 7 fireworks at this object's center, each with its own Canvas
        // sorted on the Button layer at order 5, waiting a random 0.3 to 0.5 seconds between them,
        // so the show ends about 3.1 to 4.5 seconds after the start.
        yield return new WaitForSeconds(1f);
        int nbFireworks = 7;
        float secondsMinToWait = .3f, secondsMaxToWait = .5f;
        GameObject lastFirework = null;
        for (int i = 0; i < nbFireworks; i++)
        {
            lastFirework = Instantiate(m_fireworksPrefab, transform);
            lastFirework.transform.localPosition = Vector3.zero;
            Canvas canvas = lastFirework.AddComponent<Canvas>();
            canvas.overrideSorting = true;
            canvas.sortingLayerName = "Button";
            canvas.sortingOrder = 5;
            yield return new WaitForSeconds(UnityEngine.Random.Range(secondsMinToWait, secondsMaxToWait));
        }
    }

    public void ActivateEndTournamentPanel(Medal medal)
    {
        // Profile updates pause only when the medal gives a reward above 0.
        if (medal.GetMedalReward() > 0)
        {
            MenuManager.UIMainController.xpAnims.profileButton.AllowUpdates = false;
        }
        m_endTournamentPanel.Open();
        m_endTournamentPanel.Feed(medal);
    }

    public void OnClickNouveauPalais()
    {
        // The new construction starts after the ChangeScene transition.
        StartCoroutine(ChangeScene(GameManager.StartNewConstruction));
    }

    public void OnClickCreatedPalacesPage()
    {
        // Sets the level type TestSelectorAndStartGame reads, then lists created palaces; the
        // favorite page does the same with Favorite.
        GameManager.TypeLevel = GameManager.eTypeLevel.Created;
        m_pageCreation.GenerateCreatedPalaces(true);
    }

    public void OnClickFavoritePalacesPage()
    {
        GameManager.TypeLevel = GameManager.eTypeLevel.Favorite;
        m_pageCreation.GenerateCreatedPalaces(false);
    }

    public void UpdateCreatedPalaceText()
    {
        // The count of created levels is shown in rich-text color tags.
        m_createdPalaceText.text = "PALAIS CRÉÉS <color=#FFE936FF>(" + SaveManager.CreatedLevels.Count + ")</color>";
    }

    public void OnClickEvaluerPalais(bool solo)
    {
        // Both evaluation entry points run only inside the connection check.
        NetworkManager.CheckMellarelConnectionAndMakeAction(() =>
        {
            NetworkManager.GetPalaceToEvaluate(solo);
        });
    }

    public void OnClickEvaluerPalaisWindow()
    {
        NetworkManager.CheckMellarelConnectionAndMakeAction(() =>
        {
            m_EvaluerPalaisWindow.SetTrigger("On");
        });
    }

    public void OnClickOpenQuestEditor()
    {
    }

    public void WaitingToSendEvaluation(bool isPressed)
    {
        // Releasing the hold resets the fill so the next hold starts from 0.
        evaluationButtonIsPressed = isPressed;

        if (!evaluationButtonIsPressed)
        {
            evaluationButtonProgression.fillAmount = 0;
        }
    }

    public void SendEvaluation()
    {
        // Completing the hold plays the rating sound and resets its fill and flag.
        SoundManager.PlayClip(SoundManager.Menu_ratePalace);

        evaluationButtonProgression.fillAmount = 0;
        evaluationButtonIsPressed = false;
    }

    public void WaitingToCancelEvaluation(bool isPressed)
    {
        cancelEvaluationButtonIsPressed = isPressed;

        if (!cancelEvaluationButtonIsPressed)
        {
            cancelEvaluationButtonProgression.fillAmount = 0;
        }
    }

    public void CancelEvaluation()
    {
        cancelEvaluationButtonProgression.fillAmount = 0;
    }

    public void ReinitMainEffects()
    {
        // The effects script is optional; the black-out overlay shown by SkipMainMenu is hidden in
        // every case.
        if (m_mainEffectsScript != null)
        {
            m_mainEffectsScript.ReinitEffects();
        }
        m_blackOutOverlay.SetActive(false);
    }

    public void AddExperience(InputField experienceAdd)
    {
        // int.Parse throws on text that is not a whole number; the player state is recorded before
        // the XP is added.
        int expAdded = int.Parse(experienceAdd.text);
        MenuManager.RecordPlayerState();
        SaveManager.ExperienceAdd(expAdded);
        UpdateExperience();
    }

    public void ResetLevel()
    {
        Debug.LogError("I hope this is never used");
        // Sets the player back to level 1 with 0 exp and refreshes the bars.
        SaveManager.PlayerSaveInfo.playerLevel = 1;
        SaveManager.PlayerSaveInfo.exp = 0;
        UpdateExperience();
    }

    public void DisplayAndUpdateProgression(int voters, int needed)
    {
        // Percent is truncated: 3 voters of 8 needed gives 37.5, kept as 37, so the bar fills to
        // 0.37 and the text shows 37.
        int percent = (int)(((float)voters / (float)needed) * 100);
        m_certificationInProgressPanel.SetTrigger("On");
        m_progressionBar.fillAmount = percent / 100.0f;
        m_progessionText.GetComponent<LocalizedText>().UpdateText(percent.ToString());
    }

    public void CancelCertification()
    {
        // Clears the hold flag; the cancel request is sent only for a palace still in the
        // Evaluating state, with OnPalaceCanceled as the callback.
        m_cancelCertificationIsPressed = false;
        if (m_pageCreation.SelectedPalace.Level.type == SaveManager.eLevelType.Evaluating)
        {
            NetworkManager.CheckMellarelConnectionAndMakeAction(() =>
            {
                NetworkManager.CancelSubmitPalace(m_pageCreation.SelectedPalace.Level.file, OnPalaceCanceled);
            });
        }
        else
        {
            Debug.LogError("Trying to cancel a submition of level '" + m_pageCreation.SelectedPalace.Level.file + "' which is not 'Evaluating' but '" + m_pageCreation.SelectedPalace.Level.type + "'");
        }
    }

    void OnPalaceCanceled()
    {
        // The cancelled palace is saved again as a Draft with its stats kept, then its UI object
        // is destroyed, the progress panel turned off, and the selection cleared.
        SaveManager.LevelInfo levelToCancel = m_pageCreation.SelectedPalace.Level;
        m_pageCreation.SelectedPalace.Level = SaveManager.SaveLevel(levelToCancel.file, levelToCancel.nameKey, levelToCancel.numberKey, levelToCancel.content, true, null, SaveManager.eLevelType.Draft,
            levelToCancel.isFavorite, levelToCancel.creationDate, levelToCancel.favoritePercent, levelToCancel.nbTotalRankedMatches, levelToCancel.averageSecondsToFinish, levelToCancel.averageNbTurnsToFinish,
            levelToCancel.soloPercent, string.Empty);
        Destroy(m_pageCreation.SelectedPalace.gameObject);
        m_certificationInProgressPanel.SetTrigger("Off");
        m_pageCreation.SelectedPalace = null;
    }

    public void SetPlayerLevel()
    {
    }

    public void ReactivateSounds()
    {
        // Restores the saved sound setting through the first-load event.
        Global.Events.OnFirstLoad.Do(() => { SoundManager.useSounds = SaveManager.SettingsSaveInfo.useSounds; });
    }

    public void OpenChoosePalacePanel(UI_MiniPalace miniPalaceToPreview, bool created)
    {
        // The created flag chooses between the created and favorite level lists.
        choosePalace.Open(miniPalaceToPreview, created ? SaveManager.CreatedLevels : SaveManager.FavoriteLevels, created);
    }

    public void CloseChoosePalacePanel()
    {
        choosePalace.Close();
    }

    // pour Boutique
    public void Waiting_To_Buy_Emoji(bool down)
    {
        purchase_emoji_isPressed = down;
        if (!purchase_emoji_isPressed)
        {
            fill_emote_progression.fillAmount = 0;
        }
    }

    public void Waiting_To_Buy_Devise(bool down)
    {
        purchase_devise_isPressed = down;
        if (down)
        {
            // Starting a hold clears any pending Stop trigger left by
            // StopAutomaticQuotePurchasing, so the new hold is not stopped at once.
            purchaseQuoteButtonAnimator.ResetTrigger("Stop");
        }
        // Releasing resets the fill so the next hold starts from 0; the other Waiting_To_* methods
        // do the same for their items.
        if (!purchase_devise_isPressed)
        {
            fill_devise_progression.fillAmount = 0;
        }
    }

    public void Waiting_To_Buy_Orbs(bool down)
    {
        purchase_orbe_isPressed = down;
        if (!purchase_orbe_isPressed)
        {
            fill_orbe_progression.fillAmount = 0;
        }
    }

    public void Waiting_To_Buy_Amethyste(bool down)
    {
        purchase_amethyste_isPressed = down;
        if (!purchase_amethyste_isPressed)
        {
            fill_amethyste_progression.fillAmount = 0;
        }
    }
}
