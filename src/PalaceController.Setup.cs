/*
 * Builds and resets a turn-based palace board and answers lookups about its players. InitGrid
 * first clears per-match state and sizes its arrays from the team and player counts, then creates
 * the square grid in two passes: instantiate every cell, then apply LevelManager.LevelInfos
 * (types, doors, items, texts, wall decorations). It then picks starting squares, draws walls,
 * binds the Networked* delegates to either the Request* (online) or direct (offline) handlers, and
 * starts the intro, AI or online logging. Unlock-item counters filled here are later advanced by
 * AddUnlockItemDown and tested by CompareUnlockItemDown, and the skin and orb helpers dress each
 * PlayerController.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


using System.Linq;
using System;
using ExitGames.Client.Photon;
using Random = UnityEngine.Random;

public partial class PalaceController : Photon.PunBehaviour
{
	/// <summary>
	/// Maps i through a fixed table, so i must be 0 to 4. GameManager.BinaryMode selects the
	/// oneVone table, otherwise the binaryMode table; for example i = 2 gives 2 in binary mode and
	/// 1 otherwise.
	/// </summary>
	public int GetPlayerControllerIndex(int i)
	{
		int[] binaryMode = new int[] { 0, 0, 1, 0, 2 };
		int[] oneVone = new int[] { 0, 0, 2, 1, 3 };

		return GameManager.BinaryMode ? oneVone[i] : binaryMode[i];
	}

	public int GetPlayerControllerIndex(PlayerController pc)
	{
		// Linear search by reference; a controller that is not in AllPlayers also yields 0, the
		// same result as the first slot.
		for (int i = 0; i < AllPlayers.Length; i++)
		{
			if (AllPlayers[i] == pc) return i;
		}
		return 0;
	}

	public PlayerController GetPlayerController(int index)
	{
		for (int i = 0; i < AllPlayers.Length; i++)
		{
			// Matches on the vizir's index, not on the array position, and returns the first match
			// in AllPlayers order.
			if (AllPlayers[i].Vizir.index == index) return AllPlayers[i];
		}
		return null;
	}

	public PlayerController GetPlayer(bool mine, bool first)
	{
		foreach (PlayerController pc in AllPlayers)
		{
			// "mine" means Team 0 and "first" means PlayerNbInTeam 0; for example mine = false,
			// first = true finds the first player of team 1. If nobody matches, null is returned.
			if (mine && pc.Team == 0 || !mine && pc.Team == 1)
			{
				if (first && pc.PlayerNbInTeam == 0 || !first && pc.PlayerNbInTeam == 1) return pc;
			}
		}
		return null;
	}

	#region Initialization
	private void InitGrid(int height, int length)
	{
		// Quits before any state is touched, because StopAllCoroutines and the StartCoroutine
		// calls at the end need an active GameObject.
		if (!gameObject.activeInHierarchy)
		{
			Debug.LogError("PalaceController is not active, aborting initialization");
			return;
		}

		StopAllCoroutines();

		BoardAnalyzer.FullAnalysis = true;

		MenuManager.ActivateCorrectPanel();
		MenuManager.InitAdventureProgress();

		if (GameManager.GameMode == GameManager.eGameMode.Duel) SoundManager.PlayClip(SoundManager.Music_combat2);
		else
			SoundManager.PlayMusicClip(LevelManager.LevelInfos.music, (LevelManager.CurrentRoomNumber == 0 || LevelManager.ForceQuestOpening) && GameManager.GameMode != GameManager.eGameMode.Secret ? 5 : 0);

		solo1v2 = false;
		// The 1-versus-2 layout only applies to single-player Adventure or Secret levels that
		// define both a fourth vizir and a fourth spawn.
		if (!GameManager.BinaryMode && (GameManager.GameMode == GameManager.eGameMode.Adventure || GameManager.GameMode == GameManager.eGameMode.Secret))
		{
			if (LevelManager.LevelInfos.vizirPlayer4 != null && LevelManager.LevelInfos.spawnPlayers[3] != null) solo1v2 = true;
		}

		m_lastDirectionRequest = eDirection.None;
		m_lastStrengthRequest = -1;

		GameManager.IsPlayingPalace = true;
		GameManager.PalaceIsLocked = false;
		GameManager.IsPausing = false;
		GameManager.WinOnDeath = false;

		// For example, solo1v2 gives 3 teams, a normal opponent gives 2, and a board with no
		// opponent gives 1.
		m_nbTeams = solo1v2 ? 3 : m_hasOpponent ? 2 : 1;

		m_toUsePlayerBinary = new int[m_nbTeams];
		for (int i = 0; i < m_toUsePlayerBinary.Length; i++) m_toUsePlayerBinary[i] = 0;

		m_binaryMode = GameManager.BinaryMode;
		m_nbPlayersPerTeam = m_binaryMode ? 2 : 1;

		if (GameManager.GameMode == GameManager.eGameMode.Adventure || GameManager.GameMode == GameManager.eGameMode.Secret) m_currentTeam = 0;
		else if (GameManager.Online)
		{
			// Both clients derive complementary values from the same m_onlineDuelStartingPlayer.
			// With 0, the non-master starts on team 0 and the master computes (0 + 1) % 2 = 1.
			if (!PhotonNetwork.isMasterClient) m_currentTeam = m_onlineDuelStartingPlayer;
			else m_currentTeam = (m_onlineDuelStartingPlayer + 1) % 2;
		}
		else
		{
			// The integer overload of Random.Range excludes its upper bound, so this picks 0 or 1.
			m_currentTeam = OfflineStartingPlayer = UnityEngine.Random.Range(0, 2);
		}
		m_currentPlayerNbInTeam = 0;

		m_timer = 0;
		if (GameManager.GameMode == GameManager.eGameMode.Adventure)
		{
			// Column 3 of this level's saved progress row is used as the resumed timer.
			m_timer = SaveManager.AdventureSaveInfo.GetSaveLevelProgress(this.m_binaryMode)[LevelManager.CurrentLevelNumber,3];
		}
		else if (GameManager.GameMode == GameManager.eGameMode.Secret)
			m_timer = MenuManager.SecretTimerSave;				//NOTE : pour ne pas trop faire la jointure avec le "save" de la ProgressionConfrontation

		if (GameManager.GameMode == GameManager.eGameMode.Secret) GameManager.ForceStory = true;        // any secret = force story

        // Binary mode doubles the per-turn time. For example, a base of 30 gives 60, and the
        // countdown starts at that value.
        m_timePerTurn = !m_binaryMode ? m_basicTimerPerTurn : m_basicTimerPerTurn * 2;
		suddenDeath = false;
		m_countDown = m_timePerTurn;

		// All three item kinds are seeded with 0, so the increments below and the lookups in
		// AddUnlockItemDown and CompareUnlockItemDown find their key.
		m_nbUnlockItem = new Dictionary<SquareController.eUnlockItem, int>();
		m_nbUnlockItem.Add(SquareController.eUnlockItem.Switch, 0);
		m_nbUnlockItem.Add(SquareController.eUnlockItem.Sapphire, 0);
		m_nbUnlockItem.Add(SquareController.eUnlockItem.Key, 0);

		m_nbUnlockItemDown = new Dictionary<SquareController.eUnlockItem, int>();
		m_nbUnlockItemDown.Add(SquareController.eUnlockItem.Switch, 0);
		m_nbUnlockItemDown.Add(SquareController.eUnlockItem.Sapphire, 0);
		m_nbUnlockItemDown.Add(SquareController.eUnlockItem.Key, 0);

		m_nbMoves = 0;
		m_nbActions = 0;
		MenuManager.UpdateTurnNumber(0, false, true, false);
		DuringMove = false;
		DuringAttack = false;

		// One slot per player, indexed as team * m_nbPlayersPerTeam + rank. For example, binary
		// mode with an opponent gives 2 * 2 = 4 slots.
		m_hasMoved = new bool[m_nbPlayersPerTeam * m_nbTeams];
		m_hasAttacked = new bool[m_nbPlayersPerTeam * m_nbTeams];
		for (int i = 0; i < m_hasMoved.Length; i++)
		{
			m_hasMoved[i] = false;
		}
		for (int i = 0; i < m_hasAttacked.Length; i++)
		{
			m_hasAttacked[i] = false;
		}

		m_isDead = new bool[m_nbPlayersPerTeam * m_nbTeams];
		for (int i = 0; i < m_isDead.Length; i++)
		{
			m_isDead[i] = false;
		}

		Canvas.ForceUpdateCanvases();
		// This check runs after all the state above has been reset, so a too-small grid still
		// leaves the palace marked as playing, with no squares built.
		if (height < 2 || length < 2)
		{
			Debug.LogError("Grid too small ; height = " + height + ", length = " + length);
			return;
		}

		m_gridHeight = height;
		m_gridLength = length;

		// Get total size
		float sizeX = (m_squaresParent.rect.width - 10) / length;
		// A 10-unit margin is removed and the smaller ratio is kept so that cells stay square. For
		// example, a 610 by 410 area with 10 columns and 5 rows gives min(60, 80) = 60.
		float sizeY = (m_squaresParent.rect.height - 10) / height;
		m_cellSize = Mathf.Min(sizeX, sizeY);

		m_gridLayoutGroup.cellSize = new Vector2(m_cellSize, m_cellSize);
		// constraintCount receives the column count; the squares below are created row by row.
		m_gridLayoutGroup.constraintCount = length;

		if (m_allPlayersController != null)
		{
			for (int i = 0; i < m_allPlayersController.Length; i++)
			{
				// Controllers from an earlier initialization are destroyed before the array is
				// replaced.
				Destroy(m_allPlayersController[i].gameObject);
			}
		}
		m_allPlayersController = new PlayerController[m_nbPlayersPerTeam * m_nbTeams];
		m_allOrbs = new OrbsIdentifier[m_nbTeams, m_nbPlayersPerTeam];

		m_squares = new SquareController[height, length];

		if (m_hasOpponent)
		{
			m_allPlayersSquares = new SquareController[m_nbPlayersPerTeam * m_nbTeams];
			m_allStartingSquares = new SquareController[m_nbPlayersPerTeam * m_nbTeams];
		}
		else
		{
			// Without an opponent, only the player's own slots exist: two in binary mode, one
			// otherwise.
			m_allPlayersSquares = new SquareController[m_binaryMode ? 2 : 1];
			m_allStartingSquares = new SquareController[m_binaryMode ? 2 : 1];
		}
		// Cleared again by UnlockPalaceAtIntro, which is handed to the intro bubble as its
		// callback.
		blockPalaceBeforeIntro = (GameManager.GameMode == GameManager.eGameMode.Adventure || GameManager.GameMode == GameManager.eGameMode.Secret) && LevelManager.LevelInfos.introText != null;

		// Init all squares
		for (int i = 0; i < height; i++)
		{
			for (int j = 0; j < length; j++)
			{
				m_squares[i, j] = Instantiate(m_squarePrefab);
				m_squares[i, j].name = "Square " + i + "x" + j;
				m_squares[i, j].transform.SetParent(m_squaresParent, false);

				// Height holds the row and Length holds the column, matching the [i, j] indexing
				// that GetSquare and the level tables use.
				m_squares[i, j].Height = i;
				m_squares[i, j].Length = j;
				m_squares[i, j].State = SquareController.eState.Free;
				m_squares[i, j].Item = SquareController.eItem.None;
				m_squares[i, j].UnlockItem = SquareController.eUnlockItem.None;
				m_squares[i, j].DoorType = SquareController.eDoor.None;
			}
		}
		// Second pass: every square now exists, so a cell can link to a door square anywhere on
		// the grid.
		tutoTargets.Initialize();
		for (int i = 0; i < height; i++)
		{
			for (int j = 0; j < length; j++)
			{
				if (LevelManager.LevelInfos != null)
				{
					m_limitTurn = LevelManager.LevelInfos.limitTurn;
					if (m_limitTurn != 0)
					{
						MenuManager.UpdateTurnColor(Color.red);
					}
					m_squares[i, j].Type = LevelManager.LevelInfos.types[i, j];
					// A Void cell becomes a Ground square already in the Down state.
					if (m_squares[i, j].Type == SquareController.eType.Void)
					{
						m_squares[i, j].Type = SquareController.eType.Ground;
						m_squares[i, j].SetState(SquareController.eState.Down, false, false);
					}
					m_squares[i, j].DecoCase = LevelManager.LevelInfos.decoCases[i, j];
					m_squares[i, j].DecoWall = LevelManager.LevelInfos.centralDecoWalls[i, j];
					m_squares[i, j].UnlockItem = LevelManager.LevelInfos.unlockItems[i, j];

					int nbPortal = 0;
					if (m_squares[i, j].Type == SquareController.eType.Portal)
					{
						nbPortal++;
						if (nbPortal > 2) Debug.Log("Error Number Portal, number portal are superior to 2");
					}

					if (GameManager.GameMode == GameManager.eGameMode.Adventure || GameManager.GameMode == GameManager.eGameMode.Secret)
					{

						if (m_squares[i, j].UnlockItem != SquareController.eUnlockItem.None)
						{
							// The item is linked to the first door whose eDoor value equals the
							// item's eUnlockItem value as an int. The level must contain such a
							// door, otherwise squareDoor[0] throws.
							m_nbUnlockItem[m_squares[i, j].UnlockItem]++;
							List<LevelManager.Square> squareDoor = new List<LevelManager.Square>();
							foreach (KeyValuePair<SquareController.eDoor, LevelManager.Square> door in LevelManager.LevelInfos.doors)
							{
								if ((int)door.Key == (int)m_squares[i, j].UnlockItem)
								{
									squareDoor.Add(door.Value);
								}
							}
							if (m_squares[squareDoor[0].height, squareDoor[0].length] == null)
							{
								Debug.LogError("Problem, not everything is instantiated ?");
							}
							m_squares[i, j].ToUnlock = m_squares[squareDoor[0].height, squareDoor[0].length];
						}

						foreach (KeyValuePair<SquareController.eDoor, LevelManager.Square> door in LevelManager.LevelInfos.doors)
						{
							if (door.Value.height == i && door.Value.length == j)
							{
								m_squares[i, j].DoorType = door.Key;
								if (LevelManager.LevelInfos.secretPassage != null)
									if (LevelManager.LevelInfos.secretPassage.height == i && LevelManager.LevelInfos.secretPassage.length == j)
										m_squares[i, j].SecretPassage = true;
								// Ordinary doors start locked. Stairs follow the level's
								// stairLocked flag and are also collected in m_stair.
								if (door.Key != SquareController.eDoor.Stair && door.Key != SquareController.eDoor.StairBinary)
									m_squares[i, j].IsLocked = true;
								else
								{
									m_squares[i, j].IsLocked = LevelManager.LevelInfos.stairLocked;
									m_stair.Add(m_squares[i, j]);
								}
							}
						}
						if (LevelManager.LevelInfos.fakeWin != null)
						{
							foreach (LevelManager.Square square in LevelManager.LevelInfos.fakeWin)
							{
								if (square.height == i && square.length == j)
								{
									// Fake-win squares join m_stair too, so m_stair follows
									// row-major scan order, with a cell's stair added before its
									// fake win.
									m_stair.Add(m_squares[i, j]);
								}
							}
						}
						if (LevelManager.LevelInfos.forceWin != null && i == LevelManager.LevelInfos.forceWin.height && j == LevelManager.LevelInfos.forceWin.length)
						{
							m_squares[i, j].TriggerForceWin = true;
						}
						if (LevelManager.LevelInfos.attackLocked)
						{
							m_attackLocked = true;
							// With attackLocked set, attack slot 0 (and slot 1 in binary mode) is
							// marked as already used; m_unlockAttack records the level's
							// unlockAttack square.
							m_hasAttacked[0] = true;
							if (GameManager.BinaryMode) m_hasAttacked[1] = true;
						}
						if (LevelManager.LevelInfos.unlockAttack.height == i && LevelManager.LevelInfos.unlockAttack.length == j)
						{
							m_unlockAttack = m_squares[i, j];
						}
						if (LevelManager.LevelInfos.beetle.height == i && LevelManager.LevelInfos.beetle.length == j)
						{
							// The beetle turns grey when the save already holds this level's
							// beetle medal. The item checks run in this order, so a later match on
							// the same square overrides an earlier one.
							m_squares[i, j].Item = SaveManager.AdventureSaveInfo.GetBeetleMedal(m_binaryMode)[LevelManager.CurrentLevelNumber] ? SquareController.eItem.GreyBeetle : SquareController.eItem.Beetle;
						}
						if (LevelManager.LevelInfos.fragment.height == i && LevelManager.LevelInfos.fragment.length == j)
						{
							m_squares[i, j].Item = SquareController.eItem.Fragment;
						}
						if (LevelManager.LevelInfos.winOnDeath.height == i && LevelManager.LevelInfos.winOnDeath.length == j)
						{
							m_squares[i, j].Item = SquareController.eItem.WinOnDeath;
						}
						if (LevelManager.LevelInfos.fireOrb.height == i && LevelManager.LevelInfos.fireOrb.length == j)
						{
							m_squares[i, j].Item = SquareController.eItem.FireOrb;
						}
						if (LevelManager.LevelInfos.fakeWin != null)
						{
							for (int j2 = 0; j2 < LevelManager.LevelInfos.fakeWin.Length; j2++)
							{
								if (LevelManager.LevelInfos.fakeWin[j2].height == i && LevelManager.LevelInfos.fakeWin[j2].length == j)
								{
									m_squares[i, j].FakeWin = true;
								}
							}
						}

						// textes sur les cases
						List<LevelManager.SlabText> list = LevelManager.LevelInfos.slabsText.FindAll(x => x.square.height == i && x.square.length == j);
						// FindAll returns an empty list rather than null when no text matches, so
						// AddRange may add nothing.
						if (list != null) m_squares[i, j].SlabTexts.AddRange(list);
						m_squares[i, j].DestroyText = LevelManager.LevelInfos.destroyTexts.Find(x => x.square.height == i && x.square.length == j);
						m_squares[i, j].SlabTextAI = LevelManager.LevelInfos.slabTextAI.Find(x => x.square.height == i && x.square.length == j);
						// This search does not depend on the cell, so every cell stores the first
						// turn text whose turn differs from -1.
						LevelManager.TurnText turnText = LevelManager.LevelInfos.turnText.Find(x => x.turn != -1);
						if (turnText != null)
						{
							m_nbTurnsText = turnText.turn;
							m_turnsText = turnText.text;
						}
					}
				}
				else
				{
					Debug.LogError("No file loaded ?");
					m_limitTurn = 0;
					m_squares[i, j].Type = SquareController.eType.Ground;
				}
			}
		}

		if (GameManager.GameMode == GameManager.eGameMode.Adventure || GameManager.GameMode == GameManager.eGameMode.Secret)
		{
			if ((LevelManager.LevelInfos.fadeIn || LevelManager.ForceQuestOpening) && MenuManager.UIPalaceController != null && LevelManager.LevelInfos.introText != null)
				MenuManager.UIPalaceController.dialogs.BlackOutAdventure(true);
			else if (MenuManager.UIPalaceController != null)
				MenuManager.UIPalaceController.dialogs.ClearAdventure();

			// Slot = team + rank * 2: vizirPlayer1 becomes team 0 first, vizirPlayer2 team 1
			// first, vizirPlayer3 team 0 second and vizirPlayer4 team 1 second.
			// AttributeAdventureSkin reads them back with the same formula.
			VizirManager.SetAdventureVizir(0, LevelManager.LevelInfos.vizirPlayer1);
			VizirManager.SetAdventureVizir(2, LevelManager.LevelInfos.vizirPlayer3);
			VizirManager.SetAdventureVizir(1, LevelManager.LevelInfos.vizirPlayer2);
			VizirManager.SetAdventureVizir(3, LevelManager.LevelInfos.vizirPlayer4);
		}
		else if (MenuManager.UIPalaceController != null)
		{
			MenuManager.UIPalaceController.dialogs.ClearAdventure();
		}

		// The canvas is rebuilt here so that the squares' localPosition values, read below to
		// place wall decorations, reflect the grid layout.
		Canvas.ForceUpdateCanvases();

		for (int i = 0; i < height; i++)
		{
			for (int j = 0; j < length; j++)
			{
				if (LevelManager.LevelInfos.centralDecoWalls[i, j] != SquareController.Decoration_Wall.None)
				{
					// Every square covered by a central wall decoration becomes an Empty slab
					// carrying that decoration, and a single WallDeco is then placed from the
					// anchor cell's position.
					List<ConstructionController.BuildState.Square> list = ConstructionController.Squares_Impacted(new ConstructionController.BuildState.Square { height = i, length = j }, length, height);
					foreach (ConstructionController.BuildState.Square square in list)
					{
						m_squares[square.height, square.length].SetSlab(SquareController.eType.Empty);
						m_squares[square.height, square.length].DecoWall = LevelManager.LevelInfos.centralDecoWalls[i, j];
					}

					WallDeco cwd = Instantiate(GameManager.instance.wallPrefab[GameManager.instance.wallPrefabsDic[LevelManager.LevelInfos.centralDecoWalls[i, j]]]);
					cwd.transform.SetParent(m_wallDecoparent, false);
					cwd.transform.GetChild(0).GetComponent<Image>().enabled = false;

					Vector2 pivot = Vector2.zero;
					Vector3 pos = Vector3.zero;
					Quaternion rotation = Quaternion.identity;
					ConstructionController.GetPivotAndPosition(new ConstructionController.BuildState.Square { height = i, length = j }, m_squares[i, j].transform.localPosition, ref pivot, ref pos, ref rotation, length);

					cwd.transform.localPosition = pos;
					cwd.transform.localRotation = rotation;
					cwd.GetComponent<RectTransform>().pivot = pivot;
				}
			}
		}

		if (m_limitTurn != 0)
		{
			MenuManager.UIPalaceController.m_palaceEffectsScript.StartDebris();
			// A non-zero turn limit starts the debris effect and keeps the palace shaking.
			MenuManager.UIPalaceController.GetComponentInChildren<Animator>().SetBool("PermaShake",m_limitTurn != 0);
		}

		if (!GameManager.JumpToEnd)
		{
			if (LevelManager.LevelInfos != null)
			{
				m_allStartingSquares[0] = m_squares[LevelManager.LevelInfos.spawnPlayers[0].height, LevelManager.LevelInfos.spawnPlayers[0].length];
			}
			else
			{
				Debug.LogError("LevelInfo empty ?");
				m_allStartingSquares[0] = m_squares[2, 2];
			}
			m_allStartingSquares[0].State = SquareController.eState.Occupied;

			if (m_hasOpponent)
			{
				if (LevelManager.LevelInfos != null)
				{
					// Slot layout is team * perTeam + rank. Binary mode with an opponent maps slot
					// 0 to spawn 0, slot 1 (team 0 second) to spawn 2, slot 2 (team 1 first) to
					// spawn 1 and slot 3 to spawn 3.
					m_allStartingSquares[1] = m_binaryMode ? m_squares[LevelManager.LevelInfos.spawnPlayers[2].height, LevelManager.LevelInfos.spawnPlayers[2].length] : m_squares[LevelManager.LevelInfos.spawnPlayers[1].height, LevelManager.LevelInfos.spawnPlayers[1].length];
					if (solo1v2)
					{
						m_allStartingSquares[2] = m_squares[LevelManager.LevelInfos.spawnPlayers[3].height, LevelManager.LevelInfos.spawnPlayers[3].length];
						m_allStartingSquares[2].State = SquareController.eState.Occupied;
					}
				}
				else
				{
					Debug.LogError("No defined level !?");
					m_allStartingSquares[1] = m_binaryMode ? m_squares[2, length - 3] : m_squares[height - 3, length - 3];
				}
				m_allStartingSquares[1].State = SquareController.eState.Occupied;
			}

			if (m_binaryMode)
			{
				if (m_hasOpponent)
				{
					if (LevelManager.LevelInfos != null)
					{
						m_allStartingSquares[2] = m_squares[LevelManager.LevelInfos.spawnPlayers[1].height, LevelManager.LevelInfos.spawnPlayers[1].length];
						// A missing fourth spawn leaves slot 3 null and marks it dead, and the
						// offline player loop below skips null slots.
						m_allStartingSquares[3] = LevelManager.LevelInfos.spawnPlayers[3] != null ? m_squares[LevelManager.LevelInfos.spawnPlayers[3].height, LevelManager.LevelInfos.spawnPlayers[3].length] : null;
					}
					else
					{
						m_allStartingSquares[2] = m_squares[height - 3, length - 3];
						m_allStartingSquares[3] = m_squares[height - 3, 2];
					}
					m_allStartingSquares[2].State = SquareController.eState.Occupied;
					if (m_allStartingSquares[3] != null) m_allStartingSquares[3].State = SquareController.eState.Occupied;
					else m_isDead[3] = true;
				}
				else
				{
					if (LevelManager.LevelInfos != null)
					{
						m_allStartingSquares[1] = m_squares[LevelManager.LevelInfos.spawnPlayers[2].height, LevelManager.LevelInfos.spawnPlayers[2].length];
					}
					else
					{
						m_allStartingSquares[1] = m_squares[height - 3, 2];
					}
					m_allStartingSquares[1].State = SquareController.eState.Occupied;
				}
			}
		}
		else
		{
			// When jumping to the end, players start on the stair and fake-win squares in m_stair
			// order. There must be no more of these squares than there are slots.
			for (int i = 0; i < m_stair.Count; i++)
			{
				m_allStartingSquares[i] = m_stair[i];
				m_allStartingSquares[i].State = SquareController.eState.Occupied;
			}
		}

		m_currentPreviousSquare = m_allStartingSquares[m_currentPlayerIndex];
		for (int i = 0; i < height; i++)
		{
			for (int j = 0; j < length; j++)
			{
				// Each square draws its walls against the square below it (i + 1) and the one to
				// its left (j - 1). GetSquare passes null past the grid's edge.
				m_squares[i, j].DrawWalls(this, GetSquare(i + 1, j), GetSquare(i, j - 1));
			}
		}

		// Instantiate players
		if (GameManager.Online)
		{
			// Online, actions go through the Request* handlers, and no player is instantiated
			// here.
			NetworkedMove = RequestMove;
			NetworkedAttack = RequestAttack;
			NetworkedEndTurn = RequestEndTurn;
			NetworkedAimSquare = RequestAimSquare;
			NetworkedSwitchCharacter = RequestSwitchCharacter;
			NetworkedSkipAttack = RequestSkipAttack;
		}
		else
		{
			for (int i = 0; i < m_nbPlayersPerTeam * m_nbTeams; i++)
			{
				if (m_allStartingSquares[i] == null) continue; // Occurs when an opponent is dead in a 1v2.

				PlayerController pC = Instantiate(m_playerPrefab);
				// For example, with 2 players per team, i = 3 gives Team 1 and PlayerNbInTeam 1.
				// Against the AI, only team 0 is local.
				pC.Team = i / m_nbPlayersPerTeam;
				pC.PlayerNbInTeam = i % m_nbPlayersPerTeam;
				pC.IsLocalPlayer = !GameManager.VsAI || pC.Team == 0;

				if (i == 0)
				{
					MenuManager.SetMainPC(pC);
				}
			}
			NetworkedMove = Move;
			NetworkedAttack = Attack;
			NetworkedEndTurn = EndTurn;
			NetworkedAimSquare = AimSquare;
			NetworkedSwitchCharacter = SwitchCharacter;
			NetworkedSkipAttack = SkipAttack;
		}

		m_gridInitialized = true;

		// Wait for the layout element to grow when children are added
		Canvas.ForceUpdateCanvases();

		if (LevelManager.LevelInfos != null)
		{
			if (GameManager.GameMode == GameManager.eGameMode.Adventure || GameManager.GameMode == GameManager.eGameMode.Secret)
			{
				if (LevelManager.LevelInfos.introText != null)
				{
					if (LevelManager.LevelInfos.limitTurn > 0 && GameManager.ShowTurnLimit && !GameManager.JumpToEnd)
					{
						MenuManager.UIPalaceController.dialogs.questAnims.ShowTurnLimit();
					}
					if (GameManager.GameMode != GameManager.eGameMode.Secret || !GameManager.JumpToEnd)
						MenuManager.UIPalaceController.DisplayBubbleText(LevelManager.LevelInfos.introText, true, UnlockPalaceAtIntro);
				}
			}
		}

		if (GameManager.GameMode == GameManager.eGameMode.Construction)
			m_currentState = GenerateGameState(true);

		// When the AI team starts a Duel, its first move is requested after 5 seconds.
		if ((GameManager.GameMode == GameManager.eGameMode.Duel) && GameManager.VsAI && m_currentTeam == 1) Utils.WaitAndMakeAction(5f, 
			() => { AIManager.RequestAiMove(m_squares, m_allPlayersSquares, (short)m_nbMoves, true, GameManager.EasyModeAI, solo1v2); });
		
		#region Log des pseudos et des MapSeed
		m_debugText = string.Empty;
		if (GameManager.Online)
		{
			StartCoroutine(WaitForEnvironnementReadyToLogMovesCR());
            
			// Only the master client schedules pings; both clients run the coroutine that waits
			// for them.
			StartCoroutine(WaitForOpponentPingCR(true));
			if (PhotonNetwork.isMasterClient) Utils.WaitAndMakeAction(m_secondsBetweenPings, PingOpponent);
		}
		#endregion
	}

	private SquareController GetSquare(int i, int j)
	{
		// Returns null instead of throwing for any out-of-range coordinate, so callers can probe
		// neighbours of edge cells.
		if (i < 0 || j < 0 || i >= m_squares.GetLength(0) || j >= m_squares.GetLength(1)) return null;
		return m_squares[i, j];
	}

	public void AddUnlockItemDown(SquareController.eUnlockItem item)
	{
		// Counts unlock items of this kind that have been taken; only the three seeded kinds have
		// keys.
		m_nbUnlockItemDown[item]++;
	}

	/// <summary>
	/// True once every unlock item of this kind on the board has been taken, which opens its door.
	/// </summary>
	public bool CompareUnlockItemDown(SquareController.eUnlockItem item)
	{
		// For example, with 3 keys on the board, this becomes true on the third pickup. A kind
		// with no items on the board compares 0 >= 0 and is true immediately.
		return m_nbUnlockItemDown[item] >= m_nbUnlockItem[item];
	}

	IEnumerator WaitForEnvironnementReadyToLogMovesCR()
	{
		while (CurrentPlayer == null) yield return null;

        // The side whose turn it is comes first: the local player when CurrentPlayer is local,
        // otherwise the first remote player in the room.
        string idTeam1 = CurrentPlayer.IsLocalPlayer ? PhotonNetwork.player.UserId : PhotonNetwork.otherPlayers[0].UserId;
        string idTeam2 = CurrentPlayer.IsLocalPlayer ? PhotonNetwork.otherPlayers[0].UserId : PhotonNetwork.player.UserId;

		string pseudoTeam1 = CurrentPlayer.IsLocalPlayer ? SaveManager.PlayerSaveInfo.pseudo : PhotonNetwork.otherPlayers[0].NickName;
		string pseudoTeam2 = CurrentPlayer.IsLocalPlayer ? PhotonNetwork.otherPlayers[0].NickName : SaveManager.PlayerSaveInfo.pseudo;
		m_debugText += idTeam1 + " VS " + idTeam2 + "\n";
		m_debugText += pseudoTeam1 + " VS " + pseudoTeam2 + "\n";
		m_debugText += "Map : " + CurrentLevelFile + "\n";
		m_debugText += "0.============\n";
	}

	void UnlockPalaceAtIntro()
	{
		// Called when the intro bubble closes; it lifts the block that InitGrid set along with the
		// lock and pause flags.
		blockPalaceBeforeIntro = false;
		GameManager.PalaceIsLocked = false;
		GameManager.IsPausing = false;
	}

	public void DestroyUselessGameObject()
	{
		for (int i = 0; i < m_gridHeight; i++)
		{
			for (int j = 0; j < m_gridLength; j++)
			{
				m_squares[i, j].DestroyWalls();
				m_squares[i, j].DestroyImage();
			}
		}

		// Destroy is deferred to the end of the frame, so childCount stays the same and every
		// child index stays valid during this loop.
		for (int i = 0; i < m_wallDecoparent.childCount; i++)
		{
			Destroy(m_wallDecoparent.GetChild(i).gameObject);
		}
	}
	#endregion

	#region Skins & Orbs
	private void AttributeAdventureSkin(PlayerController player)
	{
		// Uses the same team + rank * 2 slot that InitGrid filled through SetAdventureVizir.
		player.AttributeSkin(VizirManager.GetAdventureVizir(player.Team + player.PlayerNbInTeam * 2));
	}

	private void AttributeCurrentSkin(PlayerController player, bool main)
	{
		player.AttributeSkin(main ? VizirManager.MainVizir : VizirManager.SecondaryVizir);
	}

	private void AttributeRandomSkin(PlayerController player)
	{
		List<string> unlockedVizirs = SaveManager.PlayerSaveInfo.AllAcquiredVizirs;
		// With three or fewer vizirs unlocked, players reuse the main and secondary vizirs. Only
		// team 1's second player, when exactly three are unlocked, draws the remaining one at
		// random.
		if (unlockedVizirs.Count <= 3)
		{
			if (unlockedVizirs.Count == 3 && player.PlayerNbInTeam == 1 && player.Team == 1)
			{
				Vizir vizir = null;
				while (vizir == null || vizir.index == VizirManager.MainVizir.index || vizir.index == VizirManager.SecondaryVizir.index) vizir = GetRandomVizir(unlockedVizirs);
				player.AttributeSkin(vizir);
			}
			else
				player.AttributeSkin((GameManager.BinaryMode ? player.PlayerNbInTeam == 0 : player.Team == 0) ? VizirManager.MainVizir : VizirManager.SecondaryVizir);
		}
		else
		{
			Vizir vizir = null;
			while (vizir == null || attributedSkins.Contains(vizir.index)) vizir = GetRandomVizir(unlockedVizirs);
			attributedSkins.Add(vizir.index);
			player.AttributeSkin(vizir);
		}
	}

	private Vizir GetRandomVizir(List<string> unlockedVizirs)
	{
		// Entries are expected in the form "VIZIR_" plus a number. For example, "VIZIR_7" yields
		// index 7; any other form makes int.Parse throw.
		int i = int.Parse(unlockedVizirs[UnityEngine.Random.Range(0, unlockedVizirs.Count)].Replace("VIZIR_", string.Empty));
		return VizirManager.GetVizir(i);
	}

	private void AttributeOrb(PlayerController player, int orb)
	{
		player.AttributeOrb(GetOrb(orb));
		// The arrow is reset after the orb changes.
		ReinitArrow();
	}

	private void AttributeRandomOrb(PlayerController player)
	{
		// Always passes orb 0.
		player.AttributeOrb(GetOrb(0));
	}
	#endregion
}
