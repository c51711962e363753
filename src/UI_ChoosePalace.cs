/*
 * Pages through a list of saved levels, building one card per slot under palacesToChooseParent. It
 * switches the cards between a favourite mode and a delete mode, in which the mini palaces flash.
 * Open sorts the given list in place by creation date and shows page 0. Each page change destroys
 * the previous cards before building new ones and reapplies DisplayMode one second later. Deletion
 * and colour updates find cards by their level file.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Panel containing and controlling the created palace cards
/// </summary>
public class UI_ChoosePalace : MonoBehaviour
{
	/// <summary>
	/// Clamped to at least 1 in Awake, so MaxPage and the slot modulo never divide by zero.
	/// </summary>
	public int nbElementsPerPage;
	public Animator animator;
	public Button previousButton;
	public Button nextButton;
	public Text infoText;
	public RectTransform palacesToChooseParent; // parent dont les enfants seront instanciés comme éléments avec les bonnes infos envoyées en SendStatesOfAction => (infoPlayer int)
	public UI_CreatedPalace prefabPalaceCree;
	public LocalizedText title;
	public LocalizedText subTitle;
	public Button switchToDeleteButton;
	public Button switchToFavoriteButton;

	/// <summary>
	/// Zero-based last page. For example, 7 levels at 3 per page give (7-1)/3 = 2, so pages 0 to 2.
	/// An empty list gives 0.
	/// </summary>
	private int MaxPage { get { return Mathf.Max(0, allLevels.Count -1) / nbElementsPerPage; } }
	public bool FavoriteMode { get; private set; }
	private int currentPage = 0;
	private UI_MiniPalace miniPalaceToPreview = null;
	private List<SaveManager.LevelInfo> allLevels = null;

	private List<UI_CreatedPalace> displayedCreatedPalace = new List<UI_CreatedPalace>();
    bool isOpen = false;

    private void Awake()
	{
		nbElementsPerPage = Mathf.Max(1, nbElementsPerPage);
	}

    public bool IsOpen()
    {
        return isOpen;
    }

    public void Open(UI_MiniPalace miniPalaceToPreview, List<SaveManager.LevelInfo> allLevels, bool created)
	{
        isOpen = true;
        FavoriteMode = true;
		animator.SetTrigger("On");
		title.UpdateKey(created ? "CHOOSEPALACEPANEL_TITLE" : "CHOOSEPALACEPANEL_TITLE");
		this.miniPalaceToPreview = miniPalaceToPreview;
		// The caller's list is kept rather than copied, so this Sort and DeleteItem's RemoveAll
		// change it too.
		this.allLevels = allLevels;
		this.allLevels.Sort(UI_CreationController.CompareDate);
		DefinePage(0);
	}


	public void Close()
    {
        isOpen = false;
        animator.SetTrigger("Off");
		DestroyExistingCreatedPalace();
	}


	void DestroyExistingCreatedPalace()
	{
		foreach (UI_CreatedPalace createdPalace in displayedCreatedPalace)
		{
			Destroy(createdPalace.gameObject);
		}
		displayedCreatedPalace.Clear();
	}

	void DefinePage(int page)
	{
		// Only the upper bound is clamped. UpdateUI hides previousButton on page 0.
		currentPage = Mathf.Min(MaxPage, page);
		UpdateUI();
		DestroyExistingCreatedPalace();
		// For example, page 1 with 3 per page and 7 levels fills indices 3 to 5, and page 2 holds
		// only index 6.
		for (int i = currentPage * nbElementsPerPage; i < Mathf.Min(allLevels.Count, (currentPage + 1) * nbElementsPerPage); i++)
		{
			UI_CreatedPalace createdPalaceUI = Instantiate(prefabPalaceCree);
			// Slot index wraps within the page, so the parent needs at least nbElementsPerPage
			// children.
			RectTransform myContainer = (RectTransform)palacesToChooseParent.GetChild(i % nbElementsPerPage);
			createdPalaceUI.transform.SetParent(myContainer, false);
			((RectTransform)createdPalaceUI.transform).sizeDelta = new Vector2(myContainer.sizeDelta.x, myContainer.sizeDelta.y);
			createdPalaceUI.transform.localPosition = Vector3.zero;
			createdPalaceUI.Level = allLevels[i];
			createdPalaceUI.MiniPalaceToPreview = miniPalaceToPreview;
			createdPalaceUI.SetItemToListPanel();
			displayedCreatedPalace.Add(createdPalaceUI);

		}

		// The one-second delay lets the new cards finish setting up before their flash state is
		// applied.
		Utils.WaitAndMakeAction(1, delegate() { DisplayMode(FavoriteMode); });
	}

	void UpdateUI()
	{
		previousButton.gameObject.SetActive(currentPage != 0);
		nextButton.gameObject.SetActive(currentPage < MaxPage);
		// Shown one-based, for example "2/3" on page index 1.
		infoText.text = currentPage + 1 + "/" + (MaxPage+1);
	}






	public void OnClickPrevious()
	{
		DefinePage(currentPage - 1);
	}

	public void OnClickNext()
	{
		DefinePage(currentPage + 1);
	}

	public void OnClickClose()
	{
		Close();
	}

	public void OnClickSwitchToDeleteMode()
	{
		DisplayMode(false);
	}

	public void OnClickSwitchToFavoriteMode()
	{
		DisplayMode(true);
	}

	void DisplayMode(bool favoriteMode, bool handleMiniPalaceFlashs = true)
	{
		FavoriteMode = favoriteMode;
		if (favoriteMode)
		{
			// The singular subtitle is used for zero or one level.
			subTitle.UpdateKey(allLevels.Count <= 1 ? "CHOOSEPALACEPANEL_SUBTITLE_SINGULAR" : "CHOOSEPALACEPANEL_SUBTITLE_PLURAL");
		}
		else
		{
			subTitle.UpdateKey("CHOOSEPALACEPANEL_INSTRUCTION");
		}
		subTitle.Graphic.color = favoriteMode ? Color.white : Color.red;
		// The delete switch stays hidden in the necro lobby even in favourite mode.
		switchToDeleteButton.gameObject.SetActive(favoriteMode && !MenuManager.UIMainController.PlayerIsInNecroLobby);
		switchToFavoriteButton.gameObject.SetActive(!favoriteMode);
		if (handleMiniPalaceFlashs)
		{
			foreach (UI_CreatedPalace createdPalaceUI in displayedCreatedPalace)
			{
				if (favoriteMode)
				{
					createdPalaceUI.MyMiniPalace.StopInfiniteDeleteFlash();
				}
				else
				{
					createdPalaceUI.MyMiniPalace.InfiniteDeleteFlash();
				}
			}
		}
	}

	/// <summary>
	/// Supprime le UI_CreatedPalace correspondant au niveau donné
	/// </summary>
	public void DeleteItem(SaveManager.LevelInfo levelInfo)
	{
		// Removes the level and its card without rebuilding the page, so the remaining cards keep
		// their slots.
		allLevels.RemoveAll(x => { return x.file == levelInfo.file; });
		Destroy(displayedCreatedPalace.Find(x => { return levelInfo.file == x.Level.file; }).gameObject);
		displayedCreatedPalace.RemoveAll(x => { return levelInfo.file == x.Level.file; });
	}

	public void ReinitialiseInfiniteDeleteflash()
	{
		foreach (UI_CreatedPalace createdPalaceUI in displayedCreatedPalace)
		{
			createdPalaceUI.MyMiniPalace.StopInfiniteDeleteFlash();
			createdPalaceUI.MyMiniPalace.InfiniteDeleteFlash();
		}
	}

	public void UpdateGreenColor(string file)
	{
		// Cards on other pages are not displayed, so nothing is coloured for them.
		UI_CreatedPalace createdPalace = displayedCreatedPalace.Find(x => { return x.Level.file == file; });
		if (createdPalace != null)
		{
			createdPalace.MyMiniPalace.ColorToGreen();
		}
	}
}
