/*
 * For each step of a level, marks the square the current player must move to and then the square
 * to attack, both read from the level data. OnNewTurn clears the attack marker and shows the move
 * marker; OnMove clears the move marker and shows the attack marker. ValidMove and ValidAttack let
 * callers reject every other square. Initialize must run after LevelManager.LevelInfos is loaded,
 * and Awake needs a PalaceController on the same object.
 */
using UnityEngine;

public class TutorialTargets : MonoBehaviour
{
    private PalaceController palace;
    private LevelManager.Square[] moveTargets;
    private LevelManager.Square[] attackTargets;
    private GameObject currentMoveTarget;
    private GameObject currentAttackTarget;

    public GameObject moveTargetPrefab, attackTargetPrefab;

    /// <summary>
    /// One entry per move normally. In BinaryMode there are two entries per move, even for the
    /// primary player and odd for the secondary, so move 3 by the secondary player reads entry 7.
    /// </summary>
    private int TargetIndex {
		get {
            return GameManager.BinaryMode ? palace.NbMoves * 2 + (palace.CurrentPlayer.IsSecondary ? 1 : 0) : palace.NbMoves;
        }
    }

    public bool HasActiveMoveTarget {
        get {
            return currentMoveTarget != null;
        }
    }

	public bool HasActiveAttackTarget {
		get {
            return currentAttackTarget != null;
        }
    }

    public bool HasTarget {
        get {
            return HasMoveTarget || HasAttackTarget;
        }
    }

    public bool HasMoveTarget
    {
        get
        {
            // A null array or an index past the end of the array also means there is no target for
            // this step.
            return moveTargets != null && moveTargets.Length > TargetIndex && IsValid(moveTargets[TargetIndex]);
        }
    }

    public bool HasAttackTarget
    {
        get
        {
            return attackTargets != null && attackTargets.Length > TargetIndex && IsValid(attackTargets[TargetIndex]);
        }
    }

    void Awake()
    {
        palace = GetComponent<PalaceController>();
    }

    public void Initialize()
    {
        moveTargets = LevelManager.LevelInfos.targetMove;
	    attackTargets = LevelManager.LevelInfos.targetAttack;
    }

    public void OnNewTurn()
    {
        RemoveAttackTarget();
        if(HasMoveTarget)
        {
            DisplayMoveTarget();
        }
    }

    public void OnMove()
    {
        RemoveMoveTarget();
        if(HasAttackTarget)
        {
            DisplayAttackTarget();
        }
    }

    private bool IsValid(LevelManager.Square square)
    {
        // Negative or out-of-grid coordinates, such as -1, let level data leave a step
        // unconstrained, because both Has properties then return false.
        return (square != null) && (square.height >= 0) && (square.length >= 0) && (square.height < palace.GridHeight) && (square.length < palace.GridLength);
    }

    public bool ValidMove(SquareController cand)
    {
        // With no target for this step, any square is allowed; otherwise only the controller at
        // the target coordinates is accepted.
        return !HasMoveTarget || Find(moveTargets[TargetIndex]) == cand;
    }

    public bool ValidAttack(SquareController cand)
    {
		return !HasAttackTarget || Find(attackTargets[TargetIndex]) == cand;
    }

    private void DisplayMoveTarget()
    {
        SquareController sq = Find(moveTargets[TargetIndex]);
        currentMoveTarget = Instantiate(moveTargetPrefab, sq.transform);
    }

    private void RemoveMoveTarget()
    {
        // The field is not cleared. HasActiveMoveTarget turns false through Unity's null check on
        // destroyed objects once Destroy completes at the end of the frame.
        if(currentMoveTarget != null)
        {
            Destroy(currentMoveTarget);
        }
    }

    private void DisplayAttackTarget()
    {
        SquareController sq = Find(attackTargets[TargetIndex]);
        currentAttackTarget = Instantiate(attackTargetPrefab, sq.transform);
        Vector3 diff = palace.CurrentPlayer.gameObject.transform.position - currentAttackTarget.transform.position;
        currentAttackTarget.transform.position = sq.transform.position;
        // Points the marker's right axis along the offset from where it spawned to the current
        // player.
        currentAttackTarget.transform.right = diff;
    }

    private void RemoveAttackTarget()
    {
        if(currentAttackTarget != null)
        {
            Destroy(currentAttackTarget);
        }
    }

    public void RemoveTargets()
    {
        RemoveMoveTarget();
        RemoveAttackTarget();
    }

    private SquareController Find(LevelManager.Square square)
    {
        // Indexed as [height, length], the same order IsValid checks against GridHeight and
        // GridLength.
        return palace.Squares[square.height, square.length];
    }
}
