/*
 * Drives a UI avatar made of layered images. ApplySkin copies a Vizir's sprites into the images,
 * picks accessory sprites, reorders the layers, sets anchors for mummy and shadow variants and
 * then offsets the eyes. Blinking is a coroutine that restarts itself, flipping between the open
 * and closed eye images at random intervals, and it waits while shouldKeepEyesClosed is set.
 * SpeakForSeconds raises an Animator flag and starts one timing coroutine; the shared fields
 * alreadyRunning, speakDelay, speakCounter and speakingCR let later calls extend that run instead
 * of adding another. The eye offset needs a laid-out head height, so it is retried when that
 * height is still zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VizirAvatarController : MonoBehaviour {
    /// <summary>
    /// FixOrder reorders all eight of these images as siblings, so each must be assigned.
    /// </summary>
    public Image bust, head, eyesOpen, eyesClosed, mouthOpened, mouthClosed, accessory1, accessory2;
    public Image Bust { get { return bust; } }
    public Image Head { get { return head; } }
    public Image EyesOpen { get { return eyesOpen; } }
    public Image EyesClosed { get { return eyesClosed; } }
    public Image MouthOpened { get { return mouthOpened; } }
    public Image MouthClosed { get { return mouthClosed; } }
    public Image Accessory1 { get { return accessory1; } }
    public Image Accessory2 { get { return accessory2; } }

    Vizir vizir;
    public Vizir Vizir { get { return vizir; } }

    /// <summary>
    /// These stay -1 until ApplySkin receives a non-null vizir; UpdateSkin depends on skinIndex
    /// having been set.
    /// </summary>
    int skinIndex = -1;
    int accessory1Index = -1;
    int accessory2Index = -1;
    public int SkinIndex { get { return skinIndex; } }
    public int Accessory1Index { get { return accessory1Index; } }
    public int Accessory2Index { get { return accessory2Index; } }

    public bool autoResetSpeak;
    /// <summary>
    /// When false, ApplySkin hides the bust after UpdateSprite may have shown it.
    /// </summary>
    bool displayBust = true;
    public bool ShowBust { get { return displayBust; } set { displayBust = value; } }

    public bool enableBlink = true;

    public GameObject illuminhati;
    SkinListener skinListener = null;
    /// <summary>
    /// Set when a retried eye offset still finds a zero head height; OnEnable then offsets once
    /// more and clears it.
    /// </summary>
    bool orderOffsetOnEnable = false;
    /// <summary>
    /// True while WaitAndStopSpeakingCR is counting; SpeakForSeconds then only resets the timing
    /// fields below.
    /// </summary>
    bool alreadyRunning = false;
    /// <summary>
    /// The running speak coroutine loops until speakCounter reaches speakDelay. For example, a 2 s
    /// speech followed by SpeakForSeconds(1) at 1.5 s ends 1 s after that call.
    /// </summary>
    float speakDelay;
    float speakCounter;
    /// <summary>
    /// BlinkCR waits while this is set, so blinking cannot reopen the eyes during a speech with
    /// closed eyes.
    /// </summary>
    bool shouldKeepEyesClosed = false;
    /// <summary>
    /// Handle that StopSpeaking uses to stop the current timing coroutine.
    /// </summary>
    Coroutine speakingCR = null;

    /// <summary>
    /// Resetting the scale to 1 also recomputes the eye offset for that scale; this returns this
    /// even when ApplySkin returned null.
    /// </summary>
    public VizirAvatarController ApplyNormalSkin(Vizir v, bool showBust = false) {
        ShowBust = showBust;
        ApplySkin(v);
        SetScale(1);
        return this;
    }

    /// <summary>
    /// Looks up the full Vizir by the record's index and passes the record on, so its acc and opt
    /// choices override the Vizir's own accessories.
    /// </summary>
    public VizirAvatarController ApplySkin(VizirManager.AbstractVizir av) { return ApplySkin(VizirManager.GetVizir(av.index), av); }

    /// <summary>
    /// Stores vizir even when it then returns null because vizir or the closed-eye image is
    /// missing; every other path returns this.
    /// </summary>
    public VizirAvatarController ApplySkin(Vizir vizir, VizirManager.AbstractVizir av = null) {
        this.vizir = vizir;

        if (vizir == null || eyesClosed == null) return null;

        skinIndex = vizir.index;

        if (av != null) {
            accessory1Index = av.acc;
            accessory2Index = av.opt;
        } else {
            accessory1Index = vizir.Accessory;
            accessory2Index = vizir.Optionnal;
        }

        var skin = vizir.skin;
        // A null skin on the main opponent is logged and leaves the images as they were.
        if (skin == null && vizir == VizirManager.MainOpponent) {
            Debug.LogError("Opponent Vizirs has not been set. Please check.");
            return this;
        }

        if (skinListener != null) skinListener.UpdateSkin(skin);

        UpdateSprite(bust, skin.shoulders);
        UpdateSprite(head, skin.head);
        UpdateSprite(eyesOpen, skin.eyesOpen);
        UpdateSprite(eyesClosed, skin.eyesClosed);
        UpdateSprite(mouthOpened, skin.mouthOpen);
        UpdateSprite(mouthClosed, skin.mouthClosed);

        // Without a record, -1 is passed to the getters; with one, the record's acc and opt select
        // the sprites.
        Sprite access1 = av == null ? vizir.GetAccessorySprite(-1) : vizir.GetAccessorySprite(av.acc);
        Sprite access2 = av == null ? vizir.GetOptionnalSprite(-1) : vizir.GetOptionnalSprite(av.opt);

        if (vizir.invertAccessories) {
            Sprite temp = access1;
            access1 = access2;
            access2 = temp;
        }

        UpdateSprite(accessory1, access1);
        UpdateSprite(accessory2, access2);

        // Starts with open eyes and a closed mouth.
        eyesClosed.gameObject.SetActive(false);
        mouthOpened.gameObject.SetActive(false);
        if (!displayBust) bust.gameObject.SetActive(false);

        // StopAllCoroutines also stops any speak timer, so a running speech is restarted with its
        // stored delay and eye choice. speakCounter keeps its progress, so the speech still ends
        // on time. Coroutines are started only on an active object.
        if (enableBlink && gameObject.activeInHierarchy) {
            StopAllCoroutines();
            if (alreadyRunning) speakingCR = StartCoroutine(WaitAndStopSpeakingCR(speakDelay, shouldKeepEyesClosed));
            StartCoroutine(BlinkCR());
        }

        // The mummy and shadow steps below override anchors chosen here, so this order must stay.
        FixOrder(vizir);
        FixSpritePosition(vizir);
        FixIlluminhatiCanvas();

        // A mummy without a bust shows the head again, after FixSpritePosition hid it, and uses
        // the mummy eye anchors.
        if (!ShowBust && vizir.mummy) {
            bust.gameObject.SetActive(false);
            head.gameObject.SetActive(true);
            FixMummyEyePosition();
        }

        // Shadow variants show the first accessory sprite (after any swap) as the open eyes and
        // hide that accessory. The closed eyes come from the shadow getter with the same -1 or acc
        // choice.
        if (vizir.shadow || vizir.playableShadow) {
            if (accessory1.sprite != null && accessory1.sprite != VizirManager.EmptySprite) {
                eyesOpen.sprite = accessory1.sprite;
                accessory1.gameObject.SetActive(false);
                eyesClosed.sprite = av == null ? vizir.GetClosedEyesIfShadow(-1) : vizir.GetClosedEyesIfShadow(av.acc);
            }
        }

        OffsetEyes();
        return this;
    }

    /// <summary>
    /// Deactivating the object stops its coroutines, so blinking restarts here and any speaking
    /// state is reset; the overlay follows MenuManager.IlluminatiMode.
    /// </summary>
    private void OnEnable() {
        if (enableBlink) StartCoroutine(BlinkCR());
        StopSpeaking();

        if (illuminhati != null) {
            illuminhati.SetActive(MenuManager.IlluminatiMode);
            illuminhati.transform.localScale = Vector3.one;
            FixIlluminhatiCanvas();
        } else {
            // Logs the hierarchy from this object up to the root, one name per line, to locate the
            // avatar that lacks the overlay.
            Debug.LogError("Illuminhati not confirmed! Here is the path to the truth: ");

            string temp = string.Empty;
            Transform t = transform;
            while (t != null) {
                temp += "   > " + t.name + "\n";
                t = t.parent;
            }

            Debug.Log(temp);
        }
        if (orderOffsetOnEnable) {
            OffsetEyes(true);
            orderOffsetOnEnable = false;
        }
    }

    private void OnDisable() {
        StopCoroutine(BlinkCR());
        StopSpeaking();
    }

    /// <summary>
    /// The shift is extraEyesYOffset as a fraction of head height, divided by the Y scale. For
    /// example, an offset of 20 with height 200 and scale 1 gives 0.1, so the eye anchors become
    /// (0, 0.31) to (1, 0.9). At zero height it retries once after a delay of 1; the retry passes
    /// false, so a second zero waits for OnEnable.
    /// </summary>
    void OffsetEyes(bool retryLater = true) {
        if (vizir == null)
            return;

        if (vizir.extraEyesYOffset != 0 && head.rectTransform.rect.height > 0) {
            float yTransValue = vizir.extraEyesYOffset / head.rectTransform.rect.height / transform.localScale.y;
            eyesOpen.rectTransform.anchorMax = new Vector2(1, 1 - yTransValue);
            eyesOpen.rectTransform.anchorMin = new Vector2(0, 0.41f - yTransValue);
            eyesClosed.rectTransform.anchorMax = new Vector2(1, 1 - yTransValue);
            eyesClosed.rectTransform.anchorMin = new Vector2(0, 0.41f - yTransValue);
        } else if (head.rectTransform.rect.height == 0) {
            if (retryLater) Utils.WaitAndMakeAction(1, RetryOffsetEyes);
            else orderOffsetOnEnable = true;
        }
    }

    void RetryOffsetEyes() { OffsetEyes(false); }

    /// <summary>
    /// Places the overlay canvas one above the nearest parent canvas, on the same sorting layer, or
    /// at order 1 when there is no parent canvas. illuminhati must be set and must carry a Canvas.
    /// </summary>
    void FixIlluminhatiCanvas() {
        Canvas recent = GetComponentInParent<Canvas>();
        Canvas illuCanvas = illuminhati.GetComponent<Canvas>();
        illuCanvas.overrideSorting = true;

        if (recent != null) {
            illuCanvas.sortingLayerID = recent.sortingLayerID;
            illuCanvas.sortingOrder = recent.sortingOrder + 1;
        } else {
            illuCanvas.sortingOrder = 1;
        }
    }

    /// <summary>
    /// A null sprite hides the image and stores the shared empty sprite, which the shadow check in
    /// ApplySkin treats as no accessory.
    /// </summary>
    void UpdateSprite(Image img, Sprite s) {
        if (img == null) return;
        img.gameObject.SetActive(s != null);
        img.sprite = s != null ? s : VizirManager.EmptySprite;
    }

    /// <summary>
    /// Each image in the list below gets the sibling index at the same position in orderIndex;
    /// later siblings draw on top. With eyesBelow the eyes get 4 and 5 and the accessories 6 and 7,
    /// so the accessories cover the eyes. With eyesWithin, accessory2 gets 7, above the eyes at 5
    /// and 6.
    /// </summary>
    void FixOrder(Vizir viz) {
        int[] orderIndex;
        if (vizir.eyesBelow)
            orderIndex = new int[] { 0, 1, 2, 3, 6, 7, 4, 5 };
        else if (vizir.eyesWithin)
            orderIndex = new int[] { 0, 1, 2, 3, 4, 7, 5, 6 };
        else
            orderIndex = new int[] { 0, 1, 2, 3, 4, 5, 6, 7 };

        Image[] images = new Image[] { bust, head, mouthOpened, mouthClosed, accessory1, accessory2, eyesOpen, eyesClosed };

        for (int i = 0; i < images.Length; i++)
            images[i].transform.SetSiblingIndex(orderIndex[i]);
    }

    /// <summary>
    /// Mummy and shadow variants use a smaller eye box. A mummy's bust fills the whole rect and the
    /// head is hidden; shadows keep the lower-half bust and start accessory2 at mid height. The
    /// normal branch restores every anchor and the head state that the special branches change, so
    /// switching skins on one avatar resets them.
    /// </summary>
    void FixSpritePosition(Vizir vizir) {
        if (vizir.mummy || vizir.shadow || vizir.playableShadow) {
            eyesOpen.gameObject.GetComponent<RectTransform>().anchorMin = new Vector2(0, 0.25f);
            eyesOpen.gameObject.GetComponent<RectTransform>().anchorMax = new Vector2(0.97f, 0.76f);
            eyesClosed.gameObject.GetComponent<RectTransform>().anchorMin = new Vector2(0, 0.25f);
            eyesClosed.gameObject.GetComponent<RectTransform>().anchorMax = new Vector2(0.97f, 0.76f);

            if (vizir.mummy) {
                bust.gameObject.GetComponent<RectTransform>().anchorMax = new Vector2(1, 1);
                head.gameObject.SetActive(false);
            } else {
                bust.gameObject.GetComponent<RectTransform>().anchorMax = new Vector2(1, 0.5f);
                head.gameObject.SetActive(true);
                accessory2.GetComponent<RectTransform>().anchorMin = new Vector2(0, 0.5f);
            }
        } else {
            eyesOpen.gameObject.GetComponent<RectTransform>().anchorMin = new Vector2(0, 0.41f);
            eyesOpen.gameObject.GetComponent<RectTransform>().anchorMax = new Vector2(1, 1);
            eyesClosed.gameObject.GetComponent<RectTransform>().anchorMin = new Vector2(0, 0.41f);
            eyesClosed.gameObject.GetComponent<RectTransform>().anchorMax = new Vector2(1, 1);
            bust.gameObject.GetComponent<RectTransform>().anchorMax = new Vector2(1, 0.5f);
            head.gameObject.SetActive(true);
            accessory2.GetComponent<RectTransform>().anchorMin = new Vector2(0, 0);
        }
    }

    void FixMummyEyePosition() {
        eyesOpen.gameObject.GetComponent<RectTransform>().anchorMin = new Vector2(-0.17f, 0.07f);
        eyesOpen.gameObject.GetComponent<RectTransform>().anchorMax = new Vector2(1.16f, 0.75f);
        eyesClosed.gameObject.GetComponent<RectTransform>().anchorMin = new Vector2(-0.17f, 0.07f);
        eyesClosed.gameObject.GetComponent<RectTransform>().anchorMax = new Vector2(1.16f, 0.75f);
    }

    /// <summary>
    /// No record is passed, so the accessories fall back to the Vizir's own.
    /// </summary>
    public void UpdateSkin() { ApplySkin(VizirManager.Vizirs[skinIndex]); }

    public void SetSkinListener(SkinListener skinListener) {
        this.skinListener = skinListener;
    }

    /// <summary>
    /// The eye offset is recomputed because its formula divides by the Y scale.
    /// </summary>
    public void SetScale(float s) {
        GetComponent<RectTransform>().localScale = new Vector3(s, s, 1);
        OffsetEyes();
    }

    /// <summary>
    /// Starts a loop only when blinking was off, so two loops never run together from here.
    /// </summary>
    public void ResumeBlink() {
        if (!enableBlink) {
            enableBlink = true;
            StartCoroutine(BlinkCR());
        }
    }

    /// <summary>
    /// Clearing the flag ends the loop at its next step, because BlinkCR only restarts itself while
    /// enableBlink is true.
    /// </summary>
    public void StopBlinking() {
        enableBlink = false;
        StopCoroutine(BlinkCR());
    }

    /// <summary>
    /// Open eyes wait 0.5 to 2.5 s before closing and closed eyes wait 0.2 to 0.5 s before opening,
    /// so each blink is a short close after a longer open phase.
    /// </summary>
    IEnumerator BlinkCR() {
        yield return new WaitForSeconds(eyesOpen.gameObject.activeSelf ? Random.Range(0.5f, 2.5f) : Random.Range(0.2f, 0.5f));
        while (shouldKeepEyesClosed) yield return null;
        OpenEyes(!eyesOpen.gameObject.activeSelf);
        if (enableBlink) StartCoroutine(BlinkCR());
    }

    public void CloseEyes(float duration) {
        StartCoroutine(CloseEyesCR(duration));
    }

    /// <summary>
    /// SpeakForSeconds sets the Animator speed to 1, so the half speed has to be set after it;
    /// ShutUp later sets it back to 1.
    /// </summary>
    public void BeHappy() {
        if (vizir == null)
            return;
        SoundManager.PlayClip(new VoiceClip(vizir.voice.happy), 0f);
        SpeakForSeconds(1.2f, true);
        GetComponent<Animator>().speed = 0.5f;
    }

    IEnumerator CloseEyesCR(float duration) {
        OpenEyes(false);
        yield return new WaitForSeconds(duration);
        OpenEyes(true);
    }

    public void OpenEyes(bool open) {
        eyesOpen.gameObject.SetActive(open);
        eyesClosed.gameObject.SetActive(!open);
    }

    /// <summary>
    /// Does nothing on an inactive object. During an active run, only the delay and counter are
    /// reset, so that run lasts f more seconds and keeps its own eye-closing choice.
    /// </summary>
    public void SpeakForSeconds(float f, bool alsoCloseEyes = false) {
        if (gameObject.activeInHierarchy) {
            Animator anim;
            if (anim = GetComponent<Animator>()) {
                anim.enabled = true;
                anim.speed = 1;
                anim.SetBool("Speaking", true);
            }

            speakDelay = f;
            speakCounter = 0;

            if (!alreadyRunning)
                speakingCR = StartCoroutine(WaitAndStopSpeakingCR(f, alsoCloseEyes));
        }
    }

    /// <summary>
    /// When closeEyes is set, it closes the eyes every frame so blink changes are overridden, and
    /// it ends through StopSpeaking, which clears alreadyRunning and speakingCR.
    /// </summary>
    IEnumerator WaitAndStopSpeakingCR(float delay, bool closeEyes = false) {
        shouldKeepEyesClosed = closeEyes;
        alreadyRunning = true;
        while (speakCounter < speakDelay) {
            speakCounter += Time.deltaTime;
            if (closeEyes) OpenEyes(false);
            yield return null;
        }

        StopSpeaking();
    }

    /// <summary>
    /// Can be called with no run active, in which case it only reopens the eyes and resets the
    /// Animator flag.
    /// </summary>
    public void StopSpeaking() {
        if (alreadyRunning && speakingCR != null) StopCoroutine(speakingCR);
        speakingCR = null;
        alreadyRunning = false;
        OpenEyes(true);
        shouldKeepEyesClosed = false;
        ShutUp();
    }

    /// <summary>
    /// Skips avatars without an Animator or controller; setting the speed to 1 undoes BeHappy's
    /// half speed.
    /// </summary>
    public void ShutUp() {
        Animator anim = GetComponent<Animator>();
        if(anim != null && anim.runtimeAnimatorController != null) {
            anim.speed = 1;
            anim.SetBool("Speaking", false);
        }
    }
}
