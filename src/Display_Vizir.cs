/*
 * Shows the store's visible vizirs in a scrolling list using a pool of up to 12 recycled rows
 * instead of one row per vizir. InitVizirs sorts every vizir index by store state, DisplayVizirs
 * sizes the content and spawns the pool, and each frame the two Check methods move rows that left
 * the viewport to the other end of the window, reassigning their vizir and 1-based number.
 * UpdateVizirs rebuilds the lists and resets the pool to the top of the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Display_Vizir : MonoBehaviour
{
    [SerializeField]
    private Vizir_Prefab vizir_Prefab;

    /// <summary>
    /// Pool size; the scroll checks address the pool's last row as index 11, so they rely on it
    /// holding twelve rows.
    /// </summary>
    private const int numberVizirsToDisplay = 12;

    /// <summary>
    /// Each index lands in at most one of the acquired, unlocked, blocked or hidden lists, tested
    /// in that order; visibleVizirs is filled independently and is the only list used for layout.
    /// </summary>
    private List<int> acquiredVizirs;
    private List<int> unlockedVizirs;
    private List<int> blockedVizirs;
    private List<int> visibleVizirs;
    private List<int> hiddenVizir;

    private List<Vizir_Prefab> displayedVizirs;

    void Start()
    {
        InitVizirs();
        DisplayVizirs();
    }

    void Update()
    {
        CheckFirstDisplayedVizir();
        CheckLastDisplayedVizir();
    }

    void OnEnable()
    {
        UpdateVizirs();
    }

    public void UpdateVizirs()
    {
        // OnEnable fires before Start, while displayedVizirs is still null, so the first call
        // returns here.
        if (displayedVizirs == null) { return; }
        InitVizirs();

        // Content height is 200 per visible vizir plus 55; e.g. 20 visible vizirs give 4055.
        GetComponent<RectTransform>().sizeDelta = new Vector2(0, 200 * visibleVizirs.Count + 55);
        // Row i is reset to visible index i, moving the pool back to the top before the checks
        // shift it toward the viewport.
        for (int i = 0; i < displayedVizirs.Count; i++)
        {
            SetDetailsVizirPrefab(displayedVizirs[i], i);
        }

        CheckFirstDisplayedVizir();
        CheckLastDisplayedVizir();
    }

    public void UpdateVizir(int id)
    {
        if (displayedVizirs == null) { return; }
        for (int i = 0; i < displayedVizirs.Count; i++)
        {
            // Refreshes every pooled row currently showing this vizir id; ids outside the window
            // are not touched.
            if (displayedVizirs[i].id == id)
            {
                displayedVizirs[i].UpdateVizir();
            }
        }
    }

    private void InitVizirs()
    {
        acquiredVizirs = new List<int>();
        unlockedVizirs = new List<int>();
        blockedVizirs = new List<int>();
        visibleVizirs = new List<int>();
        hiddenVizir = new List<int>();

        for (int i = 0; i < VizirManager.Vizirs.Count; i++)
        {
            if (VizirManager.IsOwned(i))
            {
                acquiredVizirs.Add(i);
            }
            else if (VizirManager.IsAvailable(i))
            {
                unlockedVizirs.Add(i);
            }
            else if (VizirManager.IsBlockedInStore(i))
            {
                blockedVizirs.Add(i);
            }
            else if (VizirManager.IsHiddenInStore(i))
            {
                hiddenVizir.Add(i);
            }


            if (VizirManager.IsVisibleInStore(i))
            {
                visibleVizirs.Add(i);
            }
        }
    }

    private void DisplayVizirs()
    {
        displayedVizirs = new List<Vizir_Prefab>();
        GetComponent<RectTransform>().sizeDelta = new Vector2(0, 200 * visibleVizirs.Count + 55);
        // Stops at 12 rows or at the number of visible vizirs, whichever is smaller.
        for (int i = 0; i < visibleVizirs.Count && displayedVizirs.Count < numberVizirsToDisplay; i++)
        {
            displayedVizirs.Add(InstantiateVizir(i));
        }
    }

    private Vizir_Prefab InstantiateVizir(int vizirNumber)
    {
        Vizir_Prefab vizir = Instantiate(vizir_Prefab, transform);

        SetDetailsVizirPrefab(vizir, vizirNumber);

        return vizir;
    }

    private void SetDetailsVizirPrefab(Vizir_Prefab vizirPrefab, int vizirNumber)
    {
        // Rows are 200 apart and centred horizontally in the parent; row index 2 lands at y =
        // -550.
        vizirPrefab.GetComponent<RectTransform>().anchoredPosition = new Vector3(transform.parent.GetComponent<RectTransform>().sizeDelta.x / 2, -150 - vizirNumber * 200); // (0, -100) +50 to start side area
        vizirPrefab.id = visibleVizirs[vizirNumber];
        vizirPrefab.number = vizirNumber + 1;
        vizirPrefab.UpdateVizir();
    }

    private void CheckFirstDisplayedVizir()
    {
        // While the top row is off screen it is reused as the row after the current last one,
        // unless the last row already shows the final visible vizir; e.g. rows numbered 5 to 16
        // become 6 to 17.
        while (!Utils.InViewPortCamera(displayedVizirs[0].GetComponent<RectTransform>()))
        {
            if (displayedVizirs[11].number == visibleVizirs.Count)
            {
                return;
            }
            else
            {
                int newNumber = displayedVizirs[11].number + 1;

                displayedVizirs[0].id = visibleVizirs[newNumber - 1];
                displayedVizirs[0].number = newNumber;
                displayedVizirs[0].UpdateVizir();

                SetAtTheEnd();
            }
        }
    }

    private void CheckLastDisplayedVizir()
    {
        while (!Utils.InViewPortCamera(displayedVizirs[11].GetComponent<RectTransform>()))
        {
            // Mirror of the first check: the bottom row becomes the one before the top row until
            // the top row shows number 1.
            if (displayedVizirs[0].number == 1) {                
                return;
            }
            else
            {
                int newNumber = displayedVizirs[0].number - 1;

                displayedVizirs[11].id = visibleVizirs[newNumber - 1];
                displayedVizirs[11].number = newNumber;
                displayedVizirs[11].UpdateVizir();

                SetAtTheBeginning();
            }
        }
    }

    private void SetAtTheEnd()
    {
        // The recycled row moves to the list's end and is placed by its number, so list order
        // keeps matching on-screen order.
        Vizir_Prefab vizir = displayedVizirs[0];
        displayedVizirs.RemoveAt(0);
        displayedVizirs.Add(vizir);
        vizir.GetComponent<RectTransform>().anchoredPosition = new Vector3(transform.parent.GetComponent<RectTransform>().sizeDelta.x / 2, -150 - (vizir.number - 1) * 200); // (0, -100) +50 to start side area
    }

    private void SetAtTheBeginning()
    {
        Vizir_Prefab vizir = displayedVizirs[11];
        displayedVizirs.RemoveAt(11);
        displayedVizirs.Insert(0, vizir);
        vizir.GetComponent<RectTransform>().anchoredPosition = new Vector3(transform.parent.GetComponent<RectTransform>().sizeDelta.x / 2, -150 - (vizir.number - 1) * 200); // (0, -100) +50 to start side area
    }
}
