/*
 * Places a tutorial bubble so that the arrow for the requested direction sits on a target. Place
 * builds the direction table on first use. It then shows only the chosen pointer's parent and
 * moves the body onto the target. Finally it shifts the body back by the pointer's offset.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialBubble : MonoBehaviour
{
    public Transform upPointer;
    public Transform downPointer;
    public Transform leftPointer;
    public Transform rightPointer;
    public Transform topLeftPointer;
    public Transform topRightPointer;
    public Transform extremeTopLeftPointer;
    public Transform downLeftPointer;
    public Transform bubbleBody;
    public RectTransform bubbleBodyRect;

    Dictionary<TutorialBubbles.eTutorialBubblePointer, Transform> directionTable;

    void FillTable()
    {
        directionTable = new Dictionary<TutorialBubbles.eTutorialBubblePointer, Transform>()
        {
            { TutorialBubbles.eTutorialBubblePointer.up, upPointer },
            { TutorialBubbles.eTutorialBubblePointer.down, downPointer },
            { TutorialBubbles.eTutorialBubblePointer.left, leftPointer },
            { TutorialBubbles.eTutorialBubblePointer.right, rightPointer },
            { TutorialBubbles.eTutorialBubblePointer.topleft, topLeftPointer },
            { TutorialBubbles.eTutorialBubblePointer.topright, topRightPointer },
            { TutorialBubbles.eTutorialBubblePointer.extremetopleft, extremeTopLeftPointer},
            { TutorialBubbles.eTutorialBubblePointer.downleft, downLeftPointer }
        };
    }

    public void Place(TutorialBubbles.TutorialHelpBubble active)
    {
        if (directionTable == null)
            FillTable();
        Transform pointer = directionTable[active.pointerDirection];
        foreach (var var in directionTable.Values)
            var.parent.gameObject.SetActive(false);
        // Every pointer's parent is hidden first, so only the chosen one stays visible.
        pointer.parent.gameObject.SetActive(true);

        var targetPos = active.target.position;
        // When a palace controller exists, the target's world position is converted to screen
        // space first.
        if (MenuManager.UIPalaceController)
            targetPos = Camera.main.WorldToScreenPoint(targetPos);
        bubbleBody.position = targetPos;
        var diffPos = pointer.position - bubbleBody.position;
        // With localScale.x equal to 1, the pointer lands on the target; with scale 2 and a
        // 100-unit offset, the body moves back only 50.
        bubbleBody.position -= diffPos * (1 / bubbleBody.localScale.x);
    }
}
