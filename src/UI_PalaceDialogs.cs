/*
 * Runs the palace's story dialogs, keeping the palace locked while a dialog is active. It takes a
 * list of keys, localizes and filters them, and shows them one page at a time as a speech bubble,
 * a tutorial help bubble, an image or a one-time prompt. DisplayBubbleText starts
 * PrepareBubbleTextCR, which reads control prefixes such as ##fadein, ##helpBubble:,
 * ##dialogprompt and [img=. It then either hands the page to DisplayBubbleTextCR for typed display
 * or skips past it. OnClickBubble moves to the next page until WrapUpDialog clears the state and
 * fires OnDialogEnd. The black fade panel, quest opening, fog and glitch post effect run around
 * these pages and share the flags currentlyRunning, fadeInMode, ignoreFadeIn and relinquishAfter,
 * which decide when a page may start and when the dialog lets go of the palace.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class UI_PalaceDialogs : MonoBehaviour
{
    public UI_BubblePanel bubblePanel;
    public GameObject bubblePanelBlackness;
    public QuestAnimations questAnims;
    public RectTransform bubbleVizirAndText;
    public RectTransform bubbleArrow;
    public RectTransform bubbleMiddle;
    public UI_HelpBubbleController helpBubble;
    public GameObject nextBubbleArrow;
    public GameObject beetleAnim;
    public ImageDisplay imageDisplay;
    public GameObject dialogPrompt;
    public Text bubbleText;
    public Fog fog;


    /// <summary>
    /// Keys of the dialog being shown. Later pages are localized again from this array, and
    /// RedoDialogsByEndGameCondition replaces it with the filtered keys so its indices match the
    /// displayed texts.
    /// </summary>
    private string[] bubbleTextStock;
    public bool DialogActive { get { return active; } }
    /// <summary>
    /// True while text is still being typed or a page coroutine holds currentlyRunning;
    /// ShowLastHelpCR waits on it before taking over the dialog.
    /// </summary>
    public bool Busy { get { return TextBubbleDisplay.IsWritingText || currentlyRunning; } }
    private string[] forcedArgs = null;
    /// <summary>
    /// Index into bubbleTextStock of the page being shown. OnClickBubbleCR increments it,
    /// WrapUpDialog resets it to 0, and several checks treat page 0 as the start of a dialog.
    /// </summary>
    private int currentBubbleTextPage;
    /// <summary>
    /// When set, the next fade-in end or bubble click deactivates the dialog instead of moving on
    /// to another page.
    /// </summary>
    private bool relinquishAfter = false;
    /// <summary>
    /// Serializes OnClickBubbleCR so that two quick clicks cannot advance two pages at the same
    /// time.
    /// </summary>
    private bool clickingBubble = false;
    /// <summary>
    /// Set once the fade-in has played, so a later ##fadein page only strips its prefix instead of
    /// fading again.
    /// </summary>
    private bool ignoreFadeIn;
    /// <summary>
    /// True from BlackOutAdventure until the fade-in ends. While it is set, the first page waits
    /// for the quest opening, and each click empties the bubble and pauses 0.5 s.
    /// </summary>
    private bool fadeInMode = false;
    /// <summary>
    /// Time since the last quadruple-touch skip; Update re-enables skipping once it passes
    /// skipWaitTime.
    /// </summary>
    private float skipCounter;

    public bool LockForSecrets { get; set; }

    // GLITCH =============================================================
    public GameObject glitchEffect;
    public PostEffect glitchPostEffect;
    public Material glitchPostEffectMaterial;
    public Material vintageEffectMaterial;


    private void Awake()
    {
        // Retries can set ForceIgnoreStory for a dialog already seen; clearing it here makes each
        // instance start without that skip.
        GameManager.ForceIgnoreStory = false;
    }


    [SerializeField] private bool active = false;
    /// <summary>
    /// Activating locks the palace at once. Deactivating hides the bubble, releases
    /// currentlyRunning and unlocks the palace only at the end of the frame, through WaitAndUnlock.
    /// </summary>
    public void SetActive(bool active)
    {
        this.active = active;
        LockPalace(active);
        if (!this.active)
        {
            SetBubbleGameObjectActive(false);
            currentlyRunning = false;
        }
    }

    [SerializeField] private bool currentlyRunning = false;
    private bool canSkip = true;
    private float skipWaitTime = 3f;

    [SerializeField] private bool fadingNow = false;

    public System.Action OnDialogEnd { get; set; }


    private void SetBubbleGameObjectActive(bool active)
    {
        bubblePanel.gameObject.SetActive(active);
    }

    /// <summary>
    /// Ignored while a dialog is active, so outside callers cannot unlock the palace in the middle
    /// of a dialog.
    /// </summary>
    public void RequestUnlock()
    {
        if (DialogActive) return;
        LockPalace(false);
        GameManager.IsPausing = false;
    }

    /// <summary>
    /// Prevents the palace from being used, until LockPalace(false)
    /// </summary>
    /// <param name="doLock"></param>
    private void LockPalace(bool doLock)
    {
        if (doLock)
            GameManager.PalaceIsLocked = true;
        else
            StartCoroutine(WaitAndUnlock());
    }

    public bool emergencyUnlock = false;
    private float counter = 0;

    /// <summary>
    /// Releases currentlyRunning so the guards in PrepareBubbleTextCR and OnClickBubbleCR let the
    /// next call through.
    /// </summary>
    public void Yield()
    {
        currentlyRunning = false;
    }

    void Update()
    {
        // Counts how long the dialog stays active while no bubble, help bubble, glitch, quest
        // animation or prompt is visible and no fade is running; any visible element resets the
        // count.
        if (!bubblePanel.gameObject.activeInHierarchy && !helpBubble.bubblePanel.gameObject.activeInHierarchy &&
            !glitchEffect.activeInHierarchy && !questAnims.IsPlayingAnimation && !dialogPrompt.activeInHierarchy  && active && !fadingNow)
        {
            counter += Time.deltaTime;
            if (counter >= .5f)
            {
                emergencyUnlock = true;
            }
        }
        else
        {
            counter = 0;
        }

        if (emergencyUnlock)
        {
            emergencyUnlock = false;
        }


        // After a skip, skipping stays disabled until skipWaitTime (3 s) of frame time has added
        // up.
        if (!canSkip)
        {
            skipCounter += Time.deltaTime;
            if (skipCounter > skipWaitTime)
            {
                skipCounter = 0;
                canSkip = true;
            }
        }
        // The bubble panel's own image is drawn only while the palace panel animator's image is
        // fully transparent (alpha under 0.001).
        bubblePanel.GetComponent<Image>().enabled = MenuManager.UIPalaceController.panelAnimator.GetComponent<Image>().color.a < 0.001f;
    }

    private IEnumerator WaitAndUnlock()
    {
        // Unlocking waits until the end of the frame, so code that runs later in the same frame
        // still sees the palace locked.
        yield return new WaitForEndOfFrame();
        GameManager.PalaceIsLocked = false;
    }

    /// <summary>
    /// Covers the level with an opaque black panel and sets fadeInMode so the first page waits for
    /// the quest opening. Fog is prepared unless the story is ignored or displayFog is false.
    /// </summary>
    public void BlackOutAdventure(bool displayFog = true)
    {
        SetActive(true);
        bubblePanelBlackness.SetActive(true);
        bubblePanelBlackness.GetComponent<Image>().color = Color.black;
        ignoreFadeIn = false;
        fadeInMode = true;
        if (!GameManager.IgnoreStory && displayFog)
        {
            fog.gameObject.SetActive(true);
            fog.PrepareForPalace();
        }
    }

    /// <summary>
    /// Undoes BlackOutAdventure at once, without a fade, and releases the dialog.
    /// </summary>
    public void ClearAdventure()
    {
        SetActive(false);
        bubblePanelBlackness.SetActive(false);
        ignoreFadeIn = false;
        fadeInMode = false;
        fog.gameObject.SetActive(false);
    }

    /// <summary>
    /// Chest variant: it waits 1 s, fades in over 0.8 s and only hides the black panel, without
    /// resuming the dialog.
    /// </summary>
    public void FadeInAdventureChests()
    {
        StartCoroutine(FadeAdventureCR(true, true));
    }

    public void FadeInAdventure()
    {
        // Does nothing unless the level asks for a fade-in or the quest opening is forced.
        // Otherwise the fog fades out and is disabled once the fade is done.
        if (!LevelManager.LevelInfos.fadeIn && !LevelManager.ForceQuestOpening) return;
        fog.FadeOut(() => { fog.gameObject.SetActive(false); });
        StartCoroutine(FadeAdventureCR(true));
    }

    public void FadeOutAdventure()
    {
        // The black panel is made visible first so the fade-out has something to raise from
        // transparent to opaque.
        bubblePanelBlackness.SetActive(true);
        StartCoroutine(FadeAdventureCR(false));
    }

    /// <summary>
    /// Ramps the black panel's alpha across the fade time. For a 1.5 s fade-in, the alpha at 0.75 s
    /// is 1 - 0.75/1.5 = 0.5.
    /// </summary>
    private IEnumerator FadeAdventureCR(bool fadein, bool chests = false)
    {
        fadingNow = true;

        SetActive(true);
        float counter = 0f;
        float timeToFade;
        // The story fade-in takes 1.5 s; the fade-out and the chest fade-in take 0.8 s.
        if (fadein && !chests)
            timeToFade = 1.5f;
        else
            timeToFade = 0.8f;
        if (chests)
            yield return new WaitForSeconds(1f);
        var fadeImg = bubblePanelBlackness.GetComponent<Image>();
        while (counter <= timeToFade)
        {
            fadeImg.color = new Color(0, 0, 0, fadein ? 1f - counter / timeToFade : counter / timeToFade);
            counter += Time.deltaTime;
            yield return null;
        }
        // The loop can stop just below full alpha, so a fade-out is finished on pure black.
        if (!fadein)
            fadeImg.color = Color.black;

        // Cleared before resuming, because PrepareBubbleTextCR exits while currentlyRunning is set
        // and would otherwise drop the re-entered page.
        currentlyRunning = false;
        // With ignoreFadeIn now true, the ##fadein page that started this fade runs again at the
        // same page index with its prefix removed. If relinquishAfter is set, the dialog is
        // released instead.
        if (fadein && !chests)
        {
            bubblePanelBlackness.SetActive(false);
            ignoreFadeIn = true;
            fadeInMode = false;
            if (!relinquishAfter)
                DisplayBubbleText(bubbleTextStock, false);
        }

        if (relinquishAfter)
        {
            relinquishAfter = false;
            SetActive(false);
            Yield();
        }
        if (chests)
            bubblePanelBlackness.SetActive(false);

        fadingNow = false;
        if (fadein && !chests)
        {
            // The pause that WaitForQuestOpening set ends only after a story fade-in, not after a
            // fade-out or a chest fade-in.
            GameManager.IsPausing = false;
            TutorialBubbles.Instance.Poll(false);
        }
    }


    /// <summary>
    /// Showing starts the glitch loop at once, with no first wait, and keeps a light canvas shake
    /// running. Hiding turns the effect object off, which GlitchPostCR notices before it plays its
    /// closing burst.
    /// </summary>
    public void ShowGlitchEffect(bool show)
    {
        SetActive(true);
        glitchEffect.SetActive(show);
        MenuManager.UIPalaceController.canvasAnimator.SetBool("LittlePermaShake", show);
        if (show)
            StartCoroutine(GlitchPostCR(false, false));
        else
            StopCoroutine(GlitchPostCR(false, true));
    }


    /// <summary>
    /// Repeats while glitchEffect stays active: it waits 0.8 to 2.5 s, glitches for 0.15 to 0.8 s,
    /// then starts a new run of itself. Once the effect is off, the last run waits 0.45 s and plays
    /// a short 0.08 s burst.
    /// </summary>
    private IEnumerator GlitchPostCR(bool onelasttime = false, bool waitFirst = true)
    {
        if (waitFirst)
        {
            if (onelasttime)
            {
                yield return new WaitForSeconds(0.45f);
            }
            else
            {
                yield return new WaitForSeconds(Random.Range(0.8f, 2.5f));
            }
        }
        if (!onelasttime)
        {
            StartCoroutine(DoGlitch(Random.Range(0.15f, 0.8f), onelasttime));
            ActivateGlitchEffect();
            // DoGlitch clears glitching when its time is up, so the post effect stays on for
            // exactly that duration.
            while (glitching)
                yield return null;
            DeactivateGlitchEffect();
            if (glitchEffect.activeSelf)
                StartCoroutine(GlitchPostCR(false, true));
            else
                StartCoroutine(GlitchPostCR(true));
        }
        else
        {
            ActivateGlitchEffect();
            StartCoroutine(DoGlitch(0.08f, true));
            while (glitching)
                yield return null;
            DeactivateGlitchEffect();
        }
    }


    /// <summary>
    /// Swaps the glitch material into the post effect and desaturates it when the vintage effect is
    /// on.
    /// </summary>
    private void ActivateGlitchEffect()
    {
        glitchPostEffect.Effect = glitchPostEffectMaterial;
        glitchPostEffect.Effect.SetFloat("_Desaturation", MenuManager.HasVintageEffect ? 1 : 0);
        glitchPostEffect.enabled = true;
    }

    private void DeactivateGlitchEffect()
    {
        // Puts the vintage material back if that mode is on; otherwise the post effect is turned
        // off.
        glitchPostEffect.Effect = MenuManager.HasVintageEffect ? vintageEffectMaterial : null;
        glitchPostEffect.enabled = MenuManager.HasVintageEffect;
    }

    /// <summary>
    /// Set by DoGlitch while it runs; GlitchPostCR polls it to know when to remove the effect.
    /// </summary>
    private bool glitching = false;

    /// <summary>
    /// Each frame the shader gets a random _Strength within ±0.4, or ±0.15 for the final burst,
    /// while the glitch loop sound plays. At the end the strength returns to 0 and the loop sound
    /// stops.
    /// </summary>
    private IEnumerator DoGlitch(float time, bool oneLastTime = false)
    {
        glitching = true;
        SoundManager.PlayClip(SoundManager.Adventure_glitchLoop, 0f);
        float counter = 0;
        while (counter <= time)
        {
            glitchPostEffectMaterial.SetFloat("_Strength", Random.Range(oneLastTime ? -0.15f : -0.4f,
                oneLastTime ? 0.15f : 0.4f));
            counter += Time.deltaTime;
            yield return null;
        }
        glitchPostEffectMaterial.SetFloat("_Strength", 0f);
        SoundManager.StopSound(TypeAudioSource.SFXLoop);
        glitching = false;
    }

    // STUFF =============================================================
    public void DisplayBubbleText(string[] keys, bool waitABit, System.Action callback = null)
    {
        // Entry point for every page. The first page of a dialog started with waitABit during a
        // blackout plays the quest opening first; every other case prepares the page directly.
        SetActive(true);
        // When the opening is ignored, the blackout and fog are removed at once.
        if (GameManager.IgnoreOpening)
            ClearAdventure();
        if (waitABit && fadeInMode && currentBubbleTextPage == 0 && !GameManager.IgnoreOpening)
        {
            StartCoroutine(WaitForQuestOpening(keys, waitABit, callback));
        }
        else
        {
            StartCoroutine(PrepareBubbleTextCR(keys, waitABit, callback));
        }
    }

    /// <summary>
    /// Pauses the game, fills in the quest title and the 1-based quest number (CurrentLevelNumber +
    /// 1), plays the opening, then prepares the first page without waitABit. With a forced opening
    /// the fade-in runs when the opening ends; if the story is ignored, it runs after the animation
    /// instead.
    /// </summary>
    private IEnumerator WaitForQuestOpening(string[] keys, bool waitABit, System.Action callback = null)
    {
        GameManager.IsPausing = true;
        yield return new WaitForSeconds(0.33f);
        questAnims.openingQuestTitle.UpdateKey(LevelManager.LevelInfos.questName);
        questAnims.openingQuestNumber.UpdateText(LevelManager.CurrentLevelNumber + 1);
        System.Action onOpeningEnd = null;
        if (LevelManager.ForceQuestOpening)
            onOpeningEnd = FadeInAdventure;
        if (!GameManager.IgnoreStory)
            onOpeningEnd += () => { fog.FadeIn(0.5f); };


        questAnims.Open(onOpeningEnd);
        while (questAnims.IsPlayingAnimation)
            yield return null;
        if (GameManager.IgnoreStory)
        {
            FadeInAdventure();
        }
        yield return new WaitForSeconds(0.33f);
        StartCoroutine(PrepareBubbleTextCR(keys, false, callback));
    }

    /// <summary>
    /// Builds and shows one page. It localizes every key, filters on page 0 and waits as needed. It
    /// then reads the markers on the current page to decide between skipping, a help bubble, a
    /// dialog prompt, a fade-in, an image or typed text.
    /// </summary>
    private IEnumerator PrepareBubbleTextCR(string[] keys, bool waitABit, System.Action callback = null)
    {
        // Only one page can be prepared at a time; a call made while another page holds
        // currentlyRunning is dropped.
        if (currentlyRunning) yield break;

        imageDisplay.gameObject.SetActive(false);
        currentlyRunning = true;
        string[] text = null;
        if (keys != null)
        {
            text = new string[keys.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                text[i] = LocalizationManager.GetLocalizedText(keys[i], false, false, forcedArgs);
                // A %%forcedBubble%% page becomes a help bubble whose bracket holds the current
                // player's occupied-square height and length. For example, length 2 and height 1
                // give "##helpBubble:[1, 2] text".
                if (text[i].StartsWith("%%forcedBubble%%"))
                {
                    int arrowDistX = MonoSingleton<GameManager>.instance.PalaceController.CurrentPlayer.currentOccupiedSquare.Length;
                    int arrowDistY = MonoSingleton<GameManager>.instance.PalaceController.CurrentPlayer.currentOccupiedSquare.Height;
                    text[i] = text[i].Substring(16);
                    text[i] = "##helpBubble:[" + arrowDistY + ", " + arrowDistX + "] " + text[i];
                }
            }
        }
        // Stored before filtering. RedoDialogsByEndGameCondition indexes it in step with text,
        // which has the same length at this point.
        bubbleTextStock = keys;

        // Filtering happens only on page 0, because later pages localize the keys that were
        // already filtered.
        if (currentBubbleTextPage == 0)
            text = RedoDialogsByEndGameCondition(text);

        bool hasText = text != null && currentBubbleTextPage < text.Length;
        // An empty or missing dialog is closed at once through the click path, which finds no
        // further page and wraps up.
        if ((text == null || text.Length == 0))
        {
            Yield();
            OnClickBubble();
            yield break;
        }

        bool hideNextHelp = false;
        // Pages without #hideme# get a story delay: 1 s with waitABit, 0.2 s for a first page, and
        // none when the story is ignored. A #hideme# page instead has its help bubble stored
        // rather than shown.
        if (hasText && !text[currentBubbleTextPage].Contains("#hideme#"))
        {
            if (!GameManager.IgnoreStory)
            {
                if (waitABit)
                    yield return new WaitForSeconds(1f);
                else if (currentBubbleTextPage == 0)
                    yield return new WaitForSeconds(0.2f);
            }
        }
        else
            hideNextHelp = true;

        if (waitABit && GameManager.IgnoreStory)
            yield return new WaitForSeconds(0.66f);


        while (questAnims.IsPlayingAnimation)
            yield return null;

        // When a level sets a player to appear, that player appears once while the bubble is
        // hidden for 1 s. A value of 1 with no moves made also starts the game, and resetting to
        // -1 stops it from repeating on later pages.
        if (LevelManager.LevelInfos.playerAppearIn > 0)
        {
            MonoSingleton<GameManager>.instance.PalaceController.AllPlayers[MonoSingleton<GameManager>.instance.PalaceController.GetPlayerControllerIndex(LevelManager.LevelInfos.playerAppearIn)].AppearIn();
            bubblePanel.SetVisible(false);
            yield return new WaitForSeconds(1f);
            if (LevelManager.LevelInfos.playerAppearIn == 1 && MonoSingleton<GameManager>.instance.PalaceController.NbMoves == 0)
                MonoSingleton<GameManager>.instance.PalaceController.DoStartGame();
            LevelManager.LevelInfos.playerAppearIn = -1;
        }

        // On retries of non-corridor Adventure or Secret levels, a dialog whose first key was
        // already seen sets ForceIgnoreStory and ends any blackout by fading in.
        if (!LevelManager.LevelInfos.corridor && hasText && currentBubbleTextPage == 0)
            if (GameManager.GameMode == GameManager.eGameMode.Adventure || GameManager.GameMode == GameManager.eGameMode.Secret)
                if (GameManager.HideDialogsOnRetry)
                {
                    if (!GameManager.AlreadySeenDialogs.Contains(keys[0]))
                        GameManager.AlreadySeenDialogs.Add(keys[0]);
                    else
                    {
                        GameManager.ForceIgnoreStory = true;
                        if (fadeInMode)
                            FadeInAdventure();
                    }
                }


        bool thisPageIsHelpBubble = hasText && text[currentBubbleTextPage].StartsWith("##helpBubble:");
        bool thisPageIsDialogPrompt = hasText && text[currentBubbleTextPage].Contains("##dialogprompt");
        bool nextPageIsHelpBubble = hasText && !((currentBubbleTextPage >= (text.Length - 1))) && text[currentBubbleTextPage + 1].StartsWith("##helpBubble:");
        bool nextPageIsDialog = hasText && !((currentBubbleTextPage >= (text.Length - 1))) && !(text[currentBubbleTextPage + 1].StartsWith("##helpBubble:"));
        bool nextNextPageIsDialog = hasText && !((currentBubbleTextPage >= (text.Length - 2))) && !(text[currentBubbleTextPage + 2].StartsWith("##helpBubble:"));
        bool nextPageIsDialogPrompt = hasText && !((currentBubbleTextPage >= (text.Length - 1))) && (text[currentBubbleTextPage + 1].Contains("##dialogprompt"));


        // Outside tutorial mode, the panel is shown when this page is a help bubble followed by a
        // dialog page, or when the next page is a help bubble followed by a dialog page. In any
        // mode it is also shown when the next page is a prompt followed by a dialog page, or when
        // this page is a prompt followed by a dialog page.
        bool shouldShowBubblePanel = !((GameManager.TutorialMode || !thisPageIsHelpBubble || !nextPageIsDialog) &&
                                     (GameManager.TutorialMode || !nextPageIsHelpBubble || !nextNextPageIsDialog) &&
                                     (!nextPageIsDialogPrompt || !nextNextPageIsDialog))
                                     || (thisPageIsDialogPrompt && nextPageIsDialog);


        if (!GameManager.IgnoreStory)
        {
            SetBubbleGameObjectActive(true);
            bubblePanel.SetVisible(shouldShowBubblePanel);
            GameManager.IgnoreOpening = false;
        }


        // Help pages are shown only in tutorial mode; elsewhere they are skipped by advancing, and
        // the callback still runs. The 13 characters of "##helpBubble:" are removed before the
        // rest is formatted.
        if (hasText && text[currentBubbleTextPage].StartsWith("##helpBubble:"))
        {
            // shows help bubble only in tutorial
            if (!GameManager.TutorialMode)
            {
                Yield();
                OnClickBubble();
                if (callback != null)
                    callback();
                yield break;
            }

            SetBubbleGameObjectActive(false);

            string temp = text[currentBubbleTextPage].Substring(13).Trim();
            if (hideNextHelp)
            {
                temp = temp.Replace("#hideme#", string.Empty).Trim();
                helpBubble.SetLastHelpbubble(temp.ConvertToHTMLFormatting());
            }
            else
            {
                helpBubble.ShowHelp(temp.ConvertToHTMLFormatting().PreventOrphans(true, false), callback);
            }
            // A stored (#hideme#) help bubble leaves the dialog inactive, while a shown one keeps
            // it active.
            SetActive(!hideNextHelp);
            yield break;
        }


        // With the story ignored, each page is passed over immediately, so the dialog advances
        // without showing any text.
        if (GameManager.IgnoreStory)
        {
            currentlyRunning = false;
            OnClickBubble();
            if (callback != null)
                callback();
            yield break;
        }


        // The callback runs as soon as the page is decided, before its text is typed.
        if (callback != null)
            callback();


        // The dialog prompt is shown only until the player has seen it once; after that its page
        // is skipped.
        if (hasText && text[currentBubbleTextPage].Contains("##dialogprompt"))
        {
            SetActive(true);
            if (SaveManager.StatsSaveInfo.HasSeenDialogPrompt)
            {
                // directly hide
                currentlyRunning = false;
                OnClickBubble();
            }
            else
            {
                // show bubble first
                SetBubbleGameObjectActive(false);
                dialogPrompt.SetActive(true);
            }
            yield break;
        }

        bubblePanel.SetDefaultPlacement();
        // The first ##fadein page starts the fade and returns. FadeAdventureCR later re-enters
        // this page with ignoreFadeIn set; the 8-character marker is then removed and the rest of
        // the page is shown.
        if (hasText && text[currentBubbleTextPage].StartsWith("##fadein"))
        {
            if (!ignoreFadeIn)
            {
                FadeInAdventure();
                SetBubbleGameObjectActive(false);
                yield break;
            }
            else
            {
                text[currentBubbleTextPage] = text[currentBubbleTextPage].Remove(0, 8).Trim();
            }
        }

        // SetPlacement can rewrite the text, and all later checks use the text it returns.
        if (hasText)
            text[currentBubbleTextPage] = bubblePanel.SetPlacement(text[currentBubbleTextPage]);

        // A "[img=name]" page shows the named image instead of the bubble. The name is found by
        // removing the 5-character prefix and the closing bracket.
        if (hasText && text[currentBubbleTextPage].StartsWith("[img="))
        {
            imageDisplay.gameObject.SetActive(true);
            bubblePanel.SetVisible(false);

            imageDisplay.DisplayImage(text[currentBubbleTextPage].Substring(5).Replace("]", string.Empty).Trim());
        }
        else
            bubblePanel.SetVisible(true);


        // A page left empty after its markers are removed is skipped right away.
        if (hasText && !string.IsNullOrEmpty(text[currentBubbleTextPage]))
            StartCoroutine(DisplayBubbleTextCR(text[currentBubbleTextPage]));
        else
        {
            bubblePanel.Speak(false);
            OnClickBubble();
        }
    }


    /// <summary>
    /// Types one page into the bubble after handling its inline markers in this order: ##glitch and
    /// ##forceGlitch, ##emote(n), %%setS%%, the %%S1%%/%%S2%% tags, then %%displayEndTurnBubble%%.
    /// The dialog closes at once if player 0 is dead and, in binary mode, player 1 is dead too.
    /// </summary>
    private IEnumerator DisplayBubbleTextCR(string text)
    {
        text = text.Trim();
        if (MonoSingleton<GameManager>.instance.PalaceController.DeadPlayers[0])
            if (!GameManager.BinaryMode || GameManager.BinaryMode && MonoSingleton<GameManager>.instance.PalaceController.DeadPlayers[1])
            {
                Yield();
                active = false;
                SetBubbleGameObjectActive(false);
                yield break;
            }

        // Outside glitch levels, a pending appear on the first page brings the character in with a
        // stair sound and a 1 s pause, and a pending hide runs on the last page. In glitch levels,
        // hiding or showing happens only on a ##glitch page, through the glitch.
        bool? appear = MonoSingleton<GameManager>.instance.PalaceController.PollCharacterHideShow();
        if (!LevelManager.LevelInfos.useGlitch)
        {
            if (currentBubbleTextPage == 0 && appear != null && (bool)appear && MonoSingleton<GameManager>.instance.PalaceController.HideOrShowCharacter(appear))
            {
                MonoSingleton<GameManager>.instance.PalaceController.AllPlayers[MonoSingleton<GameManager>.instance.PalaceController.GetPlayerControllerIndex(LevelManager.LevelInfos.showPlayerOnTurn[0])].AppearIn();
                SoundManager.PlayClip(SoundManager.Adventure_stair, 0f);
                LevelManager.LevelInfos.showPlayerOnTurn = null;
                bubblePanel.SetVisible(false);
                yield return new WaitForSeconds(1f);
            }

            if (bubbleTextStock != null && currentBubbleTextPage == bubbleTextStock.Length - 1 && appear != null && !((bool)appear))
            {
                MonoSingleton<GameManager>.instance.PalaceController.HideOrShowCharacter(appear);
            }
        }
        else
        {
            if (text.StartsWith("##glitch"))
                MonoSingleton<GameManager>.instance.PalaceController.HideOrShowCharacter(appear);
            else
                appear = null;
        }

        if (text.StartsWith("##glitch"))
        {
            text = text.Substring(8).Trim();
            bool forceGlitch = text.StartsWith("##forceGlitch");
            if (forceGlitch)
                text = text.Substring(13).Trim();
            SoundManager.PlayClip(SoundManager.Adventure_glitchPop, 0f);
            // The bubble stays hidden until the palace glitch finishes.
            MonoSingleton<GameManager>.instance.PalaceController.Glitch(appear, forceGlitch);
            SetBubbleGameObjectActive(false);
            while (MonoSingleton<GameManager>.instance.PalaceController.IsGlitching)
                yield return null;
            SetBubbleGameObjectActive(true);
        }

        // For "##emote(2) wave more", player is 2 and the emote key is wave. In normal play the
        // flags passed are 2 % 2 == 1 (false) and 2 < 3 (true). After 1.5 s, only " more" is left
        // as text.
        if (text.StartsWith("##emote("))
        {
            text = text.Substring(8);
            int player = int.Parse(text[0].ToString());
            text = text.Substring(3).Trim().Replace("\t", " ");
            int emote = MenuManager.UIPalaceController.emotes.Emotes[text.Split(' ')[0]];


            bubblePanel.SetVisible(false);

            if (!MonoSingleton<GameManager>.instance.PalaceController.Solo1v2)
                MenuManager.UIPalaceController.emotes.PlayEmote(emote, player % 2 == 1, player < 3);
            else
                MenuManager.UIPalaceController.emotes.PlayEmote(emote, false, false, true, MonoSingleton<GameManager>.instance.PalaceController.GetPlayerControllerIndex(player));

            yield return new WaitForSeconds(1.5f);


            text = text.Substring(text.Split(' ')[0].Length);
        }

        if (text.StartsWith("%%setS%%"))
        {
            // %%setS%% marks the level as an end-game candidate, which
            // RedoDialogsByEndGameCondition reads when deciding to keep %%S1%% pages.
            LevelManager.LevelInfos.endGameConditionCandidate = true;
            text = text.Substring(8);
        }

        // The S1/S2 tags were only needed for filtering, so they are removed before display.
        text = text.Replace("%%S1%%", string.Empty).Replace("%%S2%%", string.Empty).Trim();

        
        if (text.StartsWith("%%displayEndTurnBubble%%"))
        {
            MenuManager.UIPalaceController.toDisplayEndTurnBubble.SetActive(true);
            text = text.Substring(24);
        }



        bubblePanel.SetVisible(true);
        // The text is first placed invisibly, with its tags removed, so the text generator can
        // report how many lines it needs before typing starts.
        text = text.ConvertToHTMLFormatting().Bobobioize();
        bubbleText.text = text.RemoveTags();
        bubbleText.color = Color.clear;
        yield return new WaitForEndOfFrame();

        int resizeTo = 0;
        int textLength = 0;
        // The line count picks the bubble height and the size passed to Speak: 1 line gives 0 and
        // 1, 2 lines give 70 and 2, 3 lines give 150 and 3, and 4 lines give 230 and 3. More lines
        // leave both at 0.
        if (bubbleText.cachedTextGenerator.lineCount == 0 || bubbleText.cachedTextGenerator.lineCount == 1)
        {
            resizeTo = 0;
            textLength = 1;
        }
        else if (bubbleText.cachedTextGenerator.lineCount == 2)
        {
            resizeTo = 70;
            textLength = 2;
        }
        else if (bubbleText.cachedTextGenerator.lineCount == 3)
        {
            resizeTo = 150;
            textLength = 3;
        }
        else if (bubbleText.cachedTextGenerator.lineCount == 4)
        {
            resizeTo = 230;
            textLength = 3;
        }
        else
        {
            Debug.LogWarning("Current text overflowing the bubble !");
        }

        // When an image is displayed, the bubble stays hidden, a sound plays and the skip button
        // is enabled.
        if (imageDisplay.gameObject.activeSelf)
        {
            SoundManager.PlayClip(SoundManager.Secret_imageDisplay, 0);
            bubblePanel.SetVisible(false);
            bubblePanel.skipButton.interactable = true;
        }
        else
        {
            bubblePanel.Speak(true, textLength);
        }


        bubbleText.color = Color.white;
        // The measuring text is cleared so WriteToBubble types the formatted text from empty while
        // the height animates.
        bubbleText.text = string.Empty;
        StartCoroutine(ChangeBubbleSizeCR(bubbleMiddle, resizeTo));

        nextBubbleArrow.transform.localScale = Vector3.one * 1.3333f;
        nextBubbleArrow.GetComponent<Image>().color = CustomColors.buttonBeige;

        TextBubbleDisplay.WriteToBubble(bubbleText, text, nextBubbleArrow, false);
        while (TextBubbleDisplay.IsWritingText)
            yield return null;

        // currentlyRunning is released only after typing ends, so the next click advances the
        // dialog instead of being ignored.
        Yield();
    }

    /// <summary>
    /// Interpolates linearly over 0.2 s; for example, going from 0 to 150, the height is 75 at 0.1
    /// s. It then snaps to the exact target, and it returns at once if the height already matches.
    /// </summary>
    private IEnumerator ChangeBubbleSizeCR(RectTransform bubble, float resizeTo)
    {
        float orig = bubble.sizeDelta.y;
        if (orig == resizeTo)
            yield break;
        float timeTo = 0.2f;
        float counter = 0;
        while (counter < timeTo)
        {
            float norm = counter / timeTo;
            bubbleMiddle.sizeDelta = new Vector2(bubbleMiddle.sizeDelta.x,
                norm*resizeTo + (1 - norm)*orig);
            counter += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        bubbleMiddle.sizeDelta = new Vector2(bubbleMiddle.sizeDelta.x,
            resizeTo);
    }

    public void ShowLastHelp()
    {
        // Only replays when the help bubble has a stored help.
        if (helpBubble.HasHelp)
            StartCoroutine(ShowLastHelpCR());
    }

    private IEnumerator ShowLastHelpCR()
    {
        // Wait for palace to not move
        while (Busy)
            yield return null;
        // Turn active.
        SetActive(true);
        // Makes the next click release the dialog instead of advancing pages.
        relinquishAfter = true;
        helpBubble.ShowLastHelpBubble();
    }

    public void ResetLastHelpBubble()
    {
        helpBubble.ResetLastHelpBubble();
    }

    public void OnClickBubble()
    {
        StartCoroutine(OnClickBubbleCR());
    }

    private IEnumerator OnClickBubbleCR()
    {
        // A click while text is typing only completes the typing. Otherwise, unless a page holds
        // currentlyRunning, the click closes the current page and either shows the next page or
        // wraps up the dialog.
        if (TextBubbleDisplay.IsWritingText)
        {
            TextBubbleDisplay.SkipEffect();
            yield break;
        }

        if (currentlyRunning) yield break;

        while (clickingBubble)
            yield return null;
        clickingBubble = true;

        bubblePanel.Speak(false);
        currentlyRunning = true;
        SetActive(true);
        // During a blackout, the bubble is emptied and held for 0.5 s before the dialog moves on.
        if (fadeInMode)
        {
            bubbleText.text = string.Empty;
            nextBubbleArrow.SetActive(false);
            yield return new WaitForSeconds(0.5f);
        }

        TextBubbleDisplay.StopWriting();




        currentlyRunning = false;
        if (relinquishAfter)
        {
            SetActive(false);
            relinquishAfter = false;
            clickingBubble = false;
            yield break;
        }
        // The pre-increment moves to the next page. With 3 keys, a click on page 2 makes it 3,
        // which is not below 3, so the dialog ends and ForceIgnoreStory is cleared.
        if (bubbleTextStock != null && ++currentBubbleTextPage < bubbleTextStock.Length)
            DisplayBubbleText(bubbleTextStock, false);
        else
        {
            WrapUpDialog();
            SetActive(false);
            GameManager.ForceIgnoreStory = false;
        }
        clickingBubble = false;
    }

    /// <summary>
    /// Gives pressed-state feedback by tinting the next arrow purple; DisplayBubbleTextCR sets it
    /// back to beige on the next page.
    /// </summary>
    public void OnPointerDown()
    {
        if (nextBubbleArrow.activeInHierarchy)
        {
            nextBubbleArrow.GetComponent<Image>().color = CustomColors.purple;
            SoundManager.PlayClip(SoundManager.Option_toggleOff, 0f);
        }
    }

    /// <summary>
    /// Skips the whole dialog, but only when nothing is mid-animation, the prompt has been seen and
    /// the 3 s cooldown has passed. It stops typing, hides the bubbles, wraps up, hides the
    /// character and tints the screen white for 1 s before releasing the dialog.
    /// </summary>
    public void SkipDialogOnQuadrupleTouch()
    {
        if (!DialogActive) return;
        if (questAnims.IsPlayingAnimation) return;
        if (dialogPrompt.activeInHierarchy) return;
        if (LevelManager.ForceQuestOpening) return;
        if (!SaveManager.StatsSaveInfo.HasSeenDialogPrompt)
        {
            Debug.LogWarning("Never seen dialog prompt");
            return;
        }
        if (MonoSingleton<GameManager>.instance.PalaceController.IsGlitching) return;
        if (glitchEffect.activeInHierarchy)
            return;
        if (!canSkip)
            return;
        canSkip = false;
        skipCounter = 0;
        SetActive(true);
        currentlyRunning = true;
        MenuManager.UIPalaceController.ClickingButtons(false);

        TextBubbleDisplay.StopWriting();
        // During a blackout, the fade-in is started, and relinquishAfter makes the end of the fade
        // release the dialog instead of resuming pages.
        if (fadeInMode)
        {
            FadeInAdventure();
            relinquishAfter = true;
        }
        bubblePanel.Speak(false);

        helpBubble.Hide();
        WrapUpDialog();
        MonoSingleton<GameManager>.instance.PalaceController.ForceCharacterToHide();
        // If an enemy stole the key or the amethyst, or the next move would go past a positive
        // turn limit, ChangeAdventureRoom(0, false) runs. For example, LimitTurn 10 and NbMoves 10
        // give 11 > 10.
        if (MonoSingleton<GameManager>.instance.PalaceController.EnnemyStoleKey ||
            MonoSingleton<GameManager>.instance.PalaceController.EnnemyStoleAmethyst ||
            (MonoSingleton<GameManager>.instance.PalaceController.NbMoves + 1 > MonoSingleton<GameManager>.instance.PalaceController.LimitTurn &&
             MonoSingleton<GameManager>.instance.PalaceController.LimitTurn > 0))
        {
            LevelManager.ChangeAdventureRoom(0, false);
        }
        MenuManager.VisualTint(Color.white, 1f, () =>
        {
            currentlyRunning = false;
            SetActive(false);
        }, 0.2f
        );
    }

    private void WrapUpDialog()
    {
        // Shared ending for both normal completion and a skip; resetting the page state lets the
        // next dialog start at page 0.
        LockForSecrets = false;
        SetBubbleGameObjectActive(false);
        bubbleTextStock = null;
        currentBubbleTextPage = 0;
        CallOnDialogEnd();
    }

    private void CallOnDialogEnd()
    {
        // OnDialogEnd is cleared after it runs, so each registered handler fires for one dialog
        // only.
        if (OnDialogEnd != null)
        {
            OnDialogEnd();
            OnDialogEnd = null;
        }
            
    }

    private string[] RedoDialogsByEndGameCondition(string[] keys)
    {
        // Outside binary mode, empty texts are dropped. %%S1%% pages are kept only when the simple
        // end game is saved or the level is an end-game candidate, and %%S2%% pages only
        // otherwise, while bubbleTextStock is rebuilt in step. For example, ["A", "%%S1%% B",
        // "%%S2%% C"] with the condition true gives ["A", "%%S1%% B"].
        if (keys == null) return null;
        List<string> newStringBuilder = new List<string>();
        List<string> newBubbleTextStock = new List<string>();
        if (!GameManager.BinaryMode)
        {
            bool gameThanSimple = SaveManager.AdventureSaveInfo.endGameSimple || LevelManager.LevelInfos.endGameConditionCandidate;
            for (int i = 0; i < keys.Length; i++)
            {
                if (!string.IsNullOrEmpty(keys[i]))
                {
                    if (keys[i].Contains("%%S1%%"))
                    {
                        if (gameThanSimple)
                        {
                            newStringBuilder.Add(keys[i]);
                            newBubbleTextStock.Add(bubbleTextStock[i]);
                        }
                    }
                    else if (keys[i].Contains("%%S2%%"))
                    {
                        if (!gameThanSimple)
                        {
                            newStringBuilder.Add(keys[i]);
                            newBubbleTextStock.Add(bubbleTextStock[i]);
                        }
                    }
                    else
                    {
                        newStringBuilder.Add(keys[i]);
                        newBubbleTextStock.Add(bubbleTextStock[i]);
                    }
                }
            }
        }
        else
            return keys;

        bubbleTextStock = newBubbleTextStock.ToArray();
        return newStringBuilder.ToArray();
    }


    public void GetCameraTexture()
    {

    }


    public void PickEntryAnimation()
    {
        // The reverse-entry flag is cleared here, so it applies to one entry animation only.
        if (MenuManager.ReverseEntryAnimation)
        {
            MenuManager.UIPalaceController.canvasAnimator.SetTrigger("StartR");
            MenuManager.UIPalaceController.canvasOverlayAnimator.SetTrigger("StartR");
        }
        else
        {
            MenuManager.UIPalaceController.canvasAnimator.SetTrigger("Start");
            MenuManager.UIPalaceController.canvasOverlayAnimator.SetTrigger("Start");
        }
        MenuManager.ReverseEntryAnimation = false;
    }


    public void PlaySoundEffet()
    {
        SoundManager.PlayClip(SoundManager.Menu_transition, 0f);
    }
}
