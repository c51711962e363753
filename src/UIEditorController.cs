/*
 * Switches the palace editor between tile, vizir, dialog and general-options modes. Each handler
 * sets the painter's brush and shows that mode's panel while hiding the other listed panels. The
 * dialog areas are shown only in dialog mode. Start opens the editor in tile mode with the
 * all-quests view shown.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIEditorController : MonoBehaviour {

    private List<GameObject> panels;

    public PalacePainter painter;

    public PalaceGenerator generator;

    public GameObject tileSelectorPanel;
    public GameObject vizirSelectorPanel;
    public GameObject dialogEditorPanel;
    public GameObject generalOptionsPanel;
    public GameObject dialogAreasParent;

    public GameObject allQuestsView;
    public GameObject questView;

    private void Awake() {
        // Built in Awake so that the list exists before Start calls OnClickEditTiles.
        panels = new List<GameObject>();
        panels.Add(tileSelectorPanel);
        panels.Add(vizirSelectorPanel);
        panels.Add(dialogEditorPanel);
        panels.Add(generalOptionsPanel);
    }

    private void Start() {
        OnClickEditTiles();
        allQuestsView.SetActive(true);
        questView.SetActive(false);
    }

    private void CloseAllBut(GameObject go) {
        foreach (GameObject i in panels) {
            i.SetActive(false);
        }
        go.SetActive(true);
    }

    public void OnClickEditTiles() {
        painter.SetBrushToTile();
        CloseAllBut(tileSelectorPanel);
        dialogAreasParent.SetActive(false);
    }

    public void OnClickEditVizirs() {
        painter.SetBrushToVizirs();
        CloseAllBut(vizirSelectorPanel);
        dialogAreasParent.SetActive(false);
    }

    public void OnClickEditDialogs() {
        painter.SetBrushToDialogs();
        CloseAllBut(dialogEditorPanel);
        dialogAreasParent.SetActive(true);
    }

    public void OnClickGeneralOptions() {
        painter.SetBrushToNull();
        dialogAreasParent.SetActive(false);
        // A second click on general options only hides that panel; the brush stays null in both
        // cases.
        if (!generalOptionsPanel.activeSelf) {
            CloseAllBut(generalOptionsPanel);
        } else {
            generalOptionsPanel.SetActive(false);
        }

    }



}
