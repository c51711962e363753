/*
 * Drives one cell of the palace grid editor. SetUp stores the grid position and the palace, then
 * SetType swaps in the child animation that GetTileAnim gives for the cell's character, and
 * SetUpLines draws border lines wherever a neighbour is empty. Big tiles start a delayed coroutine
 * that stretches their animation across several cells once layout has sized this cell. A click
 * waits 0.2 seconds for a second click before it reaches the palace's PalacePainter. A drag
 * reaches it only while the static dragging flag is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static TileAnims;

public class BasicTile : MonoBehaviour
{
    public Vector2 Position { get; private set; }
    public TileInfo CurrentTile { get; private set; }
    public Vizir Vizir { get; private set; }

    public Transform tileParent;
    public GameObject lines;
    public GameObject lineTop;
    public GameObject lineLeft;

    public bool empty = true;

    PalaceGenerator palace;

    private bool waitForDoubleClick;
    /// <summary>
    /// Static, so one OnHandleDrag call turns drag painting on or off for every tile at once.
    /// </summary>
    private static bool dragging = false;

    public GameObject vizirHolder;
    public VizirAvatarController vizir;

    public Text coordinatesText;
    public Image tileImage;

    private void Awake()
    {
        vizir.ShowBust = false;
    }

    public void SetUp(int i, int j, char c, PalaceGenerator palace)
    {
        this.palace = palace;
        Position = new Vector2(i, j);
        coordinatesText.text = j + ", " + i;

        SetType(GetTileAnim(c));
        SetUpLines();
    }

    void SetType(TileInfo infos)
    {
        CurrentTile = infos;
        if (tileParent.childCount > 0)
        {
            foreach (Transform root in tileParent.transform)
            {
                // Destroy takes effect at the end of the frame, so the old children still exist
                // during this loop. SetBigTile reads child 0 only after a delay, and by then they
                // are gone.
                Destroy(root.gameObject);
            }
        }

        if (infos != null)
            Instantiate(infos.tileAnim, tileParent);

        empty = infos == null;

        if (!empty && infos.type == tileType.bigTile)
        {
            StartCoroutine(SetBigTile());
        }
    }

    IEnumerator SetBigTile()
    {
        RectTransform rt = GetComponent<RectTransform>();

        yield return new WaitForSeconds(0.05f);

        // Waits until layout gives this cell a non-zero width, because every size below is scaled
        // from it.
        while (rt.sizeDelta.x == 0)
        {
            yield return null;
        }

        int middlePoint = palace.Width / 2;
        RectTransform bigTileRT = tileParent.GetChild(0).GetComponent<RectTransform>();

        if (Position.x <= middlePoint)
        {
            bigTileRT.anchorMax = new Vector2(1, .5f);
            bigTileRT.anchorMin = new Vector2(1, .5f);

            // The overlay spans five cells wide and three tall, minus the gaps. With a 100x80 cell
            // this gives 426x211.6. The x offset of -213 is minus half that width, so with a
            // centred pivot the right edge lines up with this cell's right edge.
            bigTileRT.sizeDelta = new Vector2(rt.sizeDelta.x * 5 - 14.8f * 5, rt.sizeDelta.y * 3 - 14.2f * 2);
            bigTileRT.anchoredPosition = new Vector2(-rt.sizeDelta.x * 2.5f + 37f, 0);
        }
        else
        {
            // This is the mirror case for cells right of the middle. The overlay is anchored on
            // the left edge with a positive offset (+213 in the same example), so it extends
            // rightwards.
            bigTileRT.anchorMax = new Vector2(0, .5f);
            bigTileRT.anchorMin = new Vector2(0, .5f);

            bigTileRT.sizeDelta = new Vector2(rt.sizeDelta.x * 5 - 14.8f * 5, rt.sizeDelta.y * 3 - 14.2f * 2);
            bigTileRT.anchoredPosition = new Vector2(rt.sizeDelta.x * 2.5f - 37f, 0);
        }
    }

    public bool HasVizir()
    {
        return Vizir != null;
    }

    public void SetVizir(Vizir v)
    {
        Vizir = v;

        if(v == null)
        {
            vizirHolder.SetActive(false);
        }
        else
        {
            vizirHolder.SetActive(true);
            vizir.ApplySkin(v, null);
        }
    }

    public void ChangeTypeTo(TileInfo selectedTile)
    {
        SetType(selectedTile);

        // The refresh comes after the type change because the neighbours' SetUpLines reads this
        // tile's empty flag.
        palace.RefreshTiles();
    }

    public void SetUpLines()
    {
        lines.SetActive(!empty);

        if (!empty)
        {
            BasicTile tileTop = palace.GetTileAt((int)Position.x, (int)Position.y - 1);
            BasicTile tileLeft = palace.GetTileAt((int)Position.x - 1, (int)Position.y);

            // The line shows unless a non-empty tile sits above (or, below, to the left). A null
            // neighbour counts as empty.
            lineTop.SetActive(!(tileTop != null && !tileTop.empty));
            lineLeft.SetActive(!(tileLeft != null && !tileLeft.empty));

            tileImage.color = new Color(0, 0, 0, CurrentTile.type == tileType.bigTile ? .5f : 0);
        }
    }

    public void OnClick()
    {
        // A second click inside the window is reported with false and clears the flag, which makes
        // the pending WaitForDoubleClick exit without reporting.
        if (waitForDoubleClick)
        {
            palace.gameObject.GetComponent<PalacePainter>().OnTileClick(this, false);

            waitForDoubleClick = false;
        }
        else
        {
            StartCoroutine(WaitForDoubleClick());
        }
    }

    public void OnDrag()
    {
        if (dragging)
        {
            palace.gameObject.GetComponent<PalacePainter>().OnTileDrag(this);
        }
    }

    public void OnHandleDrag(bool dragging)
    {
        BasicTile.dragging = dragging;
    }

    public void ShowCoordinates(bool b)
    {
        coordinatesText.gameObject.SetActive(!empty && b);
    }

    IEnumerator WaitForDoubleClick()
    {
        waitForDoubleClick = true;

        float counter = 0f;
        float targetTime = 0.2f;
        while (counter < targetTime)
        {
            counter += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }


        if (!waitForDoubleClick)
        {
            yield break;
        }
        else
        {
            // No second click arrived within 0.2 s of counted frame time, so the click is reported
            // once with true.
            waitForDoubleClick = false;
            palace.gameObject.GetComponent<PalacePainter>().OnTileClick(this, true);
        }
    }
}
