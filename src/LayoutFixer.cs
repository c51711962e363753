/*
 * Lets every child LayoutGroup, inactive ones included, lay out for one frame, then disables them
 * so they stop rebuilding; the flags exempt this object's own group and groups on scroll
 * backgrounds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LayoutFixer : MonoBehaviour
{
    public bool ignoreScrollableBackground;
    public bool ignoreParentLayout;

    IEnumerator Start()
    {
        var allLayouts = GetComponentsInChildren<LayoutGroup>(true);

        yield return null;

        foreach (var layout in allLayouts)
        {
            if (ignoreParentLayout && layout == GetComponent<LayoutGroup>()) continue;
            if (ignoreScrollableBackground && layout.gameObject.GetComponent<UI_ScrollBackground>()) continue;
            layout.enabled = false;
        }
    }
}
