/*
 * Shows the player's created or favorite levels as a scrolling grid of mini palace items, three
 * per row, with a separate item for the level under evaluation. GenerateCreatedPalaces picks the
 * list into toDisplay and sorts it by date. Every sort goes through SortAndPlaceItems, which
 * reorders toDisplay and then rebuilds the grid from scratch. Scroll builds more items as the user
 * scrolls down, then shows only a twelve-item window. Item i of l_createdPalace always shows
 * toDisplay[i], and miniPalaceShowsIndex stores those same indices, so GenerateCreatedPalaces must
 * run before Scroll or OnDeleteCreatedPalace can use toDisplay.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using Mellarel.Global;

public class UI_CreationController : MonoBehaviour
{
    public UI_CreatedPalace m_createdPalacePrefab;
    public RectTransform m_evaluatingMiniPalaceParent;
    UI_CreatedPalace m_evaluatingCreatedPalace;

    public LocalizedText m_createdButton;
    public LocalizedText m_favoriteButton;
    public LocalizedText m_pageTitle;
    public Text m_recentSortText;
    public Text m_playedSortText;
    public Text m_certifiedSortText;
    public Text m_creatorSortText;
    public Text m_favoriteSortText;

    /// <summary>
    /// Colour of the active sort label; ActivateSortText gives every other label
    /// m_nonSelectedColors.
    /// </summary>
    private Color m_selectedColors = CustomColors.goldYellow;
    private Color m_nonSelectedColors = CustomColors.buttonBeige;

    public GameObject m_noCreatedText;
    public GameObject m_noFavoriteText;
    public ScrollRect m_scrollRect;
    public Scrollbar m_scrollbar;

    /// <summary>
    /// Assigning any value clears the selection to null; the assigned value is ignored.
    /// </summary>
    public UI_CreatedPalace SelectedPalace { get { return m_selectedPalace; } set { m_selectedPalace = null; } }
    private UI_CreatedPalace m_selectedPalace;
    public UI_CreatedPalace prefabPalaceCree;
    public Transform palaisCreesContainer;
    public RectTransform content;
    public Animator m_evaluerPanelAnimator;


    /// <summary>
    /// Grid items in toDisplay order, only appended at the end, so an item's position equals the
    /// index of the level it shows.
    /// </summary>
    List<UI_CreatedPalace> l_createdPalace = new List<UI_CreatedPalace>();
    /// <summary>
    /// Indices of the items that ShowLines has scaled up; HideLines drops the ones that leave the
    /// window.
    /// </summary>
    List<int> miniPalaceShowsIndex = new List<int>();
    /// <summary>
    /// In created mode this is a new list from FindAll; sorting and deletion reorder or shrink it
    /// in place.
    /// </summary>
    List<SaveManager.LevelInfo> toDisplay;

    /// <summary>
    /// endIndex is the number of grid items built so far, and it is the only field of this range
    /// that is read.
    /// </summary>
    RangeIndex currentRangeIndex;

    eSortType m_currentSelected;

    void OnEnable()
    {
        WaitForSaveAndInstantiateEvaluatingCreatedPalace();

        m_createdButton.UpdateText();
        m_favoriteButton.UpdateText();
    }

    public void Scroll(Vector2 scrollPos)
    {
        // Rows are 595 units tall, so the rounded content offset divided by 595 gives the number
        // of rows scrolled past.
        int posY = Mathf.RoundToInt(content.localPosition.y);

        InstantiateMiniPalaces(posY);
        HideLines(posY);
        ShowLines(posY);
    }

    #region OnEnable
    void WaitForSaveAndInstantiateEvaluatingCreatedPalace()
    {
        // The evaluating item is built inside the callback given to Events.OnFirstLoad.Do, and
        // only when SaveManager.MyEvaluating is set; OnDisable destroys it again.
        Events.OnFirstLoad.Do(() =>
        {
            if (SaveManager.MyEvaluating != null)
            {
                m_evaluatingCreatedPalace = Instantiate(m_createdPalacePrefab);
                m_evaluatingCreatedPalace.m_cadre.color = Color.black;
                // Passing false keeps the prefab's local layout values instead of its world
                // position.
                m_evaluatingCreatedPalace.transform.SetParent(m_evaluatingMiniPalaceParent, false);
                m_evaluatingCreatedPalace.Level = SaveManager.MyEvaluating;
            }
        });
    }
    #endregion OnEnable

    #region OnDisable
    void OnDisable()
    {
        if (m_evaluatingCreatedPalace != null)
            Destroy(m_evaluatingCreatedPalace.gameObject);
    }
    #endregion

    #region OnDelete

    public void OnDeleteCreatedPalace(UI_CreatedPalace item)
    {
        l_createdPalace.Remove(item);
        // toDisplay, the built range and the shown indices follow, so that index i still names
        // the same palace in both lists.
        toDisplay.Remove(item.Level);
        // Moves endIndex back to match the new item count: with 12 items built, endIndex goes from
        // 12 to 11, so the next build continues at toDisplay[11], the first unbuilt level after
        // the shift.
        currentRangeIndex -= 1;
        // Indices after the removed one now point one item further on; only indices past the end
        // are dropped.
        miniPalaceShowsIndex.RemoveAll(i => i >= l_createdPalace.Count);
    }

    #endregion

    #region Scroll

    void InitScroll()
    {
        foreach (var minipalace in l_createdPalace)
            Destroy(minipalace.gameObject);

        l_createdPalace.Clear();

        palaisCreesContainer.localPosition = Vector3.zero;
        // Range starts empty (endIndex 0), so the build below begins at toDisplay[0].
        currentRangeIndex = new RangeIndex(-9, 0);
        miniPalaceShowsIndex.Clear();
        // At offset 0 with nothing built, InstantiateMiniPalaces computes (0 - 0 + 4) * 3 = 12 and
        // builds up to four rows.
        InstantiateMiniPalaces(0);
    }

    public void GenerateCreatedPalaces(bool created)
    {
        m_pageTitle.UpdateKey(created ? "MAINCREATEDPALACE_TITLE" : "MAINFAVORITEDPALACE_TITLE");

        // The certification sort exists only for created levels and the creator sort only for
        // favorites; OnClickSwitchSort reads this state to pick the next sort.
        m_certifiedSortText.gameObject.SetActive(created);
        m_creatorSortText.gameObject.SetActive(!created);

        // Levels under evaluation are left out of the grid; the evaluating item shows that level.
        toDisplay = created ? SaveManager.CreatedLevels.FindAll(x => x.type != SaveManager.eLevelType.Evaluating) : SaveManager.FavoriteLevels;

        m_noCreatedText.gameObject.SetActive(created && toDisplay.Count == 0);
        m_noFavoriteText.gameObject.SetActive(!created && toDisplay.Count == 0);
        m_scrollRect.enabled = toDisplay.Count > 0;
        m_scrollbar.gameObject.SetActive(toDisplay.Count > 0);

        // Sorting by date also performs the first grid build.
        OnClickSortByDate();
    }

    void InstantiateMiniPalaces(int posY)
    {
        // Number of items to add so that built rows reach scrolled rows plus four: at posY 1200
        // with 12 built, (2 - 4 + 4) * 3 = 6, so indices 12 to 17 are built. A zero or negative
        // result builds nothing.
        int showerIndex = ((posY / 595)- (currentRangeIndex.endIndex / 3) + 4) * 3;
        int endIndex = currentRangeIndex.endIndex;

        for (; endIndex < toDisplay.Count && endIndex < currentRangeIndex.endIndex + showerIndex; endIndex++)
        {
            UI_CreatedPalace palace = Instantiate(prefabPalaceCree, palaisCreesContainer.transform);
            palace.Level = toDisplay[endIndex];
            l_createdPalace.Add(palace);
            miniPalaceShowsIndex.Add(endIndex);
        }

        // Shifts the range by the number of items just built, so endIndex again equals the item
        // count.
        currentRangeIndex += endIndex - currentRangeIndex.endIndex;
    }

    void HideLines(int posY)
    {
        // Window of twelve items from the first item of the top visible row: posY 1200 gives [6,
        // 18).
        RangeIndex mr = new RangeIndex(((posY / 595) *3), ((posY / 595) * 3) + 12);

        // Walks backwards so RemoveAt does not skip the entry that slides into position i.
        for (int i = miniPalaceShowsIndex.Count - 1; i >= 0; i--)
        {
            if (miniPalaceShowsIndex[i] < mr.startIndex || miniPalaceShowsIndex[i] >= mr.endIndex)
            {
                // Hidden items are scaled to zero, not destroyed, so scrolling back only rescales
                // them.
                l_createdPalace[miniPalaceShowsIndex[i]].transform.localScale = Vector3.zero;
                miniPalaceShowsIndex.RemoveAt(i);
            }
        }
    }

    void ShowLines(int posY)
    {
        RangeIndex mr = new RangeIndex(((posY / 595) *3), ((posY / 595) * 3) + 12);

        for (int i = mr.startIndex; i < mr.endIndex; i++)
        {
            // InstantiateMiniPalaces has already built items up to min(toDisplay.Count, rows * 3 +
            // 12), the same end as this window, so l_createdPalace[i] exists for every index that
            // passes this check.
            if (i >= 0 && i < toDisplay.Count)
            {
                l_createdPalace[i].transform.localScale = Vector3.one;
                miniPalaceShowsIndex.Add(i);
            }
        }
    }

    #endregion Scroll

    #region ONCLICK

    public void OnClickCreatedPalaceOnCreationMode(UI_CreatedPalace palaisGo)
    {
        // Stored before the switch so SelectedPalace returns this item whatever its level type.
        m_selectedPalace = palaisGo;

        switch (palaisGo.Level.type)
        {
            case SaveManager.eLevelType.Draft:
            case SaveManager.eLevelType.Refused:
                GameManager.StartConstruction(palaisGo.Level.file, palaisGo.Level.content);
                break;
            case SaveManager.eLevelType.Certified:
                // Certified levels open the created-palace detail page, fed with the selected
                // item.
                MenuManager.UIMainController.m_PFcreatedPalace.Feed(m_selectedPalace);
                MenuManager.UIMainController.m_constructionPalaisCreatedSelectedPage.SetTrigger("On");
                break;
            case SaveManager.eLevelType.Evaluating:
                // Evaluation progress is requested only through the connection check; the result
                // goes to DisplayAndUpdateProgression.
                NetworkManager.CheckMellarelConnectionAndMakeAction(() =>
                {
                    NetworkManager.GetEvaluationProgression(palaisGo.Level.file,
                        MenuManager.UIMainController.DisplayAndUpdateProgression);
                }, true);
                break;
            default:
                Debug.LogError("Unkown level type : " + palaisGo.Level.type);
                break;
        }
    }
    #endregion

    #region Compare
    /// <summary>
    /// Newest first: returns 1 when l1 is older, placing it after l2. Equal date strings return 0
    /// without being parsed.
    /// </summary>
    public static int CompareDate(SaveManager.LevelInfo l1, SaveManager.LevelInfo l2)
    {
        if (l1.creationDate == l2.creationDate)
            return 0;
        return Utils.ConvertStringToDateTime(l1.creationDate, ':') < Utils.ConvertStringToDateTime(l2.creationDate, ':') ? 1 : -1;
    }

    /// <summary>
    /// Ranks certified levels by ranked match count, most first. If either level is not certified,
    /// it falls back to the certification order.
    /// </summary>
    int ComparePlayed(SaveManager.LevelInfo l1, SaveManager.LevelInfo l2)
    {
        if (l1.type != SaveManager.eLevelType.Certified || l2.type != SaveManager.eLevelType.Certified)
        {
            return CompareCertification(l1, l2);
        }
        if (l1.nbTotalRankedMatches == l2.nbTotalRankedMatches)
            return 0;
        return (l1.nbTotalRankedMatches < l2.nbTotalRankedMatches) ? 1 : -1;
    }

    /// <summary>
    /// Order: any type that is neither Draft nor Refused comes first, then Draft, then Refused. For
    /// example, Draft against Certified returns 1, so the draft sorts after.
    /// </summary>
    int CompareCertification(SaveManager.LevelInfo l1, SaveManager.LevelInfo l2)
    {
        if (l1.type == l2.type)
            return 0;

        if (l1.type == SaveManager.eLevelType.Refused)
            return 1;

        if (l2.type == SaveManager.eLevelType.Refused)
            return -1;

        if (l1.type == SaveManager.eLevelType.Draft)
        {
            if (l2.type == SaveManager.eLevelType.Refused)
                return -1;
            return 1;
        }

        if (l2.type == SaveManager.eLevelType.Draft)
        {
            if (l1.type == SaveManager.eLevelType.Refused)
                return 1;
            return -1;
        }

        // Reached when the two types differ and neither is Draft or Refused, for example Certified
        // against Evaluating; they count as equal.
        Debug.LogError("Should not get there, p1.type = " + l1.type + " et p2.type = " + l2.type);
        return 0;
    }

    /// <summary>
    /// Same fallback as ComparePlayed, then the highest favoritePercent first.
    /// </summary>
    int CompareFavorised(SaveManager.LevelInfo l1, SaveManager.LevelInfo l2)
    {
        if (l1.type != SaveManager.eLevelType.Certified || l2.type != SaveManager.eLevelType.Certified)
        {
            return CompareCertification(l1, l2);
        }
        if (l1.favoritePercent == l2.favoritePercent)
            return 0;
        return (l1.favoritePercent < l2.favoritePercent) ? 1 : -1;
    }

    int CompareCreators(SaveManager.LevelInfo l1, SaveManager.LevelInfo l2)
    {
        // Ascending by maker pseudo using culture-sensitive String.Compare, where a null string
        // sorts before any other.
        return String.Compare(l1.GetMakerPseudo(), l2.GetMakerPseudo());
    }
    #endregion Compare

    #region TriFiltreScroll

    void SortAndPlaceItems(Comparison<SaveManager.LevelInfo> comparison)
    {
        // List.Sort is not stable, so levels that compare equal may change places.
        toDisplay.Sort(comparison);

        InitScroll();
    }

    public void OnClickMenuEvaluatePalace()
    {
        // Opens the evaluation panel at once when authenticated; otherwise it opens only from the
        // connection check's callback.
        if (NetworkManager.IsAuthenticated)
        {
            m_evaluerPanelAnimator.SetTrigger("On");
        }
        else
        {
            NetworkManager.CheckMellarelConnectionAndMakeAction(() =>
            {
                m_evaluerPanelAnimator.SetTrigger("On");
            }, true);
        }
    }

    /// <summary>
    /// Cycles Recent, then Played, then Certification (created) or Creator (favorites), then
    /// Favorite, then back to Recent.
    /// </summary>
    public void OnClickSwitchSort()
    {
        if (m_currentSelected == eSortType.Recent)
            OnClickSortByPlayed();
        else if (m_currentSelected == eSortType.Played)
        {
            if (m_certifiedSortText.gameObject.activeSelf)
                OnClickSortByCertification();
            else
                OnClickSortByCreator();
        }
        else if (m_currentSelected == eSortType.Creator)
        {
            OnClickSortByFavoritised();
        }
        else if (m_currentSelected == eSortType.Certification)
        {
            OnClickSortByFavoritised();
        }
        else if (m_currentSelected == eSortType.Favorite)
        {
            OnClickSortByDate();
        }
    }

    public void OnClickSortByDate()
    {
        ActivateSortText(eSortType.Recent);
        SortAndPlaceItems(CompareDate);
    }

    public void OnClickSortByPlayed()
    {
        ActivateSortText(eSortType.Played);
        SortAndPlaceItems(ComparePlayed);
    }

    public void OnClickSortByCertification()
    {
        ActivateSortText(eSortType.Certification);
        SortAndPlaceItems(CompareCertification);
    }

    public void OnClickSortByCreator()
    {
        ActivateSortText(eSortType.Creator);
        SortAndPlaceItems(CompareCreators);
    }

    public void OnClickSortByFavoritised()
    {
        ActivateSortText(eSortType.Favorite);
        SortAndPlaceItems(CompareFavorised);
    }

    /// <summary>
    /// Records the active sort for OnClickSwitchSort and highlights only the matching label in gold
    /// bold.
    /// </summary>
    void ActivateSortText(eSortType type)
    {
        m_currentSelected = type;
        m_recentSortText.color = (type == eSortType.Recent) ? m_selectedColors : m_nonSelectedColors;
        m_recentSortText.fontStyle = (type == eSortType.Recent) ? FontStyle.Bold : FontStyle.Normal;
        m_playedSortText.color = (type == eSortType.Played) ? m_selectedColors : m_nonSelectedColors;
        m_playedSortText.fontStyle = (type == eSortType.Played) ? FontStyle.Bold : FontStyle.Normal;
        m_certifiedSortText.color = (type == eSortType.Certification) ? m_selectedColors : m_nonSelectedColors;
        m_certifiedSortText.fontStyle = (type == eSortType.Certification) ? FontStyle.Bold : FontStyle.Normal;
        m_creatorSortText.color = (type == eSortType.Creator) ? m_selectedColors : m_nonSelectedColors;
        m_creatorSortText.fontStyle = (type == eSortType.Creator) ? FontStyle.Bold : FontStyle.Normal;
        m_favoriteSortText.color = (type == eSortType.Favorite) ? m_selectedColors : m_nonSelectedColors;
        m_favoriteSortText.fontStyle = (type == eSortType.Favorite) ? FontStyle.Bold : FontStyle.Normal;
    }

    #endregion TriFiltreScroll

    #region RangeSIndex

    /// <summary>
    /// Index pair that + and - shift together by the same amount.
    /// </summary>
    struct RangeIndex
    {
        public int startIndex;
        public int endIndex;   

        public RangeIndex(int start, int end)
        {
            this.startIndex = start;
            this.endIndex = end;
        }

        public static RangeIndex operator +(RangeIndex rangeIndex, int a)
        {
            return new RangeIndex(rangeIndex.startIndex + a, rangeIndex.endIndex + a);
        }

        public static RangeIndex operator -(RangeIndex rangeIndex, int a)
        {
            return new RangeIndex(rangeIndex.startIndex - a, rangeIndex.endIndex - a);
        }
    }

    #endregion

    /// <summary>
    /// Active sort, kept in m_currentSelected to choose the next sort in OnClickSwitchSort.
    /// </summary>
    enum eSortType
    {
        Recent,
        Played,
        Certification,
        Creator,
        Favorite
    }
}
