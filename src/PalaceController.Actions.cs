/*
 * Sets up a palace match's characters and runs their turn actions. InitPlayer places each
 * character in its slot, Team * m_nbPlayersPerTeam + PlayerNbInTeam, gives it an orb and a skin
 * according to the game mode, and hands the first turn on, which schedules DoStartGame outside
 * Duel mode. While the current player drags, AimSquare turns a direction and strength into a
 * target square through GetHeightAndLength and stretches an arrow toward it; CheckSquareAttack
 * uses the same target to attack or cancel. TryToMoveOnSquare and TryToAttackOnSquare call
 * ForbidAction on refusal, and NetworkedMove or Attack on success. The arrow is shared state: one
 * snap coroutine at a time drives it, kept in m_currentSnapCoroutine, and ReinitMoveImage stops it
 * before the arrow is rebuilt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Photon;

public partial class PalaceController : PunBehaviour
{
	/// <summary>
	/// The slot index indexes m_allStartingSquares, m_allPlayersSquares and m_allPlayersController
	/// alike, so those arrays stay aligned; with two players per team, team 1's second character is
	/// slot 3. The orb goes in m_allOrbs[Team, PlayerNbInTeam].
	/// </summary>
	public void InitPlayer(PlayerController player)
	{
		player.transform.SetParent(m_menParent, false);
		player.currentOccupiedSquare = m_allStartingSquares[player.Team * m_nbPlayersPerTeam + player.PlayerNbInTeam];
		
		int orbIndex = iOrbe_Player;

		int enemyOrbIndex = iOrbe_Enemy;

		if(GameManager.Online)
		{
			// Online, the enemy orb comes from the main opponent and is also written back to
			// iOrbe_Enemy.
			enemyOrbIndex = iOrbe_Enemy = VizirManager.MainOpponent.Orb;

			// On the master client the two indices are swapped, so team 0 is built with the
			// opponent's orb and team 1 with the iOrbe_Player orb.
			if(PhotonNetwork.isMasterClient)
			{
				orbIndex = iOrbe_Enemy;
				enemyOrbIndex = iOrbe_Player;
			}
		}

		switch(player.Team)
		{
			// In Adventure, LevelInfos.orbs holds one entry per character: 0 and 2 for team 0's
			// first and second, 1 and 3 for team 1's, so the instantiated orb and the one passed
			// to AttributeOrb use the same entry.
			case 0:
				/* ----------- TEAM PLAYER ---------- */
				if(GameManager.GameMode == GameManager.eGameMode.Adventure)
					m_allOrbs[player.Team, player.PlayerNbInTeam] = Instantiate(GetOrb(LevelManager.LevelInfos.orbs[player.PlayerNbInTeam == 0 ? 0 : 2]), Orb_Parent.transform.position, Quaternion.identity);
				else
					m_allOrbs[player.Team, player.PlayerNbInTeam] = Instantiate(GetOrb(orbIndex), Orb_Parent.transform.position, Quaternion.identity);

				if(GameManager.GameMode == GameManager.eGameMode.Adventure)
				{
					AttributeAdventureSkin(player);
					// When the level locks attacks no orb is attributed, though the orb object
					// above is still created.
					if (!LevelManager.LevelInfos.attackLocked) AttributeOrb(player, LevelManager.LevelInfos.orbs[player.PlayerNbInTeam * 2]);
				}
				else if(GameManager.GameMode == GameManager.eGameMode.Duel
					 || GameManager.GameMode == GameManager.eGameMode.Secret
					)
				{
					AttributeCurrentSkin(player, player.PlayerNbInTeam == 0);
					if (!LevelManager.LevelInfos.attackLocked) AttributeOrb(player, orbIndex);
				}
				else if(GameManager.GameMode == GameManager.eGameMode.Construction)
				{
					AttributeRandomSkin(player);
					AttributeRandomOrb(player);
				}
				else
				{
					// Any other mode only logs; the orb object created above is kept.
					Debug.LogError("Cas non prévu");
				}
				break;

			case 1:
				/* ----------- TEAM ENEMY ---------- */
				if(GameManager.GameMode == GameManager.eGameMode.Adventure)
					m_allOrbs[player.Team, player.PlayerNbInTeam] = Instantiate(GetOrb(LevelManager.LevelInfos.orbs[player.PlayerNbInTeam == 0 ? 1 : 3]), Orb_Parent.transform.position, Quaternion.identity);
				else
				{
					// -1 means no enemy orb is known, so one is drawn from all store orbs; the int
					// Random.Range excludes its upper bound, giving 0 to orbes.Length - 1. The
					// draw stays local, so Duel reuses it for AttributeOrb but iOrbe_Enemy keeps
					// -1 and each enemy character draws anew.
					if(enemyOrbIndex == -1)
						enemyOrbIndex = Random.Range(0, MonoSingleton<StoreManager>.instance.orbes.Length);

					m_allOrbs[player.Team, player.PlayerNbInTeam] = Instantiate(GetOrb(enemyOrbIndex), Orb_Parent.transform.position, Quaternion.identity);
				}

				if(GameManager.GameMode == GameManager.eGameMode.Adventure || GameManager.GameMode == GameManager.eGameMode.Secret)
				{
					// Secret mode enemies also take the adventure vizir and LevelInfos orbs;
					// vsBeast levels skip the orb attribution as attackLocked ones do.
					player.AttributeSkin(VizirManager.GetAdventureVizir(player.Team + player.PlayerNbInTeam * 2), false);
					if (!LevelManager.LevelInfos.attackLocked && !LevelManager.LevelInfos.vsBeast) AttributeOrb(player, LevelManager.LevelInfos.orbs[1 + player.PlayerNbInTeam * 2]);
				}
				else if(GameManager.GameMode == GameManager.eGameMode.Duel)
				{
					AttributeOrb(player, enemyOrbIndex);
				}
				else if(GameManager.GameMode == GameManager.eGameMode.Construction)
				{
					AttributeRandomSkin(player);
					AttributeOrb(player, orbIndex);
				}
				else
				{
					Debug.LogError("Cas non prévu");
				}
                break;

			case 2 :
				/* ----------- TEAM PNJ ---------- */
				m_allOrbs[player.Team, player.PlayerNbInTeam] = Instantiate(GetOrb(11), Orb_Parent.transform.position, Quaternion.identity);
				player.AttributeSkin(VizirManager.GetAdventureVizir(3), false);
				break;
		}

		// Online, team 0 is the master client's opponent: the player's own vizirs are the local ones.
		player.IsMine = GameManager.Online ? player.IsLocalPlayer : player.Team == 0;
		player.IsSecondary = player.PlayerNbInTeam == 1;

		// The orb is parented with worldPositionStays false, scaled by 30 and left inactive.
		m_allOrbs[player.Team, player.PlayerNbInTeam].transform.SetParent(Orb_Parent.transform, false);
		m_allOrbs[player.Team, player.PlayerNbInTeam].transform.localScale = Vector3.one * 30;
		m_allOrbs[player.Team, player.PlayerNbInTeam].gameObject.SetActive(false);
		// The character's rect is 1.25 cells square, e.g. 100 by 100 for a cell size of 80.
		player.m_rectTransform.sizeDelta = new Vector2(m_cellSize * 1.25f, m_cellSize * 1.25f);

		// Without a starting square the slot's square stays unset and the character keeps its
		// position; currentOccupiedSquare was already set to that same null above.
		if (m_allStartingSquares[player.Team * m_nbPlayersPerTeam + player.PlayerNbInTeam] != null)
		{
			m_allPlayersSquares[player.Team * m_nbPlayersPerTeam + player.PlayerNbInTeam] = m_allStartingSquares[player.Team * m_nbPlayersPerTeam + player.PlayerNbInTeam];
			player.transform.position = m_allPlayersSquares[player.Team * m_nbPlayersPerTeam + player.PlayerNbInTeam].transform.position;
		}
		else
		{
			Debug.LogError("Can't find a suitable position");
		}

		m_allPlayersController[player.Team * m_nbPlayersPerTeam + player.PlayerNbInTeam] = player;

		if (player.IsLocalPlayer)
		{
			m_localPlayer.Add(player);
		}

		// Only offline games, or online the client for which NetworkManager.JoinOrCreate is true,
		// start the first turn here, when the current slot's character gets initialized.
		if (!GameManager.Online || NetworkManager.JoinOrCreate)
		{
			if (player.Team == m_currentTeam && player.PlayerNbInTeam == m_currentPlayerNbInTeam)
			{
				WaitToGiveInitiative(player);
			}
		}

		if (LevelManager.LevelInfos != null && GameManager.GameMode == GameManager.eGameMode.Adventure)
		{
			// A value of 0 disables each option; a nonzero one is mapped to a slot by
			// GetPlayerControllerIndex. A hidden character also frees its square, while one that
			// appears later only turns invisible and its square keeps its state.
			if (LevelManager.LevelInfos.hidePlayer > 0 && GetPlayerControllerIndex(LevelManager.LevelInfos.hidePlayer) == player.Team * m_nbPlayersPerTeam + player.PlayerNbInTeam)
			{
				player.Visible = false;
				player.currentOccupiedSquare.State = SquareController.eState.Free;
			}
			if (LevelManager.LevelInfos.playerAppearIn > 0 && GetPlayerControllerIndex(LevelManager.LevelInfos.playerAppearIn) == player.Team * m_nbPlayersPerTeam + player.PlayerNbInTeam)
			{
				player.Visible = false;
			}
		}

		if (player.Team == m_currentTeam && player.PlayerNbInTeam == m_currentPlayerNbInTeam)
		{
			// This runs whatever the JoinOrCreate check above decided; the flag given to the UI is
			// team 0 in Local games, otherwise whether CurrentPlayer is local.
			Utils.WaitAndMakeAction(3, () => MenuManager.UpdateInfoRelativeToInitiativePlayer(GameManager.Local ? player.Team == 0 : CurrentPlayer.IsLocalPlayer, false));
		}
	}

	private OrbsIdentifier GetOrb(int i)
	{
		// List.Find returns null when no prefab has that adventureIndex; outside Adventure i is a
		// list position.
		return GameManager.GameMode == GameManager.eGameMode.Adventure ? orbPrefabs.Find(o => o.adventureIndex == i) : orbPrefabs[i];
	}
	
	private void WaitToGiveInitiative(PlayerController player)
	{
		// DoStartGame reads m_playerToStart, so it must be set before that call.
		m_playerToStart = player;

        // In Duel mode the start is not scheduled here; DoStartGame must be called elsewhere.
        if (GameManager.GameMode != GameManager.eGameMode.Duel)
        {
            Utils.WaitAndMakeAction(1, DoStartGame);
        }
	}

	/// <summary>
	/// Starts the turn of m_playerToStart: tutorial targets are told of a new turn, TimerStart is
	/// set, and unless the game jumps to the end the initiative, the movable squares and the
	/// starting ball are shown.
	/// </summary>
	public void DoStartGame()
	{
		PlayerController pStart = m_playerToStart;

		tutoTargets.OnNewTurn();
		StartTimer();

		if(!GameManager.JumpToEnd)
		{
			GraphicalNewPlayerInitiative(false, 0f, false);
			DisplayMovables();
			pStart.ActivateBall(true, true);
		}

		// && binds tighter than ||, so this reads (Duel and Local) or Construction: there only the
		// active character glows, elsewhere each aura follows whether its character is local.
		if(GameManager.GameMode == GameManager.eGameMode.Duel && GameManager.Local || GameManager.GameMode == GameManager.eGameMode.Construction)
			ActivateActiveCharacterAuras();
		else
			ActivatePlayerAuras();

		if(GameManager.JumpToEnd)
		{
			// The flag is cleared before EndSecretRoom, so the jump applies once.
			GameManager.JumpToEnd = false;
			EndSecretRoom();
		}

		// The ball offers an attack while attack range remains and none was made, and a move while
		// move range remains.
		CurrentPlayer.ActivateBall(CurrentAttackRange > 0 && !m_currentPlayerHasAttacked, CurrentMoveRange > 0);
		UpdateGauges(true);
	}

	private void StartTimer()
	{
		TimerStart = true;
	}

	/// <summary>
	/// Shows the current team's characters on the gauges, with the move and attack ranges each has
	/// left this turn (0 once used or while the attack is locked). force rebuilds the gauges.
	/// </summary>
	private void UpdateGauges(bool force = false)
	{
		// ranges holds two entries per listed character, move then attack, and is compacted: for
		// team 1 with two per team, slots 2 and 3 are scanned, and if slot 2 is empty slot 3's
		// ranges land in ranges[0] and ranges[1]. Its size of 4 fits two characters.
		List<PlayerController> players = new List<PlayerController>();
		int[] ranges = new int[4];
		for (int i = m_currentTeam * m_nbPlayersPerTeam; i < (m_currentTeam + 1) * m_nbPlayersPerTeam; i++)
		{
			if (m_allPlayersController[i] == null) continue;
			ranges[players.Count * 2] = m_hasMoved[i] ? 0 : GetMoveRange(m_allPlayersSquares[i], i);
			// m_attackLocked zeroes every attack range, beside characters that have already
			// attacked.
			ranges[players.Count * 2 + 1] = m_hasAttacked[i] || m_attackLocked ? 0 : GetAttackRange(m_allPlayersSquares[i], i);
			players.Add(m_allPlayersController[i]);
		}
		MenuManager.UIPalaceController.playerGauges.UpdateGauges(players, ranges, CurrentPlayer, force);
	}
	
	/// <summary>
	/// Holds only once every required slot of m_allPlayersController has been filled by InitPlayer.
	/// </summary>
	private bool PlayersAreInitialized()
	{
		// verify if each player is initialized in game
		bool badInit = false;
		for (int i = 0; i < m_allPlayersController.Length; i++)
		{
			if (m_allPlayersController[i] == null)
			{
				// Slot 3 may stay empty except in Duel and Construction, where all four must
				// exist before auras are set.
				if(i != 3 || GameManager.GameMode == GameManager.eGameMode.Duel || GameManager.GameMode == GameManager.eGameMode.Construction)
				badInit = true;
			}
		}
		return !badInit;
	}
	
	/// <summary>
	/// Polls once per frame until the required characters exist, with no timeout, then lights each
	/// aura according to whether its character is local.
	/// </summary>
	IEnumerator WaitPlayerInitializationsToActivatePlayerAurasCR()
	{
		while (!PlayersAreInitialized())
		{
			yield return null;
		}
		
		foreach (PlayerController p in m_allPlayersController)
		{
			if(p != null)
				p.ActivateAura(p.IsLocalPlayer);
		}
	}

	private void ActivatePlayerAuras()
	{
		StartCoroutine(WaitPlayerInitializationsToActivatePlayerAurasCR());
	}
	
	/// <summary>
	/// Same wait; every aura is turned off first so only the current character, plus its partner in
	/// BinaryMode, stays lit.
	/// </summary>
	IEnumerator WaitPlayerInitializationsToActivateActiveAurasCR()
	{
		while (!PlayersAreInitialized())
		{
			yield return null;
		}
		
		foreach (PlayerController p in m_allPlayersController)
		{
			if(p != null)
				p.ActivateAura(false);
		}

		CurrentPlayer.ActivateAura(true);
		if(GameManager.BinaryMode && PartnerPlayer != null)
			PartnerPlayer.ActivateAura(true);
	}

	private void ActivateActiveCharacterAuras()
	{
		StartCoroutine(WaitPlayerInitializationsToActivateActiveAurasCR());
	}

	public void ReinitMoveImage()
	{
		// The snap coroutine never ends by itself and writes to m_arrowImage every frame, so it is
		// stopped before ReinitArrow destroys and replaces that arrow.
		if (m_currentSnapCoroutine != null)StopCoroutine(m_currentSnapCoroutine);
		ReinitArrow();
	}

	private void ReinitArrow()
	{
		// Before orbs exist, or while the current character has no orb, the old arrow is kept.
		if(m_allOrbs == null) return;

		if(CurrentPlayer == null || CurrentPlayer.player_orb == null) return;

		if (m_arrowImage != null)
		{
			Destroy(m_arrowImage.gameObject);
		}

		// The arrow is a fresh copy of the current character's orb arrow, so its look follows the
		// active character.
		m_arrowImage = Instantiate(CurrentPlayer.player_orb.arrow).GetComponent<RectTransform>();
		m_arrowImage.transform.SetParent(m_menParent);
		// After SetParent the arrow is the last child; childCount - 2 places it just below the
		// child that was last before, which stays drawn on top.
		m_arrowImage.SetSiblingIndex(m_menParent.childCount - 2);

		// Zero width with the height kept, and inactive, is the rest state AimSquare grows from.
		m_arrowImage.sizeDelta = new Vector2(0, m_arrowImage.sizeDelta.y);
		m_arrowImage.gameObject.SetActive(false);
	}

	/// <summary>
	/// Returns the square strength steps away in direction; Top lowers Height, Left lowers Length.
	/// An off-board target is pulled back along its line: the axis that overshoots most is clamped
	/// and the other moves back by the same amount, so diagonals stay diagonal. On a 5 by 5 grid
	/// from (1, 3), TopRight with strength 3 gives (-2, 6), offsets 2 and 2, Length back to 4,
	/// Height clamped to 0: (0, 4).
	/// </summary>
	private SquareController GetHeightAndLength(eDirection direction, int strength)
	{
		int height = m_currentPlayerSquare.Height;
		if (direction == eDirection.TopLeft || direction == eDirection.Top || direction == eDirection.TopRight)
		{
			height -= strength;
		}
		else if (direction == eDirection.BottomLeft || direction == eDirection.Bottom || direction == eDirection.BottomRight)
		{
			height += strength;
		}
		int length = m_currentPlayerSquare.Length;
		if (direction == eDirection.BottomLeft || direction == eDirection.Left || direction == eDirection.TopLeft)
		{
			length -= strength;
		}
		else if (direction == eDirection.BottomRight || direction == eDirection.Right || direction == eDirection.TopRight)
		{
			length += strength;
		}

		// Each offset is how far the value lies outside 0..size-1: Height -2 gives 2, Height 6 on
		// 5 rows gives 2.
		int offsetHeight = height < 0 ? -height : height >= m_gridHeight ? height - m_gridHeight + 1 : 0;
		int offsetLength = length < 0 ? -length : length >= m_gridLength ? length - m_gridLength + 1 : 0;

		if (offsetHeight > 0 || offsetLength > 0)
		{
			if (offsetHeight >= offsetLength)
			{
				if (direction == eDirection.BottomLeft || direction == eDirection.Left || direction == eDirection.TopLeft)
				{
					length += offsetHeight;
				}
				else if (direction == eDirection.BottomRight || direction == eDirection.Right || direction == eDirection.TopRight)
				{
					length -= offsetHeight;
				}
				height = Mathf.Clamp(height, 0, m_gridHeight - 1);
			}
			else
			{
				if (direction == eDirection.TopLeft || direction == eDirection.Top || direction == eDirection.TopRight)
				{
					height += offsetLength;
				}
				else if (direction == eDirection.BottomLeft || direction == eDirection.Bottom || direction == eDirection.BottomRight)
				{
					height -= offsetLength;
				}
				length = Mathf.Clamp(length, 0, m_gridLength - 1);
			}
		}
		
		// Only the clamped axis is forced into range, so a still-invalid other axis is logged
		// before m_squares is indexed.
		if (height < 0 || height >= m_gridHeight || length < 0 || length >= m_gridLength)
		{
			Debug.LogError("Problem ? height = " + height + " ; length = " + length);
		}
		
		return m_squares[height, length];
	}
	
	private bool MaxStrengthForTorch(int strength)
	{
		return m_currentPlayerSquare.Type == SquareController.eType.Torch && strength != 0;
	}

	/// <summary>
	/// On a Torch square every nonzero strength becomes 3, so the target is three cells away; 0 is
	/// kept so it still means the character's own square.
	/// </summary>
	private int GetSituationalStrength(int strength)
	{
		if(MaxStrengthForTorch(strength))
		{
			strength = 3;
		}
		return strength;
	}

	/// <summary>
	/// Strength 0, or a target equal to the current square, collapses the arrow; any other target
	/// rotates and stretches it toward that square through the snap coroutine.
	/// </summary>
	private void AimSquare(eDirection direction, int strength, bool previousStrengthWasZero)
	{
		if(m_duringAction)
			return;

		// Only a zero-strength request that opens a gesture, with no direction recorded since
		// CancelAttack reset it to None, schedules the click marker on the local player's turn.
		if(strength == 0 && m_lastDirectionRequest == eDirection.None && CurrentPlayer.IsLocalPlayer && !m_madeASlightSlide)
		{
            StartCoroutine(InstantiateImageClickCR());
		}

		// InstantiateImageClickCR reads the strength one frame later, and CancelAttack resets
		// both.
		m_lastDirectionRequest = direction;
		m_lastStrengthRequest = strength;

		if(m_arrowImage == null)
		{
			ReinitArrow();
		}
		// The switch sound plays when a nonzero aim unfolds a hidden or collapsed arrow while the
		// character can still both move and attack.
		if(m_arrowImage != null && (!m_arrowImage.gameObject.activeInHierarchy || m_arrowImage.sizeDelta.x < 1) && CurrentMoveRange > 0 && ! m_currentPlayerHasAttacked && CurrentAttackRange > 0 && strength != 0)
			SoundManager.PlayClip(SoundManager.Match_switchMvtAtt); // système de son changement arrows

		if(CurrentPlayer.IsLocalPlayer && !m_currentPlayerHasAttacked)
			MenuManager.AttackPhase(CurrentAttackRange > 0);

		// After an attack the arrow no longer follows the drag.
		if (m_currentPlayerHasAttacked)
			return;

		DisplayAttackables();		

		MenuManager.InActionChange(CurrentAttackRange > 0);

		strength = GetSituationalStrength(strength);

		SquareController newTarget = GetHeightAndLength(direction, strength);

		m_arrowImage.transform.position = m_currentPlayerSquare.transform.position;
		m_arrowImage.gameObject.SetActive(true);
		
		if (newTarget.Height == m_currentPlayerSquare.Height && newTarget.Length == m_currentPlayerSquare.Length)
		{
			if (m_currentSnapCoroutine != null) StopCoroutine(m_currentSnapCoroutine);

			m_currentSnapCoroutine = StartCoroutine(SnapMoveImageTo(m_arrowImage, new Vector2(0, m_arrowImage.rect.height), false, 0));
		}
		else
		{
			CurrentPlayer.OpenMouth(true);
			
			CurrentPlayer.ActivateBall(CurrentAttackRange > 0 && !m_currentPlayerHasAttacked ? true : false, m_currentPlayerHasAttacked);

			// h_l is the distance in cells: 1 for a neighbour, about 2.83 for two diagonal steps.
			float h_l = Mathf.Sqrt((newTarget.Length - m_currentPlayerSquare.Length) * (newTarget.Length - m_currentPlayerSquare.Length) + (newTarget.Height - m_currentPlayerSquare.Height) * (newTarget.Height - m_currentPlayerSquare.Height));

			float angle = 0;
			// delta shrinks with distance: 35 degrees for one cell, about 12.4 for two diagonal
			// steps, so top right gives 57.4 degrees. Its sign and the Y flip of localScale change
			// together per direction.
			float delta = 35 / h_l;
			if (newTarget.Height < m_currentPlayerSquare.Height && newTarget.Length < m_currentPlayerSquare.Length)
			{
				// top left : rotation de 135°
				angle = 135 - delta;
				m_arrowImage.localScale = Vector3.one;
			}
			else if (newTarget.Height < m_currentPlayerSquare.Height && newTarget.Length == m_currentPlayerSquare.Length)
			{
				// top : rotation de 90°
				angle = 90 + delta;
				m_arrowImage.localScale = new Vector3(1, -1, 1);
			}
			else if (newTarget.Height < m_currentPlayerSquare.Height && newTarget.Length > m_currentPlayerSquare.Length)
			{
				// top right : rotation de 45°
				angle = 45 + delta;
				m_arrowImage.localScale = new Vector3(1, -1, 1);
			}
			else if (newTarget.Height == m_currentPlayerSquare.Height && newTarget.Length > m_currentPlayerSquare.Length)
			{
				// right : rotation de 0°
				angle = 0 + delta;
				m_arrowImage.localScale = new Vector3(1, -1, 1);
			}
			else if (newTarget.Height > m_currentPlayerSquare.Height && newTarget.Length > m_currentPlayerSquare.Length)
			{
				// bottom right : rotation de -45°
				angle = -45 + delta;
				m_arrowImage.localScale = new Vector3(1, -1, 1);
			}
			else if (newTarget.Height > m_currentPlayerSquare.Height && newTarget.Length == m_currentPlayerSquare.Length)
			{
				// bottom : rotation de -90°
				angle = -90 - delta;
				m_arrowImage.localScale = new Vector3(1, 1, 1);
			}
			else if (newTarget.Height > m_currentPlayerSquare.Height && newTarget.Length < m_currentPlayerSquare.Length)
			{
				// bottom left : rotation de -135°
				angle = -135 - delta;
				m_arrowImage.localScale = new Vector3(1, 1, 1);
			}
			else if (newTarget.Height == m_currentPlayerSquare.Height && newTarget.Length < m_currentPlayerSquare.Length)
			{
				// left : rotation de 180°
				angle = 180 - delta;
				m_arrowImage.localScale = Vector3.one;
			}

			// Width per unit of local distance grows slightly with distance: 0.858 for one cell,
			// 0.894 for three.
			float pixelForOneCell = 0.018f * h_l + 0.84f;

			Vector2 newSizeDelta = new Vector2((m_currentPlayerSquare.transform.localPosition - newTarget.transform.localPosition).magnitude * pixelForOneCell, m_arrowImage.rect.height);

			if (m_currentSnapCoroutine != null) StopCoroutine(m_currentSnapCoroutine);

			// An arrow starting from nothing is turned to its angle at once instead of swinging
			// from an old rotation; otherwise the snap coroutine lerps toward it.
			if(previousStrengthWasZero || m_arrowImage.rect.width == 0)
				m_arrowImage.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);

			m_currentSnapCoroutine = StartCoroutine(SnapMoveImageTo(m_arrowImage, newSizeDelta, true, angle));
		}
	}

    /// <summary>
    /// Waits a frame so a drag started in the same gesture can set a nonzero strength; only if
    /// m_lastStrengthRequest is still 0 is the marker created at the touch point, converted into
    /// this object's local space with Camera.main.
    /// </summary>
    private IEnumerator InstantiateImageClickCR()
    {
		yield return null;

		if(m_lastStrengthRequest == 0)
		{
			m_currentAttackImage = Instantiate(m_attackImageOnClickPrefab);

			m_currentAttackImage.transform.SetParent(transform, false);
			

			Vector2 localPos = new Vector2();

			RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, InputManager.GetTouchPosition(), Camera.main, out localPos);
			
			m_currentAttackImage.transform.localPosition = localPos;

			// Attack mode shows only while the current character has not attacked and
			// PlayerCanAttack allows it.
			m_currentAttackImage.SetAttackMode(!m_currentPlayerHasAttacked && PlayerCanAttack(CurrentPlayerIndex));
		}
    }

    /// <summary>
    /// Never finishes: each frame width, height and, if asked, rotation move the fraction
    /// Time.deltaTime * m_snapMultiplicator toward the target, approaching without landing; Lerp
    /// clamps that fraction to 1. Callers stop the previous handle before starting another.
    /// </summary>
    private IEnumerator SnapMoveImageTo(RectTransform toSnap, Vector2 vectorToTarget, bool changeRotation, float targetAngle)
	{
		Quaternion targetRotation = Quaternion.AngleAxis(targetAngle, Vector3.forward);
		while (true)
		{
			if(changeRotation)
				toSnap.transform.rotation = Quaternion.Lerp(toSnap.transform.rotation, targetRotation, Time.deltaTime * m_snapMultiplicator);

			toSnap.sizeDelta = Vector2.Lerp(toSnap.sizeDelta, vectorToTarget, Time.deltaTime * m_snapMultiplicator);
			if (toSnap.sizeDelta.x < 1) CurrentPlayer.OpenMouth(false);

			// A left-middle pivot makes the width grow from the player's square outward.
			toSnap.pivot = new Vector2(0, 0.5f);

			yield return null;
		}
	}

	void ForbidAction(SquareController square, bool wasMoving)
	{
		ForbidAction(new List<SquareController>{square}, wasMoving);
	}
	/// <summary>
	/// For a refused attack (wasMoving false) the mouth also closes and the attack is cancelled; a
	/// refused move leaves the aim state as it is.
	/// </summary>
	void ForbidAction(List<SquareController> squares, bool wasMoving)
	{
		SoundManager.PlayClip(SoundManager.Match_impossibleMvtAtt);
		foreach (SquareController s in squares)
		{
			s.AppearIssueCross();
		}
		if (!wasMoving)
		{
			CurrentPlayer.OpenMouth(false);
			CancelAttack();
		}
	}

	/// <summary>
	/// Walks one cell per step on each changing axis; an unchanged axis stays at end's value, so
	/// lines must be straight or exactly diagonal. From (0, 0) to (3, 3) it yields (1, 1), (2, 2)
	/// and, with getEnd, (3, 3); for neighbours the list is empty unless getEnd.
	/// </summary>
	List<SquareController> GetMiddleSquares(SquareController beginning, SquareController end, bool getEnd = false)
	{
		List<SquareController> middleSquares = new List<SquareController>();

		int dh = Mathf.Abs(end.Height - beginning.Height);
		int dl = Mathf.Abs(end.Length - beginning.Length);
		bool incrementH = beginning.Height < end.Height;
		bool incrementL = beginning.Length < end.Length;
		int c = 1;
		while (c < Mathf.Max(dh, dl) + (getEnd ? 1 : 0))
		{
			int h = dh == 0 ? end.Height : beginning.Height + (incrementH ? c : -c);
			int l = dl == 0 ? end.Length : beginning.Length + (incrementL ? c : -c);
			middleSquares.Add(m_squares[h, l]);
			c++;
		}
		return middleSquares;
	}

	/// <summary>
	/// The other portal of the board, or null. BoardAnalyzer calls it on its worker thread, so it
	/// only reads the squares' fields and compares plain references.
	/// </summary>
	public SquareController GetSiblingPortal(SquareController portal)
	{
		// foreach visits a two-dimensional array row by row, so among several other portals the
		// first in that order is returned.
		foreach (SquareController square in m_squares)
		{
			if (!ReferenceEquals(square, portal) && square.Type == SquareController.eType.Portal) return square;
		}
		return null;
	}

	public void CheckSquareAttack(eDirection direction, int strength)
	{
		if(m_currentPlayerHasAttacked)
			return;

		strength = GetSituationalStrength(strength);
			
		SquareController newTarget = GetHeightAndLength(direction, strength);

		// A target equal to the own square cancels, as a zero-strength aim does.
		if (newTarget.Height == m_currentPlayerSquare.Height && newTarget.Length == m_currentPlayerSquare.Length)
		{
			CancelAttack();
		}
		else
		{
			TryToAttackOnSquare(newTarget);
		}
	}

	public void CancelAttack()
	{
		if(m_currentAttackImage != null)
		{
			m_currentAttackImage.Close();
		}

		MenuManager.AttackPhase(false);
		
		DeactivateAllAccessible();
		if (!m_currentPlayerHasMoved) DisplayMovables();
		CurrentPlayer.ActivateBall(CurrentAttackRange > 0 && !m_currentPlayerHasAttacked, !m_currentPlayerHasMoved);
		StartCoroutine(RetractArrow());

		// Strength -1, not 0, keeps a pending InstantiateImageClickCR from creating a marker, and
		// None lets the next zero-strength aim start one.
		m_lastDirectionRequest = eDirection.None;
		m_lastStrengthRequest = -1;
	}
	
	private void MoveEvent(SquareController sq)
	{
		// The last flag tells whether the team's first character acted.
		if (MenuManager.UIPalaceController.cluePanel.CanRecord && CurrentPlayer.IsLocalPlayer)
		{
			MenuManager.UIPalaceController.cluePanel.creator.OnMove(sq.Height, sq.Length, CurrentPlayer.PlayerNbInTeam == 0);
		}
	}

	private void AttackEvent(SquareController sq)
	{
		if (MenuManager.UIPalaceController.cluePanel.CanRecord && CurrentPlayer.IsLocalPlayer)
		{
			MenuManager.UIPalaceController.cluePanel.creator.OnAttack(sq.Height, sq.Length, CurrentPlayer.PlayerNbInTeam == 0);
		}
	}

	private void SwitchEvent(bool mainChar)
	{
		// Unlike moves and attacks, switches are recorded whoever controls the current character.
		if (MenuManager.UIPalaceController.cluePanel.CanRecord)
		{
			MenuManager.UIPalaceController.cluePanel.creator.OnCharSwitch(mainChar);
		}
	}

	/// <summary>
	/// Returns true only when NetworkedMove was sent. Moves of two or more cells on either axis
	/// also need every square between to be free, not Empty, not Wall and unlocked.
	/// </summary>
	private bool TryToMoveOnSquare(SquareController choosed)
	{
		// While an Adventure dialog is open, long moves fail without any cross; one-cell moves are
		// unaffected.
		bool accessDialog = !(GameManager.GameMode == GameManager.eGameMode.Adventure && MenuManager.UIPalaceController.dialogs.DialogActive);

		// si la case appartient à un des déplacements possibles
		if (!SquareIsMovableOn(choosed))
		{
			ForbidAction(choosed, true);
			return false;
		}
		if (Mathf.Abs(choosed.Height - m_currentPlayerSquare.Height) >= 2 || Mathf.Abs(choosed.Length - m_currentPlayerSquare.Length) >= 2)
		{
			bool b = accessDialog;
			if(b)
				foreach (SquareController sq in GetMiddleSquares(m_currentPlayerSquare, choosed, false))
				{
					// This tests the starting square, so from Wings every middle square is skipped
					// and the jump passes over anything.
					if (m_currentPlayerSquare.Type == SquareController.eType.Wings) continue;
					if (sq.State != SquareController.eState.Free || sq.Type == SquareController.eType.Empty || sq.Type == SquareController.eType.Wall || sq.IsLocked)
					{
						// The loop continues after a refusal, so each blocking square gets its own
						// cross.
						ForbidAction(sq, true);
						b = false;
					}
				}
			if (b)
			{
				if (tutoTargets.ValidMove(choosed))
				{
					NetworkedMove(m_currentPlayerSquare, choosed);
				}
				else
				{
					MenuManager.UIPalaceController.dialogs.ShowLastHelp();
					return false;
				}
			}
			return b;
		}
		else
		{
			if (tutoTargets.ValidMove(choosed))
			{
				NetworkedMove(m_currentPlayerSquare, choosed);
				return true;
			}
			else
			{
				MenuManager.UIPalaceController.dialogs.ShowLastHelp();
				return false;
			}
		}
	}

	/// <summary>
	/// The first matching case wins: unattackable square (ignored on a Torch), pending tutorial
	/// move target, attack forbidden from the character's square, Torch, then tutorial validation.
	/// </summary>
	private void TryToAttackOnSquare(SquareController choosed)
	{
		// si la case appartient à l'ensemble des cases attaquables
		if (!SquareIsAttackable(choosed) && m_currentPlayerSquare.Type != SquareController.eType.Torch)
		{
			ForbidAction(choosed, false);
		}
		else if(tutoTargets.HasActiveMoveTarget)
		{
			MenuManager.UIPalaceController.dialogs.ShowLastHelp();
			ForbidAction(choosed, false);
		}
		else if(CurrentPlayer.currentOccupiedSquare.IsAt(LevelManager.LevelInfos.forbidAttack))
		{
			Debug.LogWarning("Attack is forbidden on this " + LevelManager.LevelInfos.forbidAttack + " (as part of the tutorial).");
			MenuManager.UIPalaceController.dialogs.ShowLastHelp();
			ForbidAction(choosed, false);
		}
		else if (m_currentPlayerSquare.Type == SquareController.eType.Torch)
		{
			// The attack goes ahead if any square up to and including the target is attackable;
			// crosses go on the others only when none is.
			bool canAttack = false;
			List<SquareController> wrongSquares = new List<SquareController>();
			foreach (SquareController middle in GetMiddleSquares(m_currentPlayerSquare, choosed, true))
			{
				if (SquareIsAttackable(middle)) canAttack = true;
				else wrongSquares.Add(middle);
			}

			if (!canAttack) 
			{	ForbidAction(wrongSquares, false);
				return;
			}
			
			Attack(choosed);
		}
		else if(tutoTargets.ValidAttack(choosed))
		{
			if(MenuManager.UIPalaceController != null)
				MenuManager.UIPalaceController.dialogs.ResetLastHelpBubble();
			if(m_currentPlayerHasMoved)
				m_hopCoroutines.SmoothStopCurrentHoping();

			Attack(choosed);
		}
		else
		{
			MenuManager.UIPalaceController.dialogs.ShowLastHelp();
			ForbidAction(choosed, false);
		}
	}

	private void Move(SquareController squareFrom, SquareController squareTo)
	{
		Debug.Log("Player " + m_currentPlayerIndex + " moves from " + squareFrom.ToStringLight() + " to " + squareTo.ToStringLight());

		if(MenuManager.UIPalaceController != null)
			MenuManager.UIPalaceController.dialogs.ResetLastHelpBubble();

		MoveEvent(squareTo);

		if(GameManager.Online)
		{
			m_debugText += "E" + m_currentTeam + "P" + m_currentPlayerNbInTeam + "Move : (" + squareTo.Height + ", " + squareTo.Length + ")\n";
		}

		// The hop stops abruptly here, while an attack after a move stops it smoothly.
		m_hopCoroutines.WildStopCurrentHoping();

		// The old square goes Down and m_currentPreviousSquare keeps it, before the new square
		// becomes Occupied and current.
		squareFrom.SetState(SquareController.eState.Down, true, true);

		squareTo.State = SquareController.eState.Occupied;
		m_currentPlayerSquare = squareTo;

		m_currentPreviousSquare = squareFrom;

		DeactivateAllAccessible();
		squareTo.SelectSquare(squareFrom, true);

		StartCoroutine(MoveCR(CurrentPlayer.gameObject, squareTo.transform.position));

        // This wait runs only in Adventure level 0, room 5, outside BinaryMode, while m_nbMoves is
        // at most 10.
        bool cond1 = GameManager.GameMode == GameManager.eGameMode.Adventure;
        bool cond2 = !GameManager.BinaryMode;
        bool cond3 = LevelManager.CurrentLevelNumber == 0 && LevelManager.CurrentRoomNumber == 5;
        bool cond4 = m_nbMoves <= 10;
        if (cond1 && cond2 && cond3 && cond4)
        {
            StartCoroutine(WaitForSkipAttackCR());
        }

		ReinitMoveImage();

		// On an Ankh square the ball no longer offers an attack.
		CurrentPlayer.ActivateBall(m_currentPlayerSquare.Type != SquareController.eType.Ankh && CurrentAttackRange > 0 && !m_currentPlayerHasAttacked, m_currentPlayerHasAttacked);
	}

	private void Attack(SquareController toAttack)
	{
		Debug.Log("Player " + m_currentPlayerIndex + " attacks on " + toAttack.ToStringLight());
		if(GameManager.Online)
		{
			m_debugText += "E" + m_currentTeam + "P" + m_currentPlayerNbInTeam + "Attack : (" + toAttack.Height + ", " + toAttack.Length + ")\n";
		}

		AttackEvent(toAttack);

		CurrentPlayer.ActivateBall(false, true);
		MenuManager.InActionChange(false);
		DeactivateAllAccessible();


		toAttack.SelectSquare(m_currentPlayerSquare, false);
		// The torch flag is read before the square becomes UsedTorch below, so this attack still
		// uses it; Cannon and Torch squares serve one attack each.
		StartCoroutine(AttackCR(CurrentPlayer.orbParent.position, toAttack, m_currentPlayerSquare.Type == SquareController.eType.Torch));

		if (m_currentPlayerSquare.Type == SquareController.eType.Cannon)
		{
			m_currentPlayerSquare.Type = SquareController.eType.UsedCannon;
		}
		else if (m_currentPlayerSquare.Type == SquareController.eType.Torch)
		{
			m_currentPlayerSquare.Type = SquareController.eType.UsedTorch;
		}

		m_currentPlayerHasAttacked = true;

		StartCoroutine(RetractArrow());
	}

	/// <summary>
	/// Shrinks the width linearly over 0.15 seconds, from 200 to 100 after 0.075 s, then
	/// ReinitMoveImage rebuilds the arrow.
	/// </summary>
	private IEnumerator RetractArrow()
	{
		if(m_arrowImage == null)
		{
			yield break;
		}

		float counter = 0;
		float startWidth = m_arrowImage.sizeDelta.x;

		while (counter < 0.15f)
		{
			m_arrowImage.sizeDelta = new Vector2(startWidth * (1 - counter / 0.15f), m_arrowImage.sizeDelta.y);
			counter += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}

		ReinitMoveImage();
	}
}
