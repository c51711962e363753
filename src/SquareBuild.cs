/*
 * One cell of a construction grid owned by a ConstructionController, holding its coordinates,
 * type, decoration and four border wall images. On Start it picks wall sprites, reusing the shared
 * edges of the upper and left neighbours, and shows or hides walls depending on which neighbours
 * are empty. SetSlab and SetSlabDecoCase replace the content: they clear the previous object, ask
 * the controller to refresh emptiness, then parent a new animation prefab under m_squareAnimParent
 * with cloud particles. The content object is the wall decoration or the single child of that
 * parent, and it is tinted or faded for selection and hiding.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class SquareBuild : MonoBehaviour
{
    /// <summary>
    /// m_height is the row and m_length the column index into the controller's Squares array.
    /// </summary>
    private int m_height;
    private int m_length;
    public WallDeco m_wall_deco;

    private SquareController.eState m_state;

    private SquareController.eType m_type;

    public SquareController.Decoration_Case m_deco_case;

    public SquareController.Decoration_Wall m_deco_wall;

    public GameObject m_points;

    public Image m_upWall;
    public Image m_downWall;
    public Image m_leftWall;
    public Image m_rightWall;

    public RectTransform m_squareAnimParent;

    public Image m_effect;

    public ParticleSystem onNewSquareCloud;
    public ParticleSystem onDeleteSquareCloud;

    public int Height
    {
        get { return m_height; }
        set { m_height = value; }
    }
    public int Length
    {
        get { return m_length; }
        set { m_length = value; }
    }
    public SquareController.eState State
    {
        get { return m_state; }
        set { m_state = value; }
    }
    public SquareController.eType Type
    {
        get { return m_type; }
        set { m_type = value; }
    }
    public SquareController.Decoration_Case Type_Deco
    {
        get { return m_deco_case; }
        set { m_deco_case = value; }
    }
    ConstructionController m_myConstructionController;
    public ConstructionController MyConstructionController
    {
        set { m_myConstructionController = value; }
    }
    /// <summary>
    /// When false, Start leaves the wall sprites and their visibility untouched.
    /// </summary>
    public bool m_needToStart = true;
    public bool NeedToStart { set { m_needToStart = value; } }

    void Start()
    {
        if (m_needToStart)
        {
            AttributeWalls();
            UpdateEmptiness();
        }
    }

    void AttributeWalls()
    {
        m_downWall.sprite = GameManager.AllLinesSprites[Random.Range(0, GameManager.AllLinesSprites.Length)];
        // The top edge reuses the bottom wall sprite of the square above, and the left edge reuses
        // the right wall sprite of the square to the left, so adjoining edges match. This relies
        // on the neighbour's sprites being set first. Row 0 and column 0 get random sprites.
        m_upWall.sprite = m_height == 0 ? GameManager.AllLinesSprites[Random.Range(0, GameManager.AllLinesSprites.Length)] : m_myConstructionController.Squares[m_height - 1, m_length].m_downWall.sprite;
        m_rightWall.sprite = GameManager.AllLinesSprites[Random.Range(0, GameManager.AllLinesSprites.Length)];
        m_leftWall.sprite = m_length == 0 ? GameManager.AllLinesSprites[Random.Range(0, GameManager.AllLinesSprites.Length)] : m_myConstructionController.Squares[m_height, m_length - 1].m_rightWall.sprite;
    }

    public void ReinitialiseSquare()
    {
        DeletePreviousItem(true);

        m_type = SquareController.eType.Ground;
        m_deco_case = SquareController.Decoration_Case.None;
        m_deco_wall = SquareController.Decoration_Wall.None;
        UpdateEmptiness();
    }

    public void UpdateEmptiness()
    {
        // Top and left walls are drawn only along the grid border or next to an empty neighbour,
        // so an edge between two non-empty squares is drawn once, by the upper square's bottom
        // wall or the left square's right wall. Empty squares show the point marker instead.
        m_upWall.gameObject.SetActive(m_type != SquareController.eType.Empty && (m_height == 0 || m_myConstructionController.Squares[m_height - 1, m_length].Type == SquareController.eType.Empty));
        m_downWall.gameObject.SetActive(m_type != SquareController.eType.Empty);
        m_leftWall.gameObject.SetActive(m_type != SquareController.eType.Empty && (m_length == 0 || m_myConstructionController.Squares[m_height, m_length - 1].Type == SquareController.eType.Empty));
        m_rightWall.gameObject.SetActive(m_type != SquareController.eType.Empty);
        m_points.SetActive(m_type == SquareController.eType.Empty);
    }

    void DeletePreviousItem(bool activateCloudEffect = true)
    {
        // Only a single child counts as content; with zero or several children nothing is
        // destroyed here.
        if (m_squareAnimParent.childCount == 1)
        {
            Destroy(GetCurrentTypeGO());

            if (activateCloudEffect)
            {
                ActivateCloudEffect(false);
            }
        }

        // A wall decoration is removed through the game's ConstructionController instead of being
        // destroyed directly.
        if (m_wall_deco != null && m_wall_deco.gameObject != null)
        {
            if (activateCloudEffect)
            {
                ActivateCloudEffect(false);
            }

            MonoSingleton<GameManager>.instance.ConstructionController.DestroyWall(m_wall_deco);
        }
    }

    public GameObject GetCurrentTypeGO()
    {
        // A set wall decoration takes precedence over any child animation.
        if (m_deco_wall != SquareController.Decoration_Wall.None)
        {
            return m_wall_deco.gameObject;
        }
        else if (m_squareAnimParent.childCount == 1)
        {
            return m_squareAnimParent.GetChild(0).gameObject;
        }
        else
        {
            return null;
        }
    }

    public void SetSlab(SquareController.eType type, bool activateCloudEffect = true, bool deletePreviousItem = true)
    {
        m_type = type;
        m_deco_case = SquareController.Decoration_Case.None;
        m_deco_wall = SquareController.Decoration_Wall.None;

        if (deletePreviousItem)
        {
            DeletePreviousItem(activateCloudEffect);
        }

        // The whole grid is refreshed because the neighbours' top and left walls depend on this
        // square's type.
        m_myConstructionController.UpdateEmptiness();

        // Ground has no prefab, so no animation or new-square cloud is created for it.
        if (type == SquareController.eType.Ground)
        {
            return;
        }

        GameObject squareAnim = GameManager.GetSquareAnim(m_type);

        if (squareAnim != null)
        {
            if (activateCloudEffect)
            {
                ActivateCloudEffect(true);
            }

            GameObject anim = Instantiate(squareAnim);
            anim.transform.SetParent(m_squareAnimParent, false);
        }
    }

    public void SetSlabDecoCase(SquareController.Decoration_Case deco_case, GameObject existingSquareAnim = null, bool activateCloudEffect = true)
    {
        m_deco_case = deco_case;
        // Case decorations always set the type to Wall.
        m_type = SquareController.eType.Wall;
        m_deco_wall = SquareController.Decoration_Wall.None;

        DeletePreviousItem(activateCloudEffect);

        m_myConstructionController.UpdateEmptiness();

        if (m_deco_case == SquareController.Decoration_Case.None)
        {
            return;
        }

        GameObject squareAnim = GameManager.GetSquareAnimDeco(m_deco_case);

        if (squareAnim != null)
        {
            if (activateCloudEffect)
            {
                ActivateCloudEffect(true);
            }

            // An existing animation object can be passed in and re-parented instead of creating a
            // new one.
            GameObject anim = existingSquareAnim == null ? Instantiate(squareAnim) : existingSquareAnim;
            anim.transform.SetParent(m_squareAnimParent, false);
        }
    }

    public void ColorObject(bool colored)
    {
        if (GetCurrentTypeGO() != null)
        {
            Image[] images = GetCurrentTypeGO().GetComponentsInChildren<Image>();
            foreach (Image i in images)
            {
                // Unselected images go back to white, except those tagged tileShadow, which get
                // the shadow colour.
                i.color = colored ? Color.red : i.gameObject.tag == "tileShadow" ? CustomColors.tileShadow : Color.white;
            }
        }
    }

    public void Hide_Square(bool hided)
    {
        CanvasGroup[] cGroups = GetCurrentTypeGO().GetComponentsInChildren<CanvasGroup>();
        foreach (CanvasGroup cg in cGroups)
        {
            // Hiding halves the alpha of every CanvasGroup and moves the content to layer 3;
            // showing restores alpha 1 and layer 1.
            cg.alpha = hided ? .5f : 1f;
        }
        if (hided)
        {
            GetCurrentTypeGO().gameObject.layer = 3;
        }
        else
        {
            GetCurrentTypeGO().gameObject.layer = 1;

        }
    }

    public void ColorItemIfPossible(bool select)
    {
        // The content is tinted only for a non-ground, non-empty square that is not occupied.
        // Otherwise a wall decoration is tinted, and if there is none, selecting flashes m_effect
        // for 0.2 seconds.
        if (m_type != SquareController.eType.Ground && m_state != SquareController.eState.Occupied && m_type != SquareController.eType.Empty && GetCurrentTypeGO() != null)
        {
            Image[] images = GetCurrentTypeGO().GetComponentsInChildren<Image>();
            foreach (Image i in images)
            {
                i.color = select ? Color.red : i.gameObject.tag == "tileShadow" ? CustomColors.tileShadow : Color.white;
            }
        }
        else if (m_wall_deco != null)
        {
            m_wall_deco.GetComponent<Image>().color = select ? Color.red : Color.white;
        }
        else if (select)
        {
            StartCoroutine(ActivateEffectCR());
        }
    }

    IEnumerator ActivateEffectCR()
    {
        m_effect.gameObject.SetActive(true);
        yield return new WaitForSeconds(0.2f);
        m_effect.gameObject.SetActive(false);
    }

    public void ActivateCloudEffect(bool newSquare)
    {
        var cloudEffect = newSquare ? onNewSquareCloud : onDeleteSquareCloud;
        cloudEffect.Play();
    }
}
