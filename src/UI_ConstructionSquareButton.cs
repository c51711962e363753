/*
 * A palette button that holds one square type, floor decoration or wall decoration, set by the
 * construction UI before Start runs. On Start it picks an icon from that value. On click it asks
 * the construction UI to select every button sharing its value, and the visible selection square
 * is the selection state.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class UI_ConstructionSquareButton : MonoBehaviour {

	SquareController.eType m_type;
	SquareController.Decoration_Case m_Deco_Case;
	SquareController.Decoration_Wall m_Deco_Wall;
	public Sprite[] itemIcon;
	Image m_iconImage;

	public RectTransform m_squareAnimParent;
	public GameObject m_selectionSquare;

	public SquareController.eType Type
	{
		set { m_type = value; }
		get { return m_type; }
	}
	public SquareController.Decoration_Case Type_Case
	{
		set { m_Deco_Case = value; }
		get { return m_Deco_Case; }
	}
	public SquareController.Decoration_Wall Type_Wall
	{
		set { m_Deco_Wall = value; }
		get { return m_Deco_Wall; }
	}

	void Start () 
	{
		// The icon Image must be the button's second child. The type is checked first, then the
		// floor decoration, then the wall decoration; itemIcon needs at least 29 entries, and a
		// value with no match leaves a null sprite.
		m_iconImage = transform.GetChild(1).GetComponent<Image>();

		m_iconImage.sprite = m_type == SquareController.eType.Torch ? itemIcon[0] :
			m_type == SquareController.eType.Wings ? itemIcon[1] :
			m_type == SquareController.eType.Peak ? itemIcon[2] :
			m_type == SquareController.eType.Cannon ? itemIcon[3] :
			m_type == SquareController.eType.Ankh ? itemIcon[4] :
			m_type == SquareController.eType.Portal ? itemIcon[5] :
			m_type == SquareController.eType.Cart ? itemIcon[6] :
			m_type == SquareController.eType.Water ? itemIcon[7] :
			m_type == SquareController.eType.Hill ? itemIcon[8] :

			m_type == SquareController.eType.Wall ? itemIcon[15] :

			m_type == SquareController.eType.Ground ? itemIcon[18] :

			m_Deco_Case == SquareController.Decoration_Case.Dirt ? itemIcon[19] :
			m_Deco_Case == SquareController.Decoration_Case.Skull ? itemIcon[20] :
			m_Deco_Case == SquareController.Decoration_Case.Leaf ? itemIcon[21] :
			m_Deco_Case == SquareController.Decoration_Case.Hole ? itemIcon[22] :
			m_Deco_Case == SquareController.Decoration_Case.Vase ? itemIcon[23] :

			m_Deco_Wall == SquareController.Decoration_Wall.Wall_Type_1 ? itemIcon[24] :
			m_Deco_Wall == SquareController.Decoration_Wall.Wall_Type_2 ? itemIcon[25] :
			m_Deco_Wall == SquareController.Decoration_Wall.Wall_Type_3 ? itemIcon[26] :
			m_Deco_Wall == SquareController.Decoration_Wall.Wall_Type_4 ? itemIcon[27] :
			m_Deco_Wall == SquareController.Decoration_Wall.Wall_Type_5 ? itemIcon[28] : null;

		// A null sprite disables the image instead of showing a blank one.
		if (m_iconImage.sprite == null)
			m_iconImage.enabled = false;

		// Decoration buttons carry Type Empty and start unselected.
		if (m_type == SquareController.eType.Empty)
			m_selectionSquare.SetActive(false);
	}

	public void OnClick()
	{
		// Type takes priority over decorations; a button with all three at their empty values does
		// nothing.
		if (m_type != SquareController.eType.Empty)
		{
			MenuManager.UIConstructionController.ActivateSquareButton(m_type);
		}
		else if (m_Deco_Case != SquareController.Decoration_Case.None)
		{
			MenuManager.UIConstructionController.ActivateSquareButtonCase(m_Deco_Case);
		}
		else if (m_Deco_Wall != SquareController.Decoration_Wall.None)
		{
			MenuManager.UIConstructionController.ActivateSquareButtonWall(m_Deco_Wall);
		}
	}

	public void ActivateSquare(bool activate)
	{
		m_selectionSquare.SetActive(activate);
	}

	public bool IsActivated()
	{
		// Selection state lives only in the selection square's own active flag.
		return m_selectionSquare.activeSelf;
	}
}
