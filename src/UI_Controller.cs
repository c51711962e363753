/*
 * Shared base for the game's canvas controllers: on Awake each instance registers itself with
 * MenuManager, derived pages override the empty virtual hooks they need, and the base supplies
 * menu toggling, tint, fill and particle effects. Floating menus open and close through one
 * coroutine whose flag stops overlapping toggles for half a second. Terrain dust effects index
 * into m_movingParticleSystem by square type, so that array's order must match the type mapping.
 * Most effects run as coroutines on this MonoBehaviour, so they stop if the object is disabled or
 * destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class UI_Controller : MonoBehaviour
{
    public Animator m_transitionAnimator;
    public Image m_whiteOutPanel;
    public GameObject optionMenuPanel;

    public Animator m_certificationInProgressPanel;

    protected bool m_cancelCertificationIsPressed;

    public Image m_cancelCertificationProgression;

    public ParticleSystem m_tappingParticleSystem;
    public Animator m_attackDisplayAnim;

    public Animator canvasAnimator;
    public Animator canvasOverlayAnimator;

    public ParticleSystem[] m_movingParticleSystem;

    private bool canCallOpenCloseFloatingMenu = true;

    /// <summary>
    /// Registration happens in Awake, so a derived class that overrides Awake must call
    /// base.Awake() or MenuManager never learns of it.
    /// </summary>
    protected virtual void Awake()
    {
        MenuManager.RegisterUiController(this);
    }

    public abstract bool OnMainMenuPage();

    public abstract void OnClickReturnMainMenu();

    public virtual void SetBonusXpEmote()
    {
    }

    public virtual void WaitForEmoteMenu()
    {
    }

    public virtual void SpinLocalGame()
    {
    }

    public virtual void UpdateTurnNumber(int number, bool localPlayer, bool first, bool end)
    {
    }

    public virtual void UpdateTurnColor(Color color)
    {
    }

    public virtual void OpponentTurn(bool active)
    {
    }

    public virtual void UpdateCountDown(float countDown, float timePerTurn, bool localPlayer)
    {
    }

    public virtual void UpdateInfoRelativeToInitiativePlayer(bool localPlayer, bool refillBar)
    {
    }

    public virtual void OnClickOption(bool toActivate)
    {
    }

    public virtual void InitAdventureProgress()
    {
    }

    public virtual void ActivateRandomPanel(int randomPlayer)
    {
    }

    public virtual void OpenDoorEffect(Transform tr, SquareController.eDoor doorType)
    {
    }

    public virtual void ActivateCorrectPanel(bool adventure)
    {
    }

    public virtual void UpdateUIPalaceToReward()
    {
    }

    public virtual void SetMainPC(PlayerController pc)
    {
    }

    /// <summary>
    /// The tint is drawn on m_whiteOutPanel; OnEnd may be null and, if given, runs only after the
    /// UI_Utils coroutine has finished.
    /// </summary>
    public virtual void VisualTint(Color col, float maxAlpha, Action OnEnd, float effectTime = 0.2f, bool playSound = true)
    {
        StartCoroutine(VisualTintCR(col, maxAlpha, OnEnd, effectTime, playSound));
    }

    private IEnumerator VisualTintCR(Color col, float maxAlpha, Action OnEnd, float effectTime = 0.2f, bool playSound = true)
    {
        yield return StartCoroutine(UI_Utils.VisualTint(m_whiteOutPanel, col, maxAlpha, effectTime, playSound));
        OnEnd?.Invoke();
    }

    /// <summary>
    /// Leaving for the main menu from another page hides the option panel at once with no
    /// animation; every other case toggles it with the animated open or close.
    /// </summary>
    public void OnClickOptionMenuButton(bool toMainMenu)
    {
        if (toMainMenu && !OnMainMenuPage())
        {
            optionMenuPanel.SetActive(false);
        }
        else
        {
            StartCoroutine(OpenCloseFloatingMenu(optionMenuPanel));
        }
    }

    /// <summary>
    /// Clicks that arrive while a previous open or close is still in its 0.5 s window are dropped.
    /// </summary>
    public void OnClickMenuFlottantButton(GameObject menu)
    {
        if (canCallOpenCloseFloatingMenu)
        {
            StartCoroutine(OpenCloseFloatingMenu(menu));
        }
    }

    /// <summary>
    /// When closing, the trigger fires and the menu stays active for 0.5 s so the close animation
    /// plays on a visible panel; when opening, the menu is activated at once. The flag is cleared
    /// again only when the coroutine reaches its end.
    /// </summary>
    protected IEnumerator OpenCloseFloatingMenu(GameObject menu)
    {
        canCallOpenCloseFloatingMenu = false;

        if (menu.activeInHierarchy)
        {
            m_transitionAnimator.SetTrigger("floatingPanelOff");
            yield return new WaitForSeconds(0.5f);
            menu.SetActive(false);
        }
        else
        {
            m_transitionAnimator.SetTrigger("floatingPanelOn");
            menu.SetActive(true);
            yield return new WaitForSeconds(0.5f);
        }

        canCallOpenCloseFloatingMenu = true;
    }

    /// <summary>
    /// Toggles the option panel, then toggles it again 0.5 s later; the second toggle does not
    /// check the flag.
    /// </summary>
    IEnumerator DallesEffectsOpenClose(bool open)
    {
        if (canCallOpenCloseFloatingMenu)
        {
            StartCoroutine(OpenCloseFloatingMenu(optionMenuPanel));
        }

        yield return new WaitForSeconds(0.5f);

        StartCoroutine(OpenCloseFloatingMenu(optionMenuPanel));
    }

    /// <summary>
    /// The pressed state is stored in a protected field for derived classes to read; releasing the
    /// button resets the progress fill to empty.
    /// </summary>
    public void WaitingToCancelCertification(bool down)
    {
        m_cancelCertificationIsPressed = down;
        if (!m_cancelCertificationIsPressed)
            m_cancelCertificationProgression.fillAmount = 0f;
    }

    public void ReinitMoveImage(GameObject moveImage, Vector2 toPos, bool move)
    {
        RectTransform mIr = moveImage.GetComponent<RectTransform>();
        StartCoroutine(ReinitMoveImageIE(mIr, toPos, move));
    }

    /// <summary>
    /// Shrinks the image by Time.deltaTime * 1000 pixels of width each frame, so about 16.7 px per
    /// frame at 60 fps, and restarts itself after each end of frame until the width reaches zero.
    /// </summary>
    private IEnumerator ReinitMoveImageIE(RectTransform moveImage, Vector2 toPos, bool move)
    {
        if (move)
        {
            // With the pivot on the right edge, the shrink pulls the left side in toward toPos.
            moveImage.pivot = new Vector2(1, 0.5f);
            moveImage.transform.position = toPos;
        }

        moveImage.sizeDelta = new Vector2(moveImage.rect.width - Time.deltaTime * 1000f, moveImage.rect.height);
        // Once fully shrunk, the pivot goes back to the left edge and the width is clamped to zero
        // before hiding, which leaves the image ready to grow again from the left.
        if (moveImage.rect.width <= 0)
        {
            moveImage.pivot = new Vector2(0, 0.5f);
            moveImage.sizeDelta = new Vector2(0, moveImage.rect.height);
            moveImage.gameObject.SetActive(false);
        }
        else
        {
            yield return new WaitForEndOfFrame();
            StartCoroutine(ReinitMoveImageIE(moveImage, toPos, move));
        }

        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Example: range 4 gives 0.5/4 = 0.125 s per fill, and distance 3 delays it by 1.5 * 0.125 =
    /// 0.1875 s, so squares farther away fill later. Range 1 would give 0.5 but is capped at 0.25,
    /// and a range of zero or below is treated as 1.
    /// </summary>
    public void DisplayMovAttSquares(Image maskImg, float distance, int range)
    {
        float animationTime = Mathf.Min(0.5f / (range <= 0 ? 1 : range), 0.25f);
        StartCoroutine(FillImg(maskImg, 0, 1, animationTime, (distance / 2) * animationTime));
    }

    private IEnumerator FillImg(Image img, float from, float to, float time, float delay)
    {
        yield return new WaitForSeconds(delay);

        img.fillAmount = from;
        float animationTime = time;
        while (animationTime > 0)
        {
            animationTime -= Time.deltaTime;
            //fillAmount from 0->1
            //lerp value = animationTime/time
            img.fillAmount = to - (animationTime / time);
            yield return new WaitForEndOfFrame();
        }
    }

    //Appellé lors d'un clique sur le Gameboard 
    public void OnClickGameBoard(bool localPlayerTurn, Vector3 pos)
    {
    }

    public void AttackPhase(bool on)
    {
        m_attackDisplayAnim.SetBool("Attack", on);
    }

    public void InActionChange(bool b)
    {
    }

    #region FX
    /// <summary>
    /// Passing reset clears a pending ErrorShake trigger so it does not fire later; nothing happens
    /// when canvasAnimator is unassigned.
    /// </summary>
    protected void DoErrorShake(bool reset = false)
    {
        if (canvasAnimator)
        {
            if (reset)
            {
                canvasAnimator.ResetTrigger("ErrorShake");
            }
            else
            {
                canvasAnimator.SetTrigger("ErrorShake");
            }
        }
    }

    /// <summary>
    /// Index 0 is the default dust, 1 to 8 follow the terrain types and 9 is the extra flash
    /// effect, so the array needs ten entries whenever flashMove is used. The sound checks are
    /// else-branches of the terrain checks, so a terrain square such as Peak plays no key,
    /// sapphire, stair or beetle clip.
    /// </summary>
    public void SetDustParticleSystemPosition(Vector3 pos, SquareController sq, OrbsIdentifier orb, bool flashMove = false)
    {
        int i = 0;
        Clip clip = null;
        if (sq.Type == SquareController.eType.Peak)
        {
            i = 1;
        }
        else if (sq.Type == SquareController.eType.Hill)
        {
            i = 2;
        }
        else if (sq.Type == SquareController.eType.Water)
        {
            i = 3;
        }
        else if (sq.Type == SquareController.eType.Torch)
        {
            i = 4;
        }
        else if (sq.Type == SquareController.eType.Cart)
        {
            i = 5;
        }
        else if (sq.Type == SquareController.eType.Cannon)
        {
            i = 6;
        }
        else if (sq.Type == SquareController.eType.Wings)
        {
            i = 7;
        }
        else if (sq.Type == SquareController.eType.Ankh)
        {
            i = 8;
        }
        else if (sq.UnlockItem == SquareController.eUnlockItem.Key)
        {
            clip = SoundManager.Adventure_key;
        }
        else if (sq.UnlockItem == SquareController.eUnlockItem.Sapphire)
        {
            clip = SoundManager.Adventure_sapphire;
        }
        else if ((sq.DoorType == SquareController.eDoor.Stair || sq.DoorType == SquareController.eDoor.StairBinary) && GameManager.GameMode != GameManager.eGameMode.Secret)
        {
            clip = SoundManager.Adventure_stair;
        }
        else if (sq.Item == SquareController.eItem.Beetle)
        {
            clip = SoundManager.Menu_crushedBeetle;
        }

        SoundManager.PlayClip(clip, 0f);
		
        // An orb on the square replaces the dust with the orb's own explosion effect and sound.
        if (orb == null)
        {
            PlaceParticleSystemAt(m_movingParticleSystem[i], pos);
            if(flashMove)
            {
                PlaceParticleSystemAt(m_movingParticleSystem[9], pos);
            }
        }
        else
        {
            PlayOrbFX(orb, sq);
        }
    }

    public void PlaceParticleSystemAt(Vector3 pos, int psIndex)
    {
        PlaceParticleSystemAt(m_movingParticleSystem[psIndex], pos);
    }

    private void PlayOrbFX(OrbsIdentifier orb, SquareController sq)
    {
        Instantiate(orb.explosionFx, sq.transform);
        SoundManager.PlayClip(new SFXClip(orb.ExplosionAudio), 0f);
    }

    /// <summary>
    /// The world position is set first, then the local z is forced to -2 whatever z the caller
    /// gave. Clear before Play restarts the effect from empty even if it was still playing.
    /// </summary>
    private void PlaceParticleSystemAt(ParticleSystem ps, Vector3 pos)
    {
        ps.gameObject.transform.position = pos;
        var gocpos = ps.gameObject.transform.localPosition;
        gocpos.z = -2;
        ps.gameObject.transform.localPosition = gocpos;
        ps.gameObject.SetActive(true);
        ps.Clear();
        ps.Play();
    }

    public void UpdateVisualEffects(bool attack, bool playerTurn)
    {
        if(attack) {
            if(canvasAnimator) {
                canvasAnimator.SetTrigger("Shake");
            }
            if(canvasOverlayAnimator) {
                canvasOverlayAnimator.SetTrigger("Shake");
            }
        }
    }

    /// <summary>
    /// Exiting left uses "End" and exiting right uses "EndR"; MenuManager.ReverseEntryAnimation is
    /// set to true only for a right exit.
    /// </summary>
    public void SetExitAnim(bool toLeft)
    {
        if(canvasOverlayAnimator) {
            canvasOverlayAnimator.SetTrigger(toLeft ? "End" : "EndR");
        }
        if(canvasAnimator) {
            canvasAnimator.SetTrigger(toLeft ? "End" : "EndR");
        }
        MenuManager.ReverseEntryAnimation = !toLeft;
    }
    #endregion
}
