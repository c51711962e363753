/*
 * Edits the dialog areas laid over palace tiles. AddDialogAt creates an area on a tile, and
 * clicking it calls Open. The panel then pages through that area's Dialogs list, writing each UI
 * field straight into the Dialog on the current page. currentDialogArea and currentPage are the
 * state every handler shares, and the page and option handlers read them without a null check, so
 * they expect an area to be open. The open area is tinted green and the one left behind red.
 * ExportDialogs joins the text of the areas in allDialogs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class DialogEditorPanel : MonoBehaviour
{
    private DialogArea currentDialogArea;
    private int currentPage;
    
    public PalaceGenerator generator;

    public VizirSelectorPanel vizirSelector;

    public Text pageIndicator;
    public InputField inputField;
    public GameObject nextButton;
    public GameObject previousButton;
    public GameObject characterWarning;
    public GameObject editPanel;
    public GameObject specialPanel;
    public GameObject vizirPicker;
    public DialogOptions dialogOptions;

    public DialogArea dialogAreaModel;
    public Transform dialogAreaParent;

    public Toggle helpBubbleToggle;
    public InputField helpBubbleOptions;

    public Text areaTypeText;
    public Dropdown areaTypeDropDown;
    public Dropdown limitToOneCharacterDropDown;
    public GameObject turnLabel;
    public InputField turnTextField;
    public InputField overrideVizirInputField;

    /// <summary>
    /// Every area created by AddDialogAt; only these are exported.
    /// </summary>
    private List<DialogArea> allDialogs = new List<DialogArea>();

    public bool EditorOpen
    {
        get
        {
            return editPanel.activeSelf;
        }
        set
        { }
    }

    public void Open(DialogArea area)
    {
        if (area != currentDialogArea && currentDialogArea != null)
        {
            currentDialogArea.ChangeColor(Color.red);
        }

        area.ChangeColor(CustomColors.greenOK);

        editPanel.SetActive(true);
        specialPanel.SetActive(false);
        vizirPicker.SetActive(false);

        currentDialogArea = area;
        currentPage = 0;

        // Guarantees that page 0 exists, since RefreshPage indexes Dialogs[currentPage].
        if(currentDialogArea.Dialogs == null || currentDialogArea.Dialogs.Count < 1)
        {
            currentDialogArea.Dialogs = new List<Dialog>();
            currentDialogArea.Dialogs.Add(new Dialog(string.Empty));
        }

        areaTypeText.gameObject.SetActive(area.Special);
        areaTypeDropDown.gameObject.SetActive(!area.Special);
        limitToOneCharacterDropDown.gameObject.SetActive(!area.Special);

        if (area.Special)
        {
            areaTypeText.text = area.forcedTypeTitle;
        }
        else
        {
            // Looks up actualType in DialogUtils.triggerStrings through FindKeyByValue, passing 0
            // as the fallback.
            areaTypeDropDown.value = DialogUtils.FindKeyByValue(DialogUtils.triggerStrings, 0, area.actualType);
        }

        // Dropdown entry 2 stands for character 3, as OnLimitToOneCharater stores it.
        switch(area.limitToOneCharacter)
        {
            case 0:
                limitToOneCharacterDropDown.value = 0;
                break;
            case 1:
                limitToOneCharacterDropDown.value = 1;
                break;
            case 3:
                limitToOneCharacterDropDown.value = 2;
                break;
        }


        turnTextField.text = area.triggerOnTurn + string.Empty;
        // The turn field shows only for areas whose forced type is turnText.
        turnLabel.SetActive(area.forcedType == "turnText");
        turnTextField.gameObject.SetActive(area.forcedType == "turnText");

        RefreshPage();
    }

    private void OnDisable()
    {
        // Disabling the panel closes the editor, so the current area goes back to red.
        Close();    
    }

    public void Close()
    {
        if (currentDialogArea != null)
        {
            currentDialogArea.ChangeColor(Color.red);
        }

        currentDialogArea = null;
        
        editPanel.SetActive(false);
        specialPanel.SetActive(true);
    }

    public DialogArea AddDialogAt(BasicTile t)
    {
        if (t != null)
        {
            return AddDialogAt(t, t.GetComponent<RectTransform>());
        }

        return null;
    }

    public DialogArea AddDialogAt(BasicTile t, RectTransform tileRect)
    {
        DialogArea newDialog = Instantiate(dialogAreaModel, dialogAreaParent);
        
        RectTransform newDialogRect = newDialog.GetComponent<RectTransform>();

        // The area is anchored top-left and copies the tile's rect, so it starts over exactly one
        // tile. These values are the base that DialogArea.RedrawBounds scales from.
        newDialogRect.anchorMin = Vector2.up;
        newDialogRect.anchorMax = Vector2.up;
        newDialogRect.anchoredPosition = tileRect.anchoredPosition;
        newDialogRect.sizeDelta = tileRect.sizeDelta;

        newDialog.originalSize = tileRect.sizeDelta;
        newDialog.originalPosition = tileRect.anchoredPosition;

        newDialog.parent = this;
        newDialog.tileRef = t;

        // Limits growth to the grid edge: on a 10-wide palace, a tile at x=7 allows up to 3 tiles
        // of width.
        newDialog.maxW = generator.Width - (int)t.Position.x;
        newDialog.maxH = generator.Height - (int)t.Position.y;

        allDialogs.Add(newDialog);
        return newDialog;
    }

    void UpdatePageIndicator()
    {
        pageIndicator.text = (currentPage + 1) + "/" + currentDialogArea.Dialogs.Count;
        
        // Previous is hidden on the first page and Next on the last. This keeps OnPreviousPage and
        // OnNextPage, which do no bounds check, inside the list.
        previousButton.SetActive(currentPage > 0);
        nextButton.SetActive(currentPage < currentDialogArea.Dialogs.Count - 1);
    }

    void RefreshPage()
    {
        UpdatePageIndicator();

        if(currentDialogArea.Dialogs[currentPage].overridenVizir.Length > 0)
        {
            // The field is filled from DialogUtils.FindKeyByValue on the first character of the
            // stored name. OnOverrideVizir parses that field back as an index into
            // DialogUtils.overridenVizirs.
            overrideVizirInputField.text = DialogUtils.FindKeyByValue(DialogUtils.overridenVizirs, 0, currentDialogArea.Dialogs[currentPage].overridenVizir[0]) + string.Empty;
        }
        else
        {
            overrideVizirInputField.text = string.Empty;
        }

        inputField.text = currentDialogArea.Dialogs[currentPage].text;
        characterWarning.SetActive(currentDialogArea.Dialogs[currentPage].text.Length > 120);

        helpBubbleToggle.isOn = currentDialogArea.Dialogs[currentPage].isHelpBubble;
        helpBubbleOptions.text = currentDialogArea.Dialogs[currentPage].helpBubbleTarget;

        dialogOptions.currentDialog = currentDialogArea.Dialogs[currentPage];
        dialogOptions.SetOptions();
    }

    /// <summary>
    /// Clears the painter areas.
    /// </summary>
    public void ClearAll()
    {
        currentDialogArea = null;

        // Destroys every child of the area parent, not only the tracked areas, and leaves the edit
        // panel as it is.
        foreach (Transform child in dialogAreaParent)
        {
            Destroy(child.gameObject);
        }
        allDialogs.Clear();
    }

    public void OnTextEdited()
    {
        if(currentDialogArea == null)
        {
            return;
        }

        // Adds a page when the current index is past the end of the list.
        if (currentPage + 1 > currentDialogArea.Dialogs.Count)
        {
            currentDialogArea.Dialogs.Add(new Dialog(string.Empty));
        }

        currentDialogArea.Dialogs[currentPage].text = inputField.text;


        // Typing in a Special area switches its SpecialDialog button on; DeleteArea's Reset
        // switches it off again.
        if (currentDialogArea.Special)
        {
            currentDialogArea.ChangeButton(true);
        }
    }

    public void OnTextValidated()
    {
        if (currentDialogArea == null)
        {
            return;
        }

        List<Dialog> tempDialogs = new List<Dialog>();

        for (int i = 0; i < currentDialogArea.Dialogs.Count; i++)
        {
            if(i == currentPage)
            {
                // Each line of the field becomes its own page. With "Hi\nThere\nBye" on page 1 of
                // 3, page 1 keeps "Hi" and its options, and new pages "There" and "Bye" follow it,
                // giving 5 pages. A single-line text is left as OnTextEdited stored it.
                string[] splitText = inputField.text.Split('\n');
                if (splitText.Length > 1)
                {
                    currentDialogArea.Dialogs[currentPage].text = splitText[0].Trim();
                    Dialog[] newDialogs = new Dialog[splitText.Length];
                    for (int j = 0; j < splitText.Length; j++)
                    {
                        newDialogs[j] = j == 0 ? currentDialogArea.Dialogs[currentPage] : new Dialog(splitText[j].Trim());
                    }
                    tempDialogs.AddRange(newDialogs);
                }
                else
                {
                    tempDialogs.Add(currentDialogArea.Dialogs[i]);
                }
            }
            else
            {
                tempDialogs.Add(currentDialogArea.Dialogs[i]);
            }
        }

        currentDialogArea.Dialogs = tempDialogs;

        RefreshPage();
    }

    public void ToggleHelpBubble()
    {
        helpBubbleOptions.gameObject.SetActive(helpBubbleToggle.isOn);
        currentDialogArea.Dialogs[currentPage].isHelpBubble = helpBubbleToggle.isOn;
    }

    public void OnHelpBubbleOptionsChanged()
    {
        currentDialogArea.Dialogs[currentPage].helpBubbleTarget = helpBubbleOptions.text;
    }

    public void OnAreaTypeChanged()
    {
        currentDialogArea.actualType = DialogUtils.triggerStrings[areaTypeDropDown.value];
    }

    public void OnLimitToOneCharater()
    {
        currentDialogArea.limitToOneCharacter = limitToOneCharacterDropDown.value;
        if (currentDialogArea.limitToOneCharacter == 2)
            currentDialogArea.limitToOneCharacter = 3;
    }

    public void OnTurnTrigger()
    {
        // int.Parse throws on empty or non-numeric text, which leaves triggerOnTurn unchanged.
        currentDialogArea.triggerOnTurn = int.Parse(turnTextField.text);
    }

    public void OnOverrideVizir()
    {
        // Parses the typed index and stores that entry of DialogUtils.overridenVizirs as a string.
        // An empty field makes int.Parse throw.
        currentDialogArea.Dialogs[currentPage].overridenVizir = DialogUtils.overridenVizirs[int.Parse(overrideVizirInputField.text.Trim())] + string.Empty;
    }

    public void OnNextPage()
    {
        currentPage++;
        RefreshPage();
    }

    public void OnPreviousPage()
    {
        currentPage--;
        RefreshPage();
    }

    public void OnPageAdded()
    {
        // The page is appended at the end, but OnNextPage moves only one page forward. The view
        // lands on the new page only when the last page was showing.
        currentDialogArea.Dialogs.Add(new Dialog(string.Empty));
        OnNextPage();
    }

    public void OnPageRemoved()
    {
        // At least one page always remains, and stepping back keeps currentPage valid. Removing
        // the last of 3 pages shows the new last one, while removing page 0 shows the former page
        // 1.
        if(currentDialogArea.Dialogs.Count > 1)
        {
            currentDialogArea.Dialogs.RemoveAt(currentPage);
            if (currentPage > 0)
            {
                currentPage--;
            }
        }

        RefreshPage();
    }

    public void AugmentWidth()
    {
        currentDialogArea.AugmentWidth();
    }

    public void ReduceWidth()
    {
        currentDialogArea.ReduceWidth();
    }

    public void AugmentHeight()
    {
        currentDialogArea.AugmentHeight();
    }

    public void ReduceHeight()
    {
        currentDialogArea.ReduceHeight();
    }

    public void PrintCurrentDialog()
    {
        Debug.Log(currentDialogArea.ToString());
    }

    public void DeleteArea()
    {
        // Plain areas are removed and destroyed, while Special areas stay in place with their
        // dialogs cleared. currentDialogArea is nulled first so Close doesn't recolour a destroyed
        // area.
        if (!currentDialogArea.Special)
        {
            allDialogs.Remove(currentDialogArea);
            Destroy(currentDialogArea.gameObject);

            currentDialogArea = null;
        }
        else
        {
            currentDialogArea.Reset();
        }

        Close();
    }


    /// <summary>
    /// Exports all dialogs to a string.
    /// </summary>
    /// <returns>Dialogs in a string format</returns>
    public string ExportDialogs()
    {
        string data = string.Empty;

        foreach(DialogArea da in allDialogs)
        {
            // Areas without pages are skipped; each exported area is followed by a newline.
            if(da.Dialogs != null && da.Dialogs.Count > 0)
                data += da.ToString() + "\n";
        }

        return data;
    }
}
