/*
 * Drives one cell of a loyalty reward grid. SetUp names the cell for its day and shows only the
 * child object for its reward type. For XP rewards it fills in the amount, and it picks edge,
 * lock-colour and shine visuals from the day's place in the grid. SetState then moves the cell
 * between reward states with Animator triggers and bools chosen from both the old and the new
 * state. SetUp must run before SetState, because SetType calls Initialize, which fetches the
 * Animator that SetState uses.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LoyaltyRewardGridCell : MonoBehaviour
{
    [System.Serializable]
    public class Awardable
    {
        public LoyaltyRewardGrid.eRewardType type;
        public GameObject gameObject;
    }

    public enum eRewardState
    {
        available,
        pending,
        unlocked,
        locked,
    }

    public LoyaltyRewardGrid.eRewardType Type { get; private set; }

    /// <summary>
    /// Each entry pairs a reward type with the object that displays it; GetActiveContent switches
    /// them on and off by type.
    /// </summary>
    public List<Awardable> awardables;

    public eRewardState State { get; private set; }

    public int NumberToAward { get; set; }

    private Animator animator;

    public GameObject topEdge;

    public GameObject leftEdge;

    public Image lockImage;

    public GameObject lockShine;

    public AudioClip onUnlockAudio;

    public void Initialize()
    {
        animator = GetComponent<Animator>();
    }

    /// <summary>
    /// NumberToAward is assigned before SetType so the XP label is formatted with the new amount;
    /// returning this allows chained calls.
    /// </summary>
    public LoyaltyRewardGridCell SetUp(int numberToAward, LoyaltyRewardGrid.eRewardType type, int day, int duration)
    {
        NumberToAward = numberToAward;
        SetType(type);
        SetDay(day, duration);
        return this;
    }

    /// <summary>
    /// Cells are laid out in rows of duration / 6. With duration 30 each row has 5 cells: days 1,
    /// 6, 11... get the left edge, days 1 to 5 get the top edge, days 5, 10, 15... get a beige
    /// lock, day 30 gets a gold lock and the shine, and other days get a semi-white lock.
    /// </summary>
    private void SetDay(int i, int duration)
    {
        gameObject.name = "Day " + i + " gift";
        leftEdge.SetActive((i % (duration / 6)) == 1);
        topEdge.SetActive(i <= (duration / 6));

        lockImage.color = (i % (duration / 6)) == 0 ? (i == duration ? CustomColors.goldTransparent : CustomColors.buttonBeigeTransparent) : CustomColors.semiWhite;
        lockShine.SetActive(i == duration);
    }

    private void SetType(LoyaltyRewardGrid.eRewardType type)
    {
        Initialize();
        GameObject content = GetActiveContent(Type = type);
        if (type == LoyaltyRewardGrid.eRewardType.XP)
        {
            content.GetComponent<Text>().text = string.Format("{0} XP", NumberToAward);
        }
    }

    /// <summary>
    /// Activates the awardables whose type matches and deactivates the rest; returns the last
    /// matching object, or null when none matches.
    /// </summary>
    private GameObject GetActiveContent(LoyaltyRewardGrid.eRewardType type)
    {
        GameObject match = null;
        foreach (var awardable in awardables)
        {
            awardable.gameObject.SetActive(awardable.type == type);
            if (awardable.type == type)
            {
                match = awardable.gameObject;
            }
        }

        return match;
    }

    /// <summary>
    /// Animator calls happen only while the cell is active in the hierarchy, but State is updated
    /// either way, so the next call compares against the new state even if no animation played.
    /// </summary>
    public void SetState(eRewardState newState, bool playLockAnim = false, bool playSound = false)
    {
        if (animator.gameObject.activeInHierarchy)
        {
            if (State == eRewardState.locked && newState != eRewardState.locked)
            {
                animator.SetTrigger("show");
            }

            animator.SetBool("pending", newState == eRewardState.pending);
            animator.SetBool("tomorrow", newState == eRewardState.available);

            if (State == eRewardState.unlocked && newState != eRewardState.unlocked)
            {
                animator.SetTrigger(newState == eRewardState.locked ? "relock" : "reset");
            }
            else if (newState == eRewardState.unlocked && State != eRewardState.unlocked)
            {
                if (playSound)
                {
                    // The unlock clip starts after a 0.33 second delay, while the unlocked trigger
                    // fires at once.
                    Utils.WaitAndMakeAction(0.33f, () =>
                    {
                        SoundManager.PlayClip(new SFXClip(onUnlockAudio), 0f);
                    });
                }
                animator.SetTrigger("unlocked");
            }
            else if (newState == eRewardState.locked && State != eRewardState.locked)
            {
                animator.SetTrigger(playLockAnim ? "lock" : "lockNow");
            }
        }

        State = newState;
    }

    /// <summary>
    /// Changes only the stored state, with no animator call, so the next SetState treats the cell
    /// as coming from available.
    /// </summary>
    public void ForceReset()
    {
        State = eRewardState.available;
    }
}
