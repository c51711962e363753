/*
 * A decoration instance that a DecoSpawner scales at random and moves with the scroll:
 * ComputeParallax records its spawn position and an offset target, and OnScroll places it between
 * them.
 */
using System.Collections.Generic;
using UnityEngine;

public class DecoPiece : MonoBehaviour
{
    RectTransform thisTransform;
    [HideInInspector]
    public DecoSpawner parent;

    public DecoPiece alternateVersion;
    public float chanceToMutate;

    public float parallaxWeight;
    float parallaxDistance = 960; //hard-coded for the moment, need something more flexible
    Vector2 origPos;
    Vector2 targetPos;

    public List<Animator> animators;

    public float minScale = 0.9f;
    public float maxScale = 1.4f;

    public float hideDistanceDivider = 2.5f;
    public float shownDistanceDivider = 1f;

    public RectTransform RectTransform
    {
        get
        {
            if (thisTransform == null)
            {
                thisTransform = GetComponent<RectTransform>();
            }

            return thisTransform;
        }
    }

    public void RandomizeAspect()
    {
        float scale = Random.Range(minScale, maxScale);
        // Weight grows with the square of scale, so a piece scaled by 1.2 moves 1.44 times as far.
        parallaxWeight *= Mathf.Pow(scale, 2);
        RectTransform.localScale = new Vector3(scale * RectTransform.localScale.x, scale * RectTransform.localScale.y, 1);

        float speed = Random.Range(0.8f, 1.2f);
        if (animators != null)
        {
            foreach (var animator in animators)
            {
                animator.speed = speed;
            }
        }
    }

    public void ComputeParallax(Vector2 orig, float rectHeight)
    {
        // The offset scales with rect height: with a height of 3550 and weight 1, the target sits
        // 960 units above the origin.
        float normalizedDist = rectHeight / 3550;

        origPos = orig;
        targetPos = new Vector2(origPos.x, orig.y + (parallaxDistance * parallaxWeight * normalizedDist));
    }

    public void OnScroll(float posy)
    {
        // posy 1 gives the origin and 0 the target; the lerp is unclamped, so values outside 0 to
        // 1 overshoot.
        RectTransform.anchoredPosition3D = Vector3.LerpUnclamped(targetPos, origPos, posy);
    }
}
