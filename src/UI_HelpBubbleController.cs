/*
 * Shows a help bubble next to a board square. The square's grid coordinates are parsed out of the
 * help string, the box height comes from the rendered line count, and the side the pointer sits on
 * depends on where the square lies on the panel. ShowHelp either opens the panel and runs
 * DoShowHelpCR, or, while a bubble is already active, waits in WaitAndShowCR until the panel
 * deactivates and then calls ShowHelp again. PrepareBubblePlacement must run before DoPlaceBubble
 * because it fills bubblePosition and tileSize. Clicks are ignored until AcceptInput fires after
 * delayBeforeClick; an accepted click hides the bubble and then notifies the palace dialogs.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UI_HelpBubbleController : MonoBehaviour
{
    public RectTransform bubblePanel;
    public RectTransform bubbleContainer;
    public Text bubbleText;

    private Vector2 bubblePosition;
    private Vector2 tileSize;

    public GameObject topPointer;
    public GameObject bottomPointer;
    public GameObject leftPointer;
    public GameObject rightPointer;
    public Image decorIcon;
    public Image decorBar;

    /// <summary>
    /// Holds the raw string with its bracketed coordinates, not the cleaned text, because
    /// ShowLastHelpBubble feeds it back through ShowHelp, which parses it again.
    /// </summary>
    private string lastHelpBubble;
    private bool acceptClicks { get; set; }
    private Color textColor = Color.white;

    private float delayBeforeClick = 0.5f;//seconds
    /// <summary>
    /// Divides the panel width to get the side threshold. With a width of 1000 the limit is about
    /// 434.8, so a square with x above about 217.4 or below about -217.4 gets a side bubble.
    /// </summary>
    private float screenBorderThreshold = 2.3f;


    public bool HasHelp { get { return lastHelpBubble != null; } }

    public void ShowLastHelpBubble()
    {
        if (lastHelpBubble != null)
        {
            ShowHelp(lastHelpBubble, null);
        }
    }

    public void ResetLastHelpBubble()
    {
        lastHelpBubble = null;
    }

    public void ShowHelp(string str, System.Action callback)
    {
        lastHelpBubble = str;

        if (!bubblePanel.gameObject.activeInHierarchy)
        {
            GetComponent<Animator>().SetTrigger("Open");
            SoundManager.PlayClip(SoundManager.Adventure_helpBubble, 0f);
            GetComponent<Image>().raycastTarget = true;
            // PrepareBubblePlacement is evaluated here, before the coroutine starts, so
            // bubblePosition and tileSize are set by the time DoPlaceBubble reads them.
            StartCoroutine(DoShowHelpCR(PrepareBubblePlacement(str), callback));
            ColorDecor(CustomColors.yellow);
        }
        else
        {
            StartCoroutine(WaitAndShowCR(str, callback));
        }
    }

    public void SetLastHelpbubble(string str)
    {
        lastHelpBubble = str;
    }

    IEnumerator DoShowHelpCR(string str, System.Action callback)
    {
        // The bubble is hidden through the CanvasGroup while it is measured, and the container is
        // made very tall so the line count read two frames later is not cut short by the container
        // height.
        GetComponentInChildren<CanvasGroup>(true).alpha = 0;
        bubbleContainer.sizeDelta = new Vector2(bubbleContainer.sizeDelta.x, 1000);
        acceptClicks = false;
        // Invoked by method name: any click in the first 0.5 seconds is ignored by OnPointerDown
        // and OnClick.
        Invoke("AcceptInput", delayBeforeClick);

        yield return null;

        // Tag-free text is laid out in a transparent colour, and a frame is awaited so
        // cachedTextGenerator reports the line count of that text.
        bubbleText.text = Utils.RemoveTags(str);
        bubbleText.color = Color.clear;
        yield return null;

        // Each line adds 77 units to a base of 109, so 3 lines give a height of 340.
        bubbleContainer.sizeDelta = new Vector2(bubbleContainer.sizeDelta.x, bubbleText.cachedTextGenerator.lineCount * 77 + 109);
        GetComponentInChildren<CanvasGroup>(true).alpha = 1;
        DoPlaceBubble();
        bubbleText.color = textColor;
        // Clearing the text first makes the next assignment a real change even when str contains
        // no tags and equals the measured text.
        bubbleText.text = string.Empty;
        bubbleText.text = str;

        yield return new WaitForSeconds(0.5f);
        if (callback != null)
        {
            callback();
        }
        MenuManager.UIPalaceController.dialogs.Yield();
    }
    IEnumerator WaitAndShowCR(string str, System.Action callback)
    {
        while (bubblePanel.gameObject.activeInHierarchy)
        {
            yield return null;
        }
        yield return new WaitForEndOfFrame();
        ShowHelp(str, callback);
    }

    /// <summary>
    /// Characters after ']' go to the content, and all others, outside '[' and ']', go to
    /// gridNumbers; '[' switches back. For example, "[2, 3] Tap here" gives "2, 3" and "Tap here".
    /// The two numbers index Squares as [first, second], and int.Parse throws if either is not a
    /// number.
    /// </summary>
    string PrepareBubblePlacement(string str)
    {
        string content = string.Empty;
        string gridNumbers = string.Empty;
        bool isPosition = false;
        for(int i = 0; i < str.Length; i++)
        {
            if(str[i] == '[')
            {
                isPosition = false;
                continue;
            }
            else if (str[i] == ']')
            {
                isPosition = true;
                continue;
            }


            if(isPosition)
            {
                content += str[i];
            }
            else
            {
                gridNumbers += str[i];
            }
        }

        string[] temp = Utils.TrimExcessSpace(gridNumbers.Split(','));
        SquareController tempSC = MonoSingleton<GameManager>.instance.PalaceController.Squares[int.Parse(temp[0]), int.Parse(temp[1])];

        Vector2 pos = new Vector2(tempSC.transform.localPosition.x, tempSC.transform.localPosition.y);
        bubblePosition = pos;
        tileSize = tempSC.gameObject.GetComponent<RectTransform>().sizeDelta;

        return content.Trim();
    }

    void DoPlaceBubble()
    {
        // The branches are tested in order right, left, bottom, top, so squares near a side always
        // get a side bubble. A side bubble is shifted by half the container width plus half a
        // tile, and lowered by twice the grid's vertical spacing.
        if (bubblePosition.x * 2 > bubblePanel.rect.width / screenBorderThreshold) //right border
        {
            bubblePosition.x -= bubbleContainer.sizeDelta.x / 2 + tileSize.x / 2;
            bubblePosition.y += MonoSingleton<GameManager>.instance.PalaceController.m_gridLayoutGroup.spacing.y * -2;
            topPointer.SetActive(false);
            bottomPointer.SetActive(false);
            leftPointer.SetActive(false);
            rightPointer.SetActive(true);
        }
        else if (bubblePosition.x * 2 < bubblePanel.rect.width / -screenBorderThreshold) //left border
        {
            bubblePosition.x += bubbleContainer.sizeDelta.x / 2 + tileSize.x / 2;
            bubblePosition.y += MonoSingleton<GameManager>.instance.PalaceController.m_gridLayoutGroup.spacing.y * -2;
            topPointer.SetActive(false);
            bottomPointer.SetActive(false);
            leftPointer.SetActive(true);
            rightPointer.SetActive(false);
        }
        else if (bubblePosition.y * 2 < bubblePanel.rect.height / 2 - tileSize.y) //bottom border
        {
            bubblePosition.y += bubbleContainer.sizeDelta.y / 2 + tileSize.y / 2 + tileSize.y * 0.0556f;
            topPointer.SetActive(false);
            bottomPointer.SetActive(true);
            leftPointer.SetActive(false);
            rightPointer.SetActive(false);
        }
        else //top border
        {
            // Otherwise the bubble goes below the square, pulled back up by 22.22% of a tile so
            // the top pointer reaches it.
            bubblePosition.y -= bubbleContainer.sizeDelta.y / 2 + tileSize.y / 2 - tileSize.y * 0.2222f;
            topPointer.SetActive(true);
            bottomPointer.SetActive(false);
            leftPointer.SetActive(false);
            rightPointer.SetActive(false);
        }

        bubbleContainer.anchoredPosition = bubblePosition;
    }

    public void Hide()
    {
        if (bubblePanel.gameObject.activeInHierarchy)
        {
            GetComponent<Animator>().SetTrigger("Close");
            GetComponent<Image>().raycastTarget = false;
        }
    }

    private void ColorDecor(Color c)
    {
        decorIcon.color = c;
        decorBar.color = c;
    }

    /// <summary>
    /// Pressing recolours the decor purple. ShowHelp restores yellow the next time the bubble
    /// opens.
    /// </summary>
    public void OnPointerDown()
    {
        if(!acceptClicks)
        {
            return;
        }
        ColorDecor(CustomColors.purple);
        SoundManager.PlayClip(SoundManager.Option_toggleOff, 0f);
    }

    public void OnClick()
    {
        if(!acceptClicks)
        {
            return;
        }
        StartCoroutine(DoFireClickEventCR());
    }
    /// <summary>
    /// Starts the Close animation, then waits 0.133 seconds before telling the dialogs that the
    /// bubble was clicked.
    /// </summary>
    IEnumerator DoFireClickEventCR()
    {
        Hide();
        yield return new WaitForSeconds(0.133f);
        MenuManager.UIPalaceController.dialogs.OnClickBubble();
    }

    void AcceptInput()
    {
        acceptClicks = true;
    }

    public static string test = "test";
}
