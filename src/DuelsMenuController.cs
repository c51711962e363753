/*
 * Runs the duels menu: four tabs (AI, local, online friend, ranked), each with a list of elements
 * that is shown or hidden through its animators, plus a palace-type slider that drives a mini
 * palace preview, random opponent avatars and a weekly tournament countdown. Awake builds the
 * per-mode element table and creates the slider and mini palace, then OnEnable copies the saved
 * settings into those widgets. Update reads the network clock, or system UTC when it is missing,
 * refreshes the countdown once per second and disables the play button while the ranked tournament
 * is closed. OnClickPlay sets the opponent skins through VizirManager and passes control to the
 * main UI controller for the selected tab.
 */
using Mellarel.Global;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static SaveManager;

public class DuelsMenuController : MonoBehaviour, MiniPalaceChangeListener
{
    public TabGroup tabs;

    /// <summary>
    /// These values match the tab header indexes, and they also index allElements and the modes
    /// array in DoSwitchModeCR.
    /// </summary>
    public const int MODE_AI = 0;
    public const int MODE_LOCAL = 1;
    public const int MODE_ONLINE = 2;
    public const int MODE_RANKED = 3;

    public GameObject playButton;
    public Text modeLabel;
    public Text xpBonus;

    public Animator rankPanelAnimator;
    public RankPanelController rankPanel;
    public ModeSwitch modeSwitch;

    /// <summary>
    /// Static and exposed through IsSwitchingMode; it stays true from SwitchMode until the
    /// coroutine has shown the new elements 0.33 s later.
    /// </summary>
    static bool switchingMode;

    public InputField roomName;
    public InputField opponentName;
    public Text iaLevel;
    public VizirAvatarController iaVizir;
    public VizirAvatarController localVizir;
    public TournamentWaitPanel waitPanel;
    public Animator moreInfosPanel;

    public Text tournamentCountdown;
    public Image countdownFill;

    /// <summary>
    /// 7 × 24 × 3600 seconds, the length of the countdown period used to compute the fill fraction.
    /// </summary>
    const double secondsInAWeek = 604800;

    /// <summary>
    /// Midnight of the next Monday after the current clock value, despite the name; FindNextSunday
    /// sets it and UpdateTime counts down to it.
    /// </summary>
    DateTime nextSunday;
    DateTime now;
    bool usingUTC;
    /// <summary>
    /// Written by UpdateTime, then read by Update to lock the play button and by OnClickPlay to
    /// block ranked games.
    /// </summary>
    bool tournamentOpen;

    public bool ModeAI { get { return tabs.SelectedHeader == MODE_AI; } }
    public bool ModeLocal { get { return tabs.SelectedHeader == MODE_LOCAL; } }
    public bool ModeOnline { get { return tabs.SelectedHeader == MODE_ONLINE; } }
    public bool ModeRanked { get { return tabs.SelectedHeader == MODE_RANKED; } }

    public List<GameObject> IAElements;
    public List<GameObject> LocalElements;
    public List<GameObject> OnlineElements;
    public List<GameObject> RankedElements;

    public UI_MiniPalace m_miniPalacePrefab;
    UI_MiniPalace m_miniPalace;
    public RectTransform m_miniPalaceParent;
    /// <summary>
    /// Indexed by the MODE_ constants; filled in Awake in the same order as the constants.
    /// </summary>
    List<GameObject>[] allElements;

    public RectTransform m_sliderParent;
    public UI_Slider m_sliderPrefab;
    UI_Slider palaceTypeSelector;

    private string AIXPString
    {
        get
        {
            // Only the second AI level (AiType 1) gives an XP bonus, and level 0 shows an empty
            // label.
            return SaveManager.SettingsSaveInfo.AiType == 1 ? "+5\nXP" : string.Empty;
        }
    }

    public static bool IsSwitchingMode { get { return switchingMode; } }

    void Awake()
    {
        // The lists are stored by reference, so later edits to the public lists show through
        // allElements.
        allElements = new List<GameObject>[4];
        allElements[0] = IAElements;
        allElements[1] = LocalElements;
        allElements[2] = OnlineElements;
        allElements[3] = RankedElements;

        opponentName.onValueChanged.AddListener((a) =>
        {
            Utils.ValidateCharacters(opponentName);
        });
        roomName.onValueChanged.AddListener((a) =>
        {
            Utils.ValidateCharacters(roomName, true);
        });


        // The slider is created hidden and then handed to the mini palace, which is registered
        // with this controller as its change listener so that OnChange receives palace picks.
        palaceTypeSelector = Instantiate(m_sliderPrefab);
        palaceTypeSelector.transform.SetParent(m_sliderParent, false);
        palaceTypeSelector.InitializeValues(true, false, true, false);
        palaceTypeSelector.OnTypeLevelChanged = new Action(OnTypeLevelChanged);
        palaceTypeSelector.gameObject.SetActive(false);
        m_sliderParent.GetComponent<Animator>().Rebind();

        m_miniPalace = Instantiate(m_miniPalacePrefab);
        m_miniPalace.transform.SetParent(m_miniPalaceParent, false);
        m_miniPalace.DisplayBasicMiniPalace();
        m_miniPalace.Slider = palaceTypeSelector;
        m_miniPalace.SetChangeListener(this);
    }

    void OnEnable()
    {
        Events.OnFirstLoad.Do(() =>
        {
            if (SaveManager.SettingsSaveInfo == null)
            {
                Debug.LogError("Settings Infos are null ! Something is very wrong.");
                return;
            }
            // The saved flag stores solo, so binary mode is its inverse.
            GameManager.BinaryMode = !SaveManager.SettingsSaveInfo.solo;

            // Setting BinaryMode to false before Swipe matters because Swipe reads the flag before
            // flipping it: it plays the simple-to-binary "StoB_r" triggers and then sets
            // BinaryMode back to true, saves solo as false and marks the switch as showing binary.
            if (GameManager.BinaryMode && !modeSwitch.showsBinary)
            {
                GameManager.BinaryMode = false;
                modeSwitch.Swipe("r");
            }

            tabs.SelectedHeader = SaveManager.SettingsSaveInfo.duelType;
            roomName.text = SaveManager.SettingsSaveInfo.friendRoomName;
            // An empty saved opponent name is replaced with the localized default, and that
            // default is also written into the settings.
            if (string.IsNullOrEmpty(SaveManager.SettingsSaveInfo.opponentName))
            {
                SaveManager.SettingsSaveInfo.opponentName = LocalizationManager.GetLocalizedText("MAINDUEL_OPPONENT_NAME");
            }
            opponentName.text = SaveManager.SettingsSaveInfo.opponentName;
            SetAIText();
            RandomizeIASkin();

            rankPanel.UpdateRanks(false);
            // A saved skin index of -1 means no skin was chosen yet; RandomizeLocalOpponentSkin
            // picks one and saves its index.
            if (SaveManager.SettingsSaveInfo.opponentSkin == -1)
            {
                RandomizeLocalOpponentSkin();
            }
            else
            {
                localVizir.ApplySkin(VizirManager.GetVizir(SaveManager.SettingsSaveInfo.opponentSkin, 1));
            }

            // The saved palace type can be applied only after the slider reports its choices, so
            // this work is deferred to a coroutine.
            StartCoroutine(WaitAndSelectType());

            // usingUTC is cleared first, so the warning below fires only if the clock lookups in
            // FindNextSunday or UpdateTime fell back to system UTC.
            usingUTC = false;
            FindNextSunday();
            UpdateTime();
            if (usingUTC)
            {
                Debug.LogWarning("Unable to reach server ! Using system UTC time instead");
            }
        });
    }

    IEnumerator WaitAndSelectType()
    {
        // Polls once per frame until the slider's choices exist.
        while (!palaceTypeSelector.ChoicesSet)
        {
            yield return null;
        }
        // enable favorite slider only if there is favorites
        palaceTypeSelector.EnableChoice(1, SaveManager.FavoriteLevels.Count > 0);
        palaceTypeSelector.SetSelected(SaveManager.SettingsSaveInfo.typeLevel);
    }

    public void SelectDecouverteWithNoMoreFavorites()
    {
        // Choice 1 is the favorites entry, so the selection moves to New before that entry becomes
        // unavailable.
        palaceTypeSelector.EnableChoice(1, false);
        palaceTypeSelector.SetSelected(GameManager.eTypeLevel.New);
    }

    public static string GetIALevelKeyString(int lvl)
    {
        // Level 0 maps to the EASY key, and any other value maps to MEDIUM.
        return "MAINDUEL_AI_" + (lvl == 0 ? "EASY" : "MEDIUM");
    }

    public void SwitchMode(int mode)
    {
        // The flag is cleared at the end of DoSwitchModeCR, not here.
        switchingMode = true;
        StartCoroutine(DoSwitchModeCR(mode));

        // The play button receives every mode unchanged; its own SwitchMode treats mode 0 like
        // mode 1.
        playButton.GetComponent<PlayButtonController>().SwitchMode(mode);

        string keyModeLabel = string.Empty;
        string xpBonusString = string.Empty;
        switch (mode)
        {
            case MODE_AI:
                keyModeLabel = "MATCH_VS_IA";
                xpBonusString = AIXPString;
                break;
            case MODE_LOCAL:
                keyModeLabel = "MATCH_FRIEND";
                xpBonusString = "+5\nXP";
                break;
            case MODE_ONLINE:
                keyModeLabel = "MATCH_FRIEND_DIST";
                xpBonusString = "+10\nXP";
                break;
            case MODE_RANKED:
                keyModeLabel = "MATCH_TOURNAMENT";
                xpBonusString = "+15\nXP";
                break;
            // An unknown mode leaves both keys empty, so the label key is cleared and the bonus
            // text is blanked.
            default:
                Debug.LogError("Cas non prévu : " + mode);
                break;
        }

        modeLabel.GetComponent<LocalizedText>().UpdateKey(keyModeLabel);
        UpdateXPBonusText(xpBonusString);
    }

    void UpdateXPBonusText(string xp)
    {
        xpBonus.text = xp;
    }

    IEnumerator DoSwitchModeCR(int mode)
    {
        // The mode must be 0–3, otherwise indexing this array throws.
        bool[] modes = new bool[4];
        modes[mode] = true; // only one is true

        // turn off previous elements
        for (int i = 0; i < 4; i++)
        {
            if (!modes[i])
            {
                ActivateElements(allElements[i], false, mode, i);
            }
        }

        yield return new WaitForSeconds(0.33f);

        // turn on new elements
        ActivateElements(allElements[mode], true, mode, mode);

        switchingMode = false;
    }

    public void DeactivateEverything()
    {
        // Each element that is active in the hierarchy is expected to have an Animator, because
        // GetComponent is dereferenced without a check.
        for (int i = 0; i < 4; i++)
        {
            foreach (var element in allElements[i])
            {
                if (element.activeInHierarchy)
                {
                    element.GetComponent<Animator>().SetBool("Show", false);
                }
            }
        }
    }

    void ActivateElements(List<GameObject> elems, bool active, int mode, int currentList)
    {
        if (elems == null) return;

        foreach (GameObject obj in elems)
        {
            // Elements are switched on before they are animated so that their Show animation can
            // run; elements that are inactive and not being shown are skipped.
            if (active) { obj.SetActive(true); }

            if (!obj.activeSelf)
            {
                continue;
            }

            if (obj.GetComponent<Animator>() != null)
            {
                // c'est important de garder la condition (obj.GetComponent<Animator>().GetBool("Show") == false) car les animateurs fonctionnent mal si on les appelle quand le bool ne change pas
                if (active || !obj.GetComponent<Animator>().GetBool("Show") || !allElements[mode].Contains(obj))
                {
                    obj.GetComponent<Animator>().SetBool("Show", active);
                }

                // For the ranked list, the rank panel also gets a "binary" or "simple" trigger
                // that matches the current mode, once for each animated element.
                if (currentList == 3 && rankPanelAnimator.gameObject.activeInHierarchy)
                {
                    rankPanelAnimator.SetTrigger(GameManager.BinaryMode ? "binary" : "simple");
                }
            }
            else if (active || obj.activeSelf == true && !allElements[mode].Contains(obj))
            {
                obj.SetActive(active);
            }
        }
    }

    private void FindNextSunday()
    {
        // The network time is preferred and system UTC is the fallback, the same rule that
        // UpdateTime and Update follow.
        if (NetworkManager.Now == null)
        {
            now = DateTime.UtcNow;
            usingUTC = true;
        }
        else
        {
            now = NetworkManager.Now.Value;
            usingUTC = false;
        }
        // Next returns a date strictly after now, and the time is then cut to midnight; for
        // example, a Wednesday afternoon gives the coming Monday at 00:00:00.
        DateTime sunday = Next(now, DayOfWeek.Monday);
        nextSunday = new DateTime(sunday.Year, sunday.Month, sunday.Day, 0, 0, 0);
    }

    private void UpdateTime()
    {
        if (NetworkManager.Now == null)
        {
            now = DateTime.UtcNow;
            usingUTC = true;
        }
        else
        {
            now = NetworkManager.Now.Value;
            usingUTC = false;
        }
        TimeSpan ts = nextSunday.Subtract(now);
        // Once the target is less than a second away, a new target a week later is computed and
        // the remaining time is measured again.
        if (ts < TimeSpan.FromSeconds(1))
        {
            FindNextSunday();
        }
        ts = nextSunday.Subtract(now);

        // Hours, minutes and seconds are padded to two digits, while days are not padded.
        string hoursString = ts.Hours < 10 ? "0" + ts.Hours : ts.Hours.ToString();
        string minsString = ts.Minutes < 10 ? "0" + ts.Minutes : ts.Minutes.ToString();
        string secsString = ts.Seconds < 10 ? "0" + ts.Seconds : ts.Seconds.ToString();
        string failSafeString = ts.Days + LocalizationManager.GetLocalizedText("MAINDUEL_ABBREV_DAY") + " " + hoursString + LocalizationManager.GetLocalizedText("MAINDUEL_ABBREV_HOUR") + " " + minsString + LocalizationManager.GetLocalizedText("MAINDUEL_ABBREV_MINUTE") + " " + secsString + LocalizationManager.GetLocalizedText("MAINDUEL_ABBREV_SECOND");

        // A remaining time of 6 d 23 h 18 min or more means at most 42 minutes have passed since
        // the target midnight, and the tournament is treated as not yet started during that
        // window. For example, with 6 d 23 h 30 min 15 s left the label reads minutes 30 − 18 =
        // 12, then the separator, then 15; when the minutes are exactly 18, only the seconds are
        // shown, followed by the seconds suffix.
        if (ts.Days == 6 && ts.Hours == 23 && ts.Minutes >= 18)
        {
            countdownFill.fillAmount = 1;
            failSafeString = LocalizationManager.GetLocalizedText("TOURNAMENT_NOT_STARTED") + " " + (ts.Minutes > 18 ? (ts.Minutes - 18).ToString() + LocalizationManager.GetLocalizedText("MAINDUEL_MINUTES_SECONDS_SEPARATOR") : string.Empty) + (ts.Seconds < 10 ? "0" : string.Empty) + ts.Seconds.ToString() + (ts.Minutes > 18 ? string.Empty : LocalizationManager.GetLocalizedText("MAINDUEL_ABBREV_SECOND"));
            tournamentOpen = false;
        }
        else
        {
            // This second comes right after the closed window ends; ranks are cleared and Elo
            // values are reset here.
            if (ts.Days == 6 && ts.Hours == 23 && ts.Minutes == 17 && ts.Seconds == 59)
            {
                rankPanel.ClearRanks();
                NetworkManager.ReinitElosValues();
            }
            // The fill is the elapsed share of the week; for example, 3.5 days left gives (604800
            // − 302400) / 604800 = 0.5.
            countdownFill.fillAmount = (float)((secondsInAWeek - ts.TotalSeconds) / secondsInAWeek);
            failSafeString = "\n" + LocalizationManager.GetLocalizedText("MAINDUEL_COUNTDOWN_HEAD") + failSafeString;
            waitPanel.UpdateTimer();
            tournamentOpen = true;
        }
        tournamentCountdown.text = failSafeString;
    }

    private DateTime Next(DateTime orig, DayOfWeek targetDay)
    {
        int currentDay = (int)orig.DayOfWeek;
        int targetDayInt = (int)targetDay;
        // An equal day counts as past, so the result always falls 1 to 7 days ahead; for example,
        // Wednesday (3) to Monday (1) gives 1 + 7 − 3 = 5 days, and Monday to Monday gives 7.
        if (targetDayInt <= currentDay)
        {
            targetDayInt += 7;
        }

        int daysToAdd = targetDayInt - currentDay;
        return orig.AddDays(daysToAdd);
    }

    private void Update()
    {
        DateTime newTime;
        if (NetworkManager.Now == null)
        {
            newTime = DateTime.UtcNow;
            usingUTC = true;
        }
        else
        {
            newTime = NetworkManager.Now.Value;
            usingUTC = false;
        }

        // Only the seconds field is compared, so UpdateTime runs once each time the displayed
        // second changes and not on every frame.
        if (newTime.Second != now.Second)
        {
            now = newTime;
            UpdateTime();
        }

        // The button is locked only when the ranked tab is selected and the tournament is closed.
        ActivatePlayButton(!(tabs.SelectedHeader == MODE_RANKED && !tournamentOpen));
    }

    private void ActivatePlayButton(bool b)
    {
        playButton.GetComponent<Button>().interactable = b;
        foreach (Shadow s in playButton.GetComponentsInChildren<Shadow>(true))
        {
            s.enabled = b;
        }
        foreach (Text t in playButton.GetComponentsInChildren<Text>(true))
        {
            // The XP bonus label is hidden while the button is locked; every other label is
            // recolored instead.
            if (t != xpBonus)
            {
                t.color = b ? CustomColors.buttonBeige : CustomColors.necropalaceGrey;
            }
            else
            {
                t.gameObject.SetActive(b);
            }
        }
    }

    public void RandomizeIASkin()
    {
        RandomizeSkinFor(iaVizir);
    }

    public void RandomizeLocalOpponentSkin()
    {
        RandomizeSkinFor(localVizir);
        SaveManager.SettingsSaveInfo.opponentSkin = localVizir.SkinIndex;
    }

    public void RandomizeSkinFor(VizirAvatarController vac)
    {
        List<string> unlockedVizirs = SaveManager.PlayerSaveInfo.AllAcquiredVizirs;

        // An avatar without a vizir first gets the main vizir, so that the predicate below can
        // read the current index.
        if (vac.Vizir == null)
        {
            vac.ApplySkin(VizirManager.MainVizir.MakeAbstract(false));
        }
        VizirManager.AbstractVizir newvizir = null;


        // The predicate marks a candidate as unusable when it is null or has the same index as the
        // current skin. The body draws a new random unlocked vizir, in the level-1 form when the
        // AI tab is selected and in the abstract form otherwise, and 1000 is passed along with
        // them.
        Predicate<VizirManager.AbstractVizir> condition = (asbtractVizir) =>
        {
            return asbtractVizir == null || asbtractVizir.index == vac.Vizir.index;
        };
        Action body = () => newvizir = ModeAI ? VizirManager.GetVizir(GetRandom(unlockedVizirs), 1) : VizirManager.GetVizir(GetRandom(unlockedVizirs)).MakeAbstract(false);
        Utils.CheckLoopFinality(condition, ref newvizir, body, 1000);

        vac.ApplySkin(newvizir);
    }

    public void ChangeIALevel()
    {
        // The AI level cycles 0 → 1 → 0, and any value of 2 or more wraps back to 0.
        SaveManager.SettingsSaveInfo.AiType++;
        if (SaveManager.SettingsSaveInfo.AiType >= 2)
        {
            SaveManager.SettingsSaveInfo.AiType = 0;
        }
        UpdateXPBonusText(AIXPString);

        SetAIText();
    }

    public void SetAIText()
    {
        iaLevel.GetComponent<LocalizedText>().UpdateKey(GetIALevelKeyString(SaveManager.SettingsSaveInfo.AiType));
        iaLevel.color = SaveManager.SettingsSaveInfo.AiType == 0 ? new Color32(97, 186, 98, 255) : new Color32(227, 217, 177, 255);
    }

    public void FocusOpponentNameField()
    {
        EventSystem.current.SetSelectedGameObject(opponentName.gameObject);
        // OnPointerClick receives a null event; any NullReferenceException it throws is caught and
        // discarded, so the field stays selected either way.
        try
        {
            opponentName.OnPointerClick(null);
        }
        catch (NullReferenceException e)
        {
            e.ToString();
        }
    }

    public void FocuRoomNameField()
    {
        EventSystem.current.SetSelectedGameObject(roomName.gameObject);
        try
        {
            roomName.OnPointerClick(null);
        }
        catch (NullReferenceException e)
        {
            e.ToString();
        }
    }

    public void ValidateOpponentName()
    {
        opponentName.text = opponentName.text.Trim();
        // A name that is blank after trimming is not saved, so the previous saved name is kept.
        if (opponentName.text.Length < 1)
        {
            return;
        }
        SaveManager.SettingsSaveInfo.opponentName = opponentName.text;
        opponentName.text = opponentName.text;
    }

    public void ValidateRoomName()
    {
        roomName.text = roomName.text.Trim();
        SaveManager.SettingsSaveInfo.friendRoomName = roomName.text;
    }

    public void OnClickPlay()
    {
        // The AI avatar's vizir is the main opponent on the AI tab, and the local opponent's vizir
        // is used on the other tabs.
        DefineOpponentSkins(ModeAI ? iaVizir.Vizir : localVizir.Vizir);

        switch (tabs.SelectedHeader)
        {
            case 0:
                MenuManager.UIMainController.OnClickAiGame();
                break;
            case 1:
                MenuManager.UIMainController.OnClickLocalGame();
                break;
            case 2:
                MenuManager.UIMainController.OnClickOnlineFriendGame(true);
                break;
            case 3:
                // The ranked game starts only while the tournament window is open; otherwise only
                // a warning is logged.
                if (tournamentOpen)
                {
                    MenuManager.UIMainController.OnClickOnlineRankedGame();
                }
                else
                { Debug.LogWarning("Tournament closed!"); }
                break;
            default:
                Debug.LogError("The game mode should be either 0, 1, 2 or 3, it is " + tabs.SelectedHeader + ". Fallback to AI mode");
                MenuManager.UIMainController.OnClickAiGame();
                break;
        }
        // The menu elements are hidden only for AI or local games with a palace type other than
        // New.
        if (tabs.SelectedHeader <= 1 && GameManager.TypeLevel != GameManager.eTypeLevel.New)
        {
            DeactivateEverything();
        }
    }

    public void DefineOpponentSkins(Vizir mainOpponent)
    {
        Vizir[] opponents = new Vizir[2] { mainOpponent, null };
        if (GameManager.BinaryMode)
        {
            // In binary mode the second opponent is taken from the unlocked vizirs, and the rule
            // depends on how many there are.
            List<string> vizirs = SaveManager.PlayerSaveInfo.AllAcquiredVizirs;
            if (vizirs.Count == 2)
            {
                // With exactly two unlocked vizirs, the second opponent is whichever of the main
                // and secondary vizirs the first one is not.
                opponents[1] = opponents[0].index == VizirManager.MainVizir.index ? VizirManager.SecondaryVizir : VizirManager.MainVizir;
            }
            else if (vizirs.Count == 3)
            {
                Vizir v = null;
                // With three unlocked vizirs, when the first is the main or secondary vizir, draws
                // repeat until neither of those comes up; otherwise draws repeat until the result
                // differs from the first.
                if (opponents[0].index == VizirManager.MainVizir.index || opponents[0].index == VizirManager.SecondaryVizir.index)
                {
                    while (v == null || (v.index == VizirManager.MainVizir.index || v.index == VizirManager.SecondaryVizir.index))
                    {
                        v = VizirManager.GetVizir(GetRandom(vizirs));
                    }
                }
                else
                {
                    while (v == null || v.index == opponents[0].index)
                    {
                        v = VizirManager.GetVizir(GetRandom(vizirs));
                    }
                }
                opponents[1] = v;
            }
            else if (vizirs.Count > 3)
            {
                Vizir v = null;
                while (v == null || (v.index == VizirManager.MainVizir.index || v.index == VizirManager.SecondaryVizir.index || v.index == opponents[0].index)) // En cas de plus que 3 vizirs disponibles au niveau du joueur, la condition est évidente
                {
                    v = VizirManager.GetVizir(GetRandom(vizirs));
                }
                opponents[1] = v;
            }
            else
            {
                Debug.LogError("ERROR: Less than two vizirs are unlocked, and you're trying to launch a binary game? How did THAT happen!?");
            }
        }
        VizirManager.SetOpponents(opponents, ModeAI);
    }

    private int GetRandom(List<string> unlockedVizirs)
    {
        // Each entry must be "VIZIR_" followed by an integer, for example "VIZIR_4" → 4, otherwise
        // int.Parse throws.
        return int.Parse(unlockedVizirs[UnityEngine.Random.Range(0, unlockedVizirs.Count)].Replace("VIZIR_", string.Empty));
    }

    public void OnTypeLevelChanged()
    {
        GameManager.eTypeLevel type = palaceTypeSelector.GetSelected<GameManager.eTypeLevel>();
        GameManager.TypeLevel = type;
        // The new type is stored in GameManager and its level memory is reset before the preview
        // is redrawn.
        GameManager.ReinitialiseLevelMemory();

        // This check runs first, so whichever enum member is the default gets the basic preview.
        if (type == default(GameManager.eTypeLevel))
        {
            m_miniPalace.DisplayBasicMiniPalace();
        }
        else if (type == GameManager.eTypeLevel.Created)
        {
            ChangeTypeToFavoriteOrCreated(SaveManager.CreatedLevels, MenuManager.UIMainController.FavoriteCreatedPalace);
        }
        else if (type == GameManager.eTypeLevel.Favorite)
        {
            ChangeTypeToFavoriteOrCreated(SaveManager.FavoriteLevels, MenuManager.UIMainController.FavoriteFavoritePalace);
        }
        else if (type == GameManager.eTypeLevel.New)
        {
            m_miniPalace.DisplayNewMiniPalace();
        }
        // The type is saved even when the Created or Favorite branch found no levels.
        SaveManager.SettingsSaveInfo.typeLevel = type;
    }

    private void ChangeTypeToFavoriteOrCreated(List<LevelInfo> levels, LevelInfo preferred)
    {
        // An empty list only logs an error and leaves the current preview and level unchanged.
        if (levels.Count == 0)
        {
            Debug.LogError("No levels. This should be not selectable");
        }
        else
        {
            LevelInfo li = null;
            // The palace remembered through OnChange is used when there is one; otherwise a random
            // level from the list is chosen.
            if (preferred == null)
            {
                li = levels[UnityEngine.Random.Range(0, levels.Count)];
            }
            else
            {
                li = preferred;
            }
            // The level file and content are stored on PalaceController before the preview is
            // drawn.
            PalaceController.CurrentLevelFile = li.file;
            PalaceController.CurrentLevelContent = li.content;
            m_miniPalace.DisplayMiniPalaceContent(li, UI_MiniPalace.eMode.OpenSelection);
        }
    }

    public void OnClickMoreInfo()
    {
        moreInfosPanel.SetTrigger("On");
    }

    public void OnClickEditPalace()
    {
        Debug.LogError("This button still exists ?");
        m_miniPalace.OnClick();
    }

    /// <summary>
    /// This is the mini palace change callback; it records the picked palace as the remembered
    /// choice for the current Favorite or Created type, and ChangeTypeToFavoriteOrCreated reads
    /// that choice later.
    /// </summary>
    public void OnChange(string newPalace)
    {
        if (string.IsNullOrEmpty(newPalace))
        {
            return;
        }
        GameManager.eTypeLevel type = palaceTypeSelector.GetSelected<GameManager.eTypeLevel>();

        if (type == GameManager.eTypeLevel.Favorite)
        {
            MenuManager.UIMainController.FavoriteFavoritePalace = SaveManager.GetLevelInfo(newPalace);
        }
        else if (type == GameManager.eTypeLevel.Created)
        {
            MenuManager.UIMainController.FavoriteCreatedPalace = SaveManager.GetLevelInfo(newPalace);
        }
    }
}
