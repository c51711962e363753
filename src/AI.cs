/*
 * Chooses the computer side's move in a grid board game: it builds a game tree of the positions
 * that moves lead to, scores the leaves with a heuristic and runs alpha-beta over the tree. A
 * caller goes through LaunchAiThread or LaunchAiInMainThread. Both first run PrepareVariables to
 * fill the static board settings and lookup tables, then FindOptimalMove, which builds the tree
 * with Tree.BuildTree, scores it with AlphaBeta and filters the tied best children of the root.
 * FindOptimalMove then publishes its pick in AiMove1, AiMove2 and Move2MustBeFirst before setting
 * AIManager.m_AiFinished. A piece's powers come from the type of the cell it stands on; GetMoves
 * builds each move from GetCharMoves and GetCharAttacks, and GetNewPosition applies it to a cloned
 * Position. All state is static and shared, so Position.Clone and every helper need
 * PrepareVariables to have run, and one search must finish before the next is prepared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static class AI
{
    #region variables
    /// <summary>
    /// Board row count and column count, set in PrepareVariables before BuildArrays; the Position
    /// constructor, Clone, GetSiblingPortal and every bounds check read these instead of the array
    /// sizes.
    /// </summary>
    private static short m_height;
    private static short m_length;
    /// <summary>
    /// One Square per cell, built by BuildArrays; moves, attacks and portal twins all hand out
    /// these shared instances, and FindOptimalMove rebuilds its result from them.
    /// </summary>
    private static Square[,] m_squares;
    /// <summary>
    /// Both differences are added only for pieces that IndexIsAI accepts; GetRealMoveRange keeps
    /// the result at least 1 and GetRealAttackRange at least 0.
    /// </summary>
    private static short m_moveRangeDiff;          //Diff to the range of every character, for it to be easier/harder
    private static short m_attackRangeDiff;        //Diff to the range of every character, for it to be easier/harder
    /// <summary>
    /// When false, GetCharAttacks returns an empty list whenever the side to move is the AI, so AI
    /// moves then never carry an attack.
    /// </summary>
    private static bool m_canAttack;                // Can void attack if set to false
    /// <summary>
    /// Applies to both sides in GetRealMoveRange; attack ranges are not affected.
    /// </summary>
    private static bool m_isFirstTurnOfGame;       // First turn of the game -> move range 1
    /// <summary>
    /// True for four pieces, two per side (indexes 0 and 1 human, 2 and 3 AI); false for one each
    /// (0 human, 1 AI), as IndexIsAI defines.
    /// </summary>
    private static bool m_binary;
    /// <summary>
    /// Makes GetPositionValue add random noise to the scores it returns.
    /// </summary>
    private static bool m_easyMode;
    /// <summary>
    /// Makes FindOptimalMove pick at random among the tied best children instead of taking the
    /// first.
    /// </summary>
    private static bool m_randomizeMove;
    /// <summary>
    /// These depths are copied from AIManager.instance when the class's static fields initialize,
    /// so later changes to those AIManager values are not seen; FindOptimalMove picks one by mode
    /// and stops above 4.
    /// </summary>
    private static ushort m_depthAdventureSolo = AIManager.instance.m_depthAdventureSolo;
    private static ushort m_depthAdventureFullBinary = AIManager.instance.m_depthAdventureFullBinary;
    private static ushort m_depthAdventureBinarySolo = AIManager.instance.m_depthAdventureBinarySolo;
    private static ushort m_depthDuelSolo = AIManager.instance.m_depthDuelSolo;
    private static ushort m_depthDuelBinary = AIManager.instance.m_depthDuelBinary;
    /// <summary>
    /// Root position of the current search; PrepareVariables stores the caller's object itself, not
    /// a copy, and FindOptimalMove nulls the field at the end.
    /// </summary>
    private static Position m_firstPosition;
    /// <summary>
    /// Per-cell distance to the nearest centre cell and to the nearest border, built by BuildArrays
    /// and read by EvaluatePosition.
    /// </summary>
    private static short[,] lookUpDistanceFromCenter;    // e = f(distance from center)
    private static short[,] lookUpDistanceFromEdge;      // e = f(distance from edge)
    private static bool[,] m_squareIsEmpty; // Not on m_squares to prevent from playing twice
    /// <summary>
    /// Indexed by a cell's numeric type value, so the rows must stay in the order of
    /// Character.Types. A -1 range makes the offset loops in GetCharMoves and GetCharAttacks run
    /// zero times for the human side, while the AI side's floors of 1 and 0 still apply.
    /// </summary>
    private static Range[] lookUpRange =            // moveRange, attackRange
    {
        new Range() { moveRange = -1, attackRange = -1 }, // Empty
        new Range() { moveRange = 2, attackRange = 2 }, // Reach
        new Range() { moveRange = -1, attackRange = -1 }, // Crumble
        new Range() { moveRange = 3, attackRange = 3 }, // Skyreach
        new Range() { moveRange = 1, attackRange = 1 }, // Sidestep
        new Range() { moveRange = 2, attackRange = 8 }, // VoidSpirit
        new Range() { moveRange = 2, attackRange = 2 }, // Lure
        new Range() { moveRange = 2, attackRange = -1 }, // Stun
        new Range() { moveRange = 4, attackRange = 2 }, // Puppeteer
        new Range() { moveRange = 2, attackRange = 3 }, // Ulti
        new Range() { moveRange = 2, attackRange = 2 }, // Trap
        new Range() { moveRange = 2, attackRange = 2 }, // Portal
        new Range() { moveRange = 8, attackRange = 2 }, // ControlSpirit
        new Range() { moveRange = 2, attackRange = 2 } // Crystal
    };
    /// <summary>
    /// Cell the AI is pushed toward: EvaluatePosition takes 1000 off the score when an AI piece
    /// stands on it or it is dead. PrepareVariables drops it when the root allows neither moving
    /// onto it nor attacking it.
    /// </summary>
    private static Square m_targetedSquare;
    /// <summary>
    /// Both flags are used only inside PrepareVariables, to decide whether m_targetedSquare is
    /// kept.
    /// </summary>
    private static bool m_targetedIsMovableOn;
    private static bool m_targetedIsAttackable;
    /// <summary>
    /// Turns off move pruning in Tree.BuildTree, so every generated move gets a child.
    /// </summary>
    private static bool m_forceExhaustiveSearch;
    /// <summary>
    /// Changes the depth FindOptimalMove picks, and in EvaluatePosition turns some human wins into
    /// AI wins when no human piece can move.
    /// </summary>
    private static bool m_adventureMode;
    /// <summary>
    /// Base move and attack reach of one cell type, one per row of lookUpRange.
    /// </summary>
    private struct Range
    {
        public short moveRange;
        public short attackRange;
    }
    /// <summary>
    /// Doors that GetNewPosition turns into Reach cells once all of their unlock cells are
    /// occupied.
    /// </summary>
    private static DoorInfos[] m_doorInfos;

    /// <summary>
    /// A door cell and the cells that must all be non-empty to open it.
    /// </summary>
    public class DoorInfos
    {
        public Square door;
        public Square[] unlocksArray;
        public List<Square> unlocksList = new List<Square>();

        /// <summary>
        /// Returns true only when every unlock cell has a non-zero state in p, and stops at the
        /// first zero. An empty unlocksArray gives true, so such a door opens in the first
        /// generated position.
        /// </summary>
        public bool CheckUnlock(Position p)
        {
            bool unlocked = true;
            for (int i = 0; i < unlocksArray.Length && unlocked; i++)
            {
                if (p.squareStates[unlocksArray[i].height, unlocksArray[i].length] == 0)
                    unlocked = false;
            }
            return unlocked;
        }
    }
    #endregion variables



    #region classes
    /// <summary>
    /// Board coordinate compared by value through Equals and ==; the instances in use come from
    /// m_squares.
    /// </summary>
    public class Square
    {
        public short height;
        public short length;

        public Square(short height, short length)
        {
            this.height = height;
            this.length = length;
        }

        /// <summary>
        /// Compares height and length. For an argument that is not a Square it falls to this ==
        /// null, which the overloaded operator makes false because this is never null.
        /// </summary>
        public override bool Equals(object other)
        {
            Square s = other as Square;
            if (s != null)
                return height.Equals(s.height) && length.Equals(s.length);
            else
                return this == null;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return "(" + height + "," + length + ")";
        }

        //Surcharge opérateur ==
        public static bool operator ==(Square s1, Square s2)
        {
            // Exactly one null side gives false and two nulls give true, so the coordinate
            // comparison below only runs with two objects.
            if (object.ReferenceEquals(s1, null) ^ object.ReferenceEquals(s2, null))
                return false;
            if (object.ReferenceEquals(s1, null) && object.ReferenceEquals(s2, null))
                return true;
            return s1.height == s2.height && s1.length == s2.length;
        }
        //Surcharge opérateur !=
        public static bool operator !=(Square s1, Square s2)
        {
            return !(s1 == s2);
        }
    }

    /// <summary>
    /// A board snapshot: the state and type of each cell, the cell of each piece by index, and the
    /// index of the piece to move. The type of the cell under a piece fixes its powers.
    /// </summary>
    public class Position
    {
        /// <summary>
        /// Counts the single-piece moves applied since the root; GetNewPosition adds one per call.
        /// </summary>
        public short nbMoves;
        public short[,] squareStates;
        public short[,] squareTypes;
        /// <summary>
        /// Cell of each piece by index: 0 human and 1 AI in solo, 0-1 human and 2-3 AI in binary. A
        /// null entry means the piece is absent, and PlayerIsDead treats it as dead.
        /// </summary>
        public Square[] playerPosition;
        /// <summary>
        /// Index of the piece to move. In binary GetMoves expects 0 or 2 here, the first piece of a
        /// side, and reaches the partner as playerTurn + 1.
        /// </summary>
        public short playerTurn;
        /// <summary>
        /// Move count per piece from GetCharMoves, including staying put; -1 means not computed
        /// yet, and EvaluatePosition fills those entries. A count of 1 means the piece can only
        /// stay.
        /// </summary>
        public short[] nbPossibleCharMoves;

        /// <summary>
        /// Sizes the arrays to the board; binary gets four piece slots and solo two, with every
        /// move count at -1.
        /// </summary>
        public Position(short height, short length, bool binary)
        {
            squareStates = new short[height, length];
            squareTypes = new short[height, length];
            playerPosition = new Square[binary ? 4 : 2];
            nbPossibleCharMoves = binary ? new short[4] { -1, -1, -1, -1 } : new short[2] { -1, -1 };
        }

        /// <summary>
        /// Buffer.BlockCopy counts bytes, hence Length * 2 for short elements. playerPosition is
        /// copied entry by entry, so the Square objects are shared. playerTurn is left at 0 and the
        /// move counts at -1, so GetNewPosition sets the turn after cloning. The size comes from
        /// AI.m_height and AI.m_length, which must match p.
        /// </summary>
        public static Position Clone(Position p)
        {
            Position clone = new Position(AI.m_height, AI.m_length, AI.m_binary);
            clone.nbMoves = p.nbMoves;
            Buffer.BlockCopy(p.squareStates, 0, clone.squareStates, 0, p.squareStates.Length * 2);
            Buffer.BlockCopy(p.squareTypes, 0, clone.squareTypes, 0, p.squareTypes.Length * 2);
            for (int i = 0; i < clone.playerPosition.Length; i++)
            {
                clone.playerPosition[i] = p.playerPosition[i];
            }
            return clone;
        }

        /// <summary>
        /// Scans row by row for the first Portal-type cell other than the given one, ignoring
        /// states, and returns its shared square; with no other portal it logs an error and returns
        /// null.
        /// </summary>
        public Square GetSiblingPortal(int height, int length)
        {
            for (int i = 0; i < AI.m_height; i++)
            {
                for (int j = 0; j < AI.m_length; j++)
                {
                    if (squareTypes[i, j] == (int)Character.Types.Portal) // If it is also a portal
                    {
                        if (!(i == height && j == length))
                            return AI.m_squares[i, j];
                    }
                }
            }
            UnityEngine.Debug.LogError("Impossible to find sibling portal of portal (" + height + "," + length + ")");
            return null;
        }

        /// <summary>
        /// Compares every state, every type and every piece cell by coordinates; playerTurn,
        /// nbMoves and the move counts are ignored, so BuildTree merges children that differ only
        /// in those.
        /// </summary>
        public bool IsSamePosition(Position p)
        {
            return this.squareStates.Cast<short>().SequenceEqual(p.squareStates.Cast<short>()) &&
                this.squareTypes.Cast<short>().SequenceEqual(p.squareTypes.Cast<short>()) &&
                this.playerPosition.SequenceEqual(p.playerPosition);
        }
    }

    /// <summary>
    /// One piece's move: the destination, an optional attack cell, and moveOrder (values in
    /// MoveType's summary). GetMoves sets moveOrder for Ulti moves and GetNewPosition reads it.
    /// </summary>
    public class Move
    {
        public Square charMove;
        public Square charAttack;
        public short moveOrder;

        public Move(Square charMove, Square charAttack, short moveOrder = 0, bool mustBeFirst = false)
        {
            this.charMove = charMove;
            this.charAttack = charAttack;
            this.moveOrder = moveOrder;
        }

        public override string ToString()
        {
            return charMove + "/" + charAttack;
        }
    }

    /// <summary>
    /// Values of Move.moveOrder: 0 a plain move, 1 the attack made from the new square, 2 from
    /// the old square.
    /// </summary>
    public static class MoveType
    {
        public const short Any = 0;
        public const short AttackFirst = 1;
        public const short MoveFirst = 2;
    }

    /// <summary>
    /// Game tree whose node lists children, transitionMove1, transitionMove2 and move2MustBeFirst
    /// run in parallel by index.
    /// </summary>
    private class Tree
    {
        public Node initialNode;

        /// <summary>
        /// Private, so trees come only from BuildTree.
        /// </summary>
        private Tree(Position initialPosition, ushort depth)
        {
            this.initialNode = new Node(initialPosition, depth);
        }

        /// <summary>
        /// Build game tree with "depth" representing number of turns (=depth of tree). Function incomplete : won't generate tree between two playing player (i.e. depth will always be uneven)
        /// </summary>
        /// <param name="initialPosition">Initial position of the tree, = position of the board before AI playing</param>
        /// <param name="depth">depth of tree</param>
        public static Tree BuildTree(Position initialPosition, ushort depth)
        {
            Stopwatch sw = Stopwatch.StartNew();
            Tree tree = new Tree(initialPosition, depth);
            // Depth 0 leaves a lone root, which AlphaBeta scores as a leaf and for which
            // FindOptimalMove then finds no child.
            if (depth == 0)
            {
                return tree;
            }
            // Pruning is skipped only when the caller forced an exhaustive search.
            bool exhaustiveSearch = false || AI.m_forceExhaustiveSearch;


            // Nodes are expanded depth-first from an explicit stack, and each popped node gets all
            // of its children at once.
            Stack<Node> toBuild = new Stack<Node>();
            toBuild.Push(tree.initialNode);

            while (toBuild.Count > 0)
            {
                Node currentNode = toBuild.Pop();
                // GetMoves returns null when the piece is absent or dead; otherwise it also stores
                // the piece's move count in currentNode.position.
                List<Move> movesFirstPlayer = GetMoves(currentNode.position, true);

                // Only lists longer than m_nbMovesToKeep are cut; for example, 40 moves with 15 to
                // keep leave 15.
                if (movesFirstPlayer != null && movesFirstPlayer.Count > m_nbMovesToKeep && !exhaustiveSearch) // Garde les N meilleurs coups possibles, en rejetant les doublons
                    KeepNBestMovesOfCharacter(currentNode, ref movesFirstPlayer);

                if (m_binary)
                {
                    // In binary the partner at playerTurn + 1 gets its own list, and both orders
                    // of play are tried below.
                    List<Move> movesSecondPlayer = GetMoves(currentNode.position, false);

                    if (movesSecondPlayer != null && movesSecondPlayer.Count > m_nbMovesToKeep && !exhaustiveSearch) // Garde les N meilleurs coups possibles, en rejetant les doublons si le perso est le même
                        KeepNBestMovesOfCharacter(currentNode, ref movesSecondPlayer); // Un coup c'est pour un perso, l'autre comme ça peut bouger en même temps que l'autre, ça fait quand même bcp plus de possibilités, si beaucoup de doublons on réduit drastiquement la taille du set de combinaisons

                    if (movesFirstPlayer != null)
                    {
                        // First order: the first piece moves, then each partner move that still
                        // applies; these children get move2MustBeFirst false.
                        foreach (Move perso1 in movesFirstPlayer)
                        {
                            // partnerHasPlayed is true when the partner has no moves, so the turn
                            // passes straight to the other side instead of to the partner.
                            Position p1Played = AI.GetNewPosition(currentNode.position, perso1, true, movesSecondPlayer == null);

                            if (movesSecondPlayer != null)
                            {
                                foreach (Move perso2 in movesSecondPlayer)
                                {
                                    // After the first piece's move, a partner move may now target
                                    // a dead cell or have its path blocked, so IsMovePlayable
                                    // rechecks it on p1Played, whose playerTurn now points at the
                                    // partner.
                                    if (IsMovePlayable(p1Played, perso2, currentNode.position.playerTurn + 1))
                                    {
                                        Position p2Played = AI.GetNewPosition(p1Played, perso2, false, true);
                                        // Move pairs or orders that lead to the same board are
                                        // kept once; the first pair found stays on the child.
                                        if (!PositionIsChild(currentNode, p2Played))
                                            AddNodeBinary(currentNode, p2Played, perso1, perso2, false, ref toBuild);
                                    }
                                }
                            }
                            else if (!PositionIsChild(currentNode, p1Played))
                            {
                                AddNodeBinary(currentNode, p1Played, perso1, null, false, ref toBuild);
                            }
                        }
                    }
                    if (movesSecondPlayer != null)
                    {
                        // Second order: the partner moves first, recorded as move2MustBeFirst
                        // true, then each first-piece move is rechecked on p2Played, whose turn
                        // points back at the first piece.
                        foreach (Move perso2 in movesSecondPlayer)
                        {
                            Position p2Played = AI.GetNewPosition(currentNode.position, perso2, false, movesFirstPlayer == null);

                            if (movesFirstPlayer != null)
                            {
                                foreach (Move perso1 in movesFirstPlayer)
                                {
                                    if (IsMovePlayable(p2Played, perso1, currentNode.position.playerTurn))
                                    {
                                        Position p1Played = AI.GetNewPosition(p2Played, perso1, true, true);
                                        if (!PositionIsChild(currentNode, p1Played))
                                            AddNodeBinary(currentNode, p1Played, perso1, perso2, true, ref toBuild);
                                    }
                                }
                            }
                            else if (!PositionIsChild(currentNode, p2Played))
                            {
                                // Only the partner can move, so move1 is null for this child.
                                AddNodeBinary(currentNode, p2Played, null, perso2, false, ref toBuild);
                            }
                        }
                    }
                }
                else // if solo
                {
                    // Solo children are added without the duplicate check used in binary.
                    foreach (Move move in movesFirstPlayer)
                    {
                        Position p = AI.GetNewPosition(currentNode.position, move, true, false);

                        AddNodeSolo(currentNode, p, move, ref toBuild);
                    }
                }
            }
            sw.Stop();
            return tree;
        }

        /// <summary>
        /// Keeps the N best moves of a given character at a given height, where N is m_nbMovesToKeep. Avoid redundancy of doing the same moves with another piece
        /// </summary>
        private static void KeepNBestMovesOfCharacter(Node currentNode, ref List<Move> currentMoves)
        {
            // Only the second piece's list contains a move onto the second piece's own square.
            bool firstPlayer = !m_binary || !currentMoves.Exists(m => m.charMove.Equals(currentNode.position.playerPosition[currentNode.position.playerTurn + 1]));
            // Scores a move by the position it leads to; in easy mode GetPositionValue adds noise,
            // so this ranking is noisy as well.
            Func<Move, float> func = (x) =>
            {
                return GetPositionValue(AI.GetNewPosition(currentNode.position, x, firstPlayer, !m_binary));
            };
            // The AI minimises the score, so its moves sort ascending and the human's descending;
            // either way the best move for the side to move comes first.
            if (IndexIsAI(currentNode.position.playerTurn))
            {
                currentMoves = currentMoves.OrderBy(func).ToList();
            }
            else
            {
                currentMoves = currentMoves.OrderByDescending(func).ToList();
            }

            // Walks back from the worst end and collects up to two moves whose destinations differ
            // from the best move's and from the first one taken, so the kept list still reaches
            // other destinations than the top-ranked moves' cell.
            List<Move> otherCharacterMoves = new List<Move>();
            for (int i = currentMoves.Count - 1; i >= 0; i--)
            {
                if (currentMoves[i].charMove != currentMoves.First().charMove)
                {
                    if (otherCharacterMoves.Count == 0 || currentMoves[i].charMove != otherCharacterMoves.First().charMove)
                    {
                        otherCharacterMoves.Add(currentMoves[i]);
                        if (otherCharacterMoves.Count == 2)
                            break;
                    }
                }
            }

            // Example: with 15 to keep and two such moves found, the 13 best moves are kept and
            // the two are appended after them.
            currentMoves = currentMoves.Take(m_nbMovesToKeep - otherCharacterMoves.Count).ToList();
            currentMoves.AddRange(otherCharacterMoves);
        }

        /// <summary>
        /// Adds a child one level shallower and records its move at the same index in the parallel
        /// lists; transitionMove2 stays empty in solo. The child is pushed for expansion only if
        /// depth remains and IsFinalPosition finds pieces 0 and 1 alive.
        /// </summary>
        private static void AddNodeSolo(Node currentNode, Position p, Move move, ref Stack<Node> toBuild)
        {
            Node node = new Node(p, (ushort)(currentNode.depth - 1));
            currentNode.children.Add(node);
            currentNode.transitionMove1.Add(move);
            currentNode.move2MustBeFirst.Add(false);
            if (node.depth > 0 && !IsFinalPosition(p))
                toBuild.Push(node);
        }

        /// <summary>
        /// Same as AddNodeSolo, but it also records the partner's move (either move may be null)
        /// and which of the two was applied first.
        /// </summary>
        private static void AddNodeBinary(Node currentNode, Position p, Move move1, Move move2, bool move2MustBeFirst, ref Stack<Node> toBuild)
        {
            Node node = new Node(p, (ushort)(currentNode.depth - 1));
            currentNode.children.Add(node);
            currentNode.transitionMove1.Add(move1);
            currentNode.transitionMove2.Add(move2);
            currentNode.move2MustBeFirst.Add(move2MustBeFirst);
            if (node.depth > 0 && !IsFinalPosition(p))
                toBuild.Push(node);
        }

        /// <summary>
        /// Linear search with full board comparisons, so each candidate costs one IsSamePosition
        /// per existing sibling.
        /// </summary>
        private static bool PositionIsChild(Node node, Position p)
        {
            return node.children.Exists(x => x.position.IsSamePosition(p));
        }

        /// <summary>
        /// evaluation stays NaN until AlphaBeta reaches the node, and children skipped by pruning
        /// keep NaN.
        /// </summary>
        public class Node
        {
            public Position position;
            public List<Move> transitionMove1 = new List<Move>();
            public List<Move> transitionMove2 = new List<Move>();
            public List<bool> move2MustBeFirst = new List<bool>();
            public List<Node> children = new List<Node>();
            public ushort depth;
            public float evaluation = float.NaN;

            public Node(Position position, ushort depth)
            {
                this.position = position;
                this.depth = depth;
            }
        }
    }
    #endregion classes

    /// <summary>
    /// Structure containing two moves but no transition
    /// </summary>
    private struct DoubleMove
    {
        /// <summary>
        /// move1 is the AI's first piece (the only one in solo) and move2 its partner; either is
        /// null when that piece did not move in the chosen child.
        /// </summary>
        public Move move1;
        public Move move2;
        public bool move2MustBeFirst;

        public DoubleMove(Move move1, Move move2, bool move2MustBeFirst)
        {
            this.move1 = move1;
            this.move2 = move2;
            this.move2MustBeFirst = move2MustBeFirst;
        }
    }

    /// <summary>
    /// Results of the last search: PrepareVariables resets them to null and false, and
    /// FindOptimalMove sets them before AIManager.m_AiFinished goes true.
    /// </summary>
    public static Move AiMove1 { get; private set; }
    public static Move AiMove2 { get; private set; }
    public static bool Move2MustBeFirst { get; private set; }

    #region methods
    /// <summary>
    /// Board-only test that ignores range: a cell can be attacked only while its state is 0 and its
    /// type is not Empty, Stun or Crystal.
    /// </summary>
    private static bool IsSquareAttackableInAbsolute(short state, short type)
    {
        if (state == 0)    //Vide
        {
            switch (type)
            {
                case (short)Character.Types.Empty:                    //Attaque impossible
                case (short)Character.Types.Stun:                     //Attaque impossible
                case (short)Character.Types.Crystal:                  //Attaque impossible
                    break;
                default:
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Board-only test that ignores range: a cell can be entered only while its state is 0 and its
    /// type is neither Empty nor Crumble.
    /// </summary>
    private static bool IsSquareMovableOnInAbsolute(short state, short type) //V state is 0 empty, 1 dead, 2 alive
    {
        if (state == 0)    //vide
        {
            switch (type) // On peut pas bouger sur ces cases
            {
                case (int)Character.Types.Empty:
                case (int)Character.Types.Crumble:
                    break;
                default:
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// On the first turn of the game a piece moves 1, as in the game. Otherwise the human side uses
    /// the base range, and the AI side adds the difficulty difference and never drops below 1.
    /// </summary>
    private static int GetRealMoveRange(short squareType, bool ai)
    {
        // Example: Skyreach has 3; with m_moveRangeDiff -1 the AI gets 2, and with -5 it gets
        // Math.Max(1, -2) = 1.
        return m_isFirstTurnOfGame ? 1 : !ai ?
            lookUpRange[squareType].moveRange
            : Math.Max(1, lookUpRange[squareType].moveRange + m_moveRangeDiff);
    }

    /// <summary>
    /// Unlike the move range, this is not changed on the first turn, and the AI floor is 0; for
    /// example, VoidSpirit's 8 with m_attackRangeDiff -2 gives 6 for the AI.
    /// </summary>
    private static int GetRealAttackRange(short squareType, bool ai)
    {
        return !ai ?
            lookUpRange[squareType].attackRange
            : Math.Max(0, lookUpRange[squareType].attackRange + m_attackRangeDiff);
    }

    /// <summary>
    /// Terminal for tree building when piece 0 or piece 1 stands on a state-1 cell; in binary the
    /// AI pieces 2 and 3 are not checked here.
    /// </summary>
    private static bool IsFinalPosition(Position p)
    {
        return p.squareStates[p.playerPosition[0].height, p.playerPosition[0].length] == 1 ||
            p.squareStates[p.playerPosition[1].height, p.playerPosition[1].length] == 1;
    }

    /// <summary>
    /// Compares Manhattan distances to the exact board centre, which is half-integer on even sizes.
    /// On 5x5 the centre is (2,2), so (0,1) at 3 beats (1,1) at 2 and gives true; ties also give
    /// true.
    /// </summary>
    private static bool MoveIsFurtherAwayCenter(Square move, Square playerPosition)
    {
        return Math.Abs(move.height - (m_height - 1) / (float)2) + Math.Abs(move.length - (m_length - 1) / (float)2)
            >= Math.Abs(playerPosition.height - (m_height - 1) / (float)2) + Math.Abs(playerPosition.length - (m_length - 1) / (float)2);
    }

    /// <summary>
    /// Range-and-line test for an attack from a cell by the piece type typeFrom; it ignores the
    /// target's state. For Reach with range 2 from (2,2), (4,4) passes and (4,3) fails.
    /// </summary>
    public static bool IsSquareAttackableFrom(Square toAttack, Square from, short typeFrom, bool ai) //Ai = state ennemi (ou pour binary, ennemi qui a de bonnes chances de devenir ennemi en premier =P)
    {
        if (toAttack.Equals(from))
            return false;

        if (typeFrom == (int)Character.Types.Stun || typeFrom == (int)Character.Types.Crystal)
            return false;

        //attackRange 2 means 2 at more in straight line (height or length) or diagonal. Hence, checking condition using math.max on height/length

        int factHeight = Math.Abs(toAttack.height - from.height);
        int factLength = Math.Abs(toAttack.length - from.length);
        // Exactly one zero axis means a row or column, and equal axes mean a diagonal.
        bool satisfiedStraightLine = (factHeight == 0 ^ factLength == 0) || factHeight == factLength;

        int realAttackRange = GetRealAttackRange(typeFrom, ai);

        if (typeFrom != (int)Character.Types.Ulti)
        {
            // On these lines, both axis offsets within range is the same as the Chebyshev distance
            // within range.
            return satisfiedStraightLine && factHeight <= realAttackRange && factLength <= realAttackRange;
        }
        else
        {
            //Ulti : same attack range but count twice if holes. So when distance == range, we need edge square but without square in between

            bool rangeSatisfied = factHeight == realAttackRange || factLength == realAttackRange;
            bool diagSpecial = factHeight < realAttackRange && factLength < realAttackRange;
            bool isEdge = toAttack.height == 0 || toAttack.length == 0 || toAttack.height == m_height - 1 || toAttack.length == m_length - 1;

            // compute middle square
            int middleHeight = toAttack.height - from.height < 0 ? toAttack.height - 1 : (toAttack.height - from.height > 0 ? toAttack.height + 1 : 0);
            int middleLength = toAttack.length - from.length < 0 ? toAttack.length - 1 : (toAttack.length - from.length > 0 ? toAttack.length + 1 : 0);

            // A shot at exactly the range on either axis always counts; a shorter one counts only
            // when the target is on the border or the cell beyond it is a hole in the starting
            // board.
            return satisfiedStraightLine && (rangeSatisfied || (diagSpecial && (isEdge || m_squareIsEmpty[middleHeight, middleLength])));
        }
    }

    /// <summary>
    /// Puppeteer pieces ignore blockers. For a move of two or more cells, each cell strictly
    /// between the ends must have state 0 and not be a hole: (0,0) to (0,3) checks (0,1) and (0,2),
    /// while a one-cell move checks nothing. Each step advances both moving axes, which follows the
    /// line only for rows, columns and diagonals.
    /// </summary>
    public static bool PathIsFree(Position position, Square from, Square to)
    {
        if (position.squareTypes[from.height, from.length] == (int)Character.Types.Puppeteer)
            return true;

        int factHeight = to.height - from.height;
        int factLength = to.length - from.length;
        if (Math.Abs(factHeight) >= 2 || Math.Abs(factLength) >= 2)
        {
            for (int i = 1; i < Math.Max(Math.Abs(factHeight), Math.Abs(factLength)); i++)
            {
                int nextSquareHeight = factHeight == 0 ? from.height : from.height + (factHeight < 0 ? -i : i);
                int nextSquareLength = factLength == 0 ? from.length : from.length + (factLength < 0 ? -i : i);
                if (position.squareStates[nextSquareHeight, nextSquareLength] != 0 ||
                    position.squareTypes[nextSquareHeight, nextSquareLength] == (int)Character.Types.Empty
                    )
                    return false;
            }
        }
        return true;
    }

    /// <param name="toMove">Target square</param>
    /// <param name="from">Departure square</param>
    /// <param name="p">Position of the players (from which you can tell by the type of the square on which the player stands, the character type)</param>
    /// <param name="ai">Is the value of ai is true, then we consider the values of skyreach/puppet moves. Otherwise, the best value is used (cheating, but it is for the AI and can always be beat by a real player)</param>
    public static bool IsSquareMovableOn(Square toMove, Square from, Position p, bool ai)
    {
        // Each flag includes the one before it, and PathIsFree runs last, only once range, line,
        // empty target and allowed type all hold. Range is the Chebyshev distance against
        // GetRealMoveRange of the type under from.
        bool inRange = DistanceBetweenSquares(from, toMove) <= GetRealMoveRange(p.squareTypes[from.height, from.length], ai);
        bool inStraightLine = inRange && (toMove.length == from.length || toMove.height == from.height || Math.Abs(toMove.height - from.height) == Math.Abs(toMove.length - from.length));
        bool free = inStraightLine && p.squareStates[toMove.height, toMove.length] == (int)SquareState.Empty;
        bool notOnLimitedSquare = free && (p.squareTypes[toMove.height, toMove.length] != (int)Character.Types.Crumble && p.squareTypes[toMove.height, toMove.length] != (int)Character.Types.Empty);

        bool yeah = inRange && inStraightLine && free && notOnLimitedSquare && PathIsFree(p, from, toMove);
        return yeah;
    }

    /// <summary>
    /// Chebyshev distance, which matches moves along rows, columns and diagonals: (0,0) to (2,3) is
    /// 3.
    /// </summary>
    public static int DistanceBetweenSquares(Square first, Square second)
    {
        return Math.Max(Math.Abs(first.height - second.height), Math.Abs(first.length - second.length));
    }

    /// <summary>
    /// Counts the on-board neighbours, up to eight, that have the empty state and are not holes; a
    /// corner has at most 3 and a border cell at most 5.
    /// </summary>
    public static int LibertiesFromSquare(Square square, Position p)
    {
        int liberties = 0;
        for (int i = square.height - 1; i <= square.height + 1; i++)
        {
            for (int j = square.length - 1; j <= square.length + 1; j++)
            {
                if (i >= 0 && i <= m_height - 1 && j >= 0 && j <= m_length - 1)
                {
                    if (!(i == square.height && j == square.length))
                    {
                        if (p.squareStates[i, j] == (int)SquareState.Empty && p.squareTypes[i, j] != (int)Character.Types.Empty)
                            liberties++;
                    }
                }
            }
        }
        return liberties;
    }

    /// <summary>
    /// A destination that is a portal lands on the other portal when that cell is empty; otherwise
    /// the piece stays on the cell it entered.
    /// </summary>
    public static Square GetMovedTo(Position p, Square charMove)
    {
        if (p.squareTypes[charMove.height, charMove.length] == (int)Character.Types.Portal)
        {
            Square sibling = p.GetSiblingPortal(charMove.height, charMove.length);
            if (p.squareStates[sibling.height, sibling.length] == (int)SquareState.Empty) // If square is empty
            {
                return sibling;
            }
        }
        return charMove;
    }
    #endregion methods

    /// <summary>
    /// AI pieces are 2 and 3 in binary and 1 in solo; an index outside 0 to 3 is logged and treated
    /// as human.
    /// </summary>
    private static bool IndexIsAI(int index)
    {
        if (index < 0 || index > 3)
        {
            Debug.LogError("Index incorrect : " + index);
            return false;
        }

        return m_binary ? index == 2 || index == 3 : index == 1;
    }

    /// <summary>
    /// An absent piece (null cell) counts as dead, as does a piece on a state-1 cell.
    /// </summary>
    private static bool PlayerIsDead(Position p, int index)
    {
        return p.playerPosition[index] == null || p.squareStates[p.playerPosition[index].height, p.playerPosition[index].length] == 1;
    }

    /// <summary>
    /// True when the piece stands on a Crystal cell, which EvaluatePosition scores as an AI win
    /// when the piece is an AI piece.
    /// </summary>
    private static bool PlayerIsOnSapphireOrKey(Position p, int player)
    {
        return p.squareTypes[p.playerPosition[player].height, p.playerPosition[player].length] == (int)Character.Types.Crystal;
    }

    /// <summary>
    /// Counts include staying put, so more than 1 means a real move exists; an uncomputed count of
    /// -1 also gives false, which is why EvaluatePosition fills the counts first.
    /// </summary>
    private static bool PlayerCanMove(Position p, int player)
    {
        return !PlayerIsDead(p, player) && p.nbPossibleCharMoves[player] > 1;
    }

    /// <summary>
    /// Builds every (destination, attack) pair for one piece of the side at playerTurn; firstPlayer
    /// picks that piece or its partner at playerTurn + 1. Returns null for an absent or dead piece.
    /// </summary>
    private static List<Move> GetMoves(Position position, bool firstPlayer)
    {
        if (m_binary)
        {
            if (position.playerTurn != 0 && position.playerTurn != 2)
                Debug.LogError("error playerTurn : " + position.playerTurn);
        }
        int playerIndex = position.playerTurn + (firstPlayer ? 0 : 1);
        Square playerPosition = position.playerPosition[playerIndex];

        if (playerPosition == null || position.squareStates[playerPosition.height, playerPosition.length] == (int)SquareState.Dead)
            return null;

        List<Square> charPossibleMoves = GetCharMoves(position, playerIndex);
        List<Square> basicCharAttacksList = GetCharAttacks(position, playerPosition);

        List<Move> movesList = new List<Move>();
        // For each destination, an attack from the current cell is paired with it only if the
        // destination is not the attacked cell and can still be reached on the board after that
        // attack; otherwise the attack goes into attacksNotPossibleAfterThisMove.
        foreach (Square charMove in charPossibleMoves)
        {
            // Attaques possibles de base
            List<Square> attacksNotPossibleAfterThisMove = new List<Square>(); // liste des attaques véritablement pas possible quelque soit l'ordre de résolution des coups avec un déplacement
            // attention attaques non possibles PEUVENT être possibles après puppeteer ! il faut donc étudier aussi le cas où on attaque après un déplacement... (birecursivité)

            // Cas où on attaque et ça bloque notre déplacement potentiel
            foreach (Square charAttack in basicCharAttacksList)
            {
                // tester si attaque possible après déplacement ?
                if (!charMove.Equals(charAttack) && IsSquareMovableOn(charMove, playerPosition, GetIntermediatePositionAfterAttack(position, playerPosition, charAttack), IndexIsAI(playerIndex)))
                    movesList.Add(new Move(charMove, charAttack));
                else
                    attacksNotPossibleAfterThisMove.Add(charAttack);
            }

            // basicCharAttacksList.Except(attacksNotPossibleAfterThisMove) is the set already
            // paired above, so this yields the landing cell's attacks not yet paired with this
            // destination, including ones set aside above that the landing cell can still reach;
            // Except also drops duplicates.
            IEnumerable<Square> attacksPossibleAfterMoveNotBase = GetCharAttacks(position, GetMovedTo(position, charMove)).
                Except(basicCharAttacksList.
                Except(attacksNotPossibleAfterThisMove));

            foreach (Square charAttack in attacksPossibleAfterMoveNotBase)
            {
                movesList.Add(new Move(charMove, charAttack));
            }

            // Every destination also gets a move with no attack, the stay-in-place cell included.
            movesList.Add(new Move(charMove, null));
        }

        // The extra Ulti variants go into a separate list because adding to movesList inside its
        // own foreach would throw.
        List<Move> movesListCopyAndInverse = new List<Move>();
        // Set move order
        foreach (Move move in movesList)
        {
            // Only moves with an attack that touch an Ulti cell, as source or destination, need an
            // order; all other moves keep moveOrder 0.
            if (position.squareTypes[move.charMove.height, move.charMove.length] == (int)Character.Types.Ulti ||
                position.squareTypes[playerPosition.height, playerPosition.length] == (int)Character.Types.Ulti
                )
            {
                if (move.charAttack != null)
                {
                    // firstPossible means the attack works from the current cell with its type,
                    // and secondPossible means it works from the landing cell with the
                    // destination's type. Each also needs the target to have the empty state
                    // unless the shooter's cell is Ulti.
                    bool firstPossible = IsSquareAttackableFrom(move.charAttack, playerPosition, position.squareTypes[playerPosition.height, playerPosition.length], IndexIsAI(playerIndex)) &&
                        (position.squareStates[move.charAttack.height, move.charAttack.length] == (int)SquareState.Empty || position.squareTypes[playerPosition.height, playerPosition.length] == (int)Character.Types.Ulti);
                    Square movedTo = GetMovedTo(position, move.charMove);
                    bool secondPossible = IsSquareAttackableFrom(move.charAttack, movedTo, position.squareTypes[move.charMove.height, move.charMove.length], IndexIsAI(playerIndex)) &&
                        (position.squareStates[move.charAttack.height, move.charAttack.length] == (int)SquareState.Empty || position.squareTypes[movedTo.height, movedTo.length] == (int)Character.Types.Ulti);

                    if (!firstPossible && !secondPossible)
                    {
                        Debug.LogError("Can not attack first neither second ?");
                    }
                    // When both work, this move takes order 1 and a copy with order 2 is added, so
                    // both reach the tree. Otherwise an attack that works from the current cell
                    // gives 2 and anything else gives 1, which covers the logged case where
                    // neither works.
                    if (firstPossible && secondPossible)
                    {
                        move.moveOrder = 1;
                        movesListCopyAndInverse.Add(new Move(move.charMove, move.charAttack, 2));
                    }
                    else
                        move.moveOrder = firstPossible ? (short)2 : (short)1;
                }
            }
        }

        movesList.AddRange(movesListCopyAndInverse);
        return movesList;
    }

    /// <summary>
    /// Lists the destinations of piece player, appends its own cell last as the stay option, and
    /// stores the total in position.nbPossibleCharMoves[player].
    /// </summary>
    public static List<Square> GetCharMoves(Position position, int player)
    {
        Square playerPosition = position.playerPosition[player];
        if (playerPosition == null)
            return new List<Square>();

        List<Square> possibleMoves = new List<Square>();

        // A type that is not a piece type logs an error and leaves only the stay option.
        switch (position.squareTypes[playerPosition.height, playerPosition.length])
        {
            case (short)Character.Types.Reach:
            case (short)Character.Types.Skyreach:
            case (short)Character.Types.Sidestep:
            case (short)Character.Types.VoidSpirit:
            case (short)Character.Types.Lure:
            case (short)Character.Types.Stun:
            case (short)Character.Types.Puppeteer:
            case (short)Character.Types.Ulti:
            case (short)Character.Types.Trap:
            case (short)Character.Types.Portal:
            case (short)Character.Types.ControlSpirit:
            case (short)Character.Types.Crystal:
                int moveRange = GetRealMoveRange(position.squareTypes[playerPosition.height, playerPosition.length], IndexIsAI(player));
                // Example: a Sidestep piece with range 1 in the middle of an open board finds 8
                // neighbours, plus its own cell, for a count of 9.
                for (int i = -moveRange; i <= moveRange; i++)
                {
                    for (int j = -moveRange; j <= moveRange; j++)
                    {
                        if ((i == 0 || j == 0 || Math.Abs(i) == Math.Abs(j)))
                        {
                            if (playerPosition.height + i >= 0 && playerPosition.height + i < m_height && playerPosition.length + j >= 0 && playerPosition.length + j < m_length)
                            {
                                // GetNewPosition writes the piece's own cell as Alive, so that
                                // cell fails this state-0 test and enters only through the line
                                // after the switch.
                                if (IsSquareMovableOnInAbsolute(position.squareStates[playerPosition.height + i, playerPosition.length + j], position.squareTypes[playerPosition.height + i, playerPosition.length + j]))
                                {
                                    if (PathIsFree(position, playerPosition, m_squares[playerPosition.height + i, playerPosition.length + j]))
                                        possibleMoves.Add(m_squares[playerPosition.height + i, playerPosition.length + j]);
                                }
                            }
                        }
                    }
                }
                break;

            default:
                Debug.LogError("Current agent should not be on case with type " + position.squareTypes[playerPosition.height, playerPosition.length]);
                break;
        }

        possibleMoves.Add(m_squares[playerPosition.height, playerPosition.length]);
        position.nbPossibleCharMoves[player] = (short)possibleMoves.Count;
        return possibleMoves;
    }

    /// <summary>
    /// Lists the cells a piece standing on square could attack. Most types hit any attackable cell
    /// on a row, column or diagonal within range, Ulti fires one shot per direction, and Stun has
    /// none.
    /// </summary>
    private static List<Square> GetCharAttacks(Position position, Square square)
    {
        // IndexIsAI is given the turn index, which gives the same answer for both pieces of a
        // side.
        if (!m_canAttack && IndexIsAI(position.playerTurn)) //If can not attack and current is AI, then return empty list
            return new List<Square>();

        List<Square> possibleAttacks = new List<Square>();

        switch (position.squareTypes[square.height, square.length])
        {
            case (int)Character.Types.Reach:
            case (int)Character.Types.Skyreach:
            case (int)Character.Types.Sidestep:
            case (int)Character.Types.VoidSpirit:
            case (int)Character.Types.Lure:
            case (int)Character.Types.Puppeteer:
            case (int)Character.Types.Trap:
            case (int)Character.Types.Portal:
            case (int)Character.Types.ControlSpirit:
            case (int)Character.Types.Crystal:
                int attackRange = GetRealAttackRange(position.squareTypes[square.height, square.length], IndexIsAI(position.playerTurn));
                for (int i = -attackRange; i <= attackRange; i++)
                {
                    for (int j = -attackRange; j <= attackRange; j++)
                    {
                        if (!(i == 0 && j == 0) && (i == 0 || j == 0 || Math.Abs(i) == Math.Abs(j)))
                        {
                            if (square.height + i >= 0 && square.height + i < m_height && square.length + j >= 0 && square.length + j < m_length)
                            {
                                if (IsSquareAttackableInAbsolute(position.squareStates[square.height + i, square.length + j], position.squareTypes[square.height + i, square.length + j]))
                                    possibleAttacks.Add(m_squares[square.height + i, square.length + j]);
                            }
                        }
                    }
                }

                break;

            case (int)Character.Types.Ulti:
                attackRange = GetRealAttackRange(position.squareTypes[square.height, square.length], IndexIsAI(position.playerTurn));

                // Ulti aims in each of the eight directions at the cell attackRange steps away,
                // provided the first step stays on the board.
                for (int i = -1; i <= 1; i++)
                {
                    for (int j = -1; j <= 1; j++)
                    {
                        if (!(i == 0 && j == 0)) // True if i and j are not both zero;
                        {
                            // test sur les bords sur les cases d'où on lance les attaques
                            if (square.height + i < 0 || square.height + i >= m_height || square.length + j < 0 || square.length + j >= m_length)
                                continue;

                            int heightRange = square.height + (i == -1 ? -attackRange : (i == 1 ? attackRange : 0));
                            int lengthRange = square.length + (j == -1 ? -attackRange : (j == 1 ? attackRange : 0));

                            // How far the aim point lies past the board on each axis, or 0 when
                            // inside.
                            int heightDiff = heightRange < 0 ? -heightRange : (heightRange >= m_height ? heightRange - m_height + 1 : 0);
                            int lengthDiff = lengthRange < 0 ? -lengthRange : (lengthRange >= m_length ? lengthRange - m_length + 1 : 0);

                            if (heightDiff > 0 || lengthDiff > 0)
                            {
                                // An off-board aim is pulled back along its own line to the
                                // border: the axis that overshoots more is clamped, and on a
                                // diagonal the other axis is cut by the same amount. On 5x5, Ulti
                                // at (1,3) with range 3 aiming up-left aims at (-2,0); heightDiff
                                // is 2, so the length becomes 2 and the height 0, giving (0,2).
                                if (heightDiff >= lengthDiff) // takes care of the 4-square diag
                                {
                                    lengthRange += (j == -1 ? heightDiff : (j == 1 ? -heightDiff : 0)); // moves square from one height side to the other and toward other diagonal border (required for deep diags, see carte 4-33)

                                    if (heightRange < 0)
                                        heightRange = 0;
                                    else if (heightRange >= m_height)
                                        heightRange = m_height - 1; // the other
                                    else
                                        Debug.LogError("height problem");
                                }
                                else
                                {
                                    heightRange += (i == -1 ? lengthDiff : (i == 1 ? -lengthDiff : 0)); // moves square from one length side to the other

                                    if (lengthRange < 0)
                                        lengthRange = 0;
                                    else if (lengthRange >= m_length)
                                        lengthRange = m_length - 1; // the other
                                    else
                                        Debug.LogError("length problem");
                                }
                            }

                            if (heightRange < 0 || heightRange >= m_height || lengthRange < 0 || lengthRange >= m_length)
                            {
                                Debug.LogError("Problem ? height = " + heightRange + " ; length = " + lengthRange);
                            }

                            // Get intermediate Squares
                            bool canPass = false;
                            // The shot is listed only if at least one cell from the next one up to
                            // the aim point inclusive can be attacked; the aim point itself need
                            // not be attackable.
                            foreach (Square middleSquare in GetMiddleSquares(square, m_squares[heightRange, lengthRange], true))
                            {
                                if (IsSquareAttackableInAbsolute(position.squareStates[middleSquare.height, middleSquare.length], position.squareTypes[middleSquare.height, middleSquare.length]))
                                {
                                    canPass = true;
                                    break;
                                }
                            }

                            if (canPass)
                            {
                                possibleAttacks.Add(m_squares[heightRange, lengthRange]);
                            }
                        }
                    }
                }
                break;

            case (int)Character.Types.Stun:
                break;

            default:
                Debug.LogError("Current agent should not be on case with type " + position.squareTypes[square.height, square.length]);
                break;
        }

        return possibleAttacks;
    }

    /// <summary>
    /// Walks from beginning toward end one step at a time, leaving out beginning and including end
    /// only when getEnd is true; an axis with no offset stays at end's value. Example: (0,0) to
    /// (0,3) with getEnd gives (0,1), (0,2), (0,3).
    /// </summary>
    private static List<Square> GetMiddleSquares(Square beginning, Square end, bool getEnd)
    {
        List<Square> middleSquares = new List<Square>();
        int heightDiff = Math.Abs(end.height - beginning.height);
        int lengthDiff = Math.Abs(end.length - beginning.length);
        bool higherHeight = beginning.height < end.height;
        bool higherLenght = beginning.length < end.length;

        for (int i = 1; i < Math.Max(heightDiff, lengthDiff) + (getEnd ? 1 : 0); i++)
        {
            int realHeight = heightDiff == 0 ? end.height : beginning.height + (higherHeight ? i : -i);
            int realLength = lengthDiff == 0 ? end.length : beginning.length + (higherLenght ? i : -i);
            if (realHeight >= m_height || realHeight < 0 || realLength >= m_length || realLength < 0)
            {
                Debug.LogError("Wrong parameters ?");
            }
            middleSquares.Add(m_squares[realHeight, realLength]);
        }

        return middleSquares;
    }

    /// <summary>
    /// Get the hypothetical new position after playing a given move
    /// </summary>
    /// <param name="oldPosition">Current position</param>
    /// <param name="move">Move we are considering</param>
    /// <param name="firstPlayer">If there are 4 players, is it one the first two characters moves ?</param>
    private static Position GetNewPosition(Position oldPosition, Move move, bool firstPlayer, bool partnerHasPlayed)
    {
        if (m_binary)
        {
            if (oldPosition.playerTurn != 0 && oldPosition.playerTurn != 2 && firstPlayer)
                Debug.LogError("error playerTurn : " + oldPosition.playerTurn);
        }
        // In binary, with firstPlayer false and an even turn, the mover is the partner one index
        // above; a position whose turn already points at the partner (odd) uses that index as it
        // is.
        int playerIndex = oldPosition.playerTurn;
        if (m_binary && !firstPlayer && playerIndex % 2 == 0)
            playerIndex++;

        Position newPosition = Position.Clone(oldPosition);
        newPosition.nbMoves++;

        // Solo passes the turn to the other piece.
        if (!m_binary)
        {
            newPosition.playerTurn = (short)((playerIndex + 1) % 2);
        }
        else
        {
            // Once both pieces of a side have played, the turn goes to the other side's first
            // piece. Otherwise it goes to the partner, so the next single move and IsMovePlayable
            // work on that piece, and an absent piece 3 sends the turn to 0 instead.
            if (partnerHasPlayed)
            {
                newPosition.playerTurn = IndexIsAI(playerIndex) ? (short)0 : (short)2;
            }
            else
            {
                newPosition.playerTurn = (short)(firstPlayer ? playerIndex + 1 : playerIndex - 1);
                if (oldPosition.playerPosition[3] == null && newPosition.playerTurn == 3) // Si il est plus là
                {
                    newPosition.playerTurn = 0;
                }
            }
        }

        // Entering a portal whose twin is empty carries the piece on to the twin and marks the
        // entered portal cell dead.
        if (oldPosition.squareTypes[move.charMove.height, move.charMove.length] == (int)Character.Types.Portal)
        {
            Square sibling = oldPosition.GetSiblingPortal(move.charMove.height, move.charMove.length); // Forcément = l'autre portal
            Square mayBeSibling = sibling;

            if (mayBeSibling != null && oldPosition.squareStates[mayBeSibling.height, mayBeSibling.length] == (int)SquareState.Empty)
            {
                newPosition.playerPosition[playerIndex] = mayBeSibling;
                newPosition.squareStates[move.charMove.height, move.charMove.length] = (int)SquareState.Dead;
                newPosition.squareStates[mayBeSibling.height, mayBeSibling.length] = (int)SquareState.Alive;
            }
            else
            {
                newPosition.playerPosition[playerIndex] = move.charMove;
                newPosition.squareStates[move.charMove.height, move.charMove.length] = (int)SquareState.Alive;
            }
        }
        else
        {

            newPosition.playerPosition[playerIndex] = move.charMove;
            newPosition.squareStates[move.charMove.height, move.charMove.length] = (int)SquareState.Alive;
        }
        // The old cell is marked dead after the new one is written, so the stay option, where
        // charMove is the old cell, leaves the piece on a dead cell; FindOptimalMove treats this
        // as suicide.
        newPosition.squareStates[oldPosition.playerPosition[playerIndex].height, oldPosition.playerPosition[playerIndex].length] = (int)SquareState.Dead;

        if (move.charAttack != null)
        {
            // Order 0 kills the target; a VoidSpirit destination also becomes Lure when the target
            // is not attackable from the old cell with the old cell's type.
            if (move.moveOrder == 0)
            {
                newPosition.squareStates[move.charAttack.height, move.charAttack.length] = (int)SquareState.Dead;

                if (oldPosition.squareTypes[move.charMove.height, move.charMove.length] == (int)Character.Types.VoidSpirit)
                {
                    if (!IsSquareAttackableFrom(move.charAttack, oldPosition.playerPosition[playerIndex], oldPosition.squareTypes[oldPosition.playerPosition[playerIndex].height, oldPosition.playerPosition[playerIndex].length], IndexIsAI(playerIndex)))
                        newPosition.squareTypes[move.charMove.height, move.charMove.length] = (int)Character.Types.Lure;
                }
            }
            else if (move.moveOrder == 1)
            {
                // Order 1 with an Ulti destination fires from the piece's new cell, killing every
                // attackable cell along the line to the target (read from oldPosition), and the
                // Ulti cell becomes Trap.
                if (oldPosition.squareTypes[move.charMove.height, move.charMove.length] == (int)Character.Types.Ulti)
                {
                    foreach (Square middleSquare in GetMiddleSquares(newPosition.playerPosition[playerIndex], m_squares[move.charAttack.height, move.charAttack.length], true))
                    {
                        if (IsSquareAttackableInAbsolute(oldPosition.squareStates[middleSquare.height, middleSquare.length], oldPosition.squareTypes[middleSquare.height, middleSquare.length]))
                            newPosition.squareStates[middleSquare.height, middleSquare.length] = (int)SquareState.Dead;
                    }
                    newPosition.squareTypes[move.charMove.height, move.charMove.length] = (int)Character.Types.Trap;
                }
                else
                {
                    newPosition.squareStates[move.charAttack.height, move.charAttack.length] = (int)SquareState.Dead;
                }
            }
            else if (move.moveOrder == 2)
            {
                // Order 2 fires the same shot from the old cell, which becomes Trap.
                if (oldPosition.squareTypes[oldPosition.playerPosition[playerIndex].height, oldPosition.playerPosition[playerIndex].length] == (int)Character.Types.Ulti)
                {
                    foreach (Square middleSquare in GetMiddleSquares(oldPosition.playerPosition[playerIndex], m_squares[move.charAttack.height, move.charAttack.length], true))
                    {
                        if (IsSquareAttackableInAbsolute(oldPosition.squareStates[middleSquare.height, middleSquare.length], oldPosition.squareTypes[middleSquare.height, middleSquare.length]))
                            newPosition.squareStates[middleSquare.height, middleSquare.length] = (int)SquareState.Dead;
                    }
                    newPosition.squareTypes[oldPosition.playerPosition[playerIndex].height, oldPosition.playerPosition[playerIndex].length] = (int)Character.Types.Trap;
                }
                else
                {
                    newPosition.squareStates[move.charAttack.height, move.charAttack.length] = (int)SquareState.Dead;
                }
            }
        }

        // Doors are checked on oldPosition, so a cell filled by this very move counts only in the
        // next generated position; an opened door becomes a Reach cell.
        foreach (DoorInfos di in m_doorInfos)
        {
            if (di.CheckUnlock(oldPosition))
                newPosition.squareTypes[di.door.height, di.door.length] = (short)Character.Types.Reach;
        }
        return newPosition;
    }

    /// <summary>
    /// Return the postion of a -theoretical- move 'from' to 'charAttack' with this character type;
    /// </summary>
    private static Position GetIntermediatePositionAfterAttack(Position p, Square from, Square charAttack)
    {
        // With no attack the caller gets p itself, not a copy, so the result must be treated as
        // read-only.
        if (charAttack == null)
        {
            return p;
        }
        Position position = Position.Clone(p);

        // Mirrors the type changes of GetNewPosition: VoidSpirit becomes Lure, and Ulti becomes
        // Trap after firing.
        if (position.squareTypes[from.height, from.length] == (int)Character.Types.VoidSpirit)
            position.squareTypes[from.height, from.length] = (int)Character.Types.Lure;
        else if (position.squareTypes[from.height, from.length] == (int)Character.Types.Ulti)
            position.squareTypes[from.height, from.length] = (int)Character.Types.Trap;

        // The test reads the type after that change, so Ulti and any cell already of type Trap
        // kill along the whole line, while other types kill only the target.
        if (position.squareTypes[from.height, from.length] != (int)Character.Types.Trap)
            position.squareStates[charAttack.height, charAttack.length] = (int)SquareState.Dead;
        else
        {
            foreach (Square middleSquare in GetMiddleSquares(from, charAttack, true))
            {
                if (IsSquareAttackableInAbsolute(position.squareStates[middleSquare.height, middleSquare.length], position.squareTypes[middleSquare.height, middleSquare.length]))
                    position.squareStates[middleSquare.height, middleSquare.length] = (int)SquareState.Dead;
            }
        }

        return position;
    }

    /// <summary>
    /// Rechecks a move generated on an earlier position: its attack target must still be empty, its
    /// destination empty or the piece's own cell, and the path free from the cell of the piece
    /// whose turn it is, which BuildTree arranges to be the piece making this move.
    /// </summary>
    private static bool IsMovePlayable(Position p, Move move, int player)
    {
        return (move.charAttack == null || p.squareStates[move.charAttack.height, move.charAttack.length] == (int)SquareState.Empty) && // No attack on dead target
            (p.squareStates[move.charMove.height, move.charMove.length] == (int)SquareState.Empty || p.playerPosition[player].Equals(move.charMove)) && // can't move on dead target
            PathIsFree(p, m_squares[p.playerPosition[p.playerTurn].height, p.playerPosition[p.playerTurn].length], m_squares[move.charMove.height, move.charMove.length]);
    }

    /// <summary>
    /// Collects the Crystal cells still at state 0, the goals EvaluatePosition measures the AI
    /// pieces against.
    /// </summary>
    private static Square[] GetKeyOrSapphireSquares(Position p)
    {
        List<Square> possibleSquares = new List<Square>();
        for (int i = 0; i < p.squareTypes.GetLength(0); i++)
        {
            for (int j = 0; j < p.squareTypes.GetLength(1); j++)
            {
                if (p.squareTypes[i, j] == (int)Character.Types.Crystal && p.squareStates[i, j] == 0)
                {
                    possibleSquares.Add(m_squares[i, j]);
                }
            }
        }
        return possibleSquares.ToArray();
    }

    /// <summary>
    /// Shared generator for easy-mode noise and randomized picks.
    /// </summary>
    private static System.Random random = new System.Random();
    /// <summary>
    /// Outside easy mode this is EvaluatePosition. In easy mode an AI win (float.MinValue) is
    /// replaced one time in three by a value in [7.5, 16), and any other score gets noise in [-6,
    /// 6); adding that to float.MaxValue rounds back to float.MaxValue, so a human win stays one.
    /// </summary>
    private static float GetPositionValue(Position p)
    {
        if(!m_easyMode)
            return EvaluatePosition(p);
        else
        {
            float pos = EvaluatePosition(p);
            if(pos == float.MinValue)
            {
                if(random.Next(0, 3) == 0) // so that the easy AI is not that bad when it wants to suicide
                {
                    return (float)random.NextDouble() * 8.5f + 7.5f; 
                    // Not so high : so that if it can do something else, it will ; 
                    // but still higher than all normal leaf evaluations (7.1f)
                }
                else
                    return pos; // even easy AI prefers winning positions ;)
            }
            else
            {
                return pos + ((float)random.NextDouble() * 2 * 6f - 6f); // between -6 and 6
            }
        }
    }

    /// <summary>
    /// Evaluate a final position, returns float.MaxValue / float.MinValue if a player is safely sure to win in 1 turn
    /// </summary>
    private static float EvaluatePosition(Position p)
    {
        // Lower scores favour the AI: float.MinValue is an AI win and float.MaxValue a human win,
        // which matches the minimising root in FindOptimalMove. Terminal checks come first, then a
        // weighted sum.
        float value = 0;

        if(m_binary)
        {
            bool[] playersAreDead = new bool[4]; // Indexes 2 and 3 are AI
            for (int i = 0; i < playersAreDead.Length; i++)
                playersAreDead[i] = PlayerIsDead(p, i);

            // An AI piece on a Crystal cell is an AI win before anything else is checked.
            if (PlayerIsOnSapphireOrKey(p, 2) || (p.playerPosition[3] != null && PlayerIsOnSapphireOrKey(p, 3)))
                return float.MinValue;

            // Fills every move count still at -1, writing into p itself, because PlayerCanMove
            // below relies on them.
            for (int i = 0; i < p.nbPossibleCharMoves.Length; i++)
            {
                if (p.nbPossibleCharMoves[i] == -1)
                    p.nbPossibleCharMoves[i] = (short)GetCharMoves(p, i).Count;
            }

            if (playersAreDead[0] && playersAreDead[1])
                return float.MinValue; // if all players got suicide (it cannot happen)

            // Both AI pieces dead is a human win, unless in adventure mode neither human piece can
            // move, which is scored as an AI win.
            if (playersAreDead[2] && playersAreDead[3])
            {
                if (!m_adventureMode || PlayerCanMove(p, 0) || PlayerCanMove(p, 1))
                    return float.MaxValue; // if all players got killed
                else
                {
                    // Type1 error here. You cannot block the AI if it has not yet played ... Hence the !m_adventureMode which is to be understood :
                    // cannot win by blocking bc it might not have finished +* it might not be his turn (i.e. maybe it would play before the move that triggers the mate and escape)
                    // can this happen in adventure mode ? Probably not, but still
                    /*
                     * Can you kill p3 & p4 with 2 moves ?
                     * AI plays 1st move killing p3 (or else)
                     * you answer with the same killing p4 (if AI didn't kill p3)
                     * you win (unless if AI killed p3 in its first turn, but that's gonna be eval'd anyway)
                     */

                    return float.MinValue; //striclty losing position : cannot block an enemy who has not played
                }
            }

            // If neither human piece can move, it is an AI win when it is the human side's turn or
            // an AI piece can still move.
            if (!PlayerCanMove(p, 0) && !PlayerCanMove(p, 1))
            {
                if (!IndexIsAI(p.playerTurn) || PlayerCanMove(p,2) || PlayerCanMove(p,3))
                    return float.MinValue; // Players 0 & 1 have no possibility. Double Done.
            }
            // If neither AI piece can move, it is a human win when it is the AI's turn or a human
            // piece can still move, with the same adventure-mode exception.
            if (!PlayerCanMove(p,2) && !PlayerCanMove(p, 3))
            {
                if (IndexIsAI(p.playerTurn) || PlayerCanMove(p, 0) || PlayerCanMove(p, 1))
                {
                    if (!m_adventureMode || PlayerCanMove(p, 0) || PlayerCanMove(p, 1))
                        return float.MaxValue; // Players 2 & 3 have no move possible ever (yeah, it inverses the case before that we cannot eval
                                               // BUT in both cases we know for sure its a draw
                                               // conclusion : if you can't make them move onto you, it's a draw yeah
                    else
                    {
                        // Type1 error here sort going back to 4-63 'syndrome' but further :
                        // can only happen in adventure mode. Dunno why. '_. but not 4-63, doesnt prevent it from winning and STILL works for 4-61.
                        // Its cases like 4-52 (AI wins) and 4-48 (player wins).
                        // WHAT, you may ask, is the shady difference ???
                        // dont know bro :(

                        return float.MinValue; // Because player could have escaped before !
                    }
                }
            }

            // Human pieces add their distance from the edge and AI pieces their distance from the
            // centre, with dead pieces adding 0; gatherAlly then sums the distances of the four
            // human-AI pairs whose pieces are both alive.
            int distanceFromEdgeSum = (playersAreDead[0] ? 0 : lookUpDistanceFromEdge[p.playerPosition[0].height, p.playerPosition[0].length])
                + (playersAreDead[1] ? 0 : lookUpDistanceFromEdge[p.playerPosition[1].height, p.playerPosition[1].length]);
            int distanceFromEdgeEmpSum = (playersAreDead[2] ? 0 : lookUpDistanceFromCenter[p.playerPosition[2].height, p.playerPosition[2].length])
                + (playersAreDead[3] ? 0 : lookUpDistanceFromCenter[p.playerPosition[3].height, p.playerPosition[3].length]);

            // Difference between the distance between the two players of the same equip. Together weak but this depends on the initial position. Crucial bacause in binary: efficient if not nec. to long (for other stuff)
            int gatherAlly = (!playersAreDead[0] && !playersAreDead[2] ? DistanceBetweenSquares(p.playerPosition[0], p.playerPosition[2]) : 0) +
                (!playersAreDead[0] && !playersAreDead[3] ? DistanceBetweenSquares(p.playerPosition[0], p.playerPosition[3]) : 0) +
                (!playersAreDead[1] && !playersAreDead[2] ? DistanceBetweenSquares(p.playerPosition[1], p.playerPosition[2]) : 0) +
                (!playersAreDead[1] && !playersAreDead[3] ? DistanceBetweenSquares(p.playerPosition[1], p.playerPosition[3]) : 0);

            // Human liberties minus AI liberties, so a cramped AI raises the score.
            int libertiesDiff = (!playersAreDead[0] ? LibertiesFromSquare(p.playerPosition[0], p) : 0) + (!playersAreDead[1] ? LibertiesFromSquare(p.playerPosition[1], p) : 0)
                - ((!playersAreDead[2] ? LibertiesFromSquare(p.playerPosition[2], p) : 0) + (!playersAreDead[3] ? LibertiesFromSquare(p.playerPosition[3], p) : 0));

            // Distance from Allies to Capsules. Together weak but important because together you should go for the capsule.
            int distanceFromCapsule = 0;
            Square[] possibleSquares = GetKeyOrSapphireSquares(p);
            if (possibleSquares.Length > 0)
            {
                foreach (Square possibleSquare in possibleSquares)
                {
                    distanceFromCapsule += (!playersAreDead[2] ? DistanceBetweenSquares(p.playerPosition[2], possibleSquare) : 0)
                        + (!playersAreDead[3] ? DistanceBetweenSquares(p.playerPosition[3], possibleSquare) : 0);
                }
                // Average distance from the living AI pieces to the open Crystal cells, in integer
                // steps: distances 3 and 5 to one cell and 1 and 1 to another sum to 10; divided
                // by 2 pieces that gives 5, and by 2 cells 2.
                distanceFromCapsule /= Math.Max(((!playersAreDead[2] ? 1 : 0) + (!playersAreDead[3] ? 1 : 0)), 1);
                distanceFromCapsule /= possibleSquares.Length;
            }

            bool attackedAtLeastOne = m_targetedSquare != null && (p.playerPosition[2].Equals(m_targetedSquare) || (p.playerPosition[3] != null && p.playerPosition[3].Equals(m_targetedSquare)));
            bool attackedTheOne = m_targetedSquare != null && p.squareStates[m_targetedSquare.height, m_targetedSquare.length] == (int)SquareState.Dead;
            float valueBonusAttackTown = attackedAtLeastOne || attackedTheOne ? 1000 : 0;

            // Through the subtraction below, each dead human piece lowers the score by 200 and
            // each human piece with no liberties by 100; AI pieces raise it by the same amounts.
            float preferEmpTown = 0f;
            if (playersAreDead[0])
                preferEmpTown += 200;
            if (!playersAreDead[0] && LibertiesFromSquare(p.playerPosition[0], p) == 0)
                preferEmpTown += 100;
            if (playersAreDead[1])
                preferEmpTown += 200;
            if (!playersAreDead[1] && LibertiesFromSquare(p.playerPosition[1], p) == 0)
                preferEmpTown += 100;
            if (playersAreDead[2])
                preferEmpTown -= 200;
            if (!playersAreDead[2] && LibertiesFromSquare(p.playerPosition[2], p) == 0)
                preferEmpTown -= 100;
            if (playersAreDead[3])
                preferEmpTown -= 200;
            if (!playersAreDead[3] && LibertiesFromSquare(p.playerPosition[3], p) == 0)
                preferEmpTown -= 100;

            // Example: edge sum 2, centre sum 3, pair distances 8, liberties 6 against 4, capsule
            // distance 2 and no bonuses give 4 + 3 + 16 + 1 + 8 = 32.
            value = (distanceFromEdgeSum * 2 + distanceFromEdgeEmpSum + gatherAlly * 2 + libertiesDiff * 0.5f + distanceFromCapsule * 4) - valueBonusAttackTown - preferEmpTown;



        }
        else
        {
            // Solo: the AI piece on a Crystal cell is an AI win.
            if (p.squareTypes[p.playerPosition[1].height, p.playerPosition[1].length] == (int)Character.Types.Crystal)
                return float.MinValue;
            // A la base l'IA avait besoin de squarestates, squaretypes et playerpositions pour fct + c'est + optimisé pour tree building (recréé des positions indépendantes)
            // Si on souhaite plus tard refaire ce choix (ça économise beaucoup de temps sur le test de validité des moves), il faudrait rajouter la list des nbMoves possibles de chacun
            // Optis : distance from center / edges
            //         nb moves possibles player turn / nb moves possibles pas player turn
            for (int i = 0; i < p.nbPossibleCharMoves.Length; i++)
            {
                if (p.nbPossibleCharMoves[i] == -1)
                    p.nbPossibleCharMoves[i] = (short)GetCharMoves(p, i).Count;
            }

            if (p.squareStates[p.playerPosition[0].height, p.playerPosition[0].length] == (int)SquareState.Dead)
                return float.MinValue;
            if (p.squareStates[p.playerPosition[1].height, p.playerPosition[1].length] == (int)SquareState.Dead)
            {
                if (!m_adventureMode || p.nbPossibleCharMoves[0] > 1)
                    return float.MaxValue;
                else
                    return float.MinValue;
            }

            // Piece 0 stuck with only the stay option is an AI win when it is its turn or the AI
            // can still move; the AI stuck is the mirror case, with the adventure-mode exception.
            if (p.nbPossibleCharMoves[0] == 1 && (p.playerTurn == 0 || p.nbPossibleCharMoves[1] > 1))
                return float.MinValue;
            if (p.nbPossibleCharMoves[1] == 1 && (p.playerTurn == 1 || p.nbPossibleCharMoves[0] > 1))
            {
                if (!m_adventureMode || p.nbPossibleCharMoves[0] > 1)
                    return float.MaxValue;
                else
                    return float.MinValue;
            }

            // toEdgeAI holds piece 0's distance from the edge and toMiddlePlayer piece 1's
            // distance from the centre. Example: 1 and 2, pieces 3 apart, liberties 5 against 4,
            // no Crystal and no target give 2 + 2 + 6 + 0.5 = 10.5.
            int toEdgeAI = lookUpDistanceFromEdge[p.playerPosition[0].height, p.playerPosition[0].length];
            int toMiddlePlayer = lookUpDistanceFromCenter[p.playerPosition[1].height, p.playerPosition[1].length];
            int dist2Players = DistanceBetweenSquares(p.playerPosition[0], p.playerPosition[1]);
            int libertiesDiff = LibertiesFromSquare(p.playerPosition[0], p) - LibertiesFromSquare(p.playerPosition[1], p); // prefere when AI has more liberties than player

            int distanceFromCapsule = 0;
            Square[] possibleSquares = GetKeyOrSapphireSquares(p);
            if(possibleSquares.Length > 0)
            {
                foreach (Square possibleSquare in possibleSquares)
                {
                    distanceFromCapsule += DistanceBetweenSquares(p.playerPosition[1], possibleSquare);
                }

                distanceFromCapsule /= possibleSquares.Length;
            }

            bool attacked = m_targetedSquare != null && p.playerPosition[1].Equals(m_targetedSquare);
            bool attackedbutat = m_targetedSquare != null && p.squareStates[m_targetedSquare.height, m_targetedSquare.length] == (int)SquareState.Dead;
            float valueBonusAttack = (attacked || attackedbutat) ? 1000 : 0;

            return toEdgeAI * 2 + toMiddlePlayer + dist2Players * 2 + libertiesDiff * 0.5f + distanceFromCapsule * 4 - valueBonusAttack;
        }
        // Only the binary branch reaches here; solo returns inside its own branch.
        return value;
    }

    /// <summary>
    /// Fail-soft alpha-beta: it returns the best child value found rather than the bound and stores
    /// each visited node's value in node.evaluation. A node is a leaf when depth runs out or it has
    /// no children, and its value then comes from GetPositionValue. Maximising levels are the human
    /// side and minimising levels the AI.
    /// </summary>
    private static float AlphaBeta(Tree.Node node, uint depth, float alpha, float beta, bool maximizing)
    {
        if (depth == 0 || node.children.Count == 0)
        {
            node.evaluation = GetPositionValue(node.position);
            return node.evaluation;
        }

        if (maximizing)
        {
            float val = float.MinValue;
            foreach (Tree.Node child in node.children)
            {
                val = Math.Max(val, AlphaBeta(child, depth - 1, alpha, beta, false));
                alpha = Math.Max(alpha, val);
                if (beta <= alpha)
                    break;
            }
            node.evaluation = val;
            return val;
        }
        else
        {
            float val = float.MaxValue;
            foreach (Tree.Node child in node.children)
            {
                val = Math.Min(val, AlphaBeta(child, depth - 1, alpha, beta, true));
                beta = Math.Min(beta, val);
                if (beta <= alpha)
                    break;
            }
            node.evaluation = val;
            return val;
        }
    }

    /// <summary>
    /// Runs one search on the state PrepareVariables left behind, then frees the tree and lookup
    /// data.
    /// </summary>
    private static void FindOptimalMove()
    {
        Stopwatch sw = Stopwatch.StartNew();
        ushort depth;
        if (!m_binary)
            depth = m_adventureMode ? m_depthAdventureSolo : m_depthDuelSolo;
        else if (m_adventureMode)
            depth = m_firstPosition.playerPosition[3] != null ? m_depthAdventureFullBinary : m_depthAdventureBinarySolo;
        else
            depth = m_depthDuelBinary;

        // A depth above 4 returns at once, so AiMove1 and AiMove2 keep PrepareVariables' nulls and
        // this call does not set AIManager.m_AiFinished.
        if (depth > 4)
        {
            Debug.LogError("Pas de depth > 4, ça tiendra pas");
            return;
        }
        // Depth 4 keeps 10 moves per piece list; shallower trees keep 15.
        m_nbMovesToKeep = depth == 4 ? 10 : 15;

        Tree tree = Tree.BuildTree(m_firstPosition, depth);
        // The root is a minimising node because the AI moves from it.
        AlphaBeta(tree.initialNode, depth, float.MinValue, float.MaxValue, false);

        List<DoubleMove> possibleMoves = new List<DoubleMove>();
        for (int i = 0; i < tree.initialNode.children.Count; i++)
        {
            // Children skipped by pruning keep NaN, which never compares equal, so only scored
            // ties are collected.
            if (tree.initialNode.children[i].evaluation == tree.initialNode.evaluation)
                possibleMoves.Add(new DoubleMove(tree.initialNode.transitionMove1[i], m_binary ? tree.initialNode.transitionMove2[i] : null, tree.initialNode.move2MustBeFirst[i]));
        }

        if (possibleMoves.Count == 0)
        {
            Debug.LogError("Pas de coup possible ?");
        }
        else
        {
            if (tree.initialNode.evaluation == float.MaxValue) // AI cannot avoid losing : prefer moves that do not give up at once
            {
                // Avoid staying in place (suicide)
                if (!m_binary)
                {
                    if (possibleMoves.Exists(x => !x.move1.charMove.Equals(m_firstPosition.playerPosition[1])))
                        possibleMoves.RemoveAll(x => x.move1.charMove.Equals(m_firstPosition.playerPosition[1]));
                }
                else
                {
                    // Each binary filter runs only if some entry survives it: first pairs where
                    // both pieces stay, then entries where piece 2 stays, then entries where piece
                    // 3 stays.
                    if (possibleMoves.Exists(x => x.move1 != null && !x.move1.charMove.Equals(m_firstPosition.playerPosition[2]) && x.move2 != null && !x.move2.charMove.Equals(m_firstPosition.playerPosition[3])))
                        possibleMoves.RemoveAll(x => x.move1 != null && x.move1.charMove.Equals(m_firstPosition.playerPosition[2]) && x.move2 != null && x.move2.charMove.Equals(m_firstPosition.playerPosition[3]));
                    if (possibleMoves.Exists(x => x.move1 != null && !x.move1.charMove.Equals(m_firstPosition.playerPosition[2])))
                        possibleMoves.RemoveAll(x => x.move1 != null && x.move1.charMove.Equals(m_firstPosition.playerPosition[2]));
                    if (possibleMoves.Exists(x => x.move2 != null && !x.move2.charMove.Equals(m_firstPosition.playerPosition[3])))
                        possibleMoves.RemoveAll(x => x.move2 != null && x.move2.charMove.Equals(m_firstPosition.playerPosition[3]));
                }

                // Avoid attacking a neighbour square
                possibleMoves.RemoveAll(x => x.move1 != null && x.move1.charAttack != null && DistanceBetweenSquares(x.move1.charAttack, x.move1.charMove) == 1);
                if (m_binary)
                    possibleMoves.RemoveAll(x => x.move2 != null && x.move2.charAttack != null && DistanceBetweenSquares(x.move2.charAttack, x.move2.charMove) == 1);

                // Avoid ending on a square without liberties
                Func<Move, bool, int> libertiesAfterMove = (move, firstPlayer) =>
                    LibertiesFromSquare(GetMovedTo(m_firstPosition, move.charMove), GetNewPosition(m_firstPosition, move, firstPlayer, firstPlayer && !m_binary));

                // libertiesAfterMove applies one move alone to the root and counts the liberties
                // around its landing cell, portal included; moves that end with none are dropped
                // when an alternative that does not stay and has liberties exists.
                if (!m_binary)
                {
                    if (possibleMoves.Exists(x => libertiesAfterMove(x.move1, true) >= 1 && !x.move1.charMove.Equals(m_firstPosition.playerPosition[1])))
                        possibleMoves.RemoveAll(x => libertiesAfterMove(x.move1, true) == 0);
                }
                else
                {
                    if (possibleMoves.Exists(x => x.move1 != null && libertiesAfterMove(x.move1, true) >= 1 && !x.move1.charMove.Equals(m_firstPosition.playerPosition[2])
                        && x.move2 != null && libertiesAfterMove(x.move2, false) >= 1 && !x.move2.charMove.Equals(m_firstPosition.playerPosition[3])))
                        possibleMoves.RemoveAll(x => x.move1 != null && libertiesAfterMove(x.move1, true) == 0 && x.move2 != null && libertiesAfterMove(x.move2, false) == 0);
                    if (possibleMoves.Exists(x => x.move1 != null && libertiesAfterMove(x.move1, true) >= 1 && !x.move1.charMove.Equals(m_firstPosition.playerPosition[2])))
                        possibleMoves.RemoveAll(x => x.move1 != null && libertiesAfterMove(x.move1, true) == 0);
                    if (possibleMoves.Exists(x => x.move2 != null && libertiesAfterMove(x.move2, false) >= 1 && !x.move2.charMove.Equals(m_firstPosition.playerPosition[3])))
                        possibleMoves.RemoveAll(x => x.move2 != null && libertiesAfterMove(x.move2, false) == 0);
                }
            }

            int index = 0;
            // Without randomization, the first tied child in tree order is chosen.
            if (m_randomizeMove)
                index = random.Next(0, possibleMoves.Count);

            // An empty list makes possibleMoves[index] throw; the catch logs the count and index,
            // and the outputs stay as PrepareVariables set them.
            try
            {
                // Fresh Move objects are built from m_squares because DeallocateTree below clears
                // the fields of the Moves stored in the tree, which this entry still refers to.
                DoubleMove chosen = possibleMoves[index];
                if (chosen.move1 != null)
                {
                    Square moveSquare = m_squares[chosen.move1.charMove.height, chosen.move1.charMove.length];
                    Square attackSquare = chosen.move1.charAttack == null ? null : m_squares[chosen.move1.charAttack.height, chosen.move1.charAttack.length];
                    AiMove1 = new Move(moveSquare, attackSquare, chosen.move1.moveOrder);
                }
                else
                    AiMove1 = null;

                if (chosen.move2 != null)
                {
                    Square moveSquare = m_squares[chosen.move2.charMove.height, chosen.move2.charMove.length];
                    Square attackSquare = chosen.move2.charAttack == null ? null : m_squares[chosen.move2.charAttack.height, chosen.move2.charAttack.length];
                    AiMove2 = new Move(moveSquare, attackSquare, chosen.move2.moveOrder);
                }
                else
                    AiMove2 = null;

                // True when the chosen child was built with the partner's move applied first.
                Move2MustBeFirst = chosen.move2MustBeFirst;

                // Choosing the current cell is the stay option, which leaves the piece on a dead
                // cell, hence the warning.
                if (m_binary && AiMove1 != null && AiMove1.charMove.Equals(m_squares[m_firstPosition.playerPosition[2].height, m_firstPosition.playerPosition[2].length]))
                    Debug.LogWarning("AI Suicide. Is it ok ?");
                if (m_binary && AiMove2 != null && AiMove2.charMove.Equals(m_squares[m_firstPosition.playerPosition[3].height, m_firstPosition.playerPosition[3].length]))
                    Debug.LogWarning("AI Suicide. Is it ok ?");
            }
            catch (Exception e)
            {
                Debug.LogError("Exception caught : " + e + "\npossibleMoves.Count = " + possibleMoves.Count + "; index = " + index);
            }
        }

        possibleMoves.Clear();
        // Cleanup also nulls the root and the lookup tables, so the next search needs
        // PrepareVariables again; m_squares is kept.
        DeallocateTree(tree);
        tree = null;
        m_firstPosition = null;
        lookUpDistanceFromCenter = null;
        lookUpDistanceFromEdge = null;
        m_squareIsEmpty = null;
        m_targetedSquare = null;
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
        // Set after the results are written.
        AIManager.m_AiFinished = true;
        sw.Stop();
    }

    #region adventure
    /// <summary>
    /// Per-list cap for move pruning; FindOptimalMove sets it before BuildTree reads it.
    /// </summary>
    private static int m_nbMovesToKeep;
    /// <summary>
    /// Prepares the static state on the calling thread, then runs FindOptimalMove on a new thread
    /// returned through childThread; since all state is static, no new search may be prepared while
    /// one runs.
    /// </summary>
    public static void LaunchAiThread(Position p, short height, short length, out Thread childThread,
        short moveRangeDiff, short attackRangeDiff, bool canAttack, bool forceExhaustiveSearch, Square toTarget,
        bool adventureMode, bool binary, bool isFirstTurnOfGame, bool easyMode, bool randomizeMove,
        List<DoorInfos> doorInfoList)
    {
        PrepareVariables(p, height, length, moveRangeDiff, attackRangeDiff, canAttack, forceExhaustiveSearch, toTarget,
            adventureMode, binary, isFirstTurnOfGame, easyMode, randomizeMove, doorInfoList);

        ThreadStart ts = new ThreadStart(FindOptimalMove);
        childThread = new Thread(ts);
        childThread.Start();
    }

    /// <summary>
    /// Same preparation, then runs the search synchronously on the calling thread.
    /// </summary>
    public static void LaunchAiInMainThread(Position p, short height, short length,
        short moveRangeDiff, short attackRangeDiff, bool canAttack, bool forceExhaustiveSearch, Square toTarget,
        bool adventureMode, bool binary, bool isFirstTurnOfGame, bool easyMode, bool randomizeMove,
        List<DoorInfos> doorInfoList)
    {
        UnityEngine.Debug.LogWarning("Launched AI in main thread. It is ok in dev version. Otherwise, use please launch AI in a different thread");

        PrepareVariables(p, height, length, moveRangeDiff, attackRangeDiff, canAttack, forceExhaustiveSearch, toTarget,
            adventureMode, binary, isFirstTurnOfGame, easyMode, randomizeMove, doorInfoList);


        FindOptimalMove();
    }

    /// <summary>
    /// Copies the settings into the static fields; doorInfosList must not be null, since ToArray is
    /// called on it.
    /// </summary>
    private static void PrepareVariables(Position p, short height, short length,
        short moveRangeDiff, short attackRangeDiff, bool canAttack, bool forceExhaustiveSearch, Square toTarget,
        bool adventureMode, bool binary, bool isFirstTurnOfGame, bool easyMode, bool randomizeMove,
        List<DoorInfos> doorInfosList)
    {
        m_moveRangeDiff = moveRangeDiff;
        m_attackRangeDiff = attackRangeDiff;
        m_canAttack = canAttack;
        m_forceExhaustiveSearch = forceExhaustiveSearch;
        m_adventureMode = adventureMode;
        m_binary = binary;
        m_isFirstTurnOfGame = isFirstTurnOfGame;
        m_easyMode = easyMode;
        m_randomizeMove = randomizeMove;
        m_doorInfos = doorInfosList.ToArray();

        // The target is kept only if the root allows moving onto it or attacking it.
        m_targetedSquare = toTarget;
        m_targetedIsMovableOn = toTarget != null ? IsSquareMovableOnInAbsolute(p.squareStates[toTarget.height, toTarget.length], p.squareTypes[toTarget.height, toTarget.length]) : false;
        m_targetedIsAttackable = toTarget != null ? IsSquareAttackableInAbsolute(p.squareStates[toTarget.height, toTarget.length], p.squareTypes[toTarget.height, toTarget.length]) : false;
        if (toTarget != null && !m_targetedIsMovableOn && !m_targetedIsAttackable)
        {
            m_targetedSquare = null;
        }

        // The dimensions are set before BuildArrays, which sizes every table from them, and before
        // any Position.Clone.
        m_height = height;
        m_length = length;
        BuildArrays(p);
        // The caller's Position becomes the tree root itself: GetMoves writes move counts into it,
        // and DeallocateTree later nulls its arrays.
        m_firstPosition = p;

        // Outputs are cleared so that moves from an earlier search are never read as this one's.
        AiMove1 = null;
        AiMove2 = null;
        Move2MustBeFirst = false;
    }

    /// <summary>
    /// Creates the canonical squares, the centre and edge distance tables and the hole map, all
    /// from the current dimensions and the root's types.
    /// </summary>
    private static void BuildArrays(Position p)
    {
        m_squares = new Square[m_height, m_length];
        for (short i = 0; i < m_height; i++)
        {
            for (short j = 0; j < m_length; j++)
            {
                m_squares[i, j] = new Square(i, j);
            }
        }

        lookUpDistanceFromEdge = new short[m_height, m_length];
        lookUpDistanceFromCenter = new short[m_height, m_length];
        Square[] middleSquares;
        // The centre is 1, 2 or 4 cells depending on the parity of each dimension; 6 rows by 5
        // columns gives (2,2) and (3,2).
        bool evenHeight = m_height % 2 == 0;
        bool evenLength = m_length % 2 == 0;
        if (evenHeight && evenLength)
        {
            middleSquares = new Square[4];
            middleSquares[0] = m_squares[m_height / 2 - 1, m_length / 2 - 1];
            middleSquares[1] = m_squares[m_height / 2, m_length / 2 - 1];
            middleSquares[2] = m_squares[m_height / 2 - 1, m_length / 2];
            middleSquares[3] = m_squares[m_height / 2, m_length / 2];
        }
        else if (evenHeight && !evenLength)
        {
            middleSquares = new Square[2];
            middleSquares[0] = m_squares[m_height / 2 - 1, m_length / 2];
            middleSquares[1] = m_squares[m_height / 2, m_length / 2];
        }
        else if (!evenHeight && evenLength)
        {
            middleSquares = new Square[2];
            middleSquares[0] = m_squares[m_height / 2, m_length / 2 - 1];
            middleSquares[1] = m_squares[m_height / 2, m_length / 2];
        }
        else
        {
            middleSquares = new Square[1];
            middleSquares[0] = m_squares[m_height / 2, m_length / 2];
        }

        // For each cell the nearest centre row and nearest centre column are found separately, and
        // the larger gap is kept; on 6x6 the corner (0,0) gets 2.
        for (int i = 0; i < m_height; i++)
        {
            for (int j = 0; j < m_length; j++)
            {
                short heightLookUp = Math.Abs((short)(middleSquares[0].height - i));
                for (int k = 1; k < middleSquares.Length; k++)
                {
                    if (Math.Abs(middleSquares[k].height - i) < heightLookUp)
                    {
                        heightLookUp = Math.Abs((short)(middleSquares[k].height - i));
                    }
                }
                short lengthLookUp = Math.Abs((short)(middleSquares[0].length - j));
                for (int k = 1; k < middleSquares.Length; k++)
                {
                    if (Math.Abs(middleSquares[k].length - j) < lengthLookUp)
                    {
                        lengthLookUp = Math.Abs((short)(middleSquares[k].length - j));
                    }
                }
                lookUpDistanceFromCenter[i, j] = Math.Max(heightLookUp, lengthLookUp);
            }
        }

        for (int i = 0; i < m_height; i++)
        {
            for (int j = 0; j < m_length; j++)
            {
                // Distance to the nearest border: (1,3) on 5x5 gives min(1, 3, 3, 1) = 1.
                lookUpDistanceFromEdge[i, j] = (short)Math.Min(i, Math.Min(j, Math.Min(m_height - 1 - i, m_length - 1 - j)));
            }
        }

        
        // Doesn't need to be a position-dependent array (known by BuildArrays on GetCharAttacks calls) but
        // As it isn't on m_squares, in can be set here (otherwise state of squares "in the way" of skyreach would not be evaluated)
        m_squareIsEmpty = new bool[m_height, m_length];
        // Built from the root only, yet the Ulti check in IsSquareAttackableFrom reads it for
        // every position in the tree.
        for (int i = 0; i < m_height; i++)
        {
            for (int j = 0; j < m_length; j++)
            {
                m_squareIsEmpty[i, j] = p.squareTypes[i, j] == (short)Character.Types.Empty;
            }
        }
    }
    #endregion

    #region deallocate
    /// <summary>
    /// Takes the tree apart after a search; the recursion goes as deep as the tree, at most 5
    /// levels.
    /// </summary>
    private static void DeallocateTree(Tree tree)
    {
        DeallocateNode(tree.initialNode);
        tree.initialNode = null;
    }

    /// <summary>
    /// Clears positions, moves and children depth-first; one Move object can sit under several
    /// children, and clearing it twice has no further effect.
    /// </summary>
    private static void DeallocateNode(Tree.Node node)
    {
        DeallocatePosition(node.position);
        node.position = null;
        for (int i = 0; i < node.transitionMove1.Count; i++)
        {
            DeallocateMove(node.transitionMove1[i]);
            node.transitionMove1[i] = null;
        }
        node.transitionMove1.Clear();
        for (int i = 0; i < node.transitionMove2.Count; i++)
        {
            DeallocateMove(node.transitionMove2[i]);
            node.transitionMove2[i] = null;
        }
        node.transitionMove2.Clear();
        node.move2MustBeFirst.Clear();
        for (int i = 0; i < node.children.Count; i++)
        {
            DeallocateNode(node.children[i]);
            node.children[i] = null;
        }
        node.children.Clear();

    }

    /// <summary>
    /// Nulls only the references the position holds; the shared Square objects in m_squares are
    /// untouched.
    /// </summary>
    private static void DeallocatePosition(Position position)
    {
        position.squareStates = null;
        position.squareTypes = null;
        for (int i = 0; i < position.playerPosition.Length; i++)
        {
            position.playerPosition[i] = null;
        }
        position.playerPosition = null;
        position.nbPossibleCharMoves = null;
    }

    /// <summary>
    /// Skips null entries, which the transitionMove lists hold for pieces that did not move.
    /// </summary>
    private static void DeallocateMove(Move move)
    {
        if (move != null)
        {
            move.charMove = null;
            move.charAttack = null;
        }
    }
    #endregion

    #region debug
    /// <summary>
    /// Clears the move log that AddMoveInfo and AddAttackInfo build.
    /// </summary>
    public static void ResetDebug()
    {
        m_debugText = string.Empty;
    }

    /// <summary>
    /// Writes the current level file name and the move log to a text file under
    /// Application.persistentDataPath, named from the day, month, hour, minute and second, so two
    /// writes in the same second go to the same file and the second overwrites the first.
    /// </summary>
    public static void WriteInFile()
    {
        string time = DateTime.Now.Day +"."+ DateTime.Now.Month + "-" + DateTime.Now.Hour + "h" + DateTime.Now.Minute + "m" + DateTime.Now.Second + "s";
        File.WriteAllText(Application.persistentDataPath + "/" + time + ".txt", LevelManager.CurrentLevelFile + "\n" + m_debugText);
    }

    /// <summary>
    /// Appending works before any ResetDebug because string concatenation treats the initial null
    /// as empty.
    /// </summary>
    public static void AddMoveInfo(int player, int height, int length)
    {
        m_debugText += "Player" + player + " Move : (" + height + ", " + length + ")\n";
    }

    public static void AddAttackInfo(int player, int height, int length)
    {
        m_debugText += "Player" + player + " Attack : (" + height + ", " + length + ")\n";
    }
    /// <summary>
    /// Text log of played moves and attacks, one line each.
    /// </summary>
    private static string m_debugText;

    /// <summary>
    /// Logs a list of squares as moves or attacks, or a warning when the list is null.
    /// </summary>
    private static void DebugDisplay(List<Square> list, bool move)
    {
        Debug.LogWarning("Should not be called in release");
        if (list == null)
        {
            Debug.LogWarning((move ? "Déplacements " : "Attaques ") + "possibles : null");
            return;
        }

        string stringList = string.Empty;
        foreach (Square square in list)
        {
            stringList += "(" + square.height + ", " + square.length + ") ; ";
        }

        Debug.Log(list.Count + " " + (move ? "Déplacements " : "Attaques ") + " possibles : " + stringList);
    }

    /// <summary>
    /// Logs each move's destination and attack cell, with "null" for no attack.
    /// </summary>
    private static void DebugDisplay(List<Move> list)
    {
        Debug.LogWarning("Should not be called in release");
        if (list == null)
        {
            Debug.LogWarning("Coups possibles : null");
            return;
        }

        string stringList = list.Count + " coups possibles | ";
        foreach (Move move in list)
        {
            stringList += "M:(" + move.charMove.height + ", " + move.charMove.length + "); A:(" + (move.charAttack == null ? "null" : move.charAttack.height + ", " + move.charAttack.length) + ") | ";
        }

        Debug.Log("Coups possibles : " + stringList);
    }
    #endregion
}
