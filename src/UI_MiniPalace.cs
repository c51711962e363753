/*
 * Builds a small picture of a level's tile grid and reacts to presses on it according to its
 * display mode. A display call records the level file and mode, shows a placeholder sprite and
 * starts InstantiateTile. InstantiateTile picks a color block per tile on the main thread, copies
 * the blocks into one pixel buffer on a worker thread, then builds the texture and reveals
 * skinImage, which Awake hid. The mode decides which of the button, shadow, sorting layers and
 * OnClick branch apply. In Select mode the pointer handlers either tint the selection or run a
 * hold-to-delete flash that unfavorites the level when it completes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_MiniPalace : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
	/// <summary>
	/// Keeps the hue of localBlue but halves its alpha.
	/// </summary>
	public static Color m_selectedColor = CustomColors.localBlue * new Color(1,1,1, 0.5f);
	public static Color m_nonSelectedColor = Color.clear;
	/// <summary>
	/// The signal color is a half-transparent red for the idle blink; the real-delete color is an
	/// opaque red for the press-and-hold flash.
	/// </summary>
	public static Color m_signalDeleteColor = new Color(1, 0, 0, 0.5f);
	public static Color m_realDeleteColor = new Color(1, 0, 0, 1f);

	/// <summary>
	/// The grid is 8 tiles wide and 12 tall, and each tile is 16x16 pixels, so the texture is
	/// 128x192.
	/// </summary>
	private const int k_height = 12;
	private const int k_length = 8;
	private const int k_pixelsPerImage = 16;

	private UI_CreatedPalace m_createdPalace;

	private eMode m_mode;

	public RectTransform m_interrogationPanel;
	public Button m_button;
	public Image m_background;
	public Shadow m_shadow;
	public UI_GetCloserToShadow m_getCloserToShadow;
	public Canvas m_minipalaceCanvas;
	public Canvas m_backgroundCanvas;
	public Canvas m_shadowCanvas;

	public Image skinImage;
	private UI_Slider m_slider;
	private MiniPalaceChangeListener listener;

	public Image m_selectImage;
	public Image m_greenImage;
	private bool m_isDown;
	private SuperCoroutine m_realDeleteCoroutine;
	private SuperCoroutine m_signalDeleteCoroutine;

	/// <summary>
	/// Starts at -1, meaning no press yet. OnPointerEnter compares it with the current frame so
	/// that an enter arriving in the same frame as the press does not restart the delete flash.
	/// </summary>
	private int m_frameOfPointerDown = -1;

	public enum eMode
	{
		None = 0,
		OpenSelection = 1,
		DoNotOpenSelection = 2,
		Select = 3,
		Creation = 4,
		Detailed = 5,
		Favorising = 6,
		Reward = 7,
	}

	public UI_CreatedPalace CreatedPalace
	{
		set { m_createdPalace = value; }
	}

	public string LevelFileName { get; private set; }

	public UI_Slider Slider
	{
		set { m_slider = value; }
	}

	/// <summary>
	/// Scale zero keeps the image invisible until InstantiateTile sets the real sprite and restores
	/// the scale to one.
	/// </summary>
	private void Awake()
	{
		skinImage.transform.localScale = Vector3.zero;
	}

	public void DisplayBasicMiniPalace()
	{
		LevelManager.LoadLevelByName("empty_1", false);
		DisplayMiniPalaceContent(LevelManager.LevelInfos, eMode.DoNotOpenSelection, false, CustomColors.buttonBeige);
	}

	/// <summary>
	/// Matches DisplayBasicMiniPalace except that the interrogation panel is shown.
	/// </summary>
	public void DisplayNewMiniPalace()
	{
		LevelManager.LoadLevelByName("empty_1", false);
		DisplayMiniPalaceContent(LevelManager.LevelInfos, eMode.DoNotOpenSelection, true, CustomColors.buttonBeige);
	}

	public void DisplayFavorisingMiniPalace(LevelManager.LevelInfo level)
	{
		DisplayMiniPalaceContent(level, eMode.Favorising, false, MenuManager.CreatedPalacePrefab.m_colors[2]);
	}

	public void DisplayMiniPalaceContent(SaveManager.LevelInfo level, eMode mode)
	{
		// The level's type indexes the prefab color table, so each type value must be a valid
		// index there.
		DisplayMiniPalaceContent(LevelManager.GetLevelInfo(level.content), mode, false, MenuManager.CreatedPalacePrefab.m_colors[(int) level.type], level.file);
	}

	public void DisplayMiniPalaceContent(string content, eMode mode, SaveManager.eLevelType levelType, string levelFile)
	{
		DisplayMiniPalaceContent(LevelManager.GetLevelInfo(content), mode, false, MenuManager.CreatedPalacePrefab.m_colors[(int) levelType], levelFile);
	}
	
	/// <summary>
	/// levelFile stays null when called from the basic, new and favorising entry points, and that
	/// null is passed to the listener as is. In Select mode the final check reads m_createdPalace,
	/// so CreatedPalace must be set before a Select display.
	/// </summary>
	private void DisplayMiniPalaceContent(LevelManager.LevelInfo level, eMode mode, bool displayInterrogation, Color color, string levelFile = null)
	{
		LevelFileName = levelFile;
		m_mode = mode;

		skinImage.overrideSprite = ResourceManager.TmpMiniPalace;
		m_background.color = MenuManager.CreatedPalacePrefab.m_colors[0];
		m_interrogationPanel.gameObject.SetActive(displayInterrogation);
		// The coroutine runs on GameManager.instance rather than on this component.
		new SuperCoroutine(InstantiateTile(level), 0).Start(GameManager.instance);
		m_getCloserToShadow.m_toMove = transform.parent.GetComponent<RectTransform>();
		
		// Becoming the first sibling places this element first in its parent's order, which draws
		// it behind its siblings.
		transform.SetAsFirstSibling();
		if (m_mode == eMode.Select)
		{
			m_shadow.effectColor = new Color32(148, 102, 27, 255);
		}

		if (listener != null)
		{
			listener.OnChange(levelFile);
		}

		UpdateClickability();
		UpdateLayer();
		
		if (mode == eMode.Select && m_createdPalace.MiniPalaceToPreview.LevelFileName == LevelFileName)
		{
			ColorToGreen();
		}
	}

	public void ColorToGreen()
	{
		m_greenImage.gameObject.SetActive(true);
	}

	private void UpdateClickability()
	{
		// Only Creation, OpenSelection and Select take clicks. The shadow shows for Creation,
		// OpenSelection and Reward, so Select is clickable but has no shadow.
		m_button.enabled = m_mode == eMode.Creation || m_mode == eMode.OpenSelection || m_mode == eMode.Select;
		m_shadow.enabled = m_mode == eMode.Creation || m_mode == eMode.OpenSelection || m_mode == eMode.Reward;
	}

	private void UpdateLayer()
	{
		// Select and Detailed put all three canvases on FloatingPanel. Clickable Creation and
		// OpenSelection go on Button, and every other mode uses Default. The shadow canvas is on
		// Default outside Select and Detailed.
		if (m_mode == eMode.Select || m_mode == eMode.Detailed)
		{
			m_minipalaceCanvas.sortingLayerName = "FloatingPanel";
			m_backgroundCanvas.sortingLayerName = "FloatingPanel";
			m_shadowCanvas.sortingLayerName = "FloatingPanel";
		}
		else
		{
			m_minipalaceCanvas.sortingLayerName = m_mode == eMode.Creation || m_mode == eMode.OpenSelection ? "Button" : "Default";
			m_backgroundCanvas.sortingLayerName = m_mode == eMode.Creation || m_mode == eMode.OpenSelection ? "Button" : "Default";
			m_shadowCanvas.sortingLayerName = "Default";
		}
	}

	private IEnumerator InstantiateTile(LevelManager.LevelInfo level)
	{
		// 12*16*8*16 = 24576 colors, one for each texture pixel.
		Color[] colorsSkin = new Color[k_height * k_pixelsPerImage * k_length * k_pixelsPerImage];
		Color[,][] colorsTypePerTile = new Color[k_length, k_height][];

		InitColorsTypePerTile(level, ref colorsTypePerTile);

		// Each tile writes a separate region of colorsSkin, so the worker needs no locking.
		// Texture calls stay in the coroutine after the thread ends because Unity objects may only
		// be touched on the main thread.
		Thread setColorsThread = new Thread(() =>
		{
			for (int i = 0; i < k_length; i++)
			{
				for (int j = 0; j < k_height; j++)
				{
					SetColorsIntoFinalColorsTab(i, j, colorsTypePerTile[i, j], ref colorsSkin);
				}
			}
		});

		setColorsThread.Start();

		// The coroutine polls once per frame instead of blocking until the thread finishes.
		while (setColorsThread.IsAlive)
		{
			yield return null;
		}
		
		Texture2D skin = new Texture2D(k_length * k_pixelsPerImage, k_height * k_pixelsPerImage);
		// SetPixels fills rows from the bottom, so buffer row 0 is the bottom of the image. The
		// Vector2.zero pivot places the sprite's bottom-left corner at its origin.
		skin.SetPixels(0, 0, k_length * k_pixelsPerImage, k_height * k_pixelsPerImage, colorsSkin);
		skin.Apply();
		skinImage.overrideSprite =
			Sprite.Create(skin, new Rect(0, 0, k_length * k_pixelsPerImage, k_height * k_pixelsPerImage), Vector2.zero);
		skinImage.transform.localScale = Vector3.one;
	}

	private void InitColorsTypePerTile(LevelManager.LevelInfo level, ref Color[,][] colorsTypePerTile)
	{
		Dictionary<Vector2, SquareController.eType> playerSpawns = new Dictionary<Vector2, SquareController.eType>();

		if (level.spawnPlayers != null)
		{
			// Spawn marks are added only when the list has at least four entries and none is null.
			// Even indices are marked TeamA and odd indices TeamB, and two spawns on one cell
			// leave the later index.
			for (int j = 0; j < 4; j++)
			{
				if (level.spawnPlayers != null && !level.spawnPlayers.Contains(null))
				{
					playerSpawns[new Vector2(level.spawnPlayers[j].length, level.spawnPlayers[j].height)] =
						j % 2 == 0 ? SquareController.eType.TeamA : SquareController.eType.TeamB;
				}
			}
		}
		
		for (int i = 0; i < k_length; i++)
		{
			for (int j = 0; j < k_height; j++)
			{
				// Level arrays are indexed [row, column] with row 0 at the top, while j counts up
				// from the bottom of the texture, so 11 - j flips it. For example, j = 0 reads
				// level row 11. A decoration overrides both the ground type and any spawn mark.
				if (level.decoCases[11 - j, i] != SquareController.Decoration_Case.None)
				{
					colorsTypePerTile[i, j] = GetColorsTileDeco(level.decoCases[11 - j, i]);
				}
				else
				{
					colorsTypePerTile[i, j] = GetColorsTileType(level.types[11 - j, i]);

					foreach (KeyValuePair<Vector2, SquareController.eType> playerSpawn in playerSpawns)
					{
						if ((int) playerSpawn.Key.x == i)
						{
							// k_height - j - 1 equals the flipped row 11 - j, so a spawn recolors
							// only the tile at its own level column and row.
							if ((int) playerSpawn.Key.y == k_height - j - 1)
							{
								colorsTypePerTile[i, j] = GetColorsTileType(playerSpawn.Value);
							}
						}
					}
				}
			}
		}
	}

	private void SetColorsIntoFinalColorsTab(int i, int j, Color[] colorsTile, ref Color[] colorsSkin)
	{
		// Buffer rows are 16*8 = 128 pixels wide, so moving up one tile row skips 16*16*8 = 2048
		// pixels. For i = 2 and j = 1 the start is 32 + 2048 = 2080, and tile pixel (3, 4) lands
		// at 2080 + 3 + 4*128 = 2595.
		int firstPixelPosition = i * k_pixelsPerImage + j * (int)Mathf.Pow(k_pixelsPerImage, 2) * k_length;

		for (int x = 0; x < k_pixelsPerImage; x++)
		{
			for (int y = 0; y < k_pixelsPerImage; y++)
			{
				// Tile blocks are 16x16 and row-major, with y as the row.
				colorsSkin[firstPixelPosition + x + y * k_pixelsPerImage*k_length] = colorsTile[x + y * k_pixelsPerImage];
			}
		}
	}

	private Color[] GetColorsTileType(SquareController.eType type)
	{
		// Ground and Wall both fall through to the ground colors without logging. Any unlisted
		// type logs an error and also gets ground colors.
		Color[] result = ResourceManager.GroundColors;

		if (type == SquareController.eType.Empty)
		{
			result = ResourceManager.EmptyColors;
		}
		else if (type == SquareController.eType.Ankh)
		{
			result = ResourceManager.AnkhColors;
		}
		else if (type == SquareController.eType.Cannon)
		{
			result = ResourceManager.CannonColors;
		}
		else if (type == SquareController.eType.Cart)
		{
			result = ResourceManager.CartColors;
		}
		else if (type == SquareController.eType.Hill)
		{
			result = ResourceManager.HillColors;
		}
		else if (type == SquareController.eType.Peak)
		{
			result = ResourceManager.PeakColors;
		}
		else if (type == SquareController.eType.Torch)
		{
			result = ResourceManager.TorchColors;
		}
		else if (type == SquareController.eType.Portal)
		{
			result = ResourceManager.PortalColors;
		}
		else if (type == SquareController.eType.Water)
		{
			result = ResourceManager.WaterColors;
		}
		else if (type == SquareController.eType.Wings)
		{
			result = ResourceManager.WingsColors;
		}
		else if (type == SquareController.eType.TeamA)
		{
			result = ResourceManager.TeamAColors;
		}
		else if (type == SquareController.eType.TeamB)
		{
			result = ResourceManager.TeamBColors;
		}
		else if (type != SquareController.eType.Ground && type != SquareController.eType.Wall)
		{
			Debug.LogError("unknown type : " + type);
		}
		
		return result;
	}

	private Color[] GetColorsTileDeco(SquareController.Decoration_Case deco)
	{
		// None never reaches this method because the caller checks for it first. Unlisted
		// decorations log an error and fall back to the dirt colors.
		Color[] result = ResourceManager.DirtColors;

		if (deco == SquareController.Decoration_Case.Dirt)
		{
			result = ResourceManager.DirtColors;
		}
		else if (deco == SquareController.Decoration_Case.Skull)
		{
			result = ResourceManager.SkullColors;
		}
		else if (deco == SquareController.Decoration_Case.Leaf)
		{
			result = ResourceManager.LeafColors;
		}
		else if (deco == SquareController.Decoration_Case.Hole)
		{
			result = ResourceManager.HoleColors;
		}
		else if (deco == SquareController.Decoration_Case.Vase)
		{
			result = ResourceManager.VaseColors;
		}
		else if (deco == SquareController.Decoration_Case.Battlement || deco == SquareController.Decoration_Case.BattlementL || deco == SquareController.Decoration_Case.BattlementR)
		{
			result = ResourceManager.BattlementColors;
		}
		else if (deco == SquareController.Decoration_Case.Debris1 || deco == SquareController.Decoration_Case.Debris2)
		{
			result = ResourceManager.DebrisColors;
		}
		else if (deco == SquareController.Decoration_Case.Reeds)
		{
			result = ResourceManager.ReedsColors;
		}
		else if (deco == SquareController.Decoration_Case.SmallFountain)
		{
			result = ResourceManager.FountainColors;
		}
		else
		{
			Debug.LogError("Unknown decoCase : " + deco);
		}
		
		return result;
	}

	public void SetChangeListener(MiniPalaceChangeListener l)
	{
		listener = l;
	}

	public void OnClick()
	{
		// Select acts only in favorite mode. None, DoNotOpenSelection, Detailed, Favorising and
		// Reward all land in the error branch, even though the button is disabled for them.
		switch (m_mode)
		{
			case eMode.OpenSelection:
				OpenSelection();
				break;
			case eMode.Select:
				if (MenuManager.UIMainController.choosePalace.FavoriteMode)
				{ 
					SelectPalace();
				}
				break;
			case eMode.Creation:
				MenuManager.UIMainController.m_pageCreation.OnClickCreatedPalaceOnCreationMode(m_createdPalace);
				break;
			default:
				Debug.LogError("Le mode du MiniPalace n'a pas été setté. Mode : " + m_mode);
				break;
		}
	}

	private void OpenSelection()
	{
		GameManager.eTypeLevel selectedType = m_slider.GetSelected<GameManager.eTypeLevel>();
		
		if (selectedType == GameManager.eTypeLevel.Created || selectedType == GameManager.eTypeLevel.Favorite)
		{
			// The bool tells the panel whether the created list or the favorite list was chosen.
			MenuManager.UIMainController.OpenChoosePalacePanel(this, selectedType == GameManager.eTypeLevel.Created);
		}
		else
		{
			Debug.LogError("Not supposed to be clickable, slider selection : " + selectedType);
		}
	}

	private void SelectPalace()
	{
		// Redraws the preview mini palace with this level in OpenSelection mode before recording
		// it as the current level.
		m_createdPalace.MiniPalaceToPreview.DisplayMiniPalaceContent(m_createdPalace.Level, eMode.OpenSelection);
		MenuManager.UIMainController.CloseChoosePalacePanel();
		PalaceController.CurrentLevelFile = m_createdPalace.Level.file;
		PalaceController.CurrentLevelContent = m_createdPalace.Level.content;
		
		// Online unranked games also share the chosen level with the opponent.
		if (GameManager.Online && !NetworkManager.Ranked)
		{
			UI_NecroLobby.SelectedLevel = m_createdPalace.Level;
			NetworkManager.GiveLevelToOpponent(m_createdPalace.Level);
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if (m_mode != eMode.Select)
		{
			return;
		}
		
		if (m_button.interactable)
		{
			ClickDisplay(true);
		}

		// m_isDown stays set while the pointer is held, even after it leaves, so OnPointerEnter
		// can press again when the pointer drags back in.
		m_isDown = true;

		m_frameOfPointerDown = Time.frameCount;
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (m_mode != eMode.Select)
		{
			return;
		}
		
		if (m_button.interactable && m_isDown && m_frameOfPointerDown != Time.frameCount)
		{
			ClickDisplay(true);
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if (m_mode != eMode.Select)
		{
			return;
		}
		
		// Leaving while held counts as a release and stops any running delete flash.
		if (m_button.interactable && m_isDown)
		{
			ClickDisplay(false);
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (m_mode != eMode.Select)
		{
			return;
		}
		
		if (m_button.interactable && m_isDown)
		{
			ClickDisplay(false);
		}

		// Cleared after the release display, so a later enter without a new press does nothing.
		m_isDown = false;
	}

	private void ClickDisplay(bool click)
	{
		if (MenuManager.UIMainController.choosePalace.FavoriteMode)
		{
			m_selectImage.color = click ? m_selectedColor : m_nonSelectedColor;
		}
		else
		{
			if (click)
			{
				// Outside favorite mode this is the delete gesture. A press pauses the idle signal
				// flash and starts the real-delete flash, which is given DeleteThisFromFavorite.
				// m_signalDeleteCoroutine must already exist here, through InfiniteDeleteFlash.
				if (m_signalDeleteCoroutine.state == SuperCoroutineState.Running)
				{
					m_signalDeleteCoroutine.Pause();
				}
				m_realDeleteCoroutine = m_selectImage.FlashGraphic(m_nonSelectedColor, m_realDeleteColor, 1.5f, 0.17f, DeleteThisFromFavorite);
				SoundManager.PlayClip(SoundManager.Menu_buttonHeldLong);
			}
			else if (m_realDeleteCoroutine.state != SuperCoroutineState.Finished)
			{
				m_realDeleteCoroutine.Stop();
				SoundManager.StopSound(TypeAudioSource.SFX);
				MenuManager.UIMainController.choosePalace.ReinitialiseInfiniteDeleteflash();
			}
		}
	}

	public void InfiniteDeleteFlash()
	{
		// The coroutine is kept so that a press can pause it and StopInfiniteDeleteFlash can stop
		// it.
		m_signalDeleteCoroutine = m_selectImage.FlashGraphic(m_nonSelectedColor, m_signalDeleteColor, -1, 0.5f);
	}

	public void StopInfiniteDeleteFlash()
	{
		// The null check covers items whose signal flash was never started. The color reset clears
		// the overlay whatever frame the flash was on.
		if (m_signalDeleteCoroutine != null)
		{
			m_signalDeleteCoroutine.Stop();
		}
		m_selectImage.color = m_nonSelectedColor;
	}

	private void DeleteThisFromFavorite()
	{
		// The explosion gets its own canvas on FloatingPanel at order 5. It is anchored to the
		// panel center, sized 400x400 and then moved onto this item.
		Canvas explosion = Instantiate(MenuManager.UIMainController.display_orbe.gOrbs_prefab[0].OrbsIdentifier.explosionFx, MenuManager.UIMainController.choosePalace.transform).AddComponent<Canvas>();
		SoundManager.PlayClip(new SFXClip(MenuManager.UIMainController.display_orbe.gOrbs_prefab[0].OrbsIdentifier.ExplosionAudio));
		explosion.overrideSorting = true;
		explosion.sortingLayerName = "FloatingPanel";
		explosion.sortingOrder = 5;
		explosion.GetComponent<RectTransform>().anchorMin = Vector2.one * 0.5f;
		explosion.GetComponent<RectTransform>().anchorMax = Vector2.one * 0.5f;
		explosion.GetComponent<RectTransform>().sizeDelta = Vector2.one * 400;
		explosion.transform.position = transform.position;
		SaveManager.UnfavoriteLevel(m_createdPalace.Level.file, NetworkManager.PlayerSaveId);

		// If the removed level is the one in the preview, a random remaining favorite replaces it
		// and becomes the current level. The green mark updates after 0.1 s and the item is
		// removed after 0.25 s.
		if (m_createdPalace.MiniPalaceToPreview.LevelFileName == LevelFileName)
		{
			if (SaveManager.FavoriteLevels.Count > 0)
			{
				SaveManager.LevelInfo newFavorite = SaveManager.FavoriteLevels.GetRandomElementOfList();
				m_createdPalace.MiniPalaceToPreview.DisplayMiniPalaceContent(newFavorite, eMode.OpenSelection);
				PalaceController.CurrentLevelFile = newFavorite.file;
				PalaceController.CurrentLevelContent = newFavorite.content;
				Utils.WaitAndMakeAction(0.1f, () =>
				{
					MenuManager.UIMainController.choosePalace.UpdateGreenColor(newFavorite.file);
				});
			
				Utils.WaitAndMakeAction(0.25f, () =>
				{
					MenuManager.UIMainController.choosePalace.DeleteItem(m_createdPalace.Level);
				});
			}
			else
			{
				// With no favorites left, the panel closes after 0.2 s and the duel menu switches
				// selection.
				Utils.WaitAndMakeAction(0.2f, () =>
				{
					MenuManager.UIMainController.choosePalace.Close();
					MenuManager.UIMainController.duelMenuPanel.SelectDecouverteWithNoMoreFavorites();
				});
            }
		}
		else
		{
			// Otherwise the preview is left alone and only this item is removed.
			Utils.WaitAndMakeAction(0.25f, () =>
			{
				MenuManager.UIMainController.choosePalace.DeleteItem(m_createdPalace.Level);
			});
		}
	}
}
