/*
 * Marks a rectangle of tiles that carries a list of dialog pages. Width and height count tiles and
 * are clamped between 1 and maxW/maxH. RedrawBounds turns them into a RectTransform size and
 * position, starting from the single-tile size that DialogEditorPanel records.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// DialogArea component, used to identify which tile has or can have a dialog.
/// </summary>
public class DialogArea : MonoBehaviour
{
    public bool forceType; 
    public string forcedType = string.Empty;
    public string forcedTypeTitle = string.Empty;
    public int limitToOneCharacter;
    public int triggerOnTurn = 5;

    /// <summary>
    /// True when a SpecialDialog component is attached; the setter does nothing.
    /// </summary>
    public bool Special
    {
        get
        {
            return GetComponent<SpecialDialog>() != null;
        }
        set { }
    }
    public List<Dialog> Dialogs { get; set; }

    [HideInInspector]
    public string actualType = "slabText";
    [HideInInspector]
    public int w = 1;
    [HideInInspector]
    public int h = 1;

    [HideInInspector]
    public int maxW;
    [HideInInspector]
    public int maxH;
    public Vector2 originalSize { get; set; }
    public Vector2 originalPosition { get; set; }
    
    [HideInInspector]
    public DialogEditorPanel parent;
    [HideInInspector]
    public BasicTile tileRef;

    public void OnClick()
    {
        parent.Open(this);
    }

    public void AugmentWidth()
    {
        w = w == maxW ? maxW : (w + 1);

        RedrawBounds();
    }

    public void ReduceWidth()
    {
        w = w == 1 ? w : (w - 1);

        RedrawBounds();
    }

    public void AugmentHeight()
    {
        h = h == maxH ? maxH : (h + 1);

        RedrawBounds();
    }

    public void ReduceHeight()
    {
        h = h == 1 ? h : (h - 1);

        RedrawBounds();
    }

    /// <summary>
    /// Calls ChangeButton, which needs a SpecialDialog component; the panel resets only Special
    /// areas.
    /// </summary>
    public void Reset()
    {
        Dialogs = null;
        ChangeButton(false);
    }

    public void RedrawBounds()
    {
        // Each extra tile adds its size minus an overlap. With 100x80 tiles and w=2, h=3, the size
        // is 181.5x211.6 and the position moves 40.75 right and 65.8 down from the first tile.
        GetComponent<RectTransform>().sizeDelta = new Vector2(w * originalSize.x + (w - 1) * -18.5f, h * originalSize.y + (h - 1) * -14.2f);
        GetComponent<RectTransform>().anchoredPosition = new Vector2(originalPosition.x + (w - 1) * (originalSize.x - 18.5f) / 2, originalPosition.y - (h - 1) * (originalSize.y - 14.2f) / 2);
    }

    public void ChangeColor(Color col)
    {
        if (!Special)
        {
            foreach (Image im in GetComponentsInChildren<Image>(true))
            {
                // Only the tint changes, and each image keeps its own alpha. Special areas keep
                // their colours.
                im.color = new Color(col.r, col.g, col.b, im.color.a);
            }
        }
    }

    public void ChangeButton(bool b)
    {
        GetComponent<SpecialDialog>().ChangeButton(b);
    }

    public override string ToString()
    {
        return LevelParser.DialogAreaToString(this);
    }
}
