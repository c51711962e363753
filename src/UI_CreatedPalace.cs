/*
 * Builds one card for a saved level: a mini palace preview, a status or author label, a date, a
 * match count and a favorite percentage. Level and, if wanted, MiniPalaceToPreview must be set
 * before Start, because Start picks the preview mode from them and then fills the texts through
 * FeedItem and FeedTypeDependentItem. The card has two layouts, told apart by whether
 * m_deleteButton is assigned. The horizontal one ends by switching to the stat panel with long
 * text keys and a 1.36 scale. For levels under evaluation, the progress figures are fetched over
 * the network and written in later.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_CreatedPalace : MonoBehaviour
{
    #region Fields
    public UI_MiniPalace m_miniPalacePrefab;
    private UI_MiniPalace m_myMiniPalace;
    public Color[] m_colors;

    public RectTransform m_miniPalaceParent;
    public Image m_cadre;
    public LocalizedText m_typePalace;

    public LocalizedText m_dateText;
    public LocalizedText m_totalMatches;

    public LocalizedText m_favoriteText;

    public LayoutElement m_infosLayoutElement;
    public HorizontalLayoutGroup m_totalMatchesLayout;
    public HorizontalLayoutGroup m_favoritesLayout;

    public Button m_button;
    public RectTransform m_infoPanel;
    public Button m_deleteButton;

    public List<MaskableGraphic> thingsToGoWhite;

    private SaveManager.LevelInfo m_level;

    private UI_MiniPalace m_miniPalaceToPreview;

    #endregion

    #region Accessors
    public UI_MiniPalace MyMiniPalace => m_myMiniPalace;

    /// <summary>
    /// A card with no delete button assigned is treated as the horizontal stat-panel layout.
    /// </summary>
    private bool IsHorizontalCreatedPalace => m_deleteButton == null;

    public SaveManager.LevelInfo Level
    {
        get => m_level;
        set => m_level = value;
    }

    public UI_MiniPalace MiniPalaceToPreview
    {
        get => m_miniPalaceToPreview;
        set => m_miniPalaceToPreview = value;
    }
    #endregion

    #region Method

    #region Unity
    private void Start()
    {
        //INITIALIZE MINI PALACE
        m_myMiniPalace = GetComponentInChildren<UI_MiniPalace>();
        // Setup and mode selection run only when no mini palace already exists among the children,
        // but FeedItem runs in both cases.
        if (m_myMiniPalace == null)
        {
            m_myMiniPalace = Instantiate(m_miniPalacePrefab);

            UI_MiniPalace.eMode mode;

            if (IsHorizontalCreatedPalace)
                mode = UI_MiniPalace.eMode.Detailed;
            else
                mode = m_miniPalaceToPreview == null
                           ? UI_MiniPalace.eMode.Creation
                           : UI_MiniPalace.eMode.Select;

            m_myMiniPalace.CreatedPalace = this;

            m_myMiniPalace.transform.SetParent(m_miniPalaceParent, false);

            m_myMiniPalace.DisplayMiniPalaceContent(m_level, mode);

            // The size fitter is left on only when the parent has no LayoutGroup, since a layout
            // group sets the child's size itself.
            if (GetComponent<ContentSizeFitter>() != null)
            {
                GetComponent<ContentSizeFitter>().enabled = transform.parent.GetComponent<LayoutGroup>() == null;
            }
        }
        FeedItem();
    }
    #endregion

    private void SetItemToStatPanel()
    {
        //SET WHITE
        SetItemToListPanel();
        // Colors the TextMeshPro or legacy Text on the same object, logs a warning if it has
        // neither, then applies the key with its parameter.
        Action<LocalizedText, Color, string, string> setColorAndText =
            (text, color, key, param) => {
                if(text.GetComponent<TextMeshProUGUI>() != null)
                    text.GetComponent<TextMeshProUGUI>().color = color;
                else if(text.GetComponent<Text>() != null)
                    text.GetComponent<Text>().color = color;
                else
                    Debug.LogWarning("No text ?");
                text.UpdateKey(key, param);
            };

        setColorAndText(m_dateText, Color.white, "TYPE_PALACE_CREATED_CREATION_LONG", Utils.ConvertStringDateToReadableTimeSpan(m_level.creationDate));
        
        setColorAndText(m_totalMatches, Color.white, "TYPE_PALACE_CREATED_PLAYED_LONG", m_level.nbTotalRankedMatches.ToString());
        
        setColorAndText(m_favoriteText, m_colors[0], "TYPE_PALACE_CREATED_FAVORITE_LONG", m_level.favoritePercent.ToString());

        m_button.gameObject.SetActive(false);
        transform.localScale = Vector3.one * 1.36f;
    }

    public void SetItemToListPanel()
    {
        foreach (MaskableGraphic img in thingsToGoWhite)
        {
            if (img != null)
            {
                img.color = new Color(1, 1, 1, img.color.a);
            }
        }
    }

    #region Fill
    /// <summary>
    /// Types missing from this map make the indexer throw KeyNotFoundException in the non-favorite
    /// branch of the list layout.
    /// </summary>
    private static Dictionary<SaveManager.eLevelType, string> m_keys = new Dictionary<SaveManager.eLevelType, string>
    {
        {SaveManager.eLevelType.Draft, "TYPE_PALACE_CREATED_UNRATED"},
        {SaveManager.eLevelType.Evaluating, "TYPE_PALACE_CREATED_EVALUATION"},
        {SaveManager.eLevelType.Certified, "TYPE_PALACE_CREATED_CERTIFY"},
        {SaveManager.eLevelType.Refused, "TYPE_PALACE_CREATED_REJECTED"},
    };

    public void FeedTypeDependentItem(SaveManager.eLevelType type)
    {
        // m_colors is indexed by the enum's integer value, so it needs an entry for every level
        // type.
        if (!m_level.isFavorite)
        {
            m_typePalace.GetComponent<TextMeshProUGUI>().color = m_colors[(int)type];
            m_typePalace.UpdateKey(IsHorizontalCreatedPalace ? "TYPE_PALACE_CREATED_CERTIFY_WITH_SPRITE" : m_keys[type]);
        }
        else if (m_level.IsMellarelLevel())
        {
            m_typePalace.GetComponent<TextMeshProUGUI>().color = m_colors[0];
            m_typePalace.UpdateKey(m_level.nameKey, m_level.numberKey);
        }
        else
        {
            // Removing the LocalizedText component keeps it from overwriting the raw maker name
            // written into the TextMeshPro text.
            TextMeshProUGUI authorName = m_typePalace.GetComponent<TextMeshProUGUI>();
            Destroy(m_typePalace);
            authorName.color = m_colors[0];
            authorName.text = (IsHorizontalCreatedPalace ?
                                "<sprite=29 color=#6AA84FFF> "
                                : string.Empty) + m_level.GetMakerPseudo();
        }

        m_myMiniPalace.m_background.color = m_colors[0];

        if (!IsHorizontalCreatedPalace)
        {
            int minNbLine = 2; // 2 Lines for the stats
            // Draft gives 1 line, Evaluating and Refused give 2, and Certified gives 3. With the
            // 2-line minimum at 54 px per line, the heights come to 108, 108 and 162.
            int nbLine = 1+
                         (type != SaveManager.eLevelType.Draft ? 1 : 0)+
                         (type == SaveManager.eLevelType.Certified ? 1 : 0);
            m_infosLayoutElement.minHeight = Mathf.Max(minNbLine, nbLine) * 54;
            m_infosLayoutElement.preferredHeight = Mathf.Max(minNbLine, nbLine) * 54;
        }

        m_totalMatchesLayout.gameObject.SetActive(type!=SaveManager.eLevelType.Draft);
        m_favoritesLayout.gameObject.SetActive(type == SaveManager.eLevelType.Certified);

        m_dateText.UpdateKey(type == SaveManager.eLevelType.Draft ? "TYPE_PALACE_CREATED_LAST_MODIF" :
                             type == SaveManager.eLevelType.Certified ? "TYPE_PALACE_CREATED_CERTIF" :
                             type == SaveManager.eLevelType.Refused ? "TYPE_PALACE_CREATED_REFUSED" :
                             "TYPE_PALACE_CREATED_SUBMITED");

        if (type == SaveManager.eLevelType.Evaluating || type == SaveManager.eLevelType.Refused)
        {
            if (type == SaveManager.eLevelType.Evaluating)
            {
                // Question marks stand in until GetEvaluationProgression answers through
                // DisplayProgression.
                m_totalMatches.UpdateKey("TYPE_PALACE_CREATED_EVALUATED_LONG", "?", "?");

                NetworkManager.CheckMellarelConnectionAndMakeAction(() =>
                {
                    NetworkManager.GetEvaluationProgression(m_level.file, DisplayProgression);
                }, true);
            }
            else if (type == SaveManager.eLevelType.Refused)
            {
                m_totalMatches.UpdateKey("TYPE_PALACE_CREATED_EVALUATED_SHORT", "100");
            }
        }
    }

    private void DisplayProgression(int voters, int needed)
    {
        // Example: 3 voters of 10 needed shows 30; 2 of 3 shows 66 because the cast truncates.
        int percent = (int)((voters / (float)needed) * 100);
        m_totalMatches.UpdateText(voters.ToString(), percent.ToString());
    }

    private void FeedItem()
    {
        // The type keys are set first so the UpdateText calls below fill the parameters of the
        // right strings.
        FeedTypeDependentItem(m_level.type);
        m_dateText.UpdateText(Utils.ConvertStringDateToReadableTimeSpan(m_level.creationDate));
        // Evaluating and Refused keep the evaluation text set above instead of a match count.
        if (m_level.type != SaveManager.eLevelType.Evaluating && m_level.type != SaveManager.eLevelType.Refused)
        {
            m_totalMatches.UpdateText(m_level.nbTotalRankedMatches.ToString());
        }
        m_favoriteText.UpdateText(m_level.favoritePercent.ToString());

        // While previewing, the info panel is hidden, and the delete button appears only for
        // drafts outside preview.
        m_infoPanel.gameObject.SetActive(m_miniPalaceToPreview == null);

        if (!IsHorizontalCreatedPalace)
        {
            m_deleteButton.gameObject.SetActive(m_miniPalaceToPreview == null && m_level.type == SaveManager.eLevelType.Draft);
        }

        // In the horizontal layout this runs last and swaps the short keys set above for the long
        // stat versions.
        if (IsHorizontalCreatedPalace)
            SetItemToStatPanel();
    }
    #endregion

    #endregion

    #region Functions

    public void OnClickDelete()
    {
        MenuManager.DisplayChoiceMessage("CHOICE_DELETE_DRAFT", "DELETE_DRAFT_TITLE", OnDeleteDraft, UI_InfoPanelController.eMainChoice.Default, false, true, true, true);
    }

    /// <summary>
    /// On confirmation the card is removed from the creation page, the save is deleted for the
    /// current player id, and the card object is destroyed; a refusal does nothing.
    /// </summary>
    private void OnDeleteDraft(bool delete)
    {
        if (delete)
        {
            MenuManager.UIMainController.m_pageCreation.OnDeleteCreatedPalace(this);
            SaveManager.DeleteLevel(m_level.file, NetworkManager.PlayerSaveId);
            Destroy(gameObject);
        }
    }
    #endregion
}
