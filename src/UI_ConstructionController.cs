/*
 * Drives the palace-construction screen. It builds a palette of square-type, floor-decoration and
 * wall-decoration buttons, selects one of them at a time, snaps the palette scroll between four
 * positions, and switches between a build panel and a test-play panel. Test play, undo and AI
 * moves coordinate through the static GameManager flags IsPlayingPalace and PalaceIsLocked, which
 * coroutines poll to re-enable buttons. GetLevelContent serializes the grid, which is then saved
 * on exit, or saved and submitted after a hold-to-confirm send. During voting, a timer decides
 * when the vote opens.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System.Text;

public class UI_ConstructionController : UI_Controller
{
	/// <summary>
	/// Prefab cloned by CreateConstructionSquareButton for every palette entry.
	/// </summary>
	public UI_ConstructionSquareButton m_squareButtonPrefab;
	/// <summary>
	/// Palette rows filled by InstantiateSquareButtons: indexes 0 and 1 take square types five at a
	/// time, 2 takes floor decorations and 3 takes wall decorations, so at least four entries are
	/// needed.
	/// </summary>
	public RectTransform[] m_squareButtonParent;
	public Text m_binaryModeText;
	public RectTransform m_floatingPanelParent;

	public RectTransform m_constructionParent;

	public RectTransform m_buildPanel;
	public RectTransform m_playPanel;
	public RectTransform m_createYourPalacePanel;
	public RectTransform m_evaluatePanel;

	public RectTransform m_footer;

	public Button m_backButton;
	public Button m_previousMoveButton;
	public Button m_stopButton;
	public Button m_autoMoveButton;
	public Button m_validateButton;

	public ScrollRect m_squareButtonScroll;
	/// <summary>
	/// Index into m_scrollPositionX of the current snap target, kept within 0..3 by
	/// TargetedScrollPosition.
	/// </summary>
	int m_scrollIndex = 0;

	public Image m_fillImageBar;
	public Text m_textBar;

	/// <summary>
	/// Every palette button created so far; the selection methods and the GetSelected queries scan
	/// it in creation order.
	/// </summary>
	List<UI_ConstructionSquareButton> m_constructionSquaresButton = new List<UI_ConstructionSquareButton>();

	public ParticleSystem m_onClickButtonParticleSystem;

	public UI_OptionPanel m_optionsPanel;
	public Image screenOverlay;

	public Animator panelAnimator;

	/// <summary>
	/// Hold state of the send-palace button, set by WaitingToSendPalace and polled in Update.
	/// </summary>
	bool sendPalaceButtonIsPressed = false;
	public Image sendPalaceProgression;


	/// <summary>
	/// Running snap coroutine, kept so StabilizeScroll can stop it before starting another and two
	/// snaps don't fight over the content position.
	/// </summary>
	Coroutine currentSnap = null;

	/// <summary>
	/// Content x positions the palette snaps to, computed in Start only when editing.
	/// </summary>
	float[] m_scrollPositionX = new float[4];

	public RectTransform m_certificationPanel;

	Color m_okColor = new Color(37f / 255f, 147f / 255f, 212f / 255f, 1f);
	Color m_nokColor = Color.red;

	/// <summary>
	/// Set by StartChronoToAuthorizeVoteCR once the minimum evaluation time has passed; read
	/// through VoteIsAuthorized.
	/// </summary>
	bool m_voteIsAuthorized = false;

	protected override void Awake()
	{
		// Adjust spacing
		base.Awake();
		for (int i = 0; i < m_squareButtonParent.Length; i++)
		{
			float resRatio = (float)Screen.height / (float)Screen.width;
			resRatio = Mathf.Min(resRatio, 16f / 9f);
			// Spacing falls linearly as the screen gets taller relative to its width, with the
			// ratio capped at 16:9: at 16:9 or taller it is 448 - 240.75 × 16/9 = 20, and at 4:3
			// it is about 448 - 321 = 127.
			float newSpacing = -240.75f * resRatio + 448f;
			m_squareButtonParent[i].GetComponent<HorizontalLayoutGroup>().spacing = newSpacing;
		}
	}

	/// <summary>
	/// Runs as a coroutine so it can wait frames: the palette must exist before its layout width is
	/// read, and the vote timer is set a frame after the chrono starts.
	/// </summary>
	IEnumerator Start()
	{
		InstantiateSquareButtons();
		// Editing opens the build panel; otherwise the play panel shows and a test game starts
		// straight away below.
		ActivatePage(!GameManager.IsEditing);

		m_backButton.gameObject.SetActive(!GameManager.IsEditing);
		m_stopButton.gameObject.SetActive(GameManager.IsEditing);
		m_validateButton.gameObject.SetActive(!GameManager.IsEditing);

		// we test the construction level if we are not in the construction mode
		if (!GameManager.IsEditing)
		{
			GameManager.StartTestConstructionGame();
		}
		if (GameManager.IsEditing)
		{
			m_scrollPositionX[0] = 0;
			m_squareButtonScroll.content.localPosition = new Vector3(0, m_squareButtonScroll.content.localPosition.y, m_squareButtonScroll.content.localPosition.z);
			// Waits one frame so the layout has sized the content with the buttons created above
			// before its width is read.
			yield return null;
			// The last position scrolls the content fully left: for a 3000-wide content in a
			// 1000-wide viewport it is -2000.
			m_scrollPositionX[m_scrollPositionX.Length - 1] = -(m_squareButtonScroll.content.rect.width - ((RectTransform)m_squareButtonScroll.transform).rect.width);

			// Middle positions split that distance evenly as i × last / 3, giving -666.7 and
			// -1333.3 in the example.
			for (int i = 1; i < m_scrollPositionX.Length - 1; i++)
			{
				m_scrollPositionX[i] = (m_scrollPositionX[m_scrollPositionX.Length - 1] / ((float)(m_scrollPositionX.Length - 1) / (float)i));
			}
			// All positions are then shifted left by half the viewport width, so the example ends
			// at -500, -1166.7, -1833.3 and -2500.
			for (int i = 0; i < m_scrollPositionX.Length; i++)
			{
				m_scrollPositionX[i] -= ((RectTransform)m_squareButtonScroll.transform).rect.width / 2;
			}
		}

		if (GameManager.IsVoting)
		{
			// The chrono decides when voting opens from the evaluation's start time; the palace
			// timer is set from the same value one frame later.
			StartCoroutine(StartChronoToAuthorizeVoteCR(GameManager.StartTimeEvaluation));
			yield return null;
			MonoSingleton<GameManager>.instance.PalaceController.Timer = GameManager.StartTimeEvaluation;
		}
	}

	void Update()
	{
		// Only ever disables the auto-move button here; re-enabling is left to OnClickTest,
		// OnClickPreviousMove and WaitForPalaceStateForAutoMoveButton.
		if (!CanActivateAutoMoveButton())
		{
			m_autoMoveButton.interactable = false;
		}

		// Polls both hold-to-confirm flags each frame with their progress images; each callback
		// clears its own flag as its first step.
		UI_Utils.CheckButtonPressed(m_cancelCertificationIsPressed, m_cancelCertificationProgression, CancelCertification, false); // code is better placed here than a button::OnClick
		UI_Utils.CheckButtonPressed(sendPalaceButtonIsPressed, sendPalaceProgression, TryToSendPalace, false);
	}

	/// <summary>
	/// Sets the animator's OpponentTurn state; turning it on also blocks auto move, while turning
	/// it off leaves that button as it is.
	/// </summary>
	public override void OpponentTurn(bool active)
	{
		panelAnimator.SetBool("OpponentTurn", active);
		if (active)
		{
			m_autoMoveButton.interactable = false;
		}
	}

	/// <summary>
	/// Verify that we can play, and that there is no Cinematics freezing it
	/// </summary>
	bool CanActivateAutoMoveButton()
	{
		// The null check comes first so the short-circuit skips IsInMiddleOfTurn when no palace is
		// being played.
		return MonoSingleton<GameManager>.instance.PalaceController != null
			&& !MonoSingleton<GameManager>.instance.PalaceController.IsInMiddleOfTurn()
			&& !PalaceController.DuringMove
			&& !PalaceController.DuringAttack;
	}

	/// <summary>
	/// Serializes the grid being built into the level text used for test play, saving and
	/// submission. Squares fill the type and floor-decoration arrays at [Height, Length], wall
	/// decorations are stored at their central square, and player spawns keep the order of
	/// GetPlayers before LevelManager.GenerateLevelContent turns everything into a string.
	/// </summary>
	string GetLevelContent()
	{
		LevelManager.LevelInfo levelInfo = new LevelManager.LevelInfo(12, 8);

		SquareBuild[,] squares = MonoSingleton<GameManager>.instance.ConstructionController.GetSquares();
		foreach (SquareBuild square in squares)
		{
			levelInfo.types[square.Height, square.Length] = square.Type;
			levelInfo.decoCases[square.Height, square.Length] = square.Type_Deco;
		}

		List<WallDeco> registredDecorationWall = MonoSingleton<GameManager>.instance.ConstructionController.GetWallDecos();
		foreach (WallDeco wall in registredDecorationWall)
		{
			levelInfo.centralDecoWalls[wall.central_case.Height, wall.central_case.Length] = wall.type_wall;
		}

		PlayerBuild[] players = MonoSingleton<GameManager>.instance.ConstructionController.GetPlayers();
		for (int i = 0; i < players.Length; i++)
		{
			levelInfo.spawnPlayers[i] = new LevelManager.Square(players[i].Height, players[i].Length);
		}

		return LevelManager.GenerateLevelContent(levelInfo);
	}

	/// <summary>
	/// Checks if the cursor is on the footer
	/// </summary>
	/// <param name="cursor"></param>
	/// <returns></returns>
	public bool CursorIsOnFooter(Vector2 cursor)
	{
		return RectTransformUtility.RectangleContainsScreenPoint(m_footer, cursor, Camera.main);
	}

	public override bool OnMainMenuPage()
	{
		return false;
	}

	/// <summary>
	/// Each child of m_floatingPanelParent is a panel whose first child is its content; a panel
	/// counts as open when that content is active in the hierarchy, so every child needs at least
	/// one child of its own.
	/// </summary>
	public bool FloatingPanelIsOpen()
	{
		for (int i = 0; i < m_floatingPanelParent.childCount; i++)
		{
			if (m_floatingPanelParent.GetChild(i).GetChild(0).gameObject.activeInHierarchy)
				return true;
		}
		return false;
	}

	// OnClick functions
	public void OnClickTest()
	{
		// Undo is disabled before the check and stays disabled if the portal count is rejected.
		m_previousMoveButton.interactable = false;
		// Portals must come in a pair or not at all: 0 or 2 passes, while 1 or 3 shows the portal
		// error.
		if (MonoSingleton<GameManager>.instance.ConstructionController.NbPortals() != 0 &&
			MonoSingleton<GameManager>.instance.ConstructionController.NbPortals() != 2)
			MenuManager.DisplayMessage("ERROR_TESTING_PALACE_PORTAL", "ERROR_DEFAULT_TITLE");
		else
		{
			ActivatePage(true);
			GameManager.StartTestConstructionGame(GetLevelContent());
			m_autoMoveButton.interactable = true;
		}
	}
	public void OnClickOptions()
	{
		// Locks the palace while the options menu is open; OnClickCloseOptions or
		// OnClickCloseOptionsMenu unlock it.
		GameManager.PalaceIsLocked = true;
		optionMenuPanel.GetComponent<Animator>().SetTrigger("OptionOn");
	}
	public void OnClickCloseOptions()
	{
		Debug.LogError("Is it called somewhere ?");
		GameManager.PalaceIsLocked = false;
		optionMenuPanel.GetComponent<Animator>().SetTrigger("OptionOff");
	}
	public void OnClickHelp()
	{
		m_createYourPalacePanel.gameObject.SetActive(true);
	}
	public void OnClickSwitchSimpleBinary()
	{
		GameManager.BinaryMode = !GameManager.BinaryMode;
		// Relabels the mode switch through its LocalizedText key to match the new mode.
		m_binaryModeText.GetComponent<LocalizedText>().UpdateKey(GameManager.BinaryMode ? "NEWPALACE_MODE_BINARY" : "NEWPALACE_MODE_SIMPLE");
	}

	public void OnClickPreviousMove()
	{
		// Clears the opponent-turn state and the lock before undoing, then rebuilds both button
		// states from the palace as it is after the undo.
		OpponentTurn(false);
		GameManager.PalaceIsLocked = false;
		MonoSingleton<GameManager>.instance.PalaceController.CancelLastMove();

		m_autoMoveButton.interactable = CanActivateAutoMoveButton();

		// Undo stays available while actions remain or a turn is half done.
		m_previousMoveButton.interactable = MonoSingleton<GameManager>.instance.PalaceController.NbActions != 0
			|| MonoSingleton<GameManager>.instance.PalaceController.IsInMiddleOfTurn();

		// Tints the screen overlay green as undo feedback.
		StartCoroutine(UI_Utils.VisualTint(screenOverlay, new Color(0, 0.8f, 0), 0.3f, .2f, false));
	}

	public void OnClickStopTest()
	{
		OpponentTurn(false);
		// Ends the test game by destroying the palace object; the switch back to the build page
		// waits two seconds, while the flags below change at once.
		Destroy(MonoSingleton<GameManager>.instance.PalaceController.gameObject);

		Utils.WaitAndMakeAction(2, () =>
		{
			ActivatePage(false);
		});

		GameManager.IsPlayingPalace = false;
		GameManager.PalaceIsLocked = false;
		GameManager.IsEditing = true;
		AIManager.AbortAiMoveRequest();
		MenuManager.VisualTint(Color.white, 1);
	}

	public void OnClickAutoMove()
	{
		// Refuses while no test game runs or the palace is locked, which also blocks a second
		// request during an AI move.
		if (!GameManager.IsPlayingPalace || GameManager.PalaceIsLocked)
		{
			Debug.LogError("Impossible to request AIMove. IsPlayingPalace : " + GameManager.IsPlayingPalace + ". PalaceIsLocked : " + GameManager.PalaceIsLocked);
			return;
		}
		// The palace is locked and both buttons are disabled only when the palace accepts the AI
		// move; the two coroutines started here give the buttons back once the locked phase is
		// over.
		if (MonoSingleton<GameManager>.instance.PalaceController.MakeAiPlayNextMove())
		{
			OpponentTurn(true);
			GameManager.PalaceIsLocked = true;
			m_autoMoveButton.interactable = false;

			StartCoroutine(WaitForPalaceStateForPreviousButton());
			m_previousMoveButton.interactable = false;

			StartCoroutine(WaitForPalaceStateForAutoMoveButton());
		}
	}

	/// <summary>
	/// Waits until the game runs unlocked; in BinaryMode it then waits for one more lock and unlock
	/// cycle, so the button returns only after a second locked phase ends.
	/// </summary>
	IEnumerator WaitForPalaceStateForAutoMoveButton()
	{
		while (!GameManager.IsPlayingPalace || GameManager.PalaceIsLocked)
			yield return null;

		if (GameManager.BinaryMode)
		{
			while (GameManager.IsPlayingPalace && !GameManager.PalaceIsLocked)
				yield return null;

			while (!GameManager.IsPlayingPalace || GameManager.PalaceIsLocked)
				yield return null;
		}

		m_autoMoveButton.interactable = true;
	}

	/// <summary>
	/// Waits in the same way as WaitForPalaceStateForAutoMoveButton, but watches only
	/// PalaceIsLocked and not IsPlayingPalace.
	/// </summary>
	IEnumerator WaitForPalaceStateForPreviousButton()
	{
		while (GameManager.PalaceIsLocked)
			yield return null;

		if (GameManager.BinaryMode)
		{
			while (!GameManager.PalaceIsLocked)
				yield return null;

			while (GameManager.PalaceIsLocked)
				yield return null;
		}

		m_previousMoveButton.interactable = true;
	}

	public void OnClickValidate()
	{
		// Only resets the cancel-certification hold flag.
		m_cancelCertificationIsPressed = false;
	}

	#region Evaluation

	public void OnClickEvaluationBack()
	{
		// Aborts any AI request and tints the screen. After a quarter second it restarts the
		// evaluation with the negation of BinaryMode, the current level content and the palace
		// timer, so the elapsed time carries over.
		AIManager.AbortAiMoveRequest();
		MenuManager.VisualTint(Color.white, 1);

		Utils.WaitAndMakeAction(0.25f, () =>
		{
			GameManager.StartEvaluation(!GameManager.BinaryMode, LevelManager.LevelContent,
				MonoSingleton<GameManager>.instance.PalaceController.Timer);
		});
	}

	public void ClickingButton(bool optionButton)
	{

	}

	public void OnClickEvaluationValidate()
	{
		m_evaluatePanel.GetComponent<Animator>().SetTrigger("On");
		m_evaluatePanel.GetComponent<PalaceEvaluationPanel>().Activate();
		// The palace stays locked while the evaluation panel is open; OnClickEvaluationClose
		// unlocks it.
		GameManager.PalaceIsLocked = true;
	}

	public void OnClickEvaluationClose()
	{
		m_evaluatePanel.GetComponent<Animator>().SetTrigger("Off");
		GameManager.PalaceIsLocked = false;
	}

	#endregion

	public override void OnClickReturnMainMenu()
	{
		// Voting exits without saving; editing may save the level first.
		if (GameManager.IsVoting)
			StartCoroutine(ReturnMainMenuDuringVoteCR());
		else
			StartCoroutine(ReturnMainMenuDuringEditCR());
	}

	private void Quit()
	{
		// Leaves construction before aborting any pending AI move request.
		GameManager.LeaveConstruction();

		AIManager.AbortAiMoveRequest();
	}

	IEnumerator ReturnMainMenuDuringEditCR()
	{
		// Needs an Animator on the first child of this object's second child; the exit animation
		// gets 0.3 seconds before the level is read.
		transform.GetChild(1).GetChild(0).GetComponent<Animator>().SetTrigger("End");
		yield return new WaitForSeconds(0.3f);

		string levelContent = GetLevelContent();
		// The default level is loaded with carriage returns removed, and both texts are trimmed
		// before comparing, so differences in line endings or edge whitespace don't count as
		// edits.
		string defaultContent = Encoding.UTF7.GetString((Resources.Load("Levels/default") as TextAsset).bytes).Replace("\r", string.Empty);

		// Saves when the grid differs from the default or when the level already has a file name;
		// an untouched new level is not saved.
		if (levelContent.Trim() != defaultContent.Trim() || !string.IsNullOrEmpty(MonoSingleton<GameManager>.instance.ConstructionController.FileName))
		{
			string fileName = string.IsNullOrEmpty(MonoSingleton<GameManager>.instance.ConstructionController.FileName) ?
													Utils.GenerateRandomLevelFileName() : MonoSingleton<GameManager>.instance.ConstructionController.FileName;

			// A level already saved in evaluating mode is left as it is, and the screen simply
			// quits.
			if (!SaveManager.ExistAndIsEvaluating(fileName))
			{
				Debug.Log("Saving file");
				MenuManager.ActivateWaitPanel("SAVING_DATAS", false);

				// Quit runs only inside the time callback, after the save and the closing of the
				// wait panel, so the screen stays up until the save is done.
				NetworkManager.GetTime(true, now =>
				{
					SaveManager.eLevelType newLevelType;
					string createdDate;
					AssignTypeAndDate(fileName, now, out newLevelType, out createdDate);

					SaveManager.SaveLevel(fileName, "", 0, levelContent, evaluating:true, type: newLevelType, creationDate: createdDate);

					MenuManager.DeactivateWaitPanel();
					Quit();
				});
			}
			else
			{
				Debug.LogWarning("File already exists in 'Evaluating' mode, nothing was done. It's ok if we quitted Construction automatically");
				Quit();
			}
		}
		else
		{
			Debug.Log("Default file, no need to save");
			Quit();
		}
	}

	/// <summary>
	/// Leaves the vote after the same exit animation, saving nothing.
	/// </summary>
	IEnumerator ReturnMainMenuDuringVoteCR()
	{
		transform.GetChild(1).GetChild(0).GetComponent<Animator>().SetTrigger("End");
		yield return new WaitForSeconds(0.3f);

		Quit();
	}

	#region Sending Palace

	/// <summary>
	/// Called on both press and release of the send button; a release resets the progress fill to
	/// zero.
	/// </summary>
	public void WaitingToSendPalace(bool isPressed)
	{
		sendPalaceButtonIsPressed = isPressed;
		if (!sendPalaceButtonIsPressed)
		{
			sendPalaceProgression.fillAmount = 0;
		}
	}

	#endregion

	public void ClickingButtons(bool optionButton)
	{
		if (!m_onClickButtonParticleSystem.gameObject.activeSelf)
			m_onClickButtonParticleSystem.gameObject.SetActive(true);

		var emission = m_onClickButtonParticleSystem.emission;
		emission.enabled = true;
		// Places the effect at the world point under the touch, then forces its local z to -1.
		m_onClickButtonParticleSystem.transform.position = Camera.main.ScreenToWorldPoint(InputManager.GetTouchPosition());
		m_onClickButtonParticleSystem.transform.localPosition =
			new Vector3(m_onClickButtonParticleSystem.transform.localPosition.x, m_onClickButtonParticleSystem.transform.localPosition.y, -1);

		m_onClickButtonParticleSystem.Play();
	}

	public void OnClickCloseOptionsMenu()
	{
		// Clears both the palace lock and the pause when the options menu closes.
		GameManager.PalaceIsLocked = false;
		GameManager.IsPausing = false;
	}

	UI_ConstructionSquareButton CreateConstructionSquareButton(SquareController.eType type, SquareController.Decoration_Case deco, SquareController.Decoration_Wall wall, RectTransform parent)
	{
		UI_ConstructionSquareButton constructionSquareButton = Instantiate(m_squareButtonPrefab);
		// Passing false keeps the prefab's local layout values instead of preserving its world
		// position under the new parent.
		constructionSquareButton.transform.SetParent(parent, false);
		constructionSquareButton.Type = type;
		constructionSquareButton.Type_Case = deco;
		constructionSquareButton.Type_Wall = wall;
		// Registering the button here makes it part of selection and of the GetSelected queries.
		m_constructionSquaresButton.Add(constructionSquareButton);

		return constructionSquareButton;
	}

	void InstantiateSquareButtons()
	{
		// Destroys earlier buttons so that rebuilding doesn't duplicate the palette.
		foreach (UI_ConstructionSquareButton constructionSquareButton in m_constructionSquaresButton)
		{
			Destroy(constructionSquareButton.gameObject);
		}
		m_constructionSquaresButton.Clear();

		List<SquareController.eType> availableSquareType = new List<SquareController.eType>()
		{
			SquareController.eType.Ground, SquareController.eType.Peak, SquareController.eType.Hill,
			SquareController.eType.Water, SquareController.eType.Cannon, SquareController.eType.Ankh,
			SquareController.eType.Wings, SquareController.eType.Torch, SquareController.eType.Portal, SquareController.eType.Cart
		};

		// Walks enum values from 1 to the name count minus one, creating buttons in enum order for
		// the listed types only. Count / 5 puts buttons 0–4 in row 0 and 5–9 in row 1, and the
		// button for enum value 2 starts selected.
		int numSquareType = Enum.GetNames(typeof(SquareController.eType)).Length;
		for (int i = 1; i < numSquareType; i++)
		{
			if (availableSquareType.Contains((SquareController.eType)i))
			{
				CreateConstructionSquareButton((SquareController.eType)i, SquareController.Decoration_Case.None, SquareController.Decoration_Wall.None,
					m_squareButtonParent[m_constructionSquaresButton.Count / 5]).ActivateSquare(i == 2);
			}
		}
		// Adds the five floor decorations after None to row 2, each with Type Empty.
		for (int i = 0; i < 5; i++)
			CreateConstructionSquareButton(SquareController.eType.Empty, SquareController.Decoration_Case.None + i + 1, SquareController.Decoration_Wall.None, m_squareButtonParent[2]);

		// Adds the five wall decorations after None to row 3, each with Type Empty.
		for (int i = 0; i < 5; i++)
			CreateConstructionSquareButton(SquareController.eType.Empty, SquareController.Decoration_Case.None, SquareController.Decoration_Wall.None + i + 1, m_squareButtonParent[3]);
	}

	/// <summary>
	/// Selects every button whose Type matches and deselects the rest; decoration buttons carry
	/// Type Empty, so they are deselected too. The Case and Wall variants work the same way, and
	/// since OnClick never passes an empty value, a click leaves one kind of button selected.
	/// </summary>
	public void ActivateSquareButton(SquareController.eType type)
	{
		foreach (UI_ConstructionSquareButton constructionSquareButton in m_constructionSquaresButton)
		{
			constructionSquareButton.ActivateSquare(constructionSquareButton.Type == type);
		}
	}
	public void ActivateSquareButtonCase(SquareController.Decoration_Case type_case)
	{
		foreach (UI_ConstructionSquareButton constructionSquareButton in m_constructionSquaresButton)
		{
			constructionSquareButton.ActivateSquare(constructionSquareButton.Type_Case == type_case);
		}
	}
	public void ActivateSquareButtonWall(SquareController.Decoration_Wall type_wall)
	{
		foreach (UI_ConstructionSquareButton constructionSquareButton in m_constructionSquaresButton)
		{
			constructionSquareButton.ActivateSquare(constructionSquareButton.Type_Wall == type_wall);
		}
	}

	/// <summary>
	/// Returns the Type of the first selected button, which is Empty when a decoration is selected
	/// or nothing is.
	/// </summary>
	public SquareController.eType GetSelectedType()
	{
		foreach (UI_ConstructionSquareButton constructionSquareButton in m_constructionSquaresButton)
		{
			if (constructionSquareButton.IsActivated())
				return constructionSquareButton.Type;
		}

		return SquareController.eType.Empty;
	}

	/// <summary>
	/// Returns None when a square type or wall decoration is selected, since those buttons carry no
	/// floor decoration.
	/// </summary>
	public SquareController.Decoration_Case GetSelectedDecoCase()
	{
		foreach (UI_ConstructionSquareButton constructionSquareButton in m_constructionSquaresButton)
		{
			if (constructionSquareButton.IsActivated())
				return constructionSquareButton.Type_Case;
		}

		return SquareController.Decoration_Case.None;
	}

	public SquareController.Decoration_Wall GetSelectedDecoWall()
	{
		foreach (UI_ConstructionSquareButton constructionSquareButton in m_constructionSquaresButton)
		{
			if (constructionSquareButton.IsActivated())
				return constructionSquareButton.Type_Wall;
		}

		return SquareController.Decoration_Wall.None;
	}


	/// <summary>
	/// Build and play panels are never shown together.
	/// </summary>
	public void ActivatePage(bool play)
	{
		m_buildPanel.gameObject.SetActive(!play);
		m_playPanel.gameObject.SetActive(play);
	}

	int TargetedScrollPosition(bool left)
	{
		// Steps the index by one and clamps it to 0..3; for example, index 3 moving right stays 3.
		return Mathf.Clamp(m_scrollIndex + (left ? -1 : 1), 0, m_scrollPositionX.Length - 1);
	}

	public void MoveScroll(bool left)
	{
		// The flag is inverted before stepping, so MoveScroll(true) advances the index and
		// MoveScroll(false) steps it back.
		m_scrollIndex = TargetedScrollPosition(!left);

		StabilizeScroll();
	}

	public void StabilizeScroll()
	{
		if (currentSnap != null)
			StopCoroutine(currentSnap);
		// Snaps only x; the content's current y and z are kept.
		currentSnap = StartCoroutine(SnapScrollToPosition(new Vector3(m_scrollPositionX[m_scrollIndex], m_squareButtonScroll.content.transform.localPosition.y, m_squareButtonScroll.content.transform.localPosition.z)));
	}

	public void DisableValidateButton()
	{
		m_validateButton.interactable = false;
		// Also hides the button's first child.
		m_validateButton.transform.GetChild(0).gameObject.SetActive(false);
	}

	IEnumerator SnapScrollToPosition(Vector3 targetedPosition)
	{
		float timeToSnap = 1;
		float elapsedTime = 0f;
		while (elapsedTime < timeToSnap)
		{
			// Each frame lerps from the current position rather than the start, so the motion
			// eases out; the loop stops after one second of elapsed time.
			m_squareButtonScroll.content.transform.localPosition = Vector3.Lerp(m_squareButtonScroll.content.transform.localPosition, targetedPosition, elapsedTime / timeToSnap);
			elapsedTime += Time.deltaTime;
			yield return null;
		}
	}

	public void UpdateBar(int nb, int limit)
	{
		// The count text changes at once, while the bar animates over half a second.
		m_textBar.text = nb + "/" + limit;
		StartCoroutine(UpdateBarCR(nb, limit));
	}

	IEnumerator UpdateBarCR(int nb, int limit)
	{
		float elapsedTime = 0;
		float totalTime = 0.5f;

		float initialFillAmount = m_fillImageBar.fillAmount;
		Color initialColor = new Color(m_fillImageBar.color.r, m_fillImageBar.color.g, m_fillImageBar.color.b, 1);

		while (elapsedTime < totalTime)
		{
			// Fills toward nb / limit and shifts toward the ok colour while nb ≤ limit, or red
			// above it: 30 of 40 ends at 0.75 in the ok colour, while 45 of 40 turns red.
			m_fillImageBar.fillAmount = Mathf.Lerp(initialFillAmount, (float)nb / (float)limit, elapsedTime / totalTime);
			m_fillImageBar.color = Color.Lerp(initialColor, nb <= limit ? m_okColor : m_nokColor, elapsedTime / totalTime);
			elapsedTime += Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Runs when the send button's hold completes. The checks run in order: the construction limit,
	/// then the portal-pair rule, then whether a level is already being evaluated; the first
	/// failure shows its message and nothing is sent.
	/// </summary>
	public void TryToSendPalace()
	{
		sendPalaceButtonIsPressed = false;
		if (!MonoSingleton<GameManager>.instance.ConstructionController.LimitIsRespected())
		{
			MenuManager.DisplayMessage("ERROR_CERTIFYING_PALACE_DALLE", "ERROR_DEFAULT_TITLE");
		}
		else if (MonoSingleton<GameManager>.instance.ConstructionController.NbPortals() != 0 &&
			MonoSingleton<GameManager>.instance.ConstructionController.NbPortals() != 2)
		{
			MenuManager.DisplayMessage("ERROR_CERTIFYING_PALACE_PORTAL", "ERROR_DEFAULT_TITLE");
		}
		else if (SaveManager.MyEvaluating != null)
		{
			MenuManager.DisplayMessage("ERROR_CERTIFYING_PALACE_ALREADY_EVALUATING", "ERROR_DEFAULT_TITLE");
		}
		else
		{
			// Behind a connection check, the certification panel closes and a wait panel shows
			// while the time is fetched; a null time closes the wait panel and reports a server
			// error.
			NetworkManager.CheckMellarelConnectionAndMakeAction(() =>
			{
				m_certificationPanel.gameObject.GetComponent<Animator>().SetTrigger("Off");
				MenuManager.ActivateWaitPanel("SENDING_LEVEL", false);
				NetworkManager.GetTime(false, now =>
				{
					if (now == null)
					{
						Debug.LogError("Can't get hour, connexion problem ?");
						MenuManager.DeactivateWaitPanel();
						MenuManager.DisplayMessage("ERROR_SERVOR", "ERROR_DEFAULT_TITLE");
						return;
					}

					string fileName = string.IsNullOrEmpty(MonoSingleton<GameManager>.instance.ConstructionController.FileName) ?
												Utils.GenerateRandomLevelFileName() : MonoSingleton<GameManager>.instance.ConstructionController.FileName;

					SaveManager.eLevelType newLevelType;
					string createdDate;
					AssignTypeAndDate(fileName, now, out newLevelType, out createdDate);
					
					// The chosen name is stored on the construction controller so that
					// CancelCertification later cancels the same file.
					MonoSingleton<GameManager>.instance.ConstructionController.FileName = fileName;
					string levelContent = GetLevelContent();
					// The level is saved locally in evaluating mode before it is submitted with
					// the fetched time.
					SaveManager.SaveLevel(fileName, "", 0, levelContent,
						evaluating: true, type: newLevelType, fromCloud: false, creationDate: createdDate);

					NetworkManager.SubmitPalace(fileName, levelContent, now, 3);
				});
			}, true);
		}
	}

	/// <summary>
	/// A known level whose saved type is Refused becomes AlreadyRefused and keeps its original
	/// creation date; any other level is Normal and dated with now.
	/// </summary>
	void AssignTypeAndDate(string fileName, DateTime? now, out SaveManager.eLevelType type, out string date)
	{
		// Player was eliminated in duel phase with this level
		bool levelIsRefusedOrWasIn = SaveManager.PlayerKnowsLevel(fileName) && SaveManager.GetLevelInfo(fileName).type == SaveManager.eLevelType.Refused;
		type = levelIsRefusedOrWasIn ? SaveManager.eLevelType.AlreadyRefused : SaveManager.eLevelType.Normal;
		date = levelIsRefusedOrWasIn ? SaveManager.GetLevelInfo(fileName).creationDate : Utils.ConvertDateToString(now, false);
	}

	public void OnPalaceSubmited()
	{
		m_cancelCertificationIsPressed = false;
		// Clears the cancel hold and hides the certification panel after a submission.
		m_certificationPanel.gameObject.SetActive(false);
	}

	public void CancelCertification()
	{
		m_cancelCertificationIsPressed = false;
		NetworkManager.CheckMellarelConnectionAndMakeAction(() =>
		{
			// Cancels the submission under the file name that TryToSendPalace stored.
			NetworkManager.CancelSubmitPalace(MonoSingleton<GameManager>.instance.ConstructionController.FileName);
		}, true);
	}

	public void OnConfirmPalaceSubmited()
	{
		m_optionsPanel.OnClickMainMenu();
	}

	public bool VoteIsAuthorized { get => m_voteIsAuthorized; }

	IEnumerator StartChronoToAuthorizeVoteCR(float currentTime)
	{
		// Voting opens 30 seconds into the evaluation: a start time of 12 waits 18 seconds, and a
		// start time of 30 or more opens it at once.
		float defaultWaitingTime = 30;
		if (currentTime < defaultWaitingTime)
		{
			m_voteIsAuthorized = false;
			yield return new WaitForSeconds(defaultWaitingTime - currentTime);
		}

		m_voteIsAuthorized = true;
		// Refreshes the evaluation panel's button now that voting is allowed.
		m_evaluatePanel.GetComponent<PalaceEvaluationPanel>().UpdateButton();
	}

	/// <summary>
	/// Leaves through the same options-panel main-menu path as OnConfirmPalaceSubmited.
	/// </summary>
	public void OnEndEvaluation()
	{
		m_optionsPanel.OnClickMainMenu();
	}
}
