/*
 * Works out whether the players on the board can still reach one another and caches the answer in
 * static fields. SetCurrentBoardState stores the board, the player squares and the squares about
 * to drop. It then runs either a full breadth-first flood fill from every player, which also
 * counts reachable squares, or a light greedy depth-first path search between opposing players.
 * Both modes fill the directional playerLinks matrix, which PlayersAreSeparated reads for two- or
 * four-player layouts. When PlayersAreSeparated finds the players apart, it latches
 * PlayersWereSeparated, which AIManager uses to stop attacks in duels. Both searches share the
 * same movement rules: reach per square type, wings, peaks, portals and the validity test. In
 * feedback mode, child 12 of each square is coloured to show the explored area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BoardAnalyzer
{
#region Debug
    /// <summary>
    /// Debug switches; their defaults appear in the Debug region at the end of the class.
    /// </summary>
    public static bool Verbose { get { return verbose; } set { verbose = value; } }
    public static bool Analyze { get { return analyze; } set { analyze = value; } }
    public static bool FullAnalysis { get { return fullAnalysis; } set { fullAnalysis = value; } }
    public static bool Feedback { get { return feedback; } set { feedback = value; } }
#endregion Debug

    /// <summary>
    /// Set to true by PlayersAreSeparated but never cleared in this class;
    /// AIManager.ResetParameters clears it.
    /// </summary>
    public static bool PlayersWereSeparated { get; set; }

    public static void SetCurrentBoardState(SquareController[,] position, SquareController[] currentPositions, params SquareController[] toDown)
    {
        currentBoard = position;
        currentPlayers = currentPositions;
        BoardAnalyzer.toDown = toDown.ToList();
        // With analysis off, playerLinks keeps the results of the previous analysis.
        if (analyze)
        {
            if (verbose)
            {
                if (fullAnalysis) UnityEngine.Debug.Log("Full analysis of the board...");
                else UnityEngine.Debug.Log("Light analysis of the board...");
            }

            if (fullAnalysis) AnalyzeBoard();
            else LightBoardAnalysis();
        }
        else if (verbose) UnityEngine.Debug.Log("Board analysis disabled");
    }

    /// <summary>
    /// Directional: [orig, target] is true when the search started from player orig reached player
    /// target. Indices are positions in the players array.
    /// </summary>
    public static bool PlayersAreLinked(int orig, int target)
    {
        return playerLinks[orig, target];
    }

    public static bool PlayersAreSeparated()
    {
        // Before the first SetCurrentBoardState call, players are reported as separated.
        if (currentPlayers == null) 
        {
            Debug.Log("Board has not been analyzed, impossible to say if players are separated");
            return true;
        }

        if (currentPlayers.Length == 2)
        {
            // With two players, separation needs both directions to fail.
            bool separated = (!PlayersAreLinked(0, 1)) && (!PlayersAreLinked(1, 0));

            if (separated)
            {
                PlayersWereSeparated = true;
            }
            return separated;
        }
        if (currentPlayers.Length == 4)

        {
            // With four players, only pairs across the groups {0,1} and {2,3} are checked; links
            // within a group are ignored.
            bool separated = (!PlayersAreLinked(0, 2)) 
                && (!PlayersAreLinked(0, 3))
                && (!PlayersAreLinked(1, 2))
                && (!PlayersAreLinked(1, 3))
                && (!PlayersAreLinked(2, 0))
                && (!PlayersAreLinked(2, 1))
                && (!PlayersAreLinked(3, 0))
                && (!PlayersAreLinked(3, 1));

            if (separated)
            {
                PlayersWereSeparated = true;
            }
            return separated;
        }

        // Any other count, such as the three positions of solo1v2, returns true without latching
        // PlayersWereSeparated.
        Debug.Log("Illegal number of players. Is something wrong in paradise? (" + currentPlayers.Length + ")");
        return true;
    }

#region Analysis methods

    private static void AnalyzeBoard()
    {
        // Fresh arrays are created for each analysis, so stale links cannot survive; the sizes
        // allow at most four players.
        availableSpaceFor = new int[4];
        playerLinks = new bool[4,4];

        // Only filled with 'X' in verbose mode; otherwise its cells stay at the default char.
        snapshot = new char[currentBoard.GetLength(0), currentBoard.GetLength(1)];

        if (verbose) FillSnapshot();
        if (feedback)
        {
            int X = currentBoard.GetLength(0), Y = currentBoard.GetLength(1);
            for (int i = 0; i < X; i++)
            {
                for (int j = 0; j < Y; j++)
                {
                    // Hides every overlay before reachable squares are marked again.
                    currentBoard[i, j].transform.GetChild(12).gameObject.SetActive(false);
                }
            }
        }


        for (int i = 0; i < currentPlayers.Length; i++)
        {
            availableSpaceFor[i] = AnalyzePlayer(currentPlayers[i], i);
        }

        if (verbose) LogSnapshot();
    }

    /// <summary>
    /// Breadth-first flood fill from the player's square using toVisit as a FIFO queue. Returns how
    /// many squares were added to visited. Links to other players are recorded as a side effect
    /// inside AddSquareToSpace.
    /// </summary>
    private static int AnalyzePlayer(SquareController p, int caller)
    {
        if (p == null) return 0;
        
        SquareController origin = GetSquare(p);

        if (origin == null)
        {
            UnityEngine.Debug.LogWarning("Player at illegal position !");
            return 0;
        }

        // Marks the origin with the player's digit, 1 to 4, in the snapshot.
        snapshot[origin.Height, origin.Length] = (caller+1).ToString()[0];

        List<SquareController> toVisit = new List<SquareController>();
        List<SquareController> visited = new List<SquareController>();

        SquareController current = origin;

        toVisit.Add(current);

        bool found = true;

        while (found)
        {
            List<SquareController> neighbors = GetNeighbors(current, caller); 
            foreach (SquareController sc in neighbors)
            {
                if ((!visited.Contains(sc)) && (!toVisit.Contains(sc)))
                {
                    toVisit.Add(sc);
                    visited.Add(sc);
                    if (feedback)
                    {
                        sc.transform.GetChild(12).gameObject.SetActive(true);
                        sc.transform.GetChild(12).gameObject.GetComponent<UnityEngine.UI.Image>().color = 
                            playerColors[caller];
                    }
                    // A '.' marks a square this flood fill reached.
                    if (snapshot[sc.Height, sc.Length] == 'X') snapshot[sc.Height, sc.Length] = '.';
                }
            }

            // The search ends once the queue is empty.
            if (toVisit.Count == 0)
            {
                found = false;
                return visited.Count;
            }
            current = toVisit[0];
            toVisit.RemoveAt(0);
        }

        return visited.Count;
    }

    /// <summary>
    /// Collects the sibling portal, if any, plus up to Radius squares along each of the eight
    /// directions, stopping a ray at a blocker. For example, a Ground square at (3,3) in direction
    /// (1,0) checks (4,3) and then (5,3).
    /// </summary>
    private static List<SquareController> GetNeighbors(SquareController current, int caller)
    {
        List<SquareController> neighbors = new List<SquareController>();

        if (current.Type == SquareController.eType.Portal)
        {
            SquareController sibling = MonoSingleton<GameManager>.instance.PalaceController.GetSiblingPortal(current);
            if (sibling != null) neighbors.Add(sibling);
        }

        for (int i = 0; i < dirX.Length; i++)
        {
            for (int r = 1; r <= Radius(current); r++)
            {
                neighbors.Add(current);
                if (!AddSquareToSpace(current.Height + r * dirX[i], 
                                     current.Length + r * dirY[i], 
                                     neighbors,
                                     Wings(current), 
                                     caller))
                    break;
            }
        }

        return neighbors;
    }

    /// <summary>
    /// Adds the square at (i, j) to "space" if it is a valid square
    /// </summary>
    /// <param name="i"></param>
    /// <param name="j"></param>
    /// <param name="space"></param>
    /// <param name="wings"></param>
    /// <returns>false if we can't move further in this space</returns>
    private static bool AddSquareToSpace(int i, int j, List<SquareController> space, bool wings, int caller)
    {
        // Out-of-grid coordinates give null, which ends the ray.
        SquareController sq = GetSquare(i, j);

        int playerThere = -1;
        // A link is recorded whenever another player stands at (i,j) and that square is not Down.
        // This happens even though an Occupied square is not valid and is never added to the
        // space.
        if ( (playerThere = HasPlayer(i, j, caller)) >= 0 && sq.State != SquareController.eState.Down)
        {
            playerLinks[caller, playerThere] = true;
        }

        // we are off grid
        if (sq == null) return false;

        // An invalid square stops the ray unless it is a Peak or the mover stands on Wings. In
        // those cases it is jumped over without being added.
        if (Valid(sq))
        {
            space.Add(sq);
        }
        else if (!Spikes(sq) && (!wings)) return false;

        return true;
    }

    private static void FillSnapshot()
    {
        if (verbose) Debug.Log("creating snapshot of size " + snapshot.GetLength(0) + " ; " + snapshot.GetLength(1));
        for (int i = 0; i < snapshot.GetLength(0); i++)
        {
            for (int j = 0; j < snapshot.GetLength(1); j++)
            {
                // 'X' marks squares that no flood fill reaches.
                snapshot[i, j] = 'X';
            }
        }
    }

    private static void LogSnapshot()
    {
        string str = System.String.Empty;
        for (int i = 0; i < snapshot.GetLength(0); i++)
        {
            for (int j = 0; j < snapshot.GetLength(1); j++)
            {
                str += " " + snapshot[i,j];
            }
            // Summary lines are appended to the first three rows of the grid.
            if (i == 0) str += "        player 1 links to player 2 = " + PlayersAreLinked(0, 1) + " ; available space = " + availableSpaceFor[0];
            if (i == 1) str += "        player 2 links to player 1 = " + PlayersAreLinked(1, 0) + " ; available space = " + availableSpaceFor[1];
            // Calling PlayersAreSeparated here can also latch PlayersWereSeparated.
            if (i == 2) str += "        players are separated = " + PlayersAreSeparated();

            str += "\n";
        
        }

        Debug.Log(str);
    }   // void LogSnapShot()

#region LightAnalysis

    /// <summary>
    /// Only path existence is computed; availableSpaceFor keeps its previous values.
    /// </summary>
    private static void LightBoardAnalysis()
    {
        playerLinks = new bool[4,4];

        if (feedback)
        {
            int X = currentBoard.GetLength(0), Y = currentBoard.GetLength(1);
            for (int i = 0; i < X; i++)
            {
                for (int j = 0; j < Y; j++)
                {
                    currentBoard[i,j].transform.GetChild(12).gameObject.SetActive(false);
                }
            }
        }

        // Without binary mode, players 0 and 1 are searched in both directions. In binary mode,
        // every cross pair between {0,1} and {2,3} is searched, matching the pairs
        // PlayersAreSeparated checks.
        if (!GameManager.BinaryMode)
        {
            TryAndFindPath(0, 1);
            TryAndFindPath(1, 0);
        }
        else
        {
            TryAndFindPath(0, 2);
            TryAndFindPath(0, 3);
            TryAndFindPath(1, 2);
            TryAndFindPath(1, 3);
            TryAndFindPath(2, 0);
            TryAndFindPath(2, 1);
            TryAndFindPath(3, 0);
            TryAndFindPath(3, 1);
        }
    }

    /// <summary>
    /// Greedy depth-first search. From the top of the stack it pushes the unvisited neighbour
    /// closest to the destination by Manhattan distance, and pops when none is left. It stops on
    /// reaching a node at distance 0 or when the stack empties. The path it finds is not
    /// necessarily the shortest.
    /// </summary>
    private static void TryAndFindPath(int orig, int target)
    {
        SquareController origin = GetSquare(currentPlayers[orig]);
        SquareController destination = GetSquare(currentPlayers[target]);

        Stack<PathNode> stack = new Stack<PathNode>();
        List<SquareController> visited = new List<SquareController>();

        stack.Push(new PathNode(origin, Manhattan(origin, destination)));

        PathNode current;

        bool found = true;
        while (found)
        {
            current = stack.Peek();

            visited.Add(current.sq);

            List<PathNode> neighbors = GetNeighborNodes(current,
                                                        Wings(current.sq), 
                                                        destination, 
                                                        visited);

            if (feedback)
            {
                foreach (PathNode node in neighbors)
                {
                    node.sq.transform.GetChild(12).gameObject.SetActive(true);
                    node.sq.transform.GetChild(12).gameObject.GetComponent<UnityEngine.UI.Image>().color =
                        playerColors[1];
                }
            }

            if (neighbors.Count > 0)
            {
                PathNode candidate = GetLowestManhattan(neighbors, visited);

                if (candidate != null)
                {
                    // Weight 0 means the candidate is the destination square itself. It is not
                    // pushed, so the stack count excludes the destination.
                    if (candidate.weight == 0) found = false;
                    else stack.Push(candidate);
                }
                else stack.Pop();
            }
            else stack.Pop();

            if (stack.Count == 0) found = false;
        }   // while (found)

        // An empty stack means every branch was exhausted without reaching the destination.
        if (stack.Count == 0)
        {
            if (verbose) Debug.Log("No path found :( players are separated");
        }
        else
        {
            playerLinks[orig, target] = true;

            if (verbose) Debug.Log("Path found ! contains " + stack.Count + " nodes.");

            if (feedback)
            {
                while (stack.Count > 0)
                {
                    SquareController tempSq = stack.Pop().sq;
                    tempSq.transform.GetChild(12).gameObject.SetActive(true);                    
                    tempSq.transform.GetChild(12).gameObject.GetComponent<UnityEngine.UI.Image>().color =
                        playerColors[0];
                }
            }
        }
    }

#endregion LightAnalysis

    /// <summary>
    /// Mirrors GetNeighbors but returns weighted nodes and skips squares already visited.
    /// </summary>
    private static List<PathNode> GetNeighborNodes(PathNode current, bool wings, SquareController target, List<SquareController> visited)
    {
        List<PathNode> neighbors = new List<PathNode>();

        if (current.sq.Type == SquareController.eType.Portal)
        {
            SquareController sibling = MonoSingleton<GameManager>.instance.PalaceController.GetSiblingPortal(current.sq);
            if (sibling != null) neighbors.Add(new PathNode(sibling, Manhattan(sibling, target)));
        }

        for (int i = 0; i < dirX.Length; i++)
        {
            for (int r = 1; r <= Radius(current.sq); r++)
            {
                if (!AddSquareToSpace(current.sq.Height + r * dirX[i], 
                                     current.sq.Length + r * dirY[i], 
                                     neighbors, 
                                     Wings(current.sq), 
                                     target,
                                     visited))
                    break;
            }
        }

        return neighbors;
    }

    private static bool AddSquareToSpace(int i, int j, List<PathNode> space, bool wings, SquareController target, List<SquareController> visited)
    {
        SquareController sq = GetSquare(i, j);

        // The destination player's square is Occupied and fails Valid, so any player-occupied
        // square is added here; otherwise the search could never reach its target.
        if (HasPlayer(i, j, -1) >= 0 && !visited.Contains(sq) ) space.Add(new PathNode(sq, Manhattan(sq, target)));

        // we are off grid
        if (sq == null) return false;

        if (Valid(sq))
        {
            if (!visited.Contains(sq)) space.Add(new PathNode(sq, Manhattan(sq, target)));
        }
        else if (!Spikes(sq) && (!wings)) return false;

        return true;
    }

    /// <summary>
    /// Example: from (2,3) to (5,1) the distance is 3 + 2 = 5.
    /// </summary>
    private static int Manhattan(SquareController orig, SquareController target)
    {
        return Mathf.Abs(orig.Height - target.Height) + Mathf.Abs(orig.Length - target.Length);
    }

    /// <summary>
    /// The strict comparison keeps the earliest node on ties. Returns null when every neighbour is
    /// already visited.
    /// </summary>
    private static PathNode GetLowestManhattan(List<PathNode> neighbors, List<SquareController> visited)
    {
        int lowest = int.MaxValue;
        PathNode lowestNode = null;

        foreach (PathNode node in neighbors)
        {
            if (node.weight < lowest && !visited.Contains(node.sq))
            {
                lowestNode = node;
                lowest = node.weight;
            }
        }

        return lowestNode;
    }
#endregion

#region Getters

    private static SquareController GetSquare(SquareController p)
    {
        return GetSquare(p.Height, p.Length);
    }

    private static SquareController GetSquare(int i, int j)
    {
        if (i >= 0 && i < currentBoard.GetLength(0) && j >= 0 && j < currentBoard.GetLength(1)) 
            return currentBoard[i, j];
        return null;
    }

    /// <summary>
    /// Returns the index of the first player at (h,l) other than caller, or -1 if there is none; a
    /// caller of -1 excludes nobody.
    /// </summary>
    private static int HasPlayer(int h, int l, int caller)
    {
        for (int k = 0; k < currentPlayers.Length; k++)
        {
            if (currentPlayers[k] != null && 
                currentPlayers[k].Height == h && currentPlayers[k].Length == l && k != caller) return k;
        }

        return -1;
    }

    /// <summary>
    /// Reach per square type: Water 1, Hill 3, Wings 4, Cart 8, anything else 2.
    /// </summary>
    private static int Radius(SquareController sc)
    {
        if (sc.Type == SquareController.eType.Water) return 1;
        if (sc.Type == SquareController.eType.Cart) return 8;
        if (sc.Type == SquareController.eType.Hill) return 3;
        if (sc.Type == SquareController.eType.Wings) return 4;
        return 2;
    }

    private static bool Wings(SquareController sc)
    {
        return sc.Type == SquareController.eType.Wings;
    }

    private static bool Spikes(SquareController sc)
    {
        return sc.Type == SquareController.eType.Peak;
    }

    /// <summary>
    /// Enterable squares: not Down, not Occupied, not Wall, Peak or Empty, and not scheduled to
    /// drop.
    /// </summary>
    private static bool Valid(SquareController sc)
    {
        if (sc.State == SquareController.eState.Down) return false;
        if (sc.State == SquareController.eState.Occupied) return false;
        if (sc.Type == SquareController.eType.Wall) return false;
        if (sc.Type == SquareController.eType.Peak) return false;
        if (sc.Type == SquareController.eType.Empty) return false;
        if (toDown != null && toDown.Contains(sc)) return false;
        return true;
    }
#endregion


#region Fields

#region Analysis note
    /// <summary>
    /// Eight directions, four orthogonal then four diagonal; dirX steps Height and dirY steps
    /// Length.
    /// </summary>
    private static readonly int[] dirX = { 1, -1, 0, 0, 1, 1, -1, -1 };
    private static readonly int[] dirY = { 0, 0, 1, -1, 1, -1, -1, 1 };

    /// <summary>
    /// Indexed by player and sized for four, so at most four players can be analysed.
    /// </summary>
    private static int[] availableSpaceFor = new int[4];
    private static bool[,] playerLinks = new bool[4,4];
    private static char[,] snapshot;

    private static SquareController[,] currentBoard;
    private static SquareController[] currentPlayers;
    private static List<SquareController> toDown;
#endregion

#region PathNode note
    /// <summary>
    /// Nested class to encapsulate the direct neighbors and manhattan distance of 
    /// a node in the pathfinding algorithm performed for light analysis
    /// </summary>
    private class PathNode
    {
        public SquareController sq;
        /// <summary>
        /// Manhattan distance from sq to the search's destination; 0 means sq is the destination.
        /// </summary>
        public int weight;

        /// <summary>
        /// Leaves weight at 0, a value TryAndFindPath reads as having reached the destination.
        /// </summary>
        public PathNode(SquareController sq)
        {
            this.sq = sq;
        }

        public PathNode(SquareController sq, int w)
        {
            this.sq = sq;
            this.weight = w;
        }
    }
#endregion

#region Debug
    private static bool verbose = false;
    private static bool analyze = true;
    private static bool fullAnalysis = false;
    private static bool feedback = false;

    /// <summary>
    /// One colour per player index; the light analysis uses index 1 for explored squares and index
    /// 0 for the found path.
    /// </summary>
    private static Color[] playerColors = new Color[] { new Color(0, 0, 1, 1), new Color(1, 0, 0, 1), new Color(0, 1, 0, 1), new Color(0, 1, 1, 1) };
#endregion

#endregion
}
