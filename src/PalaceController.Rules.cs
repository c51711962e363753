using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Photon;
using UnityEngine.UI;
using UnityEngine.Events;
#if !UNITY_WSA_10_0 && !UNITY_WINRT
using System.Linq.Expressions;
#endif

/// <summary>
/// Classe principale d'un duel AI d'un palace
/// </summary>
public partial class PalaceController : PunBehaviour
{
    #region ACTIONS
    //=========================================================================//
    //////////////////////////////////ACTIONS//////////////////////////////////
    //=========================================================================//

    /// <summary>
    /// Vérifie qu’un mouvement s’est bien passé et s'il est légal, l'éxécute
    /// Indique s'il a fonctionné sous forme de booléen
    /// </summary>
    private bool CheckMove(SquareController moveTo)
    {
        //si la popup de Menu Manager.UIController existe et est en train d'être affichée, on ignore l'action du joueur
        if (MenuManager.UIPalaceController != null && MenuManager.UIPalaceController.dialogs.DialogActive)
            return false;

        //si le bubbleText est affiché, on ignore l'action du joueur
        if (TutorialBubbles.Instance.HasBubble)
            return false;

        if (moveTo == null)
            return false;

        List<SquareController> movablesOn;
        List<SquareController> notMovablesOn;
        PlayerCanMove(m_currentPlayerIndex, out movablesOn, out notMovablesOn);

        if (movablesOn != null && movablesOn.Contains(moveTo))
            return TryToMoveOnSquare(moveTo);
        else
            return false;
    }

    //raccourcis pour définir si une case est posable
    //condition : la case doit être libre, praticable et non verrouillée
    private bool SquareIsMovableOn(SquareController square)
    {
        return square.State == SquareController.eState.Free
            && square.Type != SquareController.eType.Empty
            && square.Type != SquareController.eType.Wall
            && square.Type != SquareController.eType.Peak
            && !square.IsLocked;
    }

    //raccourci pour définir si une case est attaquable
    private bool SquareIsAttackable(SquareController square)
    {
        bool result = square.Type != SquareController.eType.Empty
            && square.Type != SquareController.eType.Wall
            && square.State == SquareController.eState.Free
            && square.Type != SquareController.eType.Ankh;

        return result
            && !square.IsLocked
            && square.DoorType != SquareController.eDoor.Stair
            && square.DoorType != SquareController.eDoor.StairBinary
            && square.UnlockItem != SquareController.eUnlockItem.Key
            && square.UnlockItem != SquareController.eUnlockItem.Sapphire
            && square.Item != SquareController.eItem.Beetle
            && square.Item != SquareController.eItem.FireOrb;
    }

    //raccourcis pour définir si un joueur peut bouger
    //condition : au moins un mouvement possible n'est pas bloqué
    private bool PlayerCanMove(int index)
    {
        List<SquareController> movablesOn;
        List<SquareController> notMovablesOn;
        return PlayerCanMove(index, out movablesOn, out notMovablesOn);
    }

    //même raccourci avec plus d'infos
    //cette surcharge de méthode permet d'avoir accès aux listes même si le résultat est faux
    private bool PlayerCanMove(int index, out List<SquareController> movablesOn, out List<SquareController> notMovablesOn)
    {
        movablesOn = null;
        notMovablesOn = null;

        // If player is dead, he even can't try to move
        if (m_isDead[index])
            return false;

        movablesOn = new List<SquareController>();
        notMovablesOn = new List<SquareController>();

        SquareController playerSquare = m_allPlayersSquares[index];
        int range = GetMoveRange(playerSquare, index);

        //Cette boucle sert à chercher la position de toutes les cases entourant la joueur
        for (int w = -range; w <= range; w++) //width
        {
            for (int l = -range; l <= range; l++) //length
            {
                //Dans le if : Condition pour ignorer les cases qui ne sont ni en ligne ni en diagonale
                if (w != 0 && l != 0 && Mathf.Abs(w) != Mathf.Abs(l))
                    continue;

                //Empêcher le joueur de bouger en debors du plateau
                if (playerSquare.Height + w < 0 || playerSquare.Height + w >= m_gridHeight ||
                    playerSquare.Length + l < 0 || playerSquare.Length + l >= m_gridLength)
                {
                    continue;
                }

                //Case où est placée le joueur. On l'ignore
                if (w == 0 && l == 0)
                    continue;

                //Ignorer la case si elle ne peut pas avoir un mouvement posé dessus
                if(!SquareIsMovableOn(m_squares[playerSquare.Height + w, playerSquare.Length + l]))
                {
                    notMovablesOn.Add(m_squares[playerSquare.Height + w, playerSquare.Length + l]);
                    continue;
                }

                bool allowed = true;

                //si le joueur n'est pas sur des ailes, on vérifie les cases intermédiaires
                if (playerSquare.Type != SquareController.eType.Wings)
                {
                    //-----------------Chemin entre la case où le pion est actuellement et la case voisine
                    //On ajoute toutes les cases du milieu dans une liste
                    foreach (SquareController middleSquare in GetMiddleSquares(playerSquare, m_squares[playerSquare.Height + w, playerSquare.Length + l]))
                    {
                        //Si une des cases est posée on empêche le mouvement
                        //Si une case est un mur ou du vide on empêche au mouvement (au cas où.)
                        //Si une case a un détail ou est verrouillée on empêche le mouvement
                        if (middleSquare.State != SquareController.eState.Free || middleSquare.Type == SquareController.eType.Empty || middleSquare.Type == SquareController.eType.Wall
                            || middleSquare.Type == SquareController.eType.Void || middleSquare.DecoCase != SquareController.Decoration_Case.None || middleSquare.DecoWall != SquareController.Decoration_Wall.None || middleSquare.IsLocked)
                        {
                            allowed = false;
                        }
                    }
                }

                if (!allowed)
                    notMovablesOn.Add(m_squares[playerSquare.Height + w, playerSquare.Length + l]);
                else
                    movablesOn.Add(m_squares[playerSquare.Height + w, playerSquare.Length + l]);
            }
        }

        return movablesOn.Count != 0;
    }

    /// <summary>
    /// Utile seulement lors des redos
    /// </summary>
    private int GetMoveRange(PlayerController pc)
    {
        return GetMoveRange(pc.currentOccupiedSquare, GetPlayerControllerIndex(pc));
    }

    //raccourci de calcul des portée d'attaque
    private int GetAttackRange(PlayerController pc)
    {
        return GetAttackRange(pc.currentOccupiedSquare, GetPlayerControllerIndex(pc));
    }

    //unification du calcul des portée de mouvement
    private int GetMoveRange(SquareController square, int index)
    {
        int range = SquareController.GetMoveRange(square.Type);

        bool lessMoveCase = AIManager.CurrentAI == AIManager.eType.OneMoveLess || AIManager.CurrentAI == AIManager.eType.OneMoveAttackLess
            || AIManager.CurrentAI == AIManager.eType.CanMoveLessNotAttack;

        if (m_isFirstTurnOfGame && !m_hasMoved[index])
            range = 1;
        else if (GameManager.VsAI && !IndexIsPlayer(index))
        {
            if (lessMoveCase)
                range = Mathf.Max(1, range - 1);
        }

        return range;
    }

    //unification du calcul des portée d'attaques
    private int GetAttackRange(SquareController square, int index)
    {
        int range = SquareController.GetAttackRange(square.Type);

        bool lessAttackCase = AIManager.CurrentAI == AIManager.eType.OneAttackLess || AIManager.CurrentAI == AIManager.eType.OneMoveAttackLess;
        bool noAttackCase = AIManager.CurrentAI == AIManager.eType.CanNotAttack || AIManager.CurrentAI == AIManager.eType.CanMoveLessNotAttack;

        if (GameManager.VsAI && !IndexIsPlayer(index))
        {
            if (lessAttackCase)
                range = Mathf.Max(0, range - 1);
            else if (noAttackCase)
                range = 0;
        }

        return range;
    }

    //raccourci pour définir si un joueur peut attaquer
    //condition : au moins une case est attaquable
    private bool PlayerCanAttack(int index)
    {
        List<SquareController> attackablesOn, notAttackablesOn;
        return PlayerCanAttack(index, out attackablesOn, out notAttackablesOn);
    }

    //même raccourci avec plus d'infos
    //cette surcharge de méthode permet d'avoir accès aux listes même si le résultat est faux
    private bool PlayerCanAttack(int index, out List<SquareController> attackablesOn, out List<SquareController> notAttackablesOn)
    {
        attackablesOn = new List<SquareController>();
        notAttackablesOn = new List<SquareController>();

        SquareController playerSquare = m_currentPlayerSquare;
        int range = GetAttackRange(playerSquare, index);

        //Cette boucle sert à chercher la position de toutes les cases entourant la joueur
        for (int w = -range; w <= range; w++) //width
        {
            for (int l = -range; l <= range; l++) //length
            {
                //Dans le if : Condition pour ignorer les cases qui ne sont ni en ligne ni en diagonale
                if (w != 0 && l != 0 && Mathf.Abs(w) != Mathf.Abs(l))
                    continue;

                //Empêcher le joueur d'attaquer en debors du plateau

                if (playerSquare.Height + w < 0 || playerSquare.Height + w >= m_gridHeight ||
                    playerSquare.Length + l < 0 || playerSquare.Length + l >= m_gridLength)
                {
                    continue;
                }

                //Case où est placée le joueur. On l'ignore
                if (w == 0 && l == 0)
                    continue;

                //Ignorer la case si elle ne peut pas être attaquée
                if(!SquareIsAttackable(m_squares[playerSquare.Height + w, playerSquare.Length + l]))
                {
                    notAttackablesOn.Add(m_squares[playerSquare.Height + w, playerSquare.Length + l]);
                    continue;
                }

                attackablesOn.Add(m_squares[playerSquare.Height + w, playerSquare.Length + l]);
            }
        }

        return attackablesOn.Count != 0;
    }
    #endregion

    #region DEATH
    //=========================================================================//
    ///////////////////////////////////DEATH///////////////////////////////////
    //=========================================================================//

    /// <summary>
    /// Vérifie si au moins une équipe est morte
    /// </summary>
    private bool OneTeamIsDead()
    {
        if (!m_binaryMode)
        {
            if (m_hasOpponent)
                return m_isDead[0] || (solo1v2 && m_isDead[2] && m_isDead[1]) || (!solo1v2 && m_isDead[1]);
            else
                return m_isDead[0];
        }   
        else
        {
            if (m_hasOpponent)
                return (m_isDead[0] && m_isDead[1]) || (m_isDead[2] && m_isDead[3]);
            else
                return m_isDead[0] && m_isDead[1];
        }
    }

    /// <summary>
    /// Vérifie si l'adversaire a perdu.
    /// </summary>
    /// <returns>Renvoie true si l'adversaire est mort</returns>
    public bool AITeamIsDead()
    {
        if (!m_hasOpponent)
        {
            Debug.LogWarning("Not pertinent to check if AI team is dead, there is no opponent");
            return true;
        }

        return !m_binaryMode ? m_isDead[1] && (!solo1v2 || m_isDead[2]) : m_isDead[2] && m_isDead[3];
    }

    /// <summary>
    /// Vérifie si le joueur local a perdu
    /// </summary>
    private bool PlayerTeamIsDead()
    {
        if (!GameManager.VsAI)
        {
            Debug.LogError("Not supposed to be called on match not VS AI");
            return false;
        }

        return !m_binaryMode ? m_isDead[0] : m_isDead[0] && m_isDead[1];
    }
	
	/// <summary>
	/// Vérifie si un des personnages du joueur local est mort (spécifique à l'aventure)
	/// </summary>
	public bool AtLeastOneCharacterOfPlayerTeamIsDead()
	{
        if (!GameManager.VsAI)
        {
            if (GameManager.GameMode != GameManager.eGameMode.Duel)
            {
                Debug.LogError("Not supposed to be called on match not VS AI");
                return false;
            }
        }
		
        if (GameManager.GameMode == GameManager.eGameMode.Adventure || GameManager.GameMode == GameManager.eGameMode.Secret)
        {
            if (m_binaryMode)
            {
                //Utilisé pour First1v-4v, normalement ne doit pas affecter le F2
                return (m_isDead[0] && !m_stair.Exists(x => x == m_allPlayersSquares[0])) 
                    || (m_isDead[1] && !m_stair.Exists(x => x == m_allPlayersSquares[1]));
            }
        }
		
        return !m_binaryMode ? m_isDead[0] : m_isDead[0] || m_isDead[1];
	}
	
	/// <summary>
	/// Vérifie si un des personnages de l'IA est mort (spécifique à l'aventure)
	/// </summary>
	private bool AtLeastOnCharacterOfAITeamIsDead()
	{
        if (!GameManager.VsAI)
        {
            Debug.LogError("Not supposed to be called on match not VS AI");
            return false;
        }

        return !m_binaryMode ? m_isDead[1] : m_isDead[2] || m_isDead[3];
	}

    /// <summary>
    /// Vérifie si le joueur local a perdu
    /// </summary>
    private bool LocalTeamIsDead()
    {
        if (!GameManager.Online && !GameManager.Local)
        {
            Debug.LogWarning("Online ? " + GameManager.Online + ". Local ? " + GameManager.Local);
            return false;
        }

        if (m_playerHasAbandoned || OpponentHasAbandoned)
            return m_playerHasAbandoned;

        if (!m_binaryMode)
        {
            //Ce calcul permet de vérifier si le joueur matirel est perdant quelque soit qu'il soit local ou online. Cette méthode ne devrait
            // PAS fonctionner si le joueur n'a pas de pion à lui ! Un faux positif pourrait apparaître. Dans ce cas là, utiliser PlayerWon()
            bool result = (m_isDead[0] && (GameManager.Local || m_allPlayersController[0].IsLocalPlayer)) ||
                          (!GameManager.Local && m_isDead[1] && m_allPlayersController[1].IsLocalPlayer);

            return result;
        }
        else
        {
            bool localIsFirst = GameManager.Local || (m_allPlayersController[0].IsLocalPlayer && m_allPlayersController[1].IsLocalPlayer);
            bool localIsSecond = !GameManager.Local && m_allPlayersController[2].IsLocalPlayer && m_allPlayersController[3].IsLocalPlayer;

            //Ce calcul permet de vérifier si le joueur matirel est perdant quelque soit qu'il soit local ou online. Cette méthode ne devrait
            // PAS fonctionner si le joueur n'a pas de pion à lui ! Un faux positif pourrait apparaître. Dans ce cas là, utiliser PlayerWon()
            bool result = (m_isDead[0] && m_isDead[1] && localIsFirst) ||
                          (m_isDead[2] && m_isDead[3] && localIsSecond);

            return result;
        }
    }

    /// <summary>
    /// Vérifier si l'adversaire a perdu.
    /// Ne pas confondre Distant et Online
    /// </summary>
    /// <returns>Renvoie true si l'adversaire a perdu</returns>
    private bool OpponentTeamIsDead()
    {
        if (!GameManager.Online && !GameManager.Local)
        {
            Debug.LogWarning("Online ? " + GameManager.Online + ". Local ? " + GameManager.Local);
            return false;
        }

        if (m_playerHasAbandoned || OpponentHasAbandoned)
            return OpponentHasAbandoned;

        if (!m_binaryMode)
        {
            //Ce calcul permet de vérifier si le joueur adverse a perdu. Cette méthode ne devrait PAS fonctionner 
            //si le joueur n'a pas le pion du joueur local ! Un faux positif pourrait apparaître. Dans ce cas là, utiliser OpponentWon()
            bool result = (m_isDead[0] && !m_allPlayersController[0].IsLocalPlayer) ||
                          (m_isDead[1] && !m_allPlayersController[1].IsLocalPlayer);
            return result;
        }
        else
        {
            //Ce calcul permet de vérifier si le joueur adverse a perdu. Cette méthode ne devrait PAS fonctionner 
            //si le joueur n'a pas le pion du joueur local ! Un faux positif pourrait apparaître. Dans ce cas là, utiliser OpponentWon()
            bool result = (m_isDead[0] && m_isDead[1] && !m_allPlayersController[0].IsLocalPlayer && !m_allPlayersController[1].IsLocalPlayer) ||
                          (m_isDead[2] && m_isDead[3] && !m_allPlayersController[2].IsLocalPlayer && !m_allPlayersController[3].IsLocalPlayer);
            return result;
        }
    }

    /// <summary>
    /// Vérifie si le joueur est vivant. Renvoie faux s'il est mort ou que le joueur
    /// n'est pas dans la liste AllPlayers
    /// </summary>
    public bool PlayerIsAlive(PlayerController playerSkin)
    {
        int i = 0;
        foreach (PlayerController player in this.AllPlayers)
        {
            if (playerSkin == player)
                return !m_isDead[i];

            i++;
        }

        return false;
    }

    /// <summary>
    /// Indique si le joueur local a gagné
    /// </summary>
    public bool PlayerWon()
    {
        if (GameManager.Local)
            return false;

        if (GameManager.VsAI)
            return !PlayerTeamIsDead();
        else if (GameManager.Online)
            return !LocalTeamIsDead();

        Debug.LogError("Cas non prévu");
        return false;
    }

    /// <summary>
    /// Tue un personnage : animation de mort, jauge grisée, puis il compte comme mort.
    /// Dans une salle marquée ignoreAIDeath, les personnages de l'IA ne meurent pas.
    /// </summary>
    private void Die(int index)
    {
        if ((GameManager.GameMode == GameManager.eGameMode.Adventure || GameManager.GameMode == GameManager.eGameMode.Secret)
            && LevelManager.LevelInfos.ignoreAIDeath && !IndexIsPlayer(index))
            return;

        m_allPlayersController[index].End(false);
        m_allPlayersController[index].GreyedOut(true);
        FakeDeath(index);
    }

    /// <summary>
    /// Compte un personnage comme mort sans le tuer à l'écran (l'IA qui part par un faux escalier)
    /// </summary>
    public void FakeDeath(int index)
    {
        m_isDead[index] = true;
    }

    #endregion

    #region MISSED TURN
    //=========================================================================//
    /////////////////////////////////MISSED TURN///////////////////////////////
    //=========================================================================//

    /// <summary>
    /// Méthode utile pour savoir si le joueur peut attaquer quand il est en train de jouer
    /// </summary>
    private bool CanAttackAfterMove()
    {
        return !m_currentPlayerHasAttacked && m_currentPlayerSquare.Type != SquareController.eType.Ankh;
    }

    /// <summary>
    /// Renvoie vrai si le joueur n'a pas fait son action mais a fait son mouvement.
    /// Renvoie faux si le jeu n'est pas binaire, si le personnage est déjà actif ou déjà mort
    /// </summary>
    private bool CanSwitchCharacterAfterMove()
    {
        return m_binaryMode && PartnerPlayer != null && (!m_partnerPlayerHasAttacked || m_attackLocked)
            && !m_partnerPlayerHasMoved && !m_partnerIsDead;
    }

    /// <summary>
    /// Méthode utile pour savoir si le joueur peut bouger quand il est en train de jouer
    /// </summary>
    private bool CanMoveAfterAttack()
    {
        return !m_currentPlayerHasMoved;
    }

    /// <summary>
    /// Renvoie true si le joueur n'a pas encore fait d'action mais a fait son mouvement
    /// </summary>
    private bool CanSwitchCharacterAfterAttack()
    {
        return m_binaryMode && PartnerPlayer != null && (!m_partnerPlayerHasAttacked || m_attackLocked)
            && !m_partnerPlayerHasMoved && !m_partnerIsDead;
    }

    /// <summary>
    /// Utile dans les Redo surtout. Indique si on est au milieu d’un tour (mouvement seul ou attaque seul)
    /// Renvoie TRUE si c’est le cas
    /// </summary>
    public bool IsInMiddleOfTurn()
    {
        if (m_hasAttacked == null || m_hasMoved == null)
        {
            Debug.LogWarning("m_hasAttacked and/or m_hasMoved is null. Is game initiliazing ?");
            return false;
        }

        if (!m_binaryMode)
            return m_currentPlayerHasAttacked ^ m_currentPlayerHasMoved;

        return !(!m_currentPlayerHasAttacked && !m_currentPlayerHasMoved && !m_partnerPlayerHasAttacked && !m_partnerPlayerHasMoved) &&
            !(m_currentPlayerHasAttacked && m_currentPlayerHasMoved && m_partnerPlayerHasAttacked && m_partnerPlayerHasMoved);
    }

    /// <summary>
    /// Méthode bien pratique utile partout pour tester si un index appartient au joueur
    /// </summary>
    private bool IndexIsPlayer(int index)
    {
        return !m_binaryMode ? index == 0 : index == 0 || index == 1;
    }

    /// <summary>
    /// Vérifie si le joueur peut passer son tour après avoir fait un mouvement.
    /// Passe son tour si c'est le cas, sinon affiche un message de confirmation
    /// </summary>
    private void CheckEndTurn()
    {
        //On vérifie si le joueur a déjà fait un mouvement, ou bien s'il n'a pas de case disponible
        bool hasEnded = m_currentPlayerHasMoved || !PlayerCanMove(m_currentPlayerIndex);

        //S'il joue en binaire, on vérifie les mêmes conditions pour son partenaire
        bool partnerTurnEnded = !m_binaryMode || m_partnerPlayerHasMoved || m_partnerIsDead || !PlayerCanMove(m_parterPlayerIndex);

        //Si les conditions des deux joueurs sont remplies, on termine le tour
        if (hasEnded && partnerTurnEnded)
            ManualEndTurn();
        else
        {
            GameManager.PalaceIsLocked = true;
            bool sinned = MenuManager.UIPalaceController? MenuManager.UIPalaceController.ScreenIsSpun : false;
            MenuManager.DisplayChoiceMessage("EXAMPLES_MOVES", "EXAMPLES_TITLE", SuicideResponse, UI_InfoPanelController.eMainChoice.Suicide, sinned);
        }
    }

    /// <summary>
    /// A appeler seulement à la fin d'un tour.
    /// Envoie un appel rpc pour signaler aux joueurs que le tour est terminé pour qu'ils puissent prendre leur tour
    /// </summary>
    private void ManualEndTurn()
    {
        if (GameManager.GameMode == GameManager.eGameMode.Construction)
        {
            m_previousStates = Utils.SpecialPush(m_previousStates, m_currentState, 10);
            m_currentState = GenerateGameState();
        }

        NetworkedEndTurn.Invoke();
    }

    /// <summary>
    /// Coroutine utilsée pour mettre fin au tour actuel et commencer celui suivant
    /// </summary>
    private void EndTurn()
    {
        StartCoroutine(EndTurnCR());
    }

    /// <summary>
    /// Coroutine utilsée pour mettre fin au tour actuel et commencer celui suivant
    /// </summary>
    private IEnumerator EndTurnCR()
    {
        WaitingForEndTurn = true;

        //On attend la fin des dialogues avant de passer aux stats "post turn"
        while (MenuManager.UIPalaceController.dialogs.DialogActive)
            yield return null;

        WaitingForEndTurn = false;

        m_constructionAIIsPlaying = false;

        if (GameManager.GameMode == GameManager.eGameMode.Adventure && IndexIsPlayer(m_currentPlayerIndex))
        {
            if (LevelManager.PlayerIsCurrentlyInHisLastRoom())
            {
                int nbMoves = SaveManager.AdventureSaveInfo.GetTotalMovesLastRoom(GameManager.BinaryMode) + 1;
                SaveManager.AdventureSaveInfo.SetTotalMovesLastRoom(GameManager.BinaryMode, nbMoves);
            }
            U_Analytics.SetLastTryMovesLastRoom(GameManager.BinaryMode, U_Analytics.GetLastTryMovesLastRoom(GameManager.BinaryMode) + 1);
        }

        m_nbActions += 2;

        //En mode binaire, on retire le grisé des deux personnages
        if (GameManager.BinaryMode)
        {
            if (PartnerPlayer)
            {
                PartnerPlayer.GreyedOut(false);
            }
            if(CurrentPlayer)
            {
                CurrentPlayer.GreyedOut(false);
            }
        }

        MenuManager.AttackPhase(false);
        DeactivateAllAccessible();
        if (CurrentPlayer)
        {
            CurrentPlayer.ActivateBall(false, true);
        }

        if (GameManager.GameMode == GameManager.eGameMode.Construction)
        {
            m_nbMoves++;
        }

        UpdateUpperPanel();
        CheckDisplayBubbleText();

        m_hopCoroutines.SmoothStopCurrentHoping();
        m_waitingForEndTurn = false;

        if (m_currentPreviousSquare == m_currentPlayerSquare)
        {
            TestDeath(m_currentPlayerIndex);
        }

        if (m_binaryMode && !m_partnerPlayerHasMoved && !m_partnerIsDead)
        {
            TestDeath(m_parterPlayerIndex);
        }

        bool gameIsEnding = false;

        //Dans le mode duel, s'il n'y a plus de joueur vivant, on affiche la fin
        if (GameManager.GameMode == GameManager.eGameMode.Duel &&
            OneTeamIsDead())
        {
            StartCoroutine(EndDuelGameCR());
            gameIsEnding = true;
        }

		//Dans le mode construction, s'il n'y a plus de joueur vivant, on affiche le game over pour le constructeur seulement
        if (GameManager.GameMode == GameManager.eGameMode.Construction && OneTeamIsDead())
        {
            MenuManager.OpponentTurn(true);
            gameIsEnding = true;
            GameManager.PalaceIsLocked = true;
        }
        //Dans le mode aventure/secret, si le joueur meurt, on affiche la popup de fins
        else if (GameManager.GameMode == GameManager.eGameMode.Adventure || GameManager.GameMode == GameManager.eGameMode.Secret) 	 
        {
			bool playerIsDead;

            if (m_binaryMode)
            {
				if (LevelManager.LevelInfos.duelRoom)
					playerIsDead = PlayerTeamIsDead();
				else
					playerIsDead = AtLeastOneCharacterOfPlayerTeamIsDead(); //Utilisé pour First1v-4v, normalement ne doit pas affecter le F2
			}
			else
				playerIsDead = PlayerTeamIsDead();
			
			if (playerIsDead)
			{
				LoseAdventureOrSecretGame();
				gameIsEnding = true;
			}
			//Lorsque l'IA est morte dans une salle de duel, on affiche la popup de conclusion et on arrête tout
            else if(LevelManager.LevelInfos.duelRoom && AITeamIsDead() && m_nbTeams > 1)
            {
                WinAdventureGame();
                gameIsEnding = true;
            }
		}
		
		if(!gameIsEnding)
		{
			if ((GameManager.GameMode == GameManager.eGameMode.Adventure || GameManager.GameMode == GameManager.eGameMode.Secret) 
				&& m_hasOpponent && AITeamIsDead()) //Mode Adventure Secret first 2
			{
				OnKillEnemiesInAdventure();
			}
			else if ((GameManager.GameMode == GameManager.eGameMode.Adventure || GameManager.GameMode == GameManager.eGameMode.Secret) 
				&& m_hasOpponent && AtLeastOnCharacterOfAITeamIsDead() && GameManager.BinaryMode) //Mode Adventure Secret first 1v2 ou seconde
			{
				OnPlayerDeath();
			}

			OnNextTurn();
		}

        if(CurrentPlayer)
        {
            if (!CurrentPlayer.Vizir.shadow)
            {
                CurrentPlayer.ActivateBall(m_currentPlayerSquare.Type != SquareController.eType.Ankh && CurrentAttackRange > 0 && !m_currentPlayerHasAttacked, CurrentMoveRange > 0);
            }
            else //Cas où le vizir focus une ombre et intervertit les couleurs
            {
				CurrentPlayer.ActivateBall(false, false);
            }
        }

        //Si le jeu est local et 1v1, on fait apparaitre le bouton suivant à la fin d'un tour
        if(GameManager.GameMode == GameManager.eGameMode.Duel && GameManager.Local)
        {
            MenuManager.SpinLocalGame();
        }

        if (GameManager.GameMode == GameManager.eGameMode.Construction)
            MenuManager.UIConstructionController.m_previousMoveButton.interactable = true;
	}

    private void TestDeath(int index)
    {
        if ((GameManager.GameMode != GameManager.eGameMode.Adventure && GameManager.GameMode != GameManager.eGameMode.Secret) || !ignoreDeath)
        {
            Die(index);
        }
        else if (ignoreDeath)
        {
            ignoreDeath = false;
        }
    }

    /// <summary>
    /// Donne le tour à l'équipe suivante qui a encore un personnage vivant, remet à zéro les
    /// actions du tour, le chrono et les jauges, et fait jouer l'IA si c'est son tour
    /// </summary>
    private void OnNextTurn()
    {
        if (m_triggerSuddenDeath)
        {
            m_triggerSuddenDeath = false;
            EnableSuddenDeath(true);
        }

        for (int i = 0; i < m_hasMoved.Length; i++)
        {
            m_hasMoved[i] = false;
            m_hasAttacked[i] = m_attackLocked && IndexIsPlayer(i);
        }

        do
            m_currentTeam = (m_currentTeam + 1) % m_nbTeams;
        while (m_isDead[m_currentTeam * m_nbPlayersPerTeam] && m_isDead[(m_currentTeam + 1) * m_nbPlayersPerTeam - 1]);

        //En binaire, l'équipe commence avec son personnage vivant
        if (m_isDead[m_currentTeam * m_nbPlayersPerTeam + m_toUsePlayerBinary[m_currentTeam]])
            m_toUsePlayerBinary[m_currentTeam] = m_nbPlayersPerTeam - 1 - m_toUsePlayerBinary[m_currentTeam];
        m_currentPlayerNbInTeam = m_toUsePlayerBinary[m_currentTeam];
        m_currentPreviousSquare = m_currentPlayerSquare;

        m_timePerTurn = ((m_binaryMode && !m_partnerIsDead) ? m_basicTimerPerTurn * 2f : m_basicTimerPerTurn) / (suddenDeath ? 6f : 1f);
        m_countDown = m_timePerTurn;

        if (IndexIsPlayer(m_currentPlayerIndex))
            tutoTargets.OnNewTurn();
        MenuManager.UpdateInfoRelativeToInitiativePlayer(CurrentPlayer.IsLocalPlayer, true);
        GraphicalNewPlayerInitiative(true, 0f, true);
        DisplayMovables();
        if (GameManager.GameMode == GameManager.eGameMode.Duel && GameManager.Local || GameManager.GameMode == GameManager.eGameMode.Construction)
            ActivateActiveCharacterAuras();
        UpdateGauges(true);

        if (GameManager.VsAI && !IndexIsPlayer(m_currentPlayerIndex))
            AskAIToPlay();
    }

    /// <summary>
    /// Met à jour l'affichage du numéro de tour
    /// </summary>
   private void UpdateUpperPanel()
    {
        //Dans les différents modes, on met à jour l'affichage du tour quand il le faut
        bool playerEndedTurnInAdventure = (GameManager.GameMode == GameManager.eGameMode.Adventure || GameManager.GameMode == GameManager.eGameMode.Secret)
            && IndexIsPlayer(m_currentPlayerIndex);

        if (GameManager.GameMode == GameManager.eGameMode.Duel || playerEndedTurnInAdventure)
        {
            MenuManager.UpdateTurnNumber(++m_nbMoves, CurrentPlayer.IsLocalPlayer);

            //Utilisé pour vérifier les incohérences dans les ctaégorisations de tours
            if (GameManager.Online)
            {
                if (m_nbMoves % 2 == 0)
                    m_debugText += m_nbMoves / 2 + ".============";
                else
                    m_debugText += "------------";

                Debug.Log(m_debugText);
                m_debugText = string.Empty;
            }
        }
    }

    #endregion

    #region BUBBLES TEXT
    //=========================================================================//
    /////////////////////////////BUBBLES TEXT////////////////////////Q////////
    //=========================================================================//

    /// <summary>
    /// Permet de laisser un moment à la bulle de texte pour s'afficher avant de mourir
    /// </summary>
    private void AllowDeath()
    {
        waitBeforeDeath = false;
    }

    /// <summary>
    /// Méthode pour afficher les textes répliques de mort d'un joueur
    /// </summary>
    private void OnPlayerDeath()
    {
        //Contextes binaires
        if (GameManager.BinaryMode)
        {
            //Si ce n'est pas une salle à deux joueurs, on ignore la méthode
            if (AllPlayers.Length != 4)
                return;

            if (m_isDead[0] && !m_isDead[1] && LevelManager.LevelInfos.stifleText_own1 != null)
            {
                waitBeforeDeath = true;
                MenuManager.UIPalaceController.DisplayBubbleText(LevelManager.LevelInfos.stifleText_own1, false, AllowDeath);
                LevelManager.LevelInfos.stifleText_own1 = null;
                LevelManager.LevelVariation = "_a";
            }

            if (m_isDead[1] && !m_isDead[0] && LevelManager.LevelInfos.stifleText_own2 != null)
            {
                waitBeforeDeath = true;
                MenuManager.UIPalaceController.DisplayBubbleText(LevelManager.LevelInfos.stifleText_own2, false, AllowDeath);
                LevelManager.LevelInfos.stifleText_own2 = null;
                LevelManager.LevelVariation = "_b";
            }

            if (m_isDead[2] && !m_isDead[3] && LevelManager.LevelInfos.stifleText1 != null)
            {
                AlterStifleTexts();
                waitBeforeDeath = true;
                MenuManager.UIPalaceController.DisplayBubbleText(LevelManager.LevelInfos.stifleText1, false, AllowDeath);
                LevelManager.LevelInfos.stifleText1 = null;
            }

            if (m_isDead[3] && !m_isDead[2] && LevelManager.LevelInfos.stifleText2 != null)
            {
                AlterStifleTexts();
                waitBeforeDeath = true;
                MenuManager.UIPalaceController.DisplayBubbleText(LevelManager.LevelInfos.stifleText2, false, AllowDeath);
                LevelManager.LevelInfos.stifleText2 = null;
            }
        }
        //Contexte 1v2
        else if (solo1v2)
        {
            if (m_isDead[1] && LevelManager.LevelInfos.stifleText1 != null)
            {
                waitBeforeDeath = true;
                MenuManager.UIPalaceController.DisplayBubbleText(LevelManager.LevelInfos.stifleText1, false, AllowDeath);
                LevelManager.LevelInfos.stifleText1 = null;
            }

            if (m_isDead[2] && LevelManager.LevelInfos.stifleText2 != null)
            {
                waitBeforeDeath = true;
                MenuManager.UIPalaceController.DisplayBubbleText(LevelManager.LevelInfos.stifleText2, false, AllowDeath);
                LevelManager.LevelInfos.stifleText2 = null;
            }
        }
    }

    /// <summary>
    /// Quand un personnage du joueur est déjà tombé (variante _a ou _b), les répliques de mort de
    /// l'IA prennent leur version alternative
    /// </summary>
    private void AlterStifleTexts()
    {
        LevelManager.LevelInfo infos = LevelManager.LevelInfos;
        bool alt1 = LevelManager.LevelVariation == "_a";
        if (!alt1 && LevelManager.LevelVariation != "_b")
            return;

        if (infos.stifleText1 != null)
            infos.stifleText1 = (alt1 ? infos.stifleText1_alt1 : infos.stifleText1_alt2) ?? infos.stifleText1;
        if (infos.stifleText2 != null)
            infos.stifleText2 = (alt1 ? infos.stifleText2_alt1 : infos.stifleText2_alt2) ?? infos.stifleText2;
    }

    /// <summary>
    /// Les ennemis sont morts : leur réplique de mort est dite une fois, et la victoire l'attend
    /// </summary>
    private void OnKillEnemiesInAdventure()
    {
        hasDeathDialog = LevelManager.LevelInfos.stifleText != null;
        if (!hasDeathDialog)
            return;

        MenuManager.UIPalaceController.DisplayBubbleText(LevelManager.LevelInfos.stifleText);
        LevelManager.LevelInfos.stifleText = null;
    }

    /// <summary>
    /// true si un personnage doit apparaître à ce tour (showPlayer), false s'il doit disparaître
    /// (hidePlayer), null sinon. Les deux valeurs sont : joueur, tour.
    /// </summary>
    public bool? PollCharacterHideShow()
    {
        LevelManager.LevelInfo infos = LevelManager.LevelInfos;
        if (infos.showPlayerOnTurn != null && infos.showPlayerOnTurn[1] == m_nbMoves)
            return true;
        if (infos.hidePlayerOnTurn != null && infos.hidePlayerOnTurn[1] == m_nbMoves)
            return false;
        return null;
    }

    /// <summary>
    /// Cache le personnage prévu (sa case se libère) ou réserve sa case pour qu'il apparaisse.
    /// Renvoie false si rien n'a changé.
    /// </summary>
    public bool HideOrShowCharacter(bool? appear)
    {
        m_glitchedPlayer = null;
        if (appear == null)
            return false;

        int index = GetPlayerControllerIndex(((bool)appear ? LevelManager.LevelInfos.showPlayerOnTurn : LevelManager.LevelInfos.hidePlayerOnTurn)[0]);
        PlayerController player = m_allPlayersController[index];
        if ((bool)appear)
        {
            if (player.Visible || m_allPlayersSquares[index].State != SquareController.eState.Free)
                return false;
            m_allPlayersSquares[index].State = SquareController.eState.Occupied;
        }
        else
        {
            if (!player.Visible)
                return false;
            player.Visible = false;
            m_allPlayersSquares[index].State = SquareController.eState.Free;
        }
        m_glitchedPlayer = player;
        return true;
    }

    private PlayerController m_glitchedPlayer;

    /// <summary>
    /// Effet de glitch pendant lequel le personnage qui apparaît ou disparaît clignote. Sans
    /// personnage concerné, il n'y a de glitch que s'il est forcé.
    /// </summary>
    public void Glitch(bool? appear, bool forceGlitch)
    {
        if (appear != null || forceGlitch)
            StartCoroutine(GlitchCR(appear == null ? null : m_glitchedPlayer, appear == true));
    }

    private IEnumerator GlitchCR(PlayerController player, bool appear)
    {
        isGlitching = true;
        m_glitchedPlayer = null;
        MenuManager.UIPalaceController.dialogs.ShowGlitchEffect(true);
        for (int i = 0; i < 8; i++)
        {
            if (player != null)
                player.Visible = (i % 2 == 0) == appear;
            yield return new WaitForSeconds(0.15f);
        }
        if (player != null)
            player.Visible = appear;
        MenuManager.UIPalaceController.dialogs.ShowGlitchEffect(false);
        isGlitching = false;
    }

    /// <summary>
    /// Un dialogue passé n'atteint pas sa dernière page, où le personnage prévu disparaît
    /// </summary>
    public void ForceCharacterToHide()
    {
        if (PollCharacterHideShow() == false)
            HideOrShowCharacter(false);
    }

    /// <summary>
    /// Méthode pour afficher les textes de son instuction à atteindre avant de jouer
    /// </summary>
    private void CheckDisplayBubbleText()
    {
        //Si le nombre de tours dépasse le nombre du limit turn, on affiche le texte éventuel et on lance la routine de défaite
        if (m_nbMoves + 1 > m_limitTurn && m_limitTurn > 0)
        {
            if (LevelManager.LevelInfos.lostTooManyMoves != null && LevelManager.LevelInfos.lostTooManyMoves.Length > 0)
                MenuManager.UIPalaceController.DisplayBubbleText(LevelManager.LevelInfos.lostTooManyMoves);

            StartCoroutine(LostGameOnTurnLimit());
        }

        if (m_nbMoves == m_nbTurnsText && m_nbTurnsText > 0)
        {
            MenuManager.UIPalaceController.DisplayBubbleText(m_turnsText);
            m_turnsText = null;
        }
    }

    private IEnumerator LostGameOnTurnLimit()
    {
        Debug.Log("Lost by turn limit");
        GameManager.PalaceIsLocked = true;
        GameManager.IsPausing = true;
        MenuManager.UIPalaceController.PlayerSuddenDeathStartFX();
        yield return new WaitForSeconds(1f);

        while (MenuManager.UIPalaceController.dialogs.DialogActive)
            yield return null;

        CollapsePalace(!GameManager.WinOnDeath);

        if (GameManager.WinOnDeath)
        {
            yield return new WaitForSeconds(.5f);
            WinAdventureGame();
        }
        else
        {
            yield return new WaitForSeconds(2f);
            MenuManager.UIPalaceController.dialogs.questAnims.GameOver();
        }
    }

    /// <summary>
    /// Effondre toutes les cases qui peuvent l'être ; avec killPlayers, aussi celles des
    /// personnages, qui meurent
    /// </summary>
    private void CollapsePalace(bool killPlayers)
    {
        foreach (SquareController square in m_squares)
        {
            if (square.CanBeCollapsed && (killPlayers || square.State != SquareController.eState.Occupied))
                square.SetState(SquareController.eState.Down, true, true);
        }

        for (int i = 0; killPlayers && i < m_isDead.Length; i++)
        {
            if (!m_isDead[i])
                Die(i);
        }
    }
    #endregion

    #region SECRET ROOM
    //=========================================================================//
    ///////////////////////////////SECRET ROOM/////////////////////////////////
    //=========================================================================//

    /// <summary>
    /// Méthode pour marquer la fin d'une salle secrète : bravo ! / game over / tape une touche
    /// </summary>
    public void EndSecretRoom()
    {
        StartCoroutine(EndSecretRoomCR());
        MenuManager.UIPalaceController.canvasAnimator.SetBool("PermaShake", false);
    }

    /// <summary>
    /// Coroutine pour ajouter crédits ou lettre et déverouiller un achievement puis attendre que le joueur valide sa victoire
    /// </summary>
    private IEnumerator EndSecretRoomCR()
    {
        //Eteint la flamme donc désactive le bouton suivant
        CurrentPlayer.ActivateBall(false, false);
        CurrentPlayer.DestroyOrb();
        MenuManager.SkipTarget = MenuManager.skipTargets[GameManager.eGameMode.Secret];
        yield return new WaitForSeconds(0.66f);//on attend un peu l'animation du menu

        //on attend que le menu affichant la fin du niveau disparaisse
        while (MenuManager.UIPalaceController.dialogs.questAnims.secretUnlocked.activeInHierarchy)
            yield return null;

        //afficher la fin du niveau si dialogue de fin il y a
        if (LevelManager.LevelInfos.doorText != null)
        {
            MenuManager.UIPalaceController.DisplayBubbleText(LevelManager.LevelInfos.doorText);
            //on attend que le dialogue soit terminé
            MenuManager.UIPalaceController.dialogs.LockForSecrets = true;
            while (MenuManager.UIPalaceController.dialogs.LockForSecrets)
                yield return null;
        }

        yield return new WaitForSeconds(0.4f);
        MenuManager.UIPalaceController.UpdateUIPalaceToReward();

        if (!SaveManager.PlayerSaveInfo.HasFinishedSecret(LevelManager.CurrentSecretNumber))
        {
            MonoSingleton<Success_Manager>.instance.IncrementSuccess(eSuccess.PuzzlesSolved, 1);

            SaveManager.PlayerSaveInfo.FinishSecret(LevelManager.CurrentSecretNumber);

            //donne le vizir bonus
            if (LevelManager.CurrentSecretNumber == 29)
                ItemSaveWrapper.UnlockVizir(34);

            U_Analytics.FinishEnigme(LevelManager.CurrentSecretNumber);
        }

        //desactive le forcing qui permet de rejouer toujours le premier niveau d'histoire
        GameManager.ForceStory = false;
        GameManager.ForceSoloMode = false;
    }
    #endregion

    #region END GAME
    //=========================================================================//
    /////////////////////////////////END GAME//////////////////////////////////
    //=========================================================================//

    /// <summary>
    /// Permet d'ajouter à jour les stats d'une partie gagné ou perdu, selon le cas
    /// </summary>
    private void HandleStatsGame()
    {
        if (GameManager.Online && NetworkManager.Ranked)
        {
            bool localIsDead = LocalTeamIsDead();
            SaveManager.RoomInfo roomInfo = SaveManager.LoadRoomInfo();
            if (roomInfo == null)
            {
                Utils.WaitAndMakeAction(1f, () =>
                UI_OptionPanel.BuildAndSendReportContent("Ceci est un log 'Automatic'. L'utilisateur n'a pas pu décrire ce qui s'est passé.\n" +
                    "Le roomInfo était null après une partie CLASSÉE", "Automatic"));
            }
            if (roomInfo != null && !roomInfo.hasUpdatedStats)
            {
                if (localIsDead)
                    SaveManager.StatsSaveInfo.rankedMatchesLost++;
                else
                {
                    SaveManager.StatsSaveInfo.rankedMatchesWon++;
                    MonoSingleton<Success_Manager>.instance.IncrementSuccess(eSuccess.DuelsRankedWon, 1);
                    if (GameManager.BinaryMode)
                        SaveManager.StatsSaveInfo.rankedMatchesWonThisTournamentBinary++;
                    else
                        SaveManager.StatsSaveInfo.rankedMatchesWonThisTournamentSimple++;
                }

                roomInfo.hasUpdatedStats = true;
                SaveManager.SaveRoomInfo(roomInfo);
            }

            NetworkManager.UploadResults(!LocalTeamIsDead(), (int)(Mathf.RoundToInt(m_timer)), m_nbMoves,CurrentLevelFile, !GameManager.BinaryMode, m_onlineDuelStartingPlayer == 0);
        }
        else if (GameManager.Online && !NetworkManager.Ranked)
        {
            SaveManager.RoomInfo roomInfo = SaveManager.LoadRoomInfo();
            if (roomInfo == null)
            {
                Utils.WaitAndMakeAction(1f, () =>
                                        UI_OptionPanel.BuildAndSendReportContent("Ceci est un log 'Automatic'. L'utilisateur n'a pas pu décrire ce qui s'est passé.\n" +
                                            "Le roomInfo était null après une partie AMIS", "Automatic"));
            }
            if (roomInfo != null && !roomInfo.hasUpdatedStats)
            {
                bool localWasDead = LocalTeamIsDead();
                if (localWasDead)
                    SaveManager.StatsSaveInfo.friendMatchesLost++;
                else
                    SaveManager.StatsSaveInfo.friendMatchesWon++;

                MonoSingleton<Success_Manager>.instance.IncrementSuccess(eSuccess.DuelsFriendPlayed, 1);

                roomInfo.hasUpdatedStats = true;
                SaveManager.SaveRoomInfo(roomInfo);
            }
        }
        else if (GameManager.GameMode == GameManager.eGameMode.Duel && GameManager.Local)
        {
            if (LocalTeamIsDead())
                SaveManager.StatsSaveInfo.localMatchesLost++;
            else
                SaveManager.StatsSaveInfo.localMatchesWon++;

            MonoSingleton<Success_Manager>.instance.IncrementSuccess(eSuccess.DuelsLocalPlayed, 1);
        }
        else if (GameManager.GameMode == GameManager.eGameMode.Duel && GameManager.VsAI)
        {
            if (AITeamIsDead())
            {
                if (!GameManager.EasyModeAI)
                {
                    SaveManager.StatsSaveInfo.mediumAiMatchesWon++;
                    MonoSingleton<Success_Manager>.instance.IncrementSuccess(eSuccess.DuelsAIWon, 1);
                }
                else
                    SaveManager.StatsSaveInfo.easyAiMatchesWon++;
            }
            else
            {
                if (!GameManager.EasyModeAI)
                    SaveManager.StatsSaveInfo.mediumAiMatchesLost++;
                else
                    SaveManager.StatsSaveInfo.easyAiMatchesLost++;
            }
        }

        SaveManager.StatsSaveInfo.AddPalacePlayed(CurrentLevelFile);
    }

    /// <summary>
    /// Coroutine à appeller dans la méthode EndTurn lorsque la partie se termine
    /// </summary>
    private IEnumerator EndDuelGameCR()
    {
        MenuManager.DeactivateChoicePanel();
        MenuManager.CurrentUIController.optionMenuPanel.GetComponent<UI_OptionPanel>().ForceClose();
        PlayWinDefaitClip();

        //Dans n'importe quel cas on veut désactiver l'Emote Panel s'il est encore actif et le désactiver à jamais...
        MenuManager.UIPalaceController.LockAndCloseEmotePanel();

        //On remet à false car le palais n'est plus en train de jouer
        GameManager.IsPlayingPalace = false;

        //We handle the stats
        HandleStatsGame();

        yield return new WaitForSeconds(1.2f);

        MenuManager.UpdateUIPalaceToReward();

        if (GameManager.Online && !NetworkManager.Ranked)
        {
            if (!MadeRequestIsLegit())
                yield break;

            photonView.RPC("RpcGetAdState", PhotonTargets.Others, AdsManager.GetWatchPub());
        }
    }

    private void PlayWinDefaitClip()
    {
        bool[] deadPlayers = MonoSingleton<GameManager>.instance.PalaceController.DeadPlayers;

        if (!GameManager.BinaryMode)
        {
            if (!deadPlayers[0])
                AttributeWinnerLoser(0);
            else
                AttributeWinnerLoser(1);
        }
        else
        {
            if (deadPlayers[0] && deadPlayers[1])
                AttributeWinnerLoser(2);
            else
                AttributeWinnerLoser(0);
        }    
    }

    private void AttributeWinnerLoser(int winnerIndex)
    {
        PlayerController winner = MonoSingleton<GameManager>.instance.PalaceController.AllPlayers[winnerIndex];

        if ((GameManager.Online && winner.IsLocalPlayer) || (GameManager.VsAI && winner.IsMine) || GameManager.Local)
            SoundManager.PlayClip(SoundManager.Music_victoire, 1);//Gagnant
        else
            SoundManager.PlayClip(SoundManager.Music_defaite, 1); //Perdant
        SoundManager.StopSoundWithFade(TypeAudioSource.Music, .5f);
    }

    /// <summary>
    /// Notifie que l'un des joueurs n'a pas vu la pub
    /// </summary>
    [PunRPC]
    private void RpcGetAdState(bool opponentWillSeeAd)
    {
        MenuManager.UIPalaceController.WillSeeAd = opponentWillSeeAd || AdsManager.GetWatchPub();
    }
    #endregion

    #region WIN ADVENTURE
    //=========================================================================//
    //////////////////////////////////////WIN ADVENTURE////////////////////////
    //=========================================================================//
    public void StartEpilogue()
    {
        SceneManager.LoadScene(Utils.GetSceneNumber(Utils.eScene.Epilogue));
    }


    /// <summary>
    /// Termine un niveau gagné en aventure
    /// </summary>
    public void WinAdventureGame()
    {
        Debug.Log("Adventure game won!");
        OnKillEnemiesInAdventure();

        if (GameManager.IgnoreStory || !hasDeathDialog)
            StartCoroutine(WinAdventureGameCR());
        else //on attend la fin du dialogue avant de conclure
            MenuManager.UIPalaceController.dialogs.OnDialogEnd = WinAdventureGameAfterDialog;
    }

    private void WinAdventureGameAfterDialog()
    {
        StartCoroutine(WinAdventureGameCR());
    }

    /// <summary>
    /// Les personnages du joueur sortent comme par l'escalier : salle suivante en aventure, fin de
    /// la salle secrète sinon
    /// </summary>
    private IEnumerator WinAdventureGameCR()
    {
        GameManager.PalaceIsLocked = true;
        MenuManager.UIPalaceController.DuringStairsOrDeath = true;
        yield return new WaitForSeconds(1f);

        if (GameManager.GameMode == GameManager.eGameMode.Secret)
        {
            MenuManager.UIPalaceController.dialogs.questAnims.UnlockSecret();
            EndSecretRoom();
            yield break;
        }

        for (int i = 0; i < m_nbPlayersPerTeam; i++)
        {
            if (!m_isDead[i])
                m_allPlayersController[i].End(true);
        }
        yield return m_currentPlayerSquare.ChangeScene(1, null, false);
    }
    #endregion

    #region LOSE ADVENTURE
    //=========================================================================//
    //////////////////////////////////////LOSE ADVENTURE///////////////////////
    //=========================================================================//

    /// <summary>
    /// Perd la salle d'aventure ou secrète : après les répliques, game over (ou victoire si le
    /// joueur a pris l'objet WinOnDeath)
    /// </summary>
    public void LoseAdventureOrSecretGame()
    {
        StartCoroutine(LoseAdventureOrSecretGameCR());
    }

    private IEnumerator LoseAdventureOrSecretGameCR()
    {
        GameManager.PalaceIsLocked = true;
        MenuManager.UIPalaceController.DuringStairsOrDeath = true;
        yield return new WaitForSeconds(1f);

        while (waitBeforeDeath || MenuManager.UIPalaceController.dialogs.DialogActive)
            yield return null;

        if (GameManager.WinOnDeath)
            WinAdventureGame();
        else
            MenuManager.UIPalaceController.dialogs.questAnims.GameOver();
    }

    /// <summary>
    /// Le scarabée (colonne 2) ou le fragment (colonne 4) de cette salle a été pris et sera perdu
    /// avec elle
    /// </summary>
    public bool HasLostBeetle
    {
        get { return GameManager.GameMode == GameManager.eGameMode.Adventure && LevelManager.LevelInfos.beetle.height >= 0 && SaveManager.AdventureSaveInfo.GetSaveLevelProgress(m_binaryMode)[LevelManager.CurrentLevelNumber, 2] != 0; }
    }

    public bool HasLostFragment
    {
        get { return GameManager.GameMode == GameManager.eGameMode.Adventure && LevelManager.LevelInfos.fragment.height >= 0 && SaveManager.AdventureSaveInfo.GetSaveLevelProgress(m_binaryMode)[LevelManager.CurrentLevelNumber, 4] != 0; }
    }

    /// <summary>
    /// Avant de recommencer la salle : le scarabée et le fragment qui y ont été pris sont perdus
    /// </summary>
    public void OnLoseAdventureGame()
    {
        if (HasLostBeetle)
            SaveManager.AdventureSaveInfo.GetSaveLevelProgress(m_binaryMode)[LevelManager.CurrentLevelNumber, 2] = 0;
        if (HasLostFragment)
            SaveManager.AdventureSaveInfo.GetSaveLevelProgress(m_binaryMode)[LevelManager.CurrentLevelNumber, 4] = 0;
    }

    /// <summary>
    /// Avant de recharger la salle secrète : son chrono reprend où il en était
    /// </summary>
    public void OnLoseSecretGame()
    {
        MenuManager.SecretTimerSave = m_timer;
    }
    #endregion
}
