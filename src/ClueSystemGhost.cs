/*
 * Moves a ghost image of a player across the palace board squares. Move slides it to a square,
 * Attack flies its orb there and spawns an explosion, and Switch pulses its scale. Each of these
 * sets a flag, restarts the shared timer and returns the action's length plus a scaled post delay.
 * LateUpdate then advances every flagged animation through LerpValue until the timer reaches that
 * length. A portal square, reached by SetPosition or at the end of a move, puts the ghost on its
 * sibling portal.
 */
using UnityEngine;
using UnityEngine.UI;
using static Mellarel.Global.Events;

public class ClueSystemGhost : MonoBehaviour
{
    public Sprite scory, darjan, selenite;
    public Animator animator;
    public Image image;
    public RectTransform thisRectTransform;
    public RectTransform orbTransform;
    public AnimationCurve moveCurve, attackCurve, switchCurve;
    public GameObject explosionFX, switchMarker;
    public float moveSpeed, attackSpeed, switchTime, postEventDelay, minimumTime;
    Vector3 origin, target, orbOrigin, orbTarget;
    ClueSystemRecording.ClueCoords targetCoords;
    /// <summary>
    /// Each Ended flag makes its end event fire once, even though the curve can stay at or above 1
    /// for several frames before the timer runs out.
    /// </summary>
    bool moving, moveEnded, attacking, attackEnded, switching;
    /// <summary>
    /// Shared by move, attack and switch, so starting one restarts the timing of any other still
    /// running.
    /// </summary>
    float timer, timeToAction;
    AsynchronousEvent takePortalEvent;
    public PlayerController Player { get; private set; }
    float ScaledPostDelay
    {
        get
        {
            return postEventDelay * ClueSystemGraphicalDisplay.TimeScale;
        }
    }
    float LerpValue //la valeur entre 0 et 1 utilisée tout le long d'un mouvement en cours
    {
        get
        {
            // Each read adds one scaled frame step to timer, so each Do method reads it once per
            // frame. It reaches 1 when timer equals timeToAction.
            return ((timer += ClueSystemGraphicalDisplay.ScaledDeltaTime) / timeToAction);
        }
    }
    //Mimics the eyes of a player.
    public ClueSystemGhost Mimic(PlayerController pc)
    {
        // SCORY and DARJAN get their own eyes; any other index falls back to selenite.
        image.sprite = pc.Vizir.index == (int)Vizirs.VIZIRS.SCORY ? scory : pc.Vizir.index == (int)Vizirs.VIZIRS.DARJAN ? darjan : selenite;
        thisRectTransform.sizeDelta = pc.m_rectTransform.sizeDelta;
        Player = pc;
        return this;
    }

    private void LateUpdate()
    {
        if (moving) DoMove();
        if (attacking) DoAttack();
        if (switching) DoSwitch();
    }

    void ResetAnims()
    {
        attacking = attackEnded = false;
        moving = moveEnded = false;
        orbTransform.anchoredPosition = Vector3.zero;
        orbTransform.gameObject.SetActive(false);
    }

    float SetTimer(float targetTime)
    {
        timeToAction = Mathf.Max(targetTime, minimumTime);
        timer = 0f;

        return timeToAction;
    }

    float GetEventTiming(Vector2 from, Vector2 to, float speed)
    {
        float dist = Vector2.Distance(from, to);
        // Example: 300 units at speed 600 gives 0.5 s. A zero distance gives 0.01 rather than 0,
        // which keeps timeToAction non-zero, so LerpValue never divides by zero even with
        // minimumTime at 0.
        return dist > 0 ? dist / speed : .01f;
    }

    void DoMove()
    {
        float factor = moveCurve.Evaluate(LerpValue);

        // LerpUnclamped lets curve values above 1 or below 0 overshoot the target or the origin.
        transform.position = Vector3.LerpUnclamped(origin, target, factor);

        if (factor >= 1f && !moveEnded)
        {
            OnMoveEnd();
        }

        if (timer >= timeToAction)
        {
            moving = moveEnded = false;
        }
    }

    void DoAttack()
    {
        float factor = attackCurve.Evaluate(LerpValue);

        if (factor >= 1f && !attackEnded)
        {
            OnAttackEnd(orbTarget);
            // Setting orbTarget back to orbOrigin keeps the orb parked at its start for the frames
            // left before the timer runs out, since the else branch then lerps between equal
            // points.
            orbTransform.position = orbTarget = orbOrigin;
            orbTransform.gameObject.SetActive(false);
        }
        else orbTransform.position = Vector3.LerpUnclamped(orbOrigin, orbTarget, factor);

        if (timer >= timeToAction)
        {
            attacking = attackEnded = false;
        }
    }

    void DoSwitch()
    {
        // Lerps from normal scale toward the curve's scale by the elapsed fraction, so the curve's
        // effect grows as the switch proceeds. At the end, the scale equals the curve's last
        // value.
        transform.localScale = Vector3.LerpUnclamped(Vector3.one, Vector3.one * switchCurve.Evaluate(LerpValue), timer / timeToAction);

        if (timer >= timeToAction)
        {
            switching = false;
        }
    }

    public void SetPosition(ClueSystemRecording.ClueCoords coords)
    {
        transform.position = GetSquarePosition(coords);
        ResetAnims();
        SquareController sc;
        // Unity objects convert to bool, so this is true only when the square is a portal and a
        // sibling came back.
        if (sc = SiblingPortal(coords))//Portais!!
        {
            transform.position = sc.transform.position;
        }
    }

    Vector3 GetSquarePosition(ClueSystemRecording.ClueCoords coords)
    {
        return MonoSingleton<GameManager>.instance.PalaceController.Squares[coords.x, coords.y].transform.position;
    }

    public float Move(ClueSystemRecording.ClueCoords coords)
    {
        moving = true;
        origin = transform.position;
        target = GetSquarePosition(coords);
        targetCoords = coords;
        return SetTimer(GetEventTiming(origin, target, moveSpeed)) + ScaledPostDelay; //<- renvoie le temps total du mouvement, utilisé dans le vizirAvatarController pour référence
    }

    public float Attack(ClueSystemRecording.ClueCoords coords)
    {
        attacking = true;
        orbTransform.gameObject.SetActive(true);
        orbOrigin = orbTransform.position;
        orbTarget = GetSquarePosition(coords);
        return SetTimer(GetEventTiming(orbOrigin, orbTarget, attackSpeed)) + ScaledPostDelay; //<- renvoie le temps total du mouvement, utilisé dans le vizirAvatarController
    }

    public float Switch()
    {
        switching = true;
        switchMarker.SetActive(true);
        return SetTimer(switchTime) + ScaledPostDelay;
    }

    void OnMoveEnd()
    {
        moveEnded = true;
        SquareController sc;
        // Ending a move on a portal square sends the ghost to its sibling through the teleport
        // sequence.
        if (sc = SiblingPortal(targetCoords)) TakePortal(sc.transform.position);
    }

    void OnAttackEnd(Vector3 position)
    {
        attackEnded = true;
        OrbExplosion(position);
    }

    void OrbExplosion(Vector3 position)
    {
        // Spawned under the ghost's grandparent rather than the ghost, so destroying the ghost
        // leaves it alone. It is anchored at zero, sized like the ghost and placed at the impact
        // point.
        RectTransform instantiated = Instantiate(explosionFX, transform.parent.parent).GetComponent<RectTransform>();
        instantiated.anchorMin = instantiated.anchorMax = Vector2.zero;
        instantiated.sizeDelta = thisRectTransform.sizeDelta;
        instantiated.position = position;
    }

    public ClueSystemGhost Destroy()
    {
        animator.SetTrigger("Disappear");
        // Returns null so a caller can clear its reference in one statement, as in ghost =
        // ghost.Destroy(); the object itself is removed later, through DestroyObject.
        return null;
    }

    //called by the animator
    public void DestroyObject()
    {
        Destroy(gameObject);
    }

    private void TakePortal(Vector3 target)
    {
        takePortalEvent = new AsynchronousEvent();
        // The queued action moves the ghost onto the sibling portal and stops the move.
        // PortalTaken, called from the animator, marks the event ready.
        takePortalEvent.Do(() => { transform.position = target; moving = moveEnded = false; });
        animator.SetTrigger("Teleport");
    }

    public void PortalTaken() //Called by the animator
    {
        takePortalEvent.SetEventReady(true);
    }

    ///Return le sibling du portail si l'objet présent est un portail
    private SquareController SiblingPortal(ClueSystemRecording.ClueCoords coords)
    {
        SquareController sc = MonoSingleton<GameManager>.instance.PalaceController.Squares[coords.x, coords.y];
        if (sc.Type == SquareController.eType.Portal)
            return MonoSingleton<GameManager>.instance.PalaceController.GetSiblingPortal(sc);

        return null;
    }
}
