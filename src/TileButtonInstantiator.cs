/*
 * Builds the tile palette and tracks the chosen tile. Start makes a button for each TileInfo
 * flagged makeAButton. SelectOneTile keeps at most one button selected and exposes its info
 * through SelectedTile. The page handlers move page between 0 and maxPages and call ChangePage to
 * show or hide buttons by ID.
 */
using System.Collections.Generic;
using UnityEngine;

public class TileButtonInstantiator : MonoBehaviour {

    private List<TileButton> tiles;

    public TileButton buttonModel;

    public TileAnims.TileInfo SelectedTile { get; private set; }

    private int page;

    public GameObject nextPageButton;
    public GameObject previousPageButton;

    private int maxPages = 7;

    public void Start() {
        tiles = new List<TileButton>();
        int ID = 0;
        foreach (TileAnims.TileInfo i in TileAnims.Instance.tileInfos) {
            if (i.makeAButton) {
                TileButton t = Instantiate(buttonModel, transform);
                // IDs count only the buttons created, so they stay consecutive even when tile
                // infos are skipped.
                t.Init(i, this, ID++);
                tiles.Add(t);
            }
        }
    }

    public void SelectOneTile(TileButton tileButton) {
        foreach (TileButton i in tiles) {
            i.SetSelected(false);
        }
        tileButton.SetSelected(true);
        SelectedTile = tileButton.info;
    }

    public void ChangePage() {
        foreach (TileButton i in tiles) {
            // Hides buttons whose ID is below page × 5: on page 2, IDs 0 to 9 are hidden and every
            // higher ID stays visible.
            i.gameObject.SetActive(i.ID >= page * 5);
        }
    }

    public void OnNextPage() {
        if (page < maxPages) {
            page++;
            previousPageButton.SetActive(true);
            // Reaching the last page hides the next button; OnPreviousPage does the reverse at
            // page 0.
            if (page == maxPages) {
                nextPageButton.SetActive(false);
            }
            ChangePage();
        }
    }

    public void OnPreviousPage() {
        if (page > 0) {
            page--;
            nextPageButton.SetActive(true);
            if (page == 0) {
                previousPageButton.SetActive(false);
            }
            ChangePage();
        }
    }

}
