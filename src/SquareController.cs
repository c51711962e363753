/*
 * Models one cell of the palace grid as a Unity UI component: what the cell holds (terrain type,
 * decoration, item, unlock item, door) and how it is drawn and animated. At Start it builds the
 * cell's visual from a GameManager prefab. Grid code then calls DrawWalls, SetState and the
 * highlight methods (ActivateMovableOn, ActivateAttackableOn, SelectSquare, DeactivateAccessible).
 * During play, CheckUnlock, CheckBeetle and CheckNextLevel react to a player entering the cell.
 * They change shared PalaceController, LevelManager and SaveManager state, open doors elsewhere
 * through ToUnlock, and end or change the room through TeleportFromThisStair and ChangeScene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using Random = UnityEngine.Random;

public class SquareController : MonoBehaviour
{
	
	public enum Decoration_Case
	{
		None = 0,
		Dirt,
		Skull,
		Leaf,
		Hole,
		Vase,
		SmallFountain,
		LargeFountain,
		Debris1,
		Debris2,
		Throne,
		Column,
		Battlement,
		Reeds,
		BattlementL,
		BattlementR
	};
	public enum Decoration_Wall
	{
		None = 0,
		Wall_Type_1,
		Wall_Type_2,
		Wall_Type_3,
		Wall_Type_4,
		Wall_Type_5,
	};
	public enum eDoor
	{
		None = 0,
		Stair,
		DoorKey,
		DoorSapphire,
		StairBinary
	}
	public enum eItem
	{
		None = 0,
		Beetle,
		GreyBeetle,
		FireOrb,
		Fragment,
		WinOnDeath
	}
	public enum eState
	{
		Free = 0,
		Down,
		Occupied //On a un persos dessus
	};
	public enum eType
	{
		Empty = 0,
		Wall,
		Ground,
		Peak,
		Hill,
		Water,
		Cannon,
		UsedCannon,
		Ankh,
		Wings,
		Torch,
		UsedTorch,
		Portal,
		Cart,
		Void,
		TeamA,// Used for N->n versus mode
		TeamB, // Used for N->n versus mode
	}
	public enum eUnlockItem
	{
		None = 0,
		Switch,
		Key,
		Sapphire,
	}
	#region Fields
	/// <summary>
	/// Row index of this cell; DrawWalls uses it as the first index into PalaceController.Squares.
	/// </summary>
	private int m_height;
	/// <summary>
	/// Column index of this cell; DrawWalls uses it as the second index into
	/// PalaceController.Squares.
	/// </summary>
	private int m_length;
	private eState m_state;
	private eType m_type;
	private Decoration_Case m_deco_case;
	private Decoration_Wall m_deco_wall;
	private eItem m_item;
	private eUnlockItem m_unlockItem;
	private eDoor m_doorType;
	private bool m_isLocked;
	/// <summary>
	/// Door cell opened by CheckUnlock once the unlock items required for it have all been taken.
	/// </summary>
	private SquareController m_toUnlock;
	/// <summary>
	/// Per-player bubble texts; CheckDisplayBubble shows at most one per call, and only while its
	/// trigger flag in LevelInfos.slabTextTriggers is still set.
	/// </summary>
	private List<LevelManager.SlabText> slabTexts = new List<LevelManager.SlabText>();

	private LevelManager.SlabText slabTextAI;
	private LevelManager.DestroyText destroyText;

	private bool fakeWin;
	/// <summary>
	/// Starts true so that UnlockFakeStairs does nothing unless CreateFakeStairs has closed the
	/// fake stairs' doors.
	/// </summary>
	private bool alreadyUnlocked = true;
	#endregion
	#region Properties
	public int Height
	{
		get
		{
			return this.m_height;
		}
		set
		{
			this.m_height = value;
		}
	}

	public int Length
	{
		get
		{
			return this.m_length;
		}
		set
		{
			this.m_length = value;
		}
	}

	public eState State
	{
		get
		{
			return this.m_state;
		}
		set
		{
			this.m_state = value;
		}
	}

	public eType Type
	{
		get
		{
			return this.m_type;
		}
		set
		{
			this.m_type = value;
		}
	}

	public Decoration_Case DecoCase
	{
		get
		{
			return this.m_deco_case;
		}
		set
		{
			this.m_deco_case = value;
		}
	}

	public Decoration_Wall DecoWall
	{
		get
		{
			return this.m_deco_wall;
		}
		set
		{
			this.m_deco_wall = value;
		}
	}

	public eItem Item
	{
		get
		{
			return this.m_item;
		}
		set
		{
			this.m_item = value;
		}
	}

	public eUnlockItem UnlockItem
	{
		get
		{
			return this.m_unlockItem;
		}
		set
		{
			this.m_unlockItem = value;
		}
	}

	public eDoor DoorType
	{
		get
		{
			return this.m_doorType;
		}
		set
		{
			this.m_doorType = value;
		}
	}
		
	public bool CanBeCollapsed
	{
		get
		{
			// Empty cells, cells already down, and cells decorated with a column, a large fountain
			// or a throne cannot collapse.
			return Type != eType.Empty && State != eState.Down && DecoCase != Decoration_Case.Column && DecoCase != Decoration_Case.LargeFountain && DecoCase != Decoration_Case.Throne;
		}
	}

	public bool IsLocked
	{
		get
		{
			return this.m_isLocked;
		}
		set
		{
			this.m_isLocked = value;
		}
	}

	public SquareController ToUnlock
	{
		get
		{
			return this.m_toUnlock;
		}
		set
		{
			this.m_toUnlock = value;
		}
	}

	public List<LevelManager.SlabText> SlabTexts
	{
		get
		{
			return this.slabTexts;
		}
	}
	public LevelManager.SlabText SlabTextAI
	{
		set
		{
			this.slabTextAI = value;
		}
	}
	public LevelManager.DestroyText DestroyText
	{
		set
		{
			this.destroyText = value;
		}
	}
	public bool FakeWin
	{
		get
		{
			return this.fakeWin;
		}
		set
		{
			this.fakeWin = value;
			// Each assignment of true instantiates a fake stair visual under the anim parent;
			// assigning false removes nothing.
			if (this.fakeWin)
				CreateFakeStairs();
				
		}
	}

	public bool SecretPassage { get; set; }

	public bool TriggerForceWin { get; set; }
		
	public TileSoundEmitter AudioEmitter
	{
		get
		{
			// Falls back to the emitter on this object when Start has not stored one, for example
			// when no prefab was instantiated.
			return audioEmitter == null ? GetComponent<TileSoundEmitter>() : audioEmitter;
		}
	}

	#endregion

	public Image m_upWall;
	public Image m_downWall;
	public Image m_leftWall;
	public Image m_rightWall;

	public Image m_cross;

	public RectTransform m_squareAnimParent;

	public Mask m_accessibleMask;
	public Image m_helpMask;
	public Sprite m_helpStraight;
	public Sprite m_helpDiag;

	public Image m_movableOnImage;
	private Animator m_movableOnAnim;
	public Image m_attackableOnImage;
	private Animator m_attackableOnAnim;

	public RectTransform m_selectedParent;
	public Sprite m_selectedStraight;
	public Sprite m_selectedDiag;
	public Image m_selectedImage;
	/// <summary>
	/// Tint for a selected move target; m_attackedOn is the tint for an attack target. SelectSquare
	/// overrides the alpha of both.
	/// </summary>
	private static Color m_movedOn = new Color32(97, 0, 255, 255);
	private static Color m_attackedOn = new Color32(255, 0, 8, 255);

	public Image m_downSquare;
	public DiagAppear m_downDiagAppear;

	/// <summary>
	/// Start assigns one of these sprites at random to the collapsed-cell image.
	/// </summary>
	public Sprite[] m_scribbledSquare;

	private GameObject fakeStairs;
	private TileSoundEmitter audioEmitter;

	void Awake()
	{
		m_movableOnAnim = m_movableOnImage.GetComponent<Animator>();
		m_attackableOnAnim = m_attackableOnImage.GetComponent<Animator>();
	}

	void Start()
	{
		GameObject squarePrefab = null;

		// Picks a single visual in priority order: door, unlock item, item, special terrain, then
		// decoration. A plain Ground or Empty cell gets only its decoration, if any. A special
		// terrain type is skipped when the cell has a decoration, and the decoration is shown
		// instead.
		if (m_doorType != eDoor.None)
			squarePrefab = GameManager.GetSquareAnim(m_doorType);
		else if (m_unlockItem != eUnlockItem.None)
			squarePrefab = GameManager.GetSquareAnim(m_unlockItem);
		else if (m_item != eItem.None)
			squarePrefab = GameManager.GetSquareAnim(m_item);
		else if (m_type != eType.Empty && m_type != eType.Ground && m_deco_case == Decoration_Case.None)
			squarePrefab = GameManager.GetSquareAnim(m_type);
		else if (m_deco_case != Decoration_Case.None)
			squarePrefab = GameManager.GetSquareAnimDeco(m_deco_case);

		if (squarePrefab != null)
		{
			var squareAnim = Instantiate(squarePrefab);
			// Prefers the sound emitter on the instantiated visual; otherwise uses the one on the
			// cell.
			audioEmitter = squareAnim.GetComponent<TileSoundEmitter>();
			if (audioEmitter == null)
				audioEmitter = GetComponent<TileSoundEmitter>();

			squareAnim.transform.SetParent(m_squareAnimParent, false);
			// Stair doors need their child images switched to match m_isLocked, so IsLocked and
			// SecretPassage must be set before Start runs.
			if (m_doorType == eDoor.Stair || m_doorType == eDoor.StairBinary)
			{
				InitializeStairsDoor();
				if (this.SecretPassage)
					MakeSecretPassage();
			}
		}

		m_downSquare.sprite = m_scribbledSquare[Random.Range(0, m_scribbledSquare.Length)];

		// Ugly workaround since the unity editor always set this GameObject to a default state which isn't pleasing..
		m_cross.gameObject.SetActive(true);
		m_cross.GetComponent<Canvas>().overrideSorting = true; // Not supposed to do that here but can't find a more appropriate place..
		m_cross.gameObject.SetActive(false);
	}

	/// <summary>
	/// Replaces the terrain type and its visual in place. The old child is destroyed only when the
	/// anim parent has exactly one child. Unity's Destroy takes effect at the end of the frame, so
	/// the new visual coexists with the old one until then.
	/// </summary>
	public void SetSlab(eType type)
	{
		m_type = type;
		if (m_squareAnimParent.childCount == 1)
			Destroy(m_squareAnimParent.GetChild(0).gameObject); // Fast animation change only for cart, that move
		if (type == eType.Empty)
			return;
		var squarePrefab = GameManager.GetSquareAnim(type);
		if (squarePrefab != null)
			Instantiate(squarePrefab).transform.SetParent(m_squareAnimParent, false);
	}

	public void SetState(eState state = eState.Down, bool playSound = true, bool playAnimation = true)
	{
		// The collapse animation, dust effect and destroy text fire only on a real transition into
		// Down; repeated Down calls change nothing visible.
		if (state == eState.Down && this.State != eState.Down)
		{
			if (playAnimation)
				m_downDiagAppear.Down();
			else
				m_downDiagAppear.ForceState(true);

			if (Type == eType.Ankh || Type == eType.Water || Type == eType.Wings)
				MenuManager.SetDustParticleSystemPosition(this.transform.position, this, null);

			if (destroyText != null)
				MenuManager.UIPalaceController.DisplayBubbleText(destroyText.text);
		}
		else if (state == eState.Free || state == eState.Occupied)
		{
			// Rising back from Down to Free or Occupied plays the reverse animation.
			if (this.State == eState.Down)
				m_downDiagAppear.Up();
		}
		this.State = state;
		// The visual is hidden or shown half a second later, so the collapse animation can play
		// over it first.
		StartCoroutine(this.SetStateIE(state));

		
	}

	IEnumerator SetStateIE(eState state = eState.Down)
	{
		yield return new WaitForSeconds(0.5f);

		// A column decoration stays visible even after its cell goes down.
		m_squareAnimParent.gameObject.SetActive(state != eState.Down || this.m_deco_case == Decoration_Case.Column);
	}

	/// <summary>
	/// Each non-empty cell always draws its down and right edges. It draws its up and left edges
	/// only on the grid border or next to an empty cell, so an edge shared by two filled cells is
	/// drawn once.
	/// </summary>
	public void DrawWalls(PalaceController palaceController, SquareController downSquare, SquareController leftSquare)
	{
		// Example: a cell at row 0 always shows its up wall; at row 3 it shows it only if
		// Squares[2, column] is Empty.
		m_upWall.gameObject.SetActive(m_type != eType.Empty && (m_height == 0 || palaceController.Squares[m_height - 1, m_length].Type == eType.Empty));
		m_downWall.gameObject.SetActive(m_type != eType.Empty);
		m_leftWall.gameObject.SetActive(m_type != eType.Empty && (m_length == 0 || palaceController.Squares[m_height, m_length - 1].Type == eType.Empty));
		m_rightWall.gameObject.SetActive(m_type != eType.Empty);

		// A large fountain never draws up or right edges. It keeps down and left edges only where
		// the neighbour exists and is not empty.
		if (DecoCase == Decoration_Case.LargeFountain)
		{
			m_upWall.gameObject.SetActive(false);
			m_rightWall.gameObject.SetActive(false);
			if (downSquare == null || downSquare.Type == eType.Empty)
				m_downWall.gameObject.SetActive(false);
			if (leftSquare == null || leftSquare.Type == eType.Empty)
				m_leftWall.gameObject.SetActive(false);
		}
		

		// Each edge gets its own random hand-drawn line sprite, even when the edge is hidden.
		m_upWall.sprite = GameManager.AllLinesSprites[Random.Range(0, GameManager.AllLinesSprites.Length)];
		m_downWall.sprite = GameManager.AllLinesSprites[Random.Range(0, GameManager.AllLinesSprites.Length)];
		m_leftWall.sprite = GameManager.AllLinesSprites[Random.Range(0, GameManager.AllLinesSprites.Length)];
		m_rightWall.sprite = GameManager.AllLinesSprites[Random.Range(0, GameManager.AllLinesSprites.Length)];
	}

	public void DestroyWalls()
	{
		// Nothing is destroyed unless all four wall references are still set.
		if (m_upWall != null && m_downWall != null && m_leftWall != null && m_rightWall != null)
		{
			Destroy(m_upWall.gameObject);
			Destroy(m_downWall.gameObject);
			Destroy(m_leftWall.gameObject);
			Destroy(m_rightWall.gameObject);
		}
	}

	public void DestroyImage()
	{
		// Removes the first visual child only when that child's first child sits on the
		// LinesWallGrid layer.
		if (m_squareAnimParent.gameObject.transform.childCount > 0 && m_squareAnimParent.gameObject.transform.GetChild(0).GetChild(0).gameObject.layer == LayerMask.NameToLayer("LinesWallGrid"))
			Destroy(m_squareAnimParent.transform.GetChild(0).gameObject);
	}

	/// <summary>
	/// Metod used to update a lock or an unlocked door.
	/// </summary>
	private void UpdateDoor()
	{
		if (m_doorType == eDoor.None)
		{
			Debug.LogWarning("This is not a door. Not supposed to update it");
			return;
		}

		// GetComponentsInChildren includes the parent itself and inactive children, listed
		// depth-first. After dropping objects that carry an Animator, fixed indices select the
		// prefab's locked and unlocked images, so these indices depend on the prefab hierarchy.
		if (m_doorType == eDoor.Stair || m_doorType == eDoor.StairBinary)
		{
			var rect = m_squareAnimParent.GetComponentsInChildren<RectTransform>(true).ToList().
					   FindAll (x => x.gameObject.GetComponent<Animator>() == null);
			// For stairs, index 2 is the image shown only at initialization while unlocked; after
			// an update it is always hidden. Indices 3 and 4 carry the locked and unlocked look.
			rect[2].gameObject.SetActive(false);
			rect[3].gameObject.SetActive(m_isLocked);
			rect[4].gameObject.SetActive(!m_isLocked);
		}
		else
		{
			List<RectTransform> rect = new List<RectTransform>();
			m_squareAnimParent.GetComponentsInChildren<RectTransform>(true, rect);
			rect = rect.FindAll (x => x.gameObject.GetComponent<Animator>() == null);
			// For other doors, index 2 is the locked image and index 3 the unlocked one.
			rect[2].gameObject.SetActive(m_isLocked);
			rect[3].gameObject.SetActive(!m_isLocked);
		}
	}

	/// <summary>
	/// Method used to set the graphic parameters of the stairs doors.
	/// </summary>
	private void InitializeStairsDoor()
	{
		var rect = m_squareAnimParent.GetComponentsInChildren<RectTransform>(true).ToList().
		      FindAll (x => x.gameObject.GetComponent<Animator>() == null);
		// Initial stair look: index 2 when unlocked, index 3 when locked, and index 4 hidden until
		// UpdateDoor runs.
		rect[2].gameObject.SetActive(!m_isLocked);
		rect[3].gameObject.SetActive(m_isLocked);
		rect[4].gameObject.SetActive(false);
	}

	/// <summary>
	/// Method used to determine if the player has to support a quick issue cross.
	/// </summary>
	public void AppearIssueCross()
	{
		StartCoroutine(QuickAppearIssueCross());
	}
		
	private IEnumerator QuickAppearIssueCross()
	{
		float timeToShow = 0.5f;
		float elapsedTime = 0f;

		m_cross.gameObject.SetActive(true);
		// Black cross on a free cell, white on a down or occupied one, so it contrasts with the
		// cell's look.
		switch (State)
		{
			case eState.Free:
				m_cross.color = Color.black;
				break;
			case eState.Down:
			case eState.Occupied:
				m_cross.color = Color.white;
				break;
			default:
				m_cross.color = Color.magenta; 
				Debug.LogError("Type de case non prévu : " + State);
				break;
		}

		// Time is summed from frame deltas, so the cross stays up for about half a second of game
		// time. If two calls overlap, the first to finish hides the cross.
		while (elapsedTime < timeToShow)
		{
			elapsedTime += Time.deltaTime;
			yield return null;
		}

		m_cross.gameObject.SetActive(false);
	}

	/// <summary>
	/// Returns -1 for any type not listed (Empty, Wall, Peak, Void, TeamA, TeamB); callers must
	/// treat a negative range as unusable.
	/// </summary>
	public static int GetMoveRange(eType type)
	{
		switch (type)
		{
			case eType.Ground:
				return 2;
			case eType.Hill:
				return 3;
			case eType.Water:
				return 1;
			case eType.Cannon:
				return 2;
			case eType.UsedCannon:
				return 2;
			case eType.Ankh:
				return 2;
			case eType.Wings:
				return 4;
			case eType.Torch:
				return 2;
			case eType.UsedTorch:
				return 2;
			case eType.Portal:
				return 2;
			case eType.Cart:
				return 8;
			default:
				Debug.LogError("Unknown or non-pertinent type : "+ type);
				return -1;
		}
	}

	/// <summary>
	/// Attack range differs from move range for several types. For example, Cannon attacks at 8 but
	/// UsedCannon only at 2, and Ankh gives 0.
	/// </summary>
	public static int GetAttackRange(eType type)
	{
		switch (type)
		{
			case eType.Ground:
				return 2;
			case eType.Hill:
				return 3;
			case eType.Water:
				return 1;
			case eType.Cannon:
				return 8;
			case eType.UsedCannon:
				return 2;
			case eType.Ankh:
				return 0;
			case eType.Wings:
				return 2;
			case eType.Torch:
				return 3;
			case eType.UsedTorch:
				return 2;
			case eType.Portal:
				return 2;
			case eType.Cart:
				return 2;
			default:
				Debug.LogError("Unknown or non-pertinent type : "+ type);
				return -1;
		}
	}

	public bool CheckPortal()
	{
		return this.m_type == eType.Portal;
	}

	public void CheckUnlock()
	{
		// Unlock items only matter in Adventure and Secret modes.
		if (GameManager.GameMode != GameManager.eGameMode.Adventure && GameManager.GameMode != GameManager.eGameMode.Secret)
			return;
		
		if (m_unlockItem == eUnlockItem.None)
			return;
		
		if (m_toUnlock == null)
		{
				Debug.LogError("No unlock square assigned to this UnlockItem");
				return;
		}
		
		// The enemy players are indices 2 and 3 in binary mode and index 1 otherwise. If one of
		// them takes a key or sapphire (anything but a switch), the player loses immediately.
		if ((GameManager.BinaryMode && (MonoSingleton<GameManager>.instance.PalaceController.CurrentPlayerIndex == 2 ||
		    	                          MonoSingleton<GameManager>.instance.PalaceController.CurrentPlayerIndex == 3) &&
		     m_unlockItem != eUnlockItem.Switch) ||
		    (!GameManager.BinaryMode && MonoSingleton<GameManager>.instance.PalaceController.CurrentPlayerIndex == 1 &&
		     m_unlockItem != eUnlockItem.Switch))
		{
			MonoSingleton<GameManager>.instance.PalaceController.EnnemyStoleKey = m_unlockItem == eUnlockItem.Key;
			MonoSingleton<GameManager>.instance.PalaceController.EnnemyStoleAmethyst = m_unlockItem == eUnlockItem.Sapphire;
			MenuManager.UIPalaceController.DisplayBubbleText(LevelManager.LevelInfos.lostEnemyStoleKey);
			MonoSingleton<GameManager>.instance.PalaceController.LoseAdventureOrSecretGame();
			return;
		}

		// The item visual is removed after half a second; the item is recorded at once.
		StartCoroutine(DestroySquareAnimCR());

		MonoSingleton<GameManager>.instance.PalaceController.AddUnlockItemDown(m_unlockItem);
		// The door opens only once PalaceController reports that the items taken now match what
		// the door needs.
		if (MonoSingleton<GameManager>.instance.PalaceController.CompareUnlockItemDown(m_unlockItem))
		{
			// With two or more stairs and a stair target, every stair is opened together instead
			// of only the linked one.
			if (m_toUnlock.DoorType != eDoor.Stair || MonoSingleton<GameManager>.instance.PalaceController.Stair.Count < 2)
			{
				m_toUnlock.UnlockDoor();
			}
			else
			{
				// Unlock stair gates in secret passage variant
				for (int i = 0; i < MonoSingleton<GameManager>.instance.PalaceController.Stair.Count; ++i)
					MonoSingleton<GameManager>.instance.PalaceController.Stair[i].UnlockDoor();
			}
		}
	}

	private void MakeSecretPassage()
	{
		var passage = this.m_squareAnimParent.gameObject.GetComponentInChildren<StairsDoor>();
		passage.ShowAsAnkh();
	}

	private void CreateFakeStairs()
	{
		Debug.Log("Warning : stairs at " + Height + " ; " + Length + " are fake. Ensure player can't reach them. (for AI use only)");
		
		var squarePrefab = GameManager.GetSquareAnim(eDoor.Stair);
		// The fake stairs are parented to the anim parent so they sit with the cell's own visual.
		this.fakeStairs = Instantiate(squarePrefab, m_squareAnimParent) as GameObject;
		// Closed fake stairs clear alreadyUnlocked, so UnlockFakeStairs runs exactly once
		// afterwards.
		if (LevelManager.LevelInfos.stairLocked && !LevelManager.LevelInfos.leaveFakeStairsOpen)
		{
			this.fakeStairs.GetComponent<StairsDoor>().CloseDoors();
			this.alreadyUnlocked = false;
		}
	}
	
	private void	UnlockFakeStairs()
	{
		if (alreadyUnlocked)
			return;

		this.alreadyUnlocked = true;

		MenuManager.OpenDoorEffect(this.transform, eDoor.Stair);
		this.fakeStairs.GetComponent<StairsDoor>().OpenDoors();
	}
	
	public void UnlockDoor()
	{
		// Fake stairs take priority: a cell with them never runs the real door unlock.
		if (fakeStairs != null)
			UnlockFakeStairs();
		else
			StartCoroutine(DoUnlockDoorCR());
	}
	
	private IEnumerator DoUnlockDoorCR()
	{
		// StartCoroutine runs this body up to its first yield, so when locked the door opens in
		// the same frame; an already open door is left alone.
		if (this.m_isLocked)
		{
			this.m_isLocked = false;
			MenuManager.OpenDoorEffect(this.transform, this.m_doorType);
			this.UpdateDoor();

			// The door text is skipped in Secret mode and when the level defines none.
			if (LevelManager.LevelInfos.doorText != null && GameManager.GameMode != GameManager.eGameMode.Secret)
			{
				MenuManager.UIPalaceController.DisplayBubbleText(LevelManager.LevelInfos.doorText);
			}
		}
		else
		{
		    yield return null;
		}
	}

	public bool CheckBeetle()
	{	
		// Any item removes its visual after half a second, but only a beetle plays the take-beetle
		// animation and returns true.
		if (m_item != eItem.None)
		{
			StartCoroutine(DestroySquareAnimCR());
			
			if (m_item == eItem.Beetle)
			{
				MenuManager.UIPalaceController.dialogs.questAnims.TakeBeetle();
				return true;
			}
			
		}
		return false;
	}


	/// <summary>
	/// Check if the current square is a fragment square.
	/// </summary>
	/// <returns><c>true</c>, if fragment was checked, <c>false</c> otherwise.</returns>
	public bool CheckFragment()
	{
		return m_item == eItem.Fragment;
	}

	public void CheckWinOnDeath()
	{
		if (m_item == eItem.WinOnDeath)
			GameManager.WinOnDeath = true;
	}

	public bool IsAt(LevelManager.Square sq)
	{
		// A null square never matches.
		return sq != null && sq.height == this.Height && sq.length == this.Length;
	}


	IEnumerator DestroySquareAnimCR()
	{
		yield return new WaitForSeconds(0.5f);

		if (m_squareAnimParent.childCount > 0)
			Destroy(m_squareAnimParent.GetChild(0).gameObject);
	}

	void TeleportFromThisStair(int index, PlayerController pc)
	{
		// Index 1 continues to the next room; index 0 is the losing path that ChangeScene turns
		// into a game over.
		if (index == 1 && GameManager.GameMode != GameManager.eGameMode.Secret && LevelManager.HasNextLevel(1))
			SoundManager.PlayClip(SoundManager.Music_Unlocking);
		
		// When the clue panel reports the room end, the exit is turned into the losing path.
		if (index == 1 && MenuManager.UIPalaceController.cluePanel.creator.OnRoomEnd())
			index = 0;
		
		CheckEndGameCondition(pc);
		
		// Marks the leaving player as done for this turn.
		MonoSingleton<GameManager>.instance.PalaceController.HasAttacked[MonoSingleton<GameManager>.instance.PalaceController.GetPlayerControllerIndex(pc)] = true;

		// Copies the end-game candidate flag into the save for the current mode (binary or
		// simple).
		if (LevelManager.LevelInfos.endGameConditionCandidate)
		{
			if (GameManager.BinaryMode)
				SaveManager.AdventureSaveInfo.endGameBinary = true;
			else
				SaveManager.AdventureSaveInfo.endGameSimple = true;
		}
		
		if (GameManager.GameMode == GameManager.eGameMode.Adventure || GameManager.GameMode == GameManager.eGameMode.Secret)
			pc.DestroyOrb();
		
		// Count moves made on last room
		if (GameManager.GameMode == GameManager.eGameMode.Adventure && index == 1)
		{
			if (LevelManager.PlayerIsCurrentlyInHisLastRoom())
			{
				SaveManager.AdventureSaveInfo.SetTotalMovesLastRoom(GameManager.BinaryMode, SaveManager.AdventureSaveInfo.GetTotalMovesLastRoom(GameManager.BinaryMode) + 1);
			}
			U_Analytics.SetLastTryMovesLastRoom(GameManager.BinaryMode, U_Analytics.GetLastTryMovesLastRoom(GameManager.BinaryMode) + 1);
		}
		
		// In Secret mode the player is not ended and the cell stays up; the secret room is closed
		// instead.
		if (GameManager.GameMode != GameManager.eGameMode.Secret)
		{
			pc.End(true);

			SetState(eState.Down);
			SoundManager.PlayClip(SoundManager.Adventure_stair);
		}

		if (GameManager.GameMode == GameManager.eGameMode.Adventure)
		{
			// ChangeScene is started without a player, so its index 0 branch skips the
			// player-specific steps. Its own SetState(Down) has no effect because the cell is
			// already down.
			StartCoroutine(ChangeScene(index));
		}
		else
		{
			MenuManager.UIPalaceController.dialogs.questAnims.UnlockSecret();
			MonoSingleton<GameManager>.instance.PalaceController.EndSecretRoom();
		}
	}

	private void	CheckEndGameCondition(PlayerController pc)
	{
		// In simple mode, level 9 room 13 keeps endGameSimple only if this stair is the level's
		// secret passage.
		if (!GameManager.BinaryMode)
		{
			if (LevelManager.CurrentLevelNumber == 9 && LevelManager.CurrentRoomNumber == 13)
			{
				var secret = LevelManager.LevelInfos.secretPassage;
				if (secret == null || secret.height != this.Height || secret.length != this.Length)
					SaveManager.AdventureSaveInfo.endGameSimple = false;
			}
		}
		else
		{
			// In binary mode, level 9 room 10 sets or clears the candidate flag depending on the
			// Vizir index, 19 or 20.
			if (LevelManager.CurrentLevelNumber == 9 && LevelManager.CurrentRoomNumber == 10)
			{
				if (pc.Vizir.index == 19)
					LevelManager.LevelInfos.endGameConditionCandidate = true;
				else if (pc.Vizir.index == 20)
					LevelManager.LevelInfos.endGameConditionCandidate = false;
			}
		}
	}
	
	/// <summary>
	/// Method used to check if the vizir has go through stairs.
	/// </summary>
	public bool CheckNextLevel(PlayerController pc)
	{
		// Fake stairs never lead anywhere for the player.
		if (FakeWin)
			return false;

		// A non-local player reaching any stair sends the room down the losing path.
		if (!pc.IsLocalPlayer)
		{
			if (DoorType == eDoor.Stair || DoorType == eDoor.StairBinary)
			{
				TeleportFromThisStair(0, pc);
				return true;
			}
		}

		// With one real stair it must be unlocked. With two, the level must define a secret
		// passage, and then the lock is not checked.
		if ((MonoSingleton<GameManager>.instance.PalaceController.RealStairCount == 1 && !m_isLocked) ||
		    (MonoSingleton<GameManager>.instance.PalaceController.RealStairCount == 2 && LevelManager.LevelInfos.secretPassage != null))
		{
			// If this cell is not a stair, true is not returned here, and the later branch is not
			// tried.
			if (DoorType == eDoor.Stair || (LevelManager.LevelInfos.secretPassage != null && DoorType == eDoor.StairBinary))
			{
				// Only the stair marked as secret passage, at the level's recorded coordinates,
				// runs the secret passage sequence; any other stair exits normally.
				if (SecretPassage && LevelManager.LevelInfos.secretPassage.height == Height && LevelManager.LevelInfos.secretPassage.length == Length)
				{
					StartCoroutine(TakeSecretPassage(pc));
				}
				else
				{
					TeleportFromThisStair(1, pc);
				}
				return true;
			}
		}
		else if (MonoSingleton<GameManager>.instance.PalaceController.RealStairCount > 0 && !m_isLocked)
		{
			for (int i = 0; i < MonoSingleton<GameManager>.instance.PalaceController.Stair.Count; ++i)
			{
				if (MonoSingleton<GameManager>.instance.PalaceController.Stair[i].FakeWin)
					continue;
				
				if (MonoSingleton<GameManager>.instance.PalaceController.Stair[i].State == eState.Free)
						return false;
			}
			
			TeleportFromThisStair(1, pc);
			return true;
		}
		return false;
	
		
	}

	private IEnumerator TakeSecretPassage(PlayerController pc)
	{
		// The ball is hidden and the bubble for player 0 is shown before the exit.
		pc.ActivateBall(false, false);
		CheckDisplayBubble(0);

		// The short wait gives the dialog time to open before it is polled.
		yield return new WaitForSeconds(0.1f);

		while (MenuManager.UIPalaceController.dialogs.DialogActive)
			yield return null;

		TeleportFromThisStair(1, pc);
	}

	public IEnumerator ChangeScene(int index, PlayerController current = null, bool setStateDown = true)
	{
		// The delays add up before the room changes. For index 1 with a next level, that is 1 s,
		// then 0.5 s, then 0.5 s for the exit animation: 2 s in all.
		yield return new WaitForSeconds(1.0f);
		if (setStateDown)
			SetState(eState.Down);
		
		// A losing exit with a known player ends that player and, in binary mode, plays its sad
		// voice, adding half a second.
		if (index == 0 && current != null)
		{
			current.End(false);

			if (GameManager.BinaryMode)
				SoundManager.PlayClip(new VoiceClip(current.Vizir.voice.sad));
			
			yield return new WaitForSeconds(0.5f);
		}
		
		yield return new WaitForSeconds(0.5f);
		if (index == 0)
			MenuManager.UIPalaceController.dialogs.questAnims.GameOver();
		else
		{
			// The exit animation is skipped on the last level or when a forced win was triggered.
			if (LevelManager.HasNextLevel(1) && !MonoSingleton<GameManager>.instance.PalaceController.TriggerForceWin)
			{
				MenuManager.SetExitAnim(true);

				yield return new WaitForSeconds(0.5f);
			}

			LevelManager.ChangeAdventureRoom(index);
		}
	}

	/// <summary>
	/// Checks the bubble display.
	/// </summary>
	/// <param name="player">Player.</param>
	public void CheckDisplayBubble(int player)
	{
		// AI-controlled players get their own text first. In binary mode these are 2 and 3,
		// otherwise 1. Fake stairs start the fake win; otherwise the one-shot AI slab text is
		// shown.
		if ((GameManager.BinaryMode && (player == 2 || player == 3)) ||
		    (!GameManager.BinaryMode && player == 1))
		{
			if (fakeWin)
			{
				StartCoroutine(IAFakeWinCR(player));
				return;
			}
			else if (slabTextAI != null && LevelManager.LevelInfos.slabTextTriggers[slabTextAI.ID])
			{
				LevelManager.LevelInfos.slabTextTriggers[slabTextAI.ID] = false;
				MenuManager.UIPalaceController.DisplayBubbleText(slabTextAI.text);
				return;
			}
		}

		// Converts the player index to the numbering used by slab texts: 0→1, 1→3, 2→2, 3→4,
		// anything else −1. For example, player 1 only sees slabs tagged 3 or −1.
		player = player == 0 ? 1 : player == 1 ? 3 : player == 2 ? 2 : player == 3 ? 4 : -1;

		// Only in Adventure mode; the first slab still triggered that targets everyone (−1) or
		// this player is shown, then disarmed so it never repeats.
		if (slabTexts.Count > 0 && GameManager.GameMode == GameManager.eGameMode.Adventure)
		{
			foreach (var slab in slabTexts)
			{
				if (!LevelManager.LevelInfos.slabTextTriggers[slab.ID])
					continue;

				if (slab.player == -1 || slab.player == player)
				{
					LevelManager.LevelInfos.slabTextTriggers[slab.ID] = false;
					MenuManager.UIPalaceController.DisplayBubbleText(slab.text);
					return;
				}
			}
		}
	}

	/// <summary>
	/// Plays the stair exit for the AI: sound, then the player ends, then the cell collapses, and
	/// the player is reported as a fake death.
	/// </summary>
	private IEnumerator IAFakeWinCR(int player)
	{
		yield return new WaitForSeconds(0.1f);
		SoundManager.PlayClip(SoundManager.Adventure_stair);
		MonoSingleton<GameManager>.instance.PalaceController.AllPlayers[player].End(true);

		yield return new WaitForSeconds(0.25f);
		SetState(eState.Down);
		MonoSingleton<GameManager>.instance.PalaceController.FakeDeath(player);
	}

	private void ActivateAccessible(SquareController playerSquare, bool move, int range)
	{
		m_accessibleMask.gameObject.SetActive(true);

		var initialImage = (move) ? m_movableOnImage : m_attackableOnImage;
		var otherImage = (move) ? m_attackableOnImage : m_movableOnImage;
		// When the requested highlight is already active, nothing changes, even if playerSquare or
		// range differ. Otherwise the other highlight is hidden and the help mask is reset before
		// being redrawn.
		if (!initialImage.gameObject.activeInHierarchy)
		{
			m_helpMask.fillAmount = 0f; // Reinit the help mask
			otherImage.gameObject.SetActive(false);
			initialImage.gameObject.SetActive(true);
			CheckHelpPos(playerSquare, move, range);
		}
	}

	public void ActivateMovableOn(SquareController playerSquare, int range)
	{
		ActivateAccessible(playerSquare, true, range);
	}

	public void ActivateAttackableOn(SquareController playerSquare, int range)
	{
		ActivateAccessible(playerSquare, false, range);
	}

	public bool AttackableIsActivated()
	{
		return m_attackableOnImage.gameObject.activeInHierarchy;
	}

	/// <summary>
	/// Rotates the help or selection overlay toward the player's cell; each of the 8 relative
	/// positions maps to a z rotation. The player's own cell matches none and logs an error.
	/// </summary>
	private Vector3 GetAngle(SquareController playerSquare)
	{
		if (playerSquare.Height > m_height && playerSquare.Length == m_length)
			return Vector3.zero;
		else if (playerSquare.Height < m_height && playerSquare.Length == m_length)
			return Vector3.forward * 180f;
		else if (playerSquare.Height == m_height && playerSquare.Length > m_length)
			return Vector3.forward * 90f;
		else if (playerSquare.Height == m_height && playerSquare.Length < m_length)
			return Vector3.back * 90;
		else if (playerSquare.Height < m_height && playerSquare.Length < m_length)
			return Vector3.back * 135f;
		else if (playerSquare.Height > m_height && playerSquare.Length > m_length)
			return Vector3.forward * 45;
		else if (playerSquare.Height < m_height && playerSquare.Length > m_length)
			return Vector3.forward * 135f;
		else if (playerSquare.Height > m_height && playerSquare.Length < m_length)
			return Vector3.back * 45;
		Debug.LogError("Error : " + playerSquare.Height + ", " + playerSquare.Length);
		return Vector3.zero;
	}

	private Sprite GetSprite(SquareController playerSquare, Sprite straight, Sprite diag)
	{
		// The straight sprite is used when the player shares a row or column with this cell, and
		// the diagonal one otherwise.
		return (playerSquare.Height == m_height || playerSquare.Length == m_length) ? straight : diag;
	}
	
	private void CheckHelpPos(SquareController playerSquare, bool move, int range)
	{
		Sprite sprite = GetSprite(playerSquare, m_helpStraight, m_helpDiag);
		var image = (move) ? m_movableOnImage : m_attackableOnImage;

		image.sprite = sprite;
		// The diagonal sprite is turned 45 degrees so it lines up with the rotated help mask.
		image.transform.localEulerAngles = (sprite == m_helpStraight) ? Vector3.zero : Vector3.forward * 45;

		m_helpMask.transform.localEulerAngles = GetAngle(playerSquare);

		// Chebyshev distance minus one. For example, player at (2,3) and this cell at (5,4) give
		// max(3,1)−1 = 2.
		var dist = Mathf.Max(Mathf.Abs(playerSquare.Height - m_height), Mathf.Abs(playerSquare.Length - Length)) - 1;
		MenuManager.DisplayMovAttSquares(m_helpMask, dist, range);
	}

	/// <summary>
	/// The animators are reset to Idle before their images are hidden, so they start from frame 0
	/// when shown again.
	/// </summary>
	public void DeactivateAccessible()
	{
		ReinitHelp();
		m_accessibleMask.gameObject.SetActive(false);
		m_movableOnImage.gameObject.SetActive(false);
		m_attackableOnImage.gameObject.SetActive(false);
	}

	private void ReinitHelp()
	{
		// Each animator lives on its highlight image, so this checks whether that image is
		// currently shown.
		if (m_movableOnAnim.gameObject.activeInHierarchy)
			m_movableOnAnim.Play("Idle", 0, 0f);
		if (m_attackableOnAnim.gameObject.activeInHierarchy)
			m_attackableOnAnim.Play("Idle", 0, 0f);
	}

	public void SelectSquare(SquareController playerSquare, bool move)
	{
		m_selectedImage.gameObject.SetActive(true);

		Sprite sprite = GetSprite(playerSquare, m_selectedStraight, m_selectedDiag);
		m_selectedImage.sprite = sprite;
		m_selectedImage.transform.localEulerAngles = (sprite == m_selectedStraight) ? Vector3.zero : Vector3.forward * 45;

		m_selectedParent.transform.localEulerAngles = GetAngle(playerSquare);

	  // The tint is chosen first; the next step keeps its RGB but takes its alpha from the
	  // matching highlight image.
	  m_selectedImage.color = move ? m_movedOn : m_attackedOn;

		// The selection pops from half to 1.75 scale and fades out, both over half a second.
		UI_Utils.ScaleObject(m_selectedImage.transform, Vector3.one*0.5f, Vector3.one*1.75f, 0.5f);
		m_selectedImage.color = new Color(m_selectedImage.color.r, m_selectedImage.color.g, m_selectedImage.color.b, move ? m_movableOnImage.color.a : m_attackableOnImage.color.a);
		UI_Utils.FadeOutGraphic(m_selectedImage, 0.5f, false, null);
	}

	public override string ToString()
	{
		// Debug description listing every content field of the cell.
		return "Square at " + Height + ", " + Length + " is " + State + ", of type " + Type + " has item " + Item + ", is decorated by " + DecoCase + ", has unlock item " + UnlockItem + ", or has unlockable " + DoorType + ". ";
	}

	public string ToStringLight()
	{
		return  "("+ Height +","+ Length + ")";
	}

	public string DisplayCoordinates()
	{
		return DisplayCoordinates(this.Height, this.Length);
	}

	public static string DisplayCoordinates(int height, int length)
	{
		return ("(" + height + ", " + length + ")");
	}
}
