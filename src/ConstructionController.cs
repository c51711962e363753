/*
 * Runs the palace editor board: a 12 by 8 grid of SquareBuild cells, four PlayerBuild pawns, and
 * WallDeco walls that each cover a three-row strip running from a center cell toward the nearer
 * side edge. Touch handlers for single touch, double touch, slide, release, sweeps and scrub
 * change cells, walls and pawns, and most edits first call AddPreviousState to push a BuildState
 * snapshot. Undo and redo restore snapshots through SetBuildState, which SetContent also uses to
 * load a level. After edits, UpdateForceEmptiness turns back to Ground any Empty cell with no
 * Empty path to the edge, and UpdateSquaresLimitPoints recounts points for distinct special cell
 * types. Start must run StartNewPalace before any handler, because every method indexes the filled
 * m_squares and m_players arrays.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public partial class ConstructionController : MonoBehaviour {
    /// <summary>
    /// Inspector entry that gives one cell type its point cost. Awake copies these into
    /// m_pointsDictionary, and UpdateSquaresLimitPoints reads them from there.
    /// </summary>
    [System.Serializable]
    public struct PointsPerType {
        public SquareController.eType type;
        public int points;
    }

    /// <summary>
    /// Grid size in rows (height, first index) and columns (length, second index). BuildState and
    /// MakeReinitExplosions rely on the same 12 by 8 shape.
    /// </summary>
    public const int k_height = 12;
    public const int k_length = 8;

    /// <summary>
    /// Serializable-free snapshot of the whole board: cell types, pawn coordinates, floor
    /// decorations and wall centers. It is used by undo/redo and by level loading, and
    /// SetBuildState applies it as a diff against the live board.
    /// </summary>
    public class BuildState {
        /// <summary>
        /// Grid coordinate pair; == compares both fields, so two Squares are equal exactly when
        /// they name the same cell.
        /// </summary>
        public struct Square {
            public int height, length;
            public override string ToString() {
                return "(" + height + "," + length + ")";
            }
            public static bool operator !=(Square s1, Square s2) {
                return !(s1 == s2);
            }
            public static bool operator ==(Square s1, Square s2) {
                return s1.height == s2.height && s1.length == s2.length;
            }

            public override bool Equals(object obj) {
                return base.Equals(obj);
            }
            public override int GetHashCode() {
                return base.GetHashCode();
            }
        }
        /// <summary>
        /// Floor decoration on one cell; skin and flip store the SpriteRandomizer choice so a
        /// restored decoration looks the same as before.
        /// </summary>
        public class DecoCasePosition {
            public Square square;
            public SquareController.Decoration_Case decoCase;
            public int skin;
            public bool flip;
        }
        /// <summary>
        /// Wall recorded only by its center cell and type. The covered cells are recomputed from
        /// the center through Squares_Impacted when the wall is rebuilt.
        /// </summary>
        public struct DecoWallPosition {
            public Square center;
            public SquareController.Decoration_Wall decoWall;
            public int skin;
            public bool flip;
        }

        /// <summary>
        /// Literal 12 and 8 match k_height and k_length; SetBuildState and GenerateBuildState index
        /// this array with those constants.
        /// </summary>
        public SquareController.eType[,] squares = new SquareController.eType[12, 8];
        public Square[] players = new Square[4];
        public List<DecoCasePosition> squaresDecoCases = new List<DecoCasePosition>();
        public List<DecoWallPosition> squaresDecoWall = new List<DecoWallPosition>();

        /// <summary>
        /// Two snapshots are equal when cell types, pawn cells, and the ordered decoration lists
        /// match by position and type; skin and flip are ignored, so a redrawn sprite alone does
        /// not count as a change. The lists are compared index by index, so the same decorations in
        /// a different order compare unequal. AddPreviousState uses this to skip pushing a snapshot
        /// identical to the top of the undo stack.
        /// </summary>
        public static bool operator ==(BuildState state1, BuildState state2) {
            // test number of elem
            if (state1.squares.Length != state2.squares.Length ||
                state1.players.Length != state2.players.Length ||
                state1.squaresDecoCases.Count != state2.squaresDecoCases.Count ||
                state1.squaresDecoWall.Count != state2.squaresDecoWall.Count
                )
                return false;

            for (int h = 0; h < state1.squares.GetLength(0); h++)
                for (int l = 0; l < state1.squares.GetLength(1); l++)
                    if (state1.squares[h, l] != state2.squares[h, l])
                        return false;

            for (int i = 0; i < state1.players.Length; i++)
                if (state1.players[i] != state2.players[i])
                    return false;

            for (int i = 0; i < state1.squaresDecoCases.Count; i++)
                if (state1.squaresDecoCases[i].square != state2.squaresDecoCases[i].square || state1.squaresDecoCases[i].decoCase != state2.squaresDecoCases[i].decoCase)
                    return false;

            for (int i = 0; i < state1.squaresDecoWall.Count; i++)
                if (state1.squaresDecoWall[i].center != state2.squaresDecoWall[i].center || state1.squaresDecoWall[i].decoWall != state2.squaresDecoWall[i].decoWall)
                    return false;

            return true;
        }

        public static bool operator !=(BuildState state1, BuildState state2) {
            return !(state1 == state2);
        }

        public override bool Equals(object obj) {
            return base.Equals(obj);
        }
        public override int GetHashCode() {
            return base.GetHashCode();
        }
    }
    /// <summary>
    /// Parent RectTransform for wall objects; ResetWall reparents every wall here, and a refused
    /// wall drag returns it here.
    /// </summary>
    public RectTransform m_Walls_parent;

    /// <summary>
    /// Object currently dragged. OnSlide chooses it on the first slide event and reparents it under
    /// m_MovingParent; OnReleaseAfterSlide moves it back under a square, a wall or pawn parent, or
    /// destroys it.
    /// </summary>
    GameObject gO_moving;

    /// <summary>
    /// Set by Test_Placement_Wall while a wall is dragged: true when the wall's footprint overlaps
    /// a filled cell or another wall, which makes the dragged wall semi-transparent.
    /// </summary>
    bool hiding_squares, hiding_wall;
    /// <summary>
    /// True once OnSlide has picked gO_moving for the current drag; OnReleaseAfterSlide clears it
    /// so the next drag picks again.
    /// </summary>
    bool m_wasAlreadySliding;
    /// <summary>
    /// Type and instance of the wall being dragged, set by OnSlide and cleared when a wall drag is
    /// released. OnSimpleTouchAfterDelay also reads wall_to_move to decide whether to enter the
    /// wall branch.
    /// </summary>
    SquareController.Decoration_Wall wall_to_move;
    WallDeco wall_moving;
    /// <summary>
    /// Result of the last Test_Placement_Wall: true when a pawn lies in the dragged wall's
    /// footprint. OnReleaseAfterSlide reads it to refuse the drop.
    /// </summary>
    bool perso_detected;
    /// <summary>
    /// Cell hovered at the previous OnSlide call, so the dragged object is only repositioned when
    /// the hovered cell changes.
    /// </summary>
    SquareBuild previous_mouse_pos;

    public SquareBuild m_squareBuildPrefab;
    public RectTransform m_squaresBuildParent;
    public RectTransform m_MovingParent;
    public PlayerBuild m_playerBuildPrefab;
    public RectTransform m_playerParent;

    public GridLayoutGroup m_gridLayoutGroup;

    RectTransform m_canvasRectTransform;

    /// <summary>
    /// Indexed [height, length]; each SquareBuild also stores its own Height and Length, which
    /// match these indices after StartNewPalace.
    /// </summary>
    SquareBuild[,] m_squares = new SquareBuild[k_height, k_length];
    PlayerBuild[] m_players = new PlayerBuild[4];

    public List<WallDeco> allWallDeco = new List<WallDeco>();

    /// <summary>
    /// Undo and redo histories, each capped at 10 entries through Utils.SpecialPush. Any new edit
    /// through AddPreviousState empties the redo stack.
    /// </summary>
    Stack<BuildState> m_previousStates = new Stack<BuildState>();
    Stack<BuildState> m_nextStates = new Stack<BuildState>();

    /// <summary>
    /// When false, Start only applies the scale and builds no board, so every handler that indexes
    /// m_squares would fail.
    /// </summary>
    public bool m_needToStart = true;

    public float m_scaleMultiplicator = 1;

    string m_content;

    string m_name;
    public string FileName {
        get { return m_name; }
        set { m_name = value; }
    }

    public PointsPerType[] m_pointsPerType;
    /// <summary>
    /// Built in Awake from m_pointsPerType; the first entry for a type wins, and later duplicates
    /// only log a warning.
    /// </summary>
    Dictionary<SquareController.eType, int> m_pointsDictionary = new Dictionary<SquareController.eType, int>();

    /// <summary>
    /// Sum of point costs of the distinct special cell types on the board, recomputed by
    /// UpdateSquaresLimitPoints and checked against 75 by LimitIsRespected.
    /// </summary>
    int m_points;

    public SquareBuild[,] Squares {
        get { return m_squares; }
    }

    public bool NeedToStart {
        set { m_needToStart = value; }
    }

    public float ScaleMultiplicator {
        set { m_scaleMultiplicator = value; }
    }

    public string Content {
        set { m_content = value; }
    }

    /// <summary>
    /// In editing mode the board attaches itself to the construction panel; otherwise, when a
    /// LayoutElement is found, it adds one with ignoreLayout set. The point table is built here so
    /// it exists before Start's first UpdateSquaresLimitPoints.
    /// </summary>
    void Awake() {
        if (GameManager.IsEditing) {
            transform.SetParent(MenuManager.UIConstructionController.m_constructionParent, false);
        }
        else if (GetComponent<LayoutElement>() != null) {
            gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
        }

        foreach (PointsPerType pointsPerType in m_pointsPerType) {
            if (!m_pointsDictionary.ContainsKey(pointsPerType.type))
                m_pointsDictionary.Add(pointsPerType.type, pointsPerType.points);
            else
                Debug.LogWarning("Already definied : " + pointsPerType.type);
        }
    }

    #region Save/Load

    /// <summary>
    /// Scale is applied even when m_needToStart is false. The canvas RectTransform must be cached
    /// before any touch handler, since GetClosestSquareOnScreenPos converts screen points with it.
    /// SetContent diffs against the fresh Ground board made by StartNewPalace. In editing mode with
    /// no content, the blank board is kept.
    /// </summary>
    void Start() {
        transform.localScale = Vector3.one * m_scaleMultiplicator;

        if (m_needToStart) {
            // Init Canvas info
            m_canvasRectTransform = GetComponentInParent<Canvas>().GetComponent<RectTransform>();

            StartNewPalace();

            if (!GameManager.IsEditing || !string.IsNullOrEmpty(m_content)) {
                SetContent(m_content);
            }

            UpdateSquaresLimitPoints();
        }
    }
    #endregion

    #region Placement Wall
    /// <summary>
    /// Child 0 holds the wall's drag image, which ResetWall hides once placed. Red marks a refused
    /// spot; alpha 0.5 marks a spot that overlaps something or is refused.
    /// </summary>
    private void SetWallGraphics(bool red, bool transparency) {
        wall_moving.transform.GetChild(0).GetComponent<Image>().enabled = true;
        wall_moving.transform.GetChild(0).GetComponent<Image>().color = red ? Color.red : Color.white;
        wall_moving.GetComponent<CanvasGroup>().alpha = transparency ? 0.5f : 1;
    }

    /// <summary>
    /// Three looks while dragging: opaque white when the footprint is clear, half-transparent white
    /// when it overlaps filled cells or another wall, and half-transparent red when a pawn is
    /// inside the footprint.
    /// </summary>
    void Update_Wall_Moving(Vector2 currentPosition) {
        if (wall_moving != null) {
            if (Test_Placement_Wall(currentPosition)) {
                // mur vert : validation placement
                if (hiding_squares || hiding_wall) {
                    SetWallGraphics(false, true);
                }
                else {
                    SetWallGraphics(false, false);
                }
            }
            else {
                // mur rouge : validation du placement incorrecte
                SetWallGraphics(true, true);
            }
        }
    }

    /// <summary>
    /// Checks one footprint cell at offset (h, l) from ClickedOn. A cell counts as occupied when it
    /// holds a special slab (not Ground or Empty) or any floor decoration; it is tinted and
    /// recorded in highlighted_squares. A cell owned by another wall turns that wall red and is
    /// recorded in highlitedWalls. A cell owned by the dragged wall itself sets hiding_wall back to
    /// false.
    /// </summary>
    void TestHighlitedByWall(SquareBuild ClickedOn, int h, int l, ref bool hiding_squares, ref bool hiding_wall, ref List<SquareBuild> highlighted_squares, ref List<WallDeco> highlitedWalls) {
        // case part of mur 
        if ((m_squares[ClickedOn.Height + h, ClickedOn.Length + l].Type != SquareController.eType.Ground && m_squares[ClickedOn.Height + h, ClickedOn.Length + l].Type != SquareController.eType.Empty) || (m_squares[ClickedOn.Height + h, ClickedOn.Length + l].Type_Deco != SquareController.Decoration_Case.None)) {
            m_squares[ClickedOn.Height + h, ClickedOn.Length + l].ColorObject(true);
            highlighted_squares.Add(m_squares[ClickedOn.Height + h, ClickedOn.Length + l]);
            hiding_squares = true;
        }

        if (m_squares[ClickedOn.Height + h, ClickedOn.Length + l].m_wall_deco != null) {
            if (m_squares[ClickedOn.Height + h, ClickedOn.Length + l].m_wall_deco != wall_moving) {
                // a un mur différent de celui qu'on essaye de place
                m_squares[ClickedOn.Height + h, ClickedOn.Length + l].m_wall_deco.gameObject.transform.GetComponent<Image>().color = Color.red;
                highlitedWalls.Add(m_squares[ClickedOn.Height + h, ClickedOn.Length + l].m_wall_deco);
                hiding_wall = true;
            }
            else if (m_squares[ClickedOn.Height + h, ClickedOn.Length + l].m_wall_deco == wall_moving) {
                // case appartient au mur if faut placer (donc pas de problème) 
                hiding_wall = false;
            }
        }
    }


    /// <summary>
    /// Re-tints the board for the dragged wall's position over the closest cell and returns false
    /// only when a pawn lies in the footprint. In the accepted case, every square and wall not just
    /// highlighted is reset. In the refused case, all squares are reset and every wall except the
    /// dragged one turns white. The result is cached in perso_detected for OnReleaseAfterSlide.
    /// </summary>
    bool Test_Placement_Wall(Vector2 mousePos) {
        bool playerOnSquare = false;
        hiding_squares = false;
        hiding_wall = false;
        SquareBuild ClickedOn = GetClosestSquareOnScreenPos(mousePos);
        List<SquareBuild> highlighted_squares = new List<SquareBuild>();
        List<WallDeco> highlitedWalls = new List<WallDeco>();

        if (Is_Wall_Instantiable(ClickedOn, true, ref playerOnSquare, ref hiding_squares, ref hiding_wall, ref highlighted_squares, ref highlitedWalls)) {
            foreach (SquareBuild item in m_squares) {
                if (!highlighted_squares.Contains(item))
                    item.ColorObject(false);
            }

            foreach (WallDeco item in allWallDeco) {
                if (!highlitedWalls.Contains(item)) {
                    if (item != null && item.gameObject != null)
                        item.gameObject.transform.GetComponent<Image>().color = Color.white;
                }
            }
        }
        else {
            foreach (SquareBuild item in m_squares) {
                item.ColorObject(false);
            }

            foreach (WallDeco item in allWallDeco) {
                if (item != wall_moving) {
                    if (item != null && item.gameObject != null)
                        item.gameObject.transform.GetComponent<Image>().color = Color.white;
                }
            }
        }

        highlighted_squares.Clear();
        highlitedWalls.Clear();

        perso_detected = playerOnSquare;
        return !perso_detected;
    }
    #endregion

    #region Palace Creation
    /// <summary>
    /// Creates 96 Ground cells and 4 pawns. Canvas.ForceUpdateCanvases after each cell lets the
    /// GridLayoutGroup position it before pawns copy cell positions. Pawn j gets team j/2 and rank
    /// j%2: j=0 gives team 0 rank 0, j=1 team 0 rank 1, j=2 team 1 rank 0, j=3 team 1 rank 1. Rank
    /// picks the sprite.
    /// </summary>
    public void StartNewPalace() {
        for (int i = 0; i < k_height; i++) {
            for (int j = 0; j < k_length; j++) {
                m_squares[i, j] = Instantiate(m_squareBuildPrefab);
                m_squares[i, j].transform.SetParent(m_squaresBuildParent, false);
                m_squares[i, j].MyConstructionController = this;
                m_squares[i, j].Type = SquareController.eType.Ground;
                m_squares[i, j].Height = i;
                m_squares[i, j].Length = j;

                Canvas.ForceUpdateCanvases();
            }
        }

        // Both indices are derived from j, so exactly two pawns per team exist, with ranks 0 and 1
        // in each.
        for (int j = 0; j < 4; j++) {
            m_players[j] = Instantiate(m_playerBuildPrefab);
            m_players[j].transform.SetParent(m_playerParent, false);
            m_players[j].Team = j/2;
            m_players[j].PlayerNbOfTeam = j%2;
            m_players[j].GetComponent<Image>().sprite = (m_players[j].PlayerNbOfTeam == 0) ? MonoSingleton<VizirManager>.instance.spriteConstruction0 : MonoSingleton<VizirManager>.instance.spriteConstruction1;
        }

        PlacePlayersInitialPosition();

        ManageSize();
    }

    /// <summary>
    /// Keeps the existing cell and pawn objects and only resets them; walls are not touched here.
    /// OnScrub relies on the cell resets together with the pawn reset.
    /// </summary>
    void ReinitialisePalace() {
        for (int i = 0; i < k_height; i++) {
            for (int j = 0; j < k_length; j++) {
                m_squares[i, j].ReinitialiseSquare();
            }
        }

        PlacePlayersInitialPosition();

        UpdateSquaresLimitPoints();
    }

    /// <summary>
    /// Starting cells are point-symmetric about the board center: (9,2) mirrors (2,5) and (9,5)
    /// mirrors (2,2), since row r maps to 11-r and column c to 7-c. The two pawns of a team sit on
    /// mirrored cells.
    /// </summary>
    void PlacePlayersInitialPosition() {
        m_players[0].SetSquare(9, 2);
        m_players[0].transform.position = m_squares[9, 2].transform.position;
        m_players[1].SetSquare(2, 5);
        m_players[1].transform.position = m_squares[2, 5].transform.position;
        m_players[2].SetSquare(9, 5);
        m_players[2].transform.position = m_squares[9, 5].transform.position;
        m_players[3].SetSquare(2, 2);
        m_players[3].transform.position = m_squares[2, 2].transform.position;
    }

    /// <summary>
    /// In editing mode the cell side is the smaller of (width+100)/8 and (height+100)/12; for
    /// example a 700 by 1100 parent gives min(100, 100) = 100. Outside editing it is fixed at 140.
    /// The second ForceUpdateCanvases applies the new cell size before pawns are snapped to their
    /// cells and sized at 1.25 times the cell, 175 for a 140 cell.
    /// </summary>
    void ManageSize() {
        float size;

        if (GameManager.IsEditing) {
            Canvas.ForceUpdateCanvases();

            float widthNeededForSquares = (m_squaresBuildParent.rect.width + 100.0f) / (float)k_length;
            float heightNeededForSquares = (m_squaresBuildParent.rect.height + 100.0f) / (float)k_height;
            size = Mathf.Min(widthNeededForSquares, heightNeededForSquares);
        }
        else {
            size = 140.0f;
        }

        m_gridLayoutGroup.cellSize = new Vector2(size, size);
        Canvas.ForceUpdateCanvases();

        foreach (PlayerBuild pIt in m_players) {
            pIt.transform.position = m_squares[pIt.Height, pIt.Length].transform.position;
            ((RectTransform)pIt.transform).sizeDelta = new Vector2(size * 1.25f, size * 1.25f);
        }
    }
    #endregion

    #region Getters
    public SquareBuild[,] GetSquares() {
        return m_squares;
    }
    public PlayerBuild[] GetPlayers() {
        return m_players;
    }
    public List<WallDeco> GetWallDecos() {
        return allWallDeco;
    }

    /// <summary>
    /// renvoie null quand la position tombe dans aucune cases
    /// </summary>
    SquareBuild GetSquareOnScreenPos(Vector2 position) {
        foreach (SquareBuild sIt in m_squares) {
            if (RectTransformUtility.RectangleContainsScreenPoint((RectTransform)sIt.transform, position, Camera.main)) {
                return sIt;
            }
        }
        return null;
    }
    /// <summary>
    /// Never returns null once the grid is filled: when no cell contains the point, the point is
    /// projected onto the canvas plane and the cell with the nearest world position is returned.
    /// Ties keep the earlier cell, starting from [0,0]. Slide and wall handlers use this so drags
    /// past the board still resolve to an edge cell.
    /// </summary>
    SquareBuild GetClosestSquareOnScreenPos(Vector2 position) {
        SquareBuild sb = GetSquareOnScreenPos(position);
        if (sb != null)
            return sb;

        Vector3 posInWorld;
        RectTransformUtility.ScreenPointToWorldPointInRectangle(m_canvasRectTransform, position, Camera.main, out posInWorld);

        SquareBuild closestSquare = m_squares[0, 0];
        foreach (SquareBuild sIt in m_squares) {
            if (Vector3.Distance(posInWorld, sIt.transform.position) < Vector3.Distance(posInWorld, closestSquare.transform.position)) {
                closestSquare = sIt;
            }
        }
        return closestSquare;
    }

    bool IsPlayerOnSquare(SquareBuild square) {
        return GetPlayerOnSquare(square) != null;
    }
    /// <summary>
    /// Compares stored coordinates, not positions, and returns the first of the four pawns on the
    /// cell.
    /// </summary>
    PlayerBuild GetPlayerOnSquare(SquareBuild square) {
        foreach (PlayerBuild pIt in m_players) {
            if (pIt.Height == square.Height && pIt.Length == square.Length)
                return pIt;
        }
        return null;
    }
    #endregion

    #region Check Emptiness
    /// <summary>
    /// A cell may become Empty only if no pawn stands on it and it touches the border or has an
    /// Empty, pawn-free path to the border. The neighbor indexing below is in range because edge
    /// cells already returned true.
    /// </summary>
    bool IsSquareEmptyable(SquareBuild square) {
        // joueur sur la case
        if (IsPlayerOnSquare(square))
            return false;

        // case sur le "bord" de la map
        if (square.Height == 0 || square.Height == k_height - 1 || square.Length == 0 || square.Length == k_length - 1)
            return true;

        // The start cell is marked visited so the search does not return through it.
        List<SquareBuild> visited = new List<SquareBuild>() { square };
        return
            PathToExtremity(m_squares[square.Height - 1, square.Length], ref visited) ||
            PathToExtremity(m_squares[square.Height + 1, square.Length], ref visited) ||
            PathToExtremity(m_squares[square.Height, square.Length - 1], ref visited) ||
            PathToExtremity(m_squares[square.Height, square.Length + 1], ref visited);
    }
    /// <summary>
    /// Depth-first search that returns true as soon as an Empty, pawn-free cell on the border is
    /// reached. Border cells return before recursing, so only interior cells index their four
    /// neighbors and no index goes out of range. For example, from (5,3), an Empty run (5,2),
    /// (5,1), (5,0) returns true at (5,0). The shared visited list is filled across all branches,
    /// so each cell is explored once per call of IsSquareEmptyable.
    /// </summary>
    bool PathToExtremity(SquareBuild square, ref List<SquareBuild> visited) {
        // déjà visité la case
        if (visited.Exists(x => x.Height == square.Height && x.Length == square.Length))
            return false;

        // joueur sur la case
        if (IsPlayerOnSquare(square))
            return false;

        // case pas vide
        if (square.Type != SquareController.eType.Empty)
            return false;

        // case sur le "bord" de la map
        if (square.Height == 0 || square.Height == k_height - 1 || square.Length == 0 || square.Length == k_length - 1)
            return true;

        visited.Add(square);

        return
            PathToExtremity(m_squares[square.Height - 1, square.Length], ref visited) ||
            PathToExtremity(m_squares[square.Height + 1, square.Length], ref visited) ||
            PathToExtremity(m_squares[square.Height, square.Length - 1], ref visited) ||
            PathToExtremity(m_squares[square.Height, square.Length + 1], ref visited);
    }

    #endregion

    #region UNDO
    /// <summary>
    /// Snapshot of the live board. Decorations and walls also record their current SpriteRandomizer
    /// skin and flip, so SetBuildState can redraw them the same way.
    /// </summary>
    BuildState GenerateBuildState() {
        BuildState state = new BuildState();

        for (int i = 0; i < 4; i++) {
            state.players[i] = new BuildState.Square() {
                height = m_players[i].Height,
                length = m_players[i].Length
            };
        }
        for (int height = 0; height < k_height; height++) {
            for (int length = 0; length < k_length; length++) {
                state.squares[height, length] = m_squares[height, length].Type;
            }
        }
        for (int height = 0; height < k_height; height++) {
            for (int length = 0; length < k_length; length++) {
                if (m_squares[height, length].Type_Deco != SquareController.Decoration_Case.None) {
                    // When the cell has no decoration object of its own, the decoration is assumed
                    // to be the one being dragged, which OnSlide has reparented under
                    // m_MovingParent. Its sprite child is read from there.
                    GameObject currentObject = (m_squares[height, length].GetCurrentTypeGO() != null) ? m_squares[height, length].GetCurrentTypeGO().transform.GetChild(0).gameObject : m_MovingParent.GetChild(0).GetChild(0).gameObject;

                    state.squaresDecoCases.Add(new BuildState.DecoCasePosition() {
                        square = new BuildState.Square() { height = height, length = length},
                        decoCase = m_squares[height, length].Type_Deco,
                        skin = currentObject.GetComponent<SpriteRandomizer>().RandomValue,
                        flip = currentObject.GetComponent<SpriteRandomizer>().RandomFlipValue
                    });
                }
            }
        }
        // Walls are recorded in allWallDeco order; BuildState equality depends on that order.
        foreach (var item in allWallDeco) {
            state.squaresDecoWall.Add(new BuildState.DecoWallPosition() {
                center = new BuildState.Square() { height = item.central_case.Height, length = item.central_case.Length },
                decoWall = item.type_wall,
                skin = item.GetComponent<SpriteRandomizer>().RandomValue,
                flip = item.GetComponent<SpriteRandomizer>().RandomFlipValue
            });
        }

        return state;
    }

    /// <summary>
    /// Skips the push when the board equals the last snapshot, so repeated no-op edits do not fill
    /// the 10-entry history. The redo stack is only cleared when a new snapshot is pushed.
    /// </summary>
    void AddPreviousState() {
        BuildState newState = GenerateBuildState();

        if (m_previousStates.Count > 0 && m_previousStates.Peek() == newState)
            return;

        // push off last undo state if more then 10 undos
        m_previousStates = Utils.SpecialPush(m_previousStates, newState, 10);

        // clear next undo state
        m_nextStates.Clear();
    }
    /// <summary>
    /// Applies a snapshot by changing only what differs from the live board. The order is pawns,
    /// then cell types, then floor decorations, then walls. Walls come last because
    /// Create_Wall_And_Squares empties every footprint cell, and Is_Wall_Instantiable must see the
    /// restored pawn positions.
    /// </summary>
    void SetBuildState(BuildState state) {
        // set players
        for (int i = 0; i < 4; i++) {
            m_players[i].SetSquare(state.players[i].height, state.players[i].length);
            m_players[i].transform.position = m_squares[state.players[i].height, state.players[i].length].transform.position;
        }

        // set all slabs
        for (int height = 0; height < k_height; height++) {
            for (int length = 0; length < k_length; length++) {
                // Cells saved as Wall are skipped; the wall pass below rebuilds each wall's
                // footprint from its center.
                if (state.squares[height, length] != SquareController.eType.Wall && m_squares[height, length].Type != state.squares[height, length]) {
                    m_squares[height, length].SetSlab(state.squares[height, length], false, true);
                }
            }
        }

        // set all case decorations
        for (int height = 0; height < k_height; height++) {
            for (int length = 0; length < k_length; length++) {
                // Find returns null when the cell had no decoration in the snapshot, which maps to
                // None and removes any current decoration.
                BuildState.DecoCasePosition dc = state.squaresDecoCases.Find(x => x.square.height == height && x.square.length == length);

                SquareController.Decoration_Case decoCase;
                if (dc != null)
                    decoCase = dc.decoCase;
                else
                    decoCase = SquareController.Decoration_Case.None;

                if (m_squares[height, length].Type_Deco != decoCase) {
                    m_squares[height, length].SetSlabDecoCase(decoCase, null, false);
                    if (dc != null)
                        m_squares[height, length].GetCurrentTypeGO().transform.GetChild(0).GetComponent<SpriteRandomizer>().OverrideRandomization(dc.skin, dc.flip);
                }
            }
        }

        // set all wall decorations
        foreach (var item in allWallDeco) {
            // and destroy
            if (item != null)
                if (!state.squaresDecoWall.Exists(x => x.center.height == item.central_case.Height && x.center.length == item.central_case.Length && x.decoWall == item.type_wall))
                    DestroyImmediate(item.gameObject);
        }
        allWallDeco.RemoveAll(x => x == null);

        // cast all wall decorations
        foreach (var item in state.squaresDecoWall) {
            if (!allWallDeco.Exists(x => x.central_case.Height == item.center.height && x.central_case.Length == item.center.length && x.type_wall == item.decoWall)) {
                if (Is_Wall_Instantiable(m_squares[item.center.height, item.center.length])) {
                    WallDeco newWall = Create_Wall_And_Squares(m_squares[item.center.height, item.center.length], item.decoWall, false);
                    newWall.GetComponent<SpriteRandomizer>().OverrideRandomization(item.skin, item.flip);
                }
                else {
                    Debug.LogError("Wall non instantiable");
                }
            }
        }
    }

    /// <summary>
    /// Undo, bound to a left sweep. With an empty history the screen tints red and shakes.
    /// Otherwise it tints green, pushes the current board onto the redo stack, and restores the
    /// popped snapshot.
    /// </summary>
    public void OnAfterLeftSweep() {
        if (m_previousStates.Count == 0) {
            StartCoroutine(UI_Utils.VisualTint(MenuManager.UIConstructionController.screenOverlay, new Color(0.8f, 0, 0), 0.3f, 0.2f));
            MenuManager.UIConstructionController.canvasAnimator.SetTrigger("ErrorShake");
            return;
        }
        StartCoroutine(UI_Utils.VisualTint(MenuManager.UIConstructionController.screenOverlay, new Color(0, 0.8f, 0), 0.3f, 0.2f));

        BuildState lastState = m_previousStates.Pop();

        m_nextStates = Utils.SpecialPush(m_nextStates, GenerateBuildState(), 10);

        SetBuildState(lastState);

        UpdateSquaresLimitPoints();
    }
    /// <summary>
    /// Redo, the mirror of undo: pops from the redo stack and saves the current board onto the undo
    /// stack. The tint is purple, with red and a shake when nothing can be redone.
    /// </summary>
    public void OnAfterRightSweep() {
        if (m_nextStates.Count == 0) {
            StartCoroutine(UI_Utils.VisualTint(MenuManager.UIConstructionController.screenOverlay, new Color(0.8f, 0, 0), 0.3f, 0.2f));
            MenuManager.UIConstructionController.canvasAnimator.SetTrigger("ErrorShake");
            return;
        }
        StartCoroutine(UI_Utils.VisualTint(MenuManager.UIConstructionController.screenOverlay, CustomColors.purple, 0.3f, 0.2f));

        BuildState lastState = m_nextStates.Pop();

        m_previousStates = Utils.SpecialPush(m_previousStates, GenerateBuildState(), 10);

        SetBuildState(lastState);

        UpdateSquaresLimitPoints();
    }
    #endregion

    #region Emptiness

    /// <summary>
    /// Any Empty cell that can no longer reach the border, for example because a slab was placed on
    /// its only path, reverts to Ground with its effect. Cells are checked once each in row-major
    /// order.
    /// </summary>
    void UpdateForceEmptiness() {
        foreach (SquareBuild square in m_squares) {
            if (square.Type == SquareController.eType.Empty && !IsSquareEmptyable(square)) {
                square.SetSlab(SquareController.eType.Ground, true);
            }
        }
    }
    #endregion

    #region Limitation Point Setting
    /// <summary>
    /// Empty and Ground cost no points and do not count as special types.
    /// </summary>
    bool TypePointIsImportant(SquareController.eType type) {
        return type != SquareController.eType.Empty && type != SquareController.eType.Ground;
    }

    /// <summary>
    /// Each special type counts once no matter how many cells use it; Wall cells are skipped. Two
    /// Portal cells and one other type, for example, add the Portal cost once plus the other cost
    /// and show 2 on a bar of 3. A type that is missing from m_pointsPerType makes the dictionary
    /// indexer throw.
    /// </summary>
    void UpdateSquaresLimitPoints() {
        List<SquareController.eType> l = new List<SquareController.eType>();
        m_points = 0;

        foreach (SquareBuild square in m_squares) {
            if (square.Type == SquareController.eType.Wall)
                continue;

            if (TypePointIsImportant(square.Type) && !l.Contains(square.Type)) {
                l.Add(square.Type);
                m_points += m_pointsDictionary[square.Type];
            }
        }

        if (MenuManager.UIConstructionController != null)
            MenuManager.UIConstructionController.UpdateBar(l.Count, 3);
    }

    /// <summary>
    /// 75 is the point ceiling for the distinct special types counted by UpdateSquaresLimitPoints.
    /// </summary>
    public bool LimitIsRespected() {
        return m_points <= 75;
    }

    /// <summary>
    /// OnSimpleTouchAfterDelay refuses a third Portal based on this count.
    /// </summary>
    public int NbPortals() {
        int sum = 0;
        foreach (SquareBuild square in m_squares) {
            if (square.Type == SquareController.eType.Portal) {
                sum++;
            }
        }
        return sum;
    }
    #endregion

    #region Touch_Selection
    /// <summary>
    /// Undoes the highlight that OnSimpleTouchNoDelay applies while a finger is down.
    /// </summary>
    void UncolorAllItems() {
        foreach (SquareBuild sIt in m_squares) {
            sIt.ColorItemIfPossible(false);
        }
    }

    /// <summary>
    /// Touch held long enough. Slabs and floor decorations go on the exact cell under the finger,
    /// and a selected decoration takes priority over a slab type. Walls go on the closest cell, so
    /// a tap just off the board still places one. Pass addPreviousState false to skip the undo
    /// snapshot.
    /// </summary>
    public void OnSimpleTouchAfterDelay(Vector2 mousePosition, bool addPreviousState = true) {
        SquareBuild square = GetSquareOnScreenPos(mousePosition);
        SquareBuild closestSquare = GetClosestSquareOnScreenPos(mousePosition);

        // clicked on a valid square
        if (square != null && !IsPlayerOnSquare(square)) {
            SquareController.eType selectedType = MenuManager.UIConstructionController.GetSelectedType();
            SquareController.Decoration_Case selectedDecoCase = MenuManager.UIConstructionController.GetSelectedDecoCase();

            // mise en place d'une deco au sol
            if (selectedDecoCase != SquareController.Decoration_Case.None && wall_to_move == SquareController.Decoration_Wall.None) {
                if (addPreviousState)
                    AddPreviousState();
                square.SetSlabDecoCase(selectedDecoCase, null, true);
                UpdateForceEmptiness();
                UpdateSquaresLimitPoints();
            }

            // mise en place d'une case de jeu
            else if (selectedType != SquareController.eType.Empty) {
                // A third Portal is refused with a shake, a red tint and an error sound, and the
                // board is left unchanged.
                if (selectedType == SquareController.eType.Portal && NbPortals() >= 2) {
                    MenuManager.UIConstructionController.canvasAnimator.SetTrigger("ErrorShake");
                    StartCoroutine(UI_Utils.VisualTint(MenuManager.UIConstructionController.screenOverlay, new Color(0.8f, 0, 0), 0.3f, 0.2f));
                    SoundManager.PlayClip(SoundManager.Match_impossibleMvtAtt);
                }
                else {
                    if (addPreviousState)
                        AddPreviousState();
                    square.SetSlab(selectedType);
                    UpdateForceEmptiness();
                    UpdateSquaresLimitPoints();
                }
            }
        }

        // clicked on a valid square
        if (closestSquare != null && !IsPlayerOnSquare(closestSquare)) {
            // Also entered while wall_to_move is set from a drag. In that case the wall built is
            // still the selected type; if that is None, the footprint is emptied and
            // Instantiate_Wall returns without creating a wall.
            SquareController.Decoration_Wall wallCreate = MenuManager.UIConstructionController.GetSelectedDecoWall();

            // mise en place d'un mur
            if (wallCreate != SquareController.Decoration_Wall.None || wall_to_move != SquareController.Decoration_Wall.None) {
                if (Is_Wall_Instantiable(closestSquare)) {
                    if (addPreviousState)
                        AddPreviousState();

                    Create_Wall_And_Squares(closestSquare, wallCreate);
                }

                // Emptiness and points are refreshed even when the wall was refused.
                UpdateForceEmptiness();
                UpdateSquaresLimitPoints();
            }
        }

        UncolorAllItems();
    }
    #endregion

    #region Test_Wall_Instance
    /// <summary>
    /// Sets the flag but never clears it, so one pawn anywhere in the footprint is enough.
    /// </summary>
    void TestOnPlayer(SquareBuild ClickedOn, int h, int l, ref bool player_on_square) {
        if (IsPlayerOnSquare(m_squares[ClickedOn.Height + h, ClickedOn.Length + l])) {
            player_on_square = true;
        }
    }

    /// <summary>
    /// Pawn-only check with no highlighting; the ref arguments are placeholders, and the null lists
    /// are never touched because checkHighlights is false.
    /// </summary>
    bool Is_Wall_Instantiable(SquareBuild ClickedOn) {
        bool playerOnSquare = false;
        bool hiding_squares = false, hiding_wall = false;
        List<SquareBuild> highlighted_squares = null;
        List<WallDeco> highlitedWalls = null;
        return Is_Wall_Instantiable(ClickedOn, false, ref playerOnSquare, ref hiding_squares, ref hiding_wall, ref highlighted_squares, ref highlitedWalls);
    }

    /// <summary>
    /// Walks the same footprint as Squares_Impacted: rows Height-1 to Height+1 clipped to the
    /// board, and up to four columns from the center toward the nearer side. Columns 0 to 3 extend
    /// left and columns 4 to 7 extend right. Returns false when a pawn is inside; cells with slabs
    /// or other walls do not block here.
    /// </summary>
    bool Is_Wall_Instantiable(SquareBuild ClickedOn, bool checkHighlights, ref bool playerOnSquare, ref bool hiding_squares, ref bool hiding_wall, ref List<SquareBuild> highlighted_squares, ref List<WallDeco> highlitedWalls) {
        playerOnSquare = false;

        // Board cells always pass this row range check; the log below only runs for a cell whose
        // Height is outside 0 to 11.
        if (ClickedOn.Height >= 0 && ClickedOn.Height < k_height) {
            if (ClickedOn.Length < 4) {
                for (int l = 0; l < 4; l++) {
                    if (ClickedOn.Length - l >= 0) {
                        for (int h = -1; h <= 1; h++) {
                            if (ClickedOn.Height + h >= 0 && ClickedOn.Height + h < k_height) {
                                TestOnPlayer(ClickedOn, h, -l, ref playerOnSquare);
                                if (checkHighlights) TestHighlitedByWall(ClickedOn, h, -l, ref hiding_squares, ref hiding_wall, ref highlighted_squares, ref highlitedWalls);
                            }
                        }
                    }
                }
            }
            else if (ClickedOn.Length >= 4) {
                for (int l = 0; l < 4; l++) {
                    if (ClickedOn.Length + l <= k_length-1) {
                        for (int h = -1; h <= 1; h++) {
                            if (ClickedOn.Height + h >= 0 && ClickedOn.Height + h < k_height) {
                                TestOnPlayer(ClickedOn, h, l, ref playerOnSquare);
                                if (checkHighlights) TestHighlitedByWall(ClickedOn, h, l, ref hiding_squares, ref hiding_wall, ref highlighted_squares, ref highlitedWalls);
                            }
                        }
                    }
                }
            }

            return !playerOnSquare;
        }

        Debug.Log("Placement hors map impossible");
        return false;
    }
    #endregion

    #region Create_Wall
    /// <summary>
    /// Converts the static footprint into live cells from m_squares.
    /// </summary>
    List<SquareBuild> Squares_Impacted(SquareBuild Clicked) {
        List<BuildState.Square> impacteds = Squares_Impacted(new BuildState.Square() { height = Clicked.Height, length = Clicked.Length }, k_length, k_height);
        List<SquareBuild> l = new List<SquareBuild>();

        foreach (BuildState.Square item in impacteds) {
            l.Add(m_squares[item.height, item.length]);
        }
        return l;
    }

    /// <summary>
    /// Footprint of a wall centered on Clicked: up to ceil(gridLength/2) columns from Clicked
    /// toward the nearer side, each with the center row followed by the row below and the row above
    /// when they exist. With an 8-wide grid, center (0,2) gives columns 2, 1, 0 on rows 0 and 1,
    /// six cells. Center (5,6) gives columns 6 and 7 on rows 5, 6 and 4, also six cells. Being
    /// static, it can be used without a board instance.
    /// </summary>
    public static List<BuildState.Square> Squares_Impacted(BuildState.Square Clicked, int gridLength, int gridHeight) {
        List<BuildState.Square> l = new List<BuildState.Square>();

        if (Clicked.length < Mathf.CeilToInt(gridLength / 2.0f)) {
            for (int len = 0; len < Mathf.CeilToInt(gridLength / 2.0f); len++) {
                if (Clicked.length - len >= 0) {
                    l.Add(new BuildState.Square() { height = Clicked.height, length = Clicked.length - len });
                    if (Clicked.height + 1 <= gridHeight - 1) l.Add(new BuildState.Square() { height = Clicked.height + 1, length = Clicked.length - len });
                    if (Clicked.height - 1 >= 0) l.Add(new BuildState.Square() { height = Clicked.height - 1, length = Clicked.length - len });
                }
            }
        }
        else if (Clicked.length >= Mathf.CeilToInt(gridLength / 2.0f)) {
            for (int len = 0; len < Mathf.CeilToInt(gridLength / 2.0f); len++) {
                if (Clicked.length + len <= gridLength - 1) {
                    l.Add(new BuildState.Square() { height = Clicked.height, length = Clicked.length + len });
                    if (Clicked.height + 1 <= gridHeight - 1) l.Add(new BuildState.Square() { height = Clicked.height + 1, length = Clicked.length + len });
                    if (Clicked.height - 1 >= 0) l.Add(new BuildState.Square() { height = Clicked.height - 1, length = Clicked.length + len });
                }
            }
        }
        return l;
    }

    /// <summary>
    /// Every footprint cell becomes Empty first, clearing slabs and decorations under the wall,
    /// then the wall object is made. Passing false suppresses cloud effects, as SetBuildState does
    /// when restoring.
    /// </summary>
    WallDeco Create_Wall_And_Squares(SquareBuild Clicked, SquareController.Decoration_Wall wall_to_set, bool activateCloudEffect = true) {
        List<SquareBuild> squaresImpacted = Squares_Impacted(Clicked);
        for (int i = 0; i < squaresImpacted.Count; i++) {
            squaresImpacted[i].SetSlab(SquareController.eType.Empty, activateCloudEffect, true);
        }
        return Instantiate_Wall(Clicked, wall_to_set, squaresImpacted, activateCloudEffect);
    }

    /// <summary>
    /// Returns null and creates nothing for None, but the footprint cells were already emptied by
    /// the caller. The prefab comes from GameManager by mapping the wall type to an index in
    /// wallPrefab.
    /// </summary>
    WallDeco Instantiate_Wall(SquareBuild squareClicked, SquareController.Decoration_Wall deco_wall, List<SquareBuild> squaresImpacted, bool activateCloudEffect = true) {
        if (deco_wall == SquareController.Decoration_Wall.None) return null;

        if (activateCloudEffect) {
            squareClicked.ActivateCloudEffect(true);
        }

        WallDeco new_Wall = Instantiate(MonoSingleton<GameManager>.instance.wallPrefab[MonoSingleton<GameManager>.instance.wallPrefabsDic[deco_wall]]);
        new_Wall.type_wall = deco_wall;

        ResetWall(new_Wall, squareClicked, squaresImpacted);

        allWallDeco.Add(new_Wall);

        return new_Wall;
    }

    /// <summary>
    /// Places a wall on its center cell and links both ways: each footprint cell's m_wall_deco
    /// points to the wall, and the wall keeps its center and cell list. Hiding child 0 ends the
    /// drag look set by SetWallGraphics. These links let touches on any footprint cell find the
    /// wall.
    /// </summary>
    void ResetWall(WallDeco wall, SquareBuild squareClicked, List<SquareBuild> squaresImpacted) {
        // SET WALL
        wall.transform.SetParent(m_Walls_parent, false);

        wall.transform.GetChild(0).GetComponent<Image>().enabled = false;

        Vector2 pivot = Vector2.zero;
        Vector3 pos = Vector3.zero;
        Quaternion rot = Quaternion.identity;
        GetPivotAndPosition(new BuildState.Square() { height = squareClicked.Height, length = squareClicked.Length }, squareClicked.transform.GetComponent<RectTransform>().transform.localPosition, ref pivot, ref pos, ref rot, k_length);

        wall.transform.localPosition = pos;
        wall.transform.localRotation = rot;
        wall.GetComponent<RectTransform>().pivot = pivot;

        foreach (var item in squaresImpacted) {
            item.m_wall_deco = wall;
        }

        wall.central_case = squareClicked;
        wall.cases_impacted = squaresImpacted;
    }

    /// <summary>
    /// Placement of a wall on its center square, as when a refused drop puts it back: 50 units
    /// toward the footprint, right-anchored pivot, and walls on the right half of the board
    /// mirrored by a 180 degree turn.
    /// </summary>
    public static void GetPivotAndPosition(BuildState.Square square, Vector3 squarePosition, ref Vector2 pivot, ref Vector3 position, ref Quaternion rotation, int gridLength) {
        // Right half means column 4 or more on an 8-wide grid. Center column 5, for example, puts
        // the wall 50 units left of the cell and rotates it 180 degrees about Y so it extends to
        // the right edge. Column 2 shifts 50 units right without rotation.
        bool rightHalf = square.length >= Mathf.CeilToInt(gridLength / 2.0f);
        position = new Vector3(squarePosition.x + (rightHalf ? -50 : 50), squarePosition.y, squarePosition.z);
        pivot = new Vector2(1, 0.5f);
        rotation = Quaternion.Euler(0, rightHalf ? -180 : 0, 0);
    }

    /// <summary>
    /// Removes the wall from the list before destroying it, so later passes over allWallDeco skip
    /// it. The footprint cells keep their m_wall_deco reference.
    /// </summary>
    public void DestroyWall(WallDeco wallDeco) {
        allWallDeco.Remove(wallDeco);
        Destroy(wallDeco.gameObject);
    }
    #endregion

    /// <summary>
    /// Tapping twice clears one layer at a time: a wall first, then any non-Ground cell (Empty
    /// included) back to Ground, then Ground to Empty when IsSquareEmptyable allows it. Repeated
    /// double touches on a plain cell therefore alternate between Ground and Empty. Cells with a
    /// pawn are ignored.
    /// </summary>
    public void OnDoubleTouch(Vector2 mousePosition) {
        SquareBuild square = GetSquareOnScreenPos(mousePosition);

        // clicked on a valid square
        if (square != null && !IsPlayerOnSquare(square)) {
            // case mur : detruit le mur
            if (square.m_wall_deco != null) {
                square.ActivateCloudEffect(false);
                AddPreviousState();
                DestroyWall(square.m_wall_deco);
            }
            else if (square.Type != SquareController.eType.Ground) {
                AddPreviousState();
                square.SetSlab(SquareController.eType.Ground);
            }
            else if (IsSquareEmptyable(square)) {
                AddPreviousState();
                square.SetSlab(SquareController.eType.Empty);
            }

            UpdateSquaresLimitPoints();
        }

        UncolorAllItems();
    }
    /// <summary>
    /// Ends a drag begun in OnSlide, with three cases chosen by what the start cell holds: a pawn,
    /// a wall, or a dragged slab or decoration. Closest cells are used, so releases off the board
    /// land on the nearest edge cell. m_wasAlreadySliding is reset at the end so the next drag
    /// chooses a new object.
    /// </summary>
    public void OnReleaseAfterSlide(Vector2 startPosition, Vector2 endPosition) {
        SquareBuild squareStart = GetClosestSquareOnScreenPos(startPosition);
        SquareBuild squareEnd = GetClosestSquareOnScreenPos(endPosition);

        if (squareStart == null || squareEnd == null)
            return;

        if (IsPlayerOnSquare(squareStart)) {
            PlayerBuild pb = GetPlayerOnSquare(squareStart);
            pb.GetComponent<CanvasGroup>().alpha = 1;
            if (gO_moving != null) {
                gO_moving.transform.SetParent(m_playerParent.transform);
            }
            // Pawns cannot share a cell, so dropping onto another pawn snaps the dragged pawn back
            // to its start.
            if (IsPlayerOnSquare(squareEnd)) {
                pb.transform.position = squareStart.transform.position;
            }
            else {
                AddPreviousState();



                // destroy deco walls
                if (squareEnd.m_wall_deco != null)
                    DestroyWall(squareEnd.m_wall_deco);

                squareEnd.SetSlab(SquareController.eType.Ground);

                pb.SetSquare(squareEnd.Height, squareEnd.Length);
                pb.transform.position = squareEnd.transform.position;

                UpdateForceEmptiness();
            }
        }

        // Mur
        else if (squareStart.m_wall_deco != null) {
            // The drop is refused when a pawn is on the release cell or, through perso_detected
            // from the last Test_Placement_Wall, anywhere in the new footprint. The wall is then
            // put back on its old center with the same 50-unit offset and rotation rule as
            // GetPivotAndPosition; Length above 3 matches the right-half test for an 8-wide grid.
            if (IsPlayerOnSquare(squareEnd) || squareEnd.Height < 0 || squareEnd.Height >= k_height || perso_detected) {
                if (gO_moving != null) {
                    GameObject GO_wall = gO_moving;
                    GO_wall.transform.SetParent(m_Walls_parent.transform);
                    GO_wall.GetComponent<CanvasGroup>().alpha = 1;
                }
                
                GameObject old_wall = squareStart.m_wall_deco.gameObject;
                
                if (old_wall != null) {
                    if (squareStart.Length > 3) {
                        old_wall.transform.localPosition = new Vector3(old_wall.GetComponent<WallDeco>().central_case.transform.localPosition.x - 50, old_wall.GetComponent<WallDeco>().central_case.transform.localPosition.y, old_wall.GetComponent<WallDeco>().central_case.transform.localPosition.z);
                        old_wall.transform.GetComponent<RectTransform>().pivot = new Vector2(1, 0.5f);
                        old_wall.transform.localRotation = Quaternion.Euler(0, -180, 0);
                    }
                    else {
                        old_wall.transform.localPosition = new Vector3(old_wall.GetComponent<WallDeco>().central_case.transform.localPosition.x + 50, old_wall.GetComponent<WallDeco>().central_case.transform.localPosition.y, old_wall.GetComponent<WallDeco>().central_case.transform.localPosition.z);
                        old_wall.transform.GetComponent<RectTransform>().pivot = new Vector2(1, 0.5f);
                        old_wall.transform.localRotation = Quaternion.Euler(0, 0, 0);
                    }

                    old_wall.transform.GetChild(0).GetComponent<Image>().enabled = false;

                    wall_moving = null;
                    wall_to_move = SquareController.Decoration_Wall.None;
                }
            }
            else {
                // The old footprint is emptied without effects and unlinked first. The new
                // footprint then gets cloud effects only on cells that were not under the old
                // wall. ResetWall must come after both loops because it replaces cases_impacted,
                // which the second loop still reads as the old cell list.
                AddPreviousState();
                squareEnd.ActivateCloudEffect(true);
                foreach (SquareBuild item in wall_moving.cases_impacted) {
                    item.SetSlab(SquareController.eType.Empty, false, false);
                    item.m_wall_deco = null;
                }

                List<SquareBuild> squaresImpacted = Squares_Impacted(squareEnd);
                foreach (SquareBuild item in squaresImpacted) {
                    item.SetSlab(SquareController.eType.Empty, !wall_moving.cases_impacted.Exists(x => x.Height == item.Height && x.Length == item.Length));
                }

                ResetWall(wall_moving, squareEnd, squaresImpacted);

                wall_moving.GetComponent<CanvasGroup>().alpha = 1;

                wall_moving = null;
                wall_to_move = SquareController.Decoration_Wall.None;

                UpdateForceEmptiness();
                UpdateSquaresLimitPoints();

                UncolorAllItems();
            }
        }

        // SlabAndDeco
        else if (gO_moving != null) {
            // A slab or decoration cannot land on a pawn, so the dragged object goes back under
            // the start cell's animation parent.
            if (IsPlayerOnSquare(squareEnd)) {
                if (gO_moving != null) {
                    gO_moving.transform.SetParent(squareStart.m_squareAnimParent.transform);
                    gO_moving.GetComponent<CanvasGroup>().alpha = 1;
                    gO_moving.transform.position = squareStart.transform.position;
                }
            }
            else {
                AddPreviousState();

                // destroy deco walls
                if (squareEnd.m_wall_deco != null)
                    DestroyWall(squareEnd.m_wall_deco);

                // Dropping back on the start cell re-applies the same content. A decoration reuses
                // the dragged object, while a slab is rebuilt by SetSlab and the dragged copy is
                // destroyed. The PlayerBuild check keeps a pawn object from being destroyed.
                if (squareEnd == squareStart) {
                    if (squareStart.Type_Deco != SquareController.Decoration_Case.None) {
                        squareEnd.SetSlabDecoCase(squareStart.Type_Deco, gO_moving);
                        gO_moving.GetComponent<CanvasGroup>().alpha = 1;
                    }
                    else {
                        squareEnd.SetSlab(squareStart.Type);
                        if (gO_moving != null && gO_moving.GetComponent<PlayerBuild>() == null) {
                            Destroy(gO_moving);
                        }
                    }
                }
                else if (squareEnd != squareStart) {
                    if (squareStart.Type_Deco != SquareController.Decoration_Case.None) {
                        squareEnd.SetSlabDecoCase(squareStart.Type_Deco, gO_moving);
                        gO_moving.GetComponent<CanvasGroup>().alpha = 1;

                        // remove slab to empty
                        squareStart.SetSlab(SquareController.eType.Ground);
                    }
                    else {
                        squareEnd.SetSlab(squareStart.Type);

                        // remove slab to empty
                        squareStart.SetSlab(SquareController.eType.Ground);

                        if (gO_moving != null && gO_moving.GetComponent<PlayerBuild>() == null) {
                            Destroy(gO_moving);
                        }
                    }
                }

                UpdateForceEmptiness();
            }
        }

        UpdateSquaresLimitPoints();

        m_wasAlreadySliding = false;
    }
    /// <summary>
    /// Called on each move of a drag. The first call picks the dragged object by priority: the
    /// start cell's slab or decoration object, then its wall, then its pawn. Without any, it
    /// returns without setting m_wasAlreadySliding, so later calls try again. Later calls tint
    /// target cells and move the object to the hovered cell.
    /// </summary>
    public void OnSlide(Vector2 startPosition, Vector2 currentPosition) {
        SquareBuild squareStart = GetClosestSquareOnScreenPos(startPosition);
        SquareBuild square = GetClosestSquareOnScreenPos(currentPosition);
        SquareBuild squareCurrent = GetClosestSquareOnScreenPos(currentPosition);
        List<WallDeco> p_wall_used = new List<WallDeco>();


        if (!m_wasAlreadySliding) {
            if (squareStart.GetCurrentTypeGO() != null) {
                gO_moving = squareStart.GetCurrentTypeGO();
                gO_moving.transform.SetParent(m_MovingParent.transform);
            }
            else if (squareStart.m_wall_deco != null && squareStart.m_wall_deco.gameObject != null) {
                gO_moving = squareStart.m_wall_deco.gameObject;
                gO_moving.transform.SetParent(m_MovingParent.transform);
            }
            else if (GetPlayerOnSquare(squareStart) != null) {
                gO_moving = GetPlayerOnSquare(squareStart).gameObject;
                gO_moving.transform.SetParent(m_MovingParent.transform);
            }
            else {
                gO_moving = null;
                return;
            }
            
            m_wasAlreadySliding = true;
        }

        GameObject O_moved;
        GameObject O_movedOnStart = null;

        // For a wall drag, wall_moving and wall_to_move are set on every call and
        // Update_Wall_Moving re-tints the wall and the board for its footprint.
        if (IsPlayerOnSquare(squareStart)) {
            O_moved = GetPlayerOnSquare(squareStart).gameObject;
        }
        else if (squareStart.m_wall_deco != null) {
            O_moved = squareStart.m_wall_deco.gameObject;
            wall_moving = O_moved.GetComponent<WallDeco>();
            wall_to_move = O_moved.GetComponent<WallDeco>().type_wall;
            Update_Wall_Moving(currentPosition);
        }
        else {
            O_movedOnStart = squareStart.GetCurrentTypeGO();
            O_moved = gO_moving;

            if (O_moved == null)
                return;
        }

        if (O_moved != null && squareCurrent != null) {
            // Only pawn, slab and decoration drags use this single-cell tinting; wall drags were
            // already tinted by Test_Placement_Wall. A target counts as occupied when it holds a
            // special slab, a decoration, a wall or a pawn. The dragged object goes half
            // transparent there, and any wall under the target is tinted red and kept in
            // p_wall_used so the reset loop below leaves it red.
            if (wall_moving == null) {
                // see if color need to change
                if (squareCurrent.Type != SquareController.eType.Ground && squareCurrent.Type != SquareController.eType.Empty || squareCurrent.Type_Deco != SquareController.Decoration_Case.None || squareCurrent.m_wall_deco != null || IsPlayerOnSquare(squareCurrent)) {
                    if (squareCurrent.GetCurrentTypeGO() != O_moved) {
                        squareCurrent.ColorObject(true);

                        // Full opacity is kept when the hovered cell's object is the one the drag
                        // started from, unless a different pawn stands there.
                        if (squareCurrent.GetCurrentTypeGO() == O_movedOnStart && !(IsPlayerOnSquare(squareCurrent) && GetPlayerOnSquare(squareCurrent) != GetPlayerOnSquare(squareStart))) {
                            O_moved.GetComponent<CanvasGroup>().alpha = 1f;
                        }
                        else {
                            O_moved.GetComponent<CanvasGroup>().alpha = 0.5f;
                        }

                        if (squareCurrent.m_wall_deco != null) {
                            squareCurrent.m_wall_deco.gameObject.transform.GetComponent<Image>().color = Color.red;
                            p_wall_used.Add(squareCurrent.m_wall_deco);
                            O_moved.GetComponent<CanvasGroup>().alpha = 0.5f;
                        }
                    }
                    else {
                        O_moved.GetComponent<CanvasGroup>().alpha = 1f;
                    }
                }
                else {
                    O_moved.GetComponent<CanvasGroup>().alpha = 1f;
                }

                // uncolor all other squares
                foreach (SquareBuild item in m_squares) {
                    if (item != squareCurrent)
                        item.ColorObject(false);
                }

                foreach (WallDeco item in allWallDeco) {
                    if (!p_wall_used.Contains(item)) {
                        if (item != null && item.gameObject != null)
                            item.gameObject.transform.GetComponent<Image>().color = Color.white;
                    }
                }
            }
        }

        p_wall_used.Clear();

        Vector3 posInWorld;
        RectTransformUtility.ScreenPointToWorldPointInRectangle(m_canvasRectTransform, currentPosition, Camera.main, out posInWorld);

        // Repositions only when the hovered cell changes. Walls get a 60-unit offset toward the
        // footprint side and the right-half flip, mirroring GetPivotAndPosition, so the dragged
        // wall previews where it will sit.
        if (square != previous_mouse_pos) {
            if (square.Length > 3) {
                O_moved.transform.position = new Vector3(square.gameObject.transform.position.x, square.gameObject.transform.position.y, square.gameObject.transform.position.z);

                if (O_moved.GetComponent<WallDeco>() != null) {
                    O_moved.transform.localPosition = new Vector3(O_moved.transform.localPosition.x - 60, O_moved.transform.localPosition.y, O_moved.transform.localPosition.z);
                    O_moved.GetComponent<RectTransform>().pivot = new Vector2(1, 0.5f);
                    O_moved.transform.localRotation = new Quaternion(0, -180, 0, 1);
                }
            }
            else if (square.Length < 4) {
                O_moved.transform.position = new Vector3(square.gameObject.transform.position.x, square.gameObject.transform.position.y, square.gameObject.transform.position.z);

                if (O_moved.GetComponent<WallDeco>() != null) {
                    O_moved.transform.localPosition = new Vector3(O_moved.transform.localPosition.x + 60, O_moved.transform.localPosition.y, O_moved.transform.localPosition.z);
                    O_moved.GetComponent<RectTransform>().pivot = new Vector2(1, 0.5f);
                    O_moved.transform.localRotation = new Quaternion(0, 0, 0, 1);
                }
            }
        }

        previous_mouse_pos = square;
    }

    /// <summary>
    /// Clears the whole board in one undoable step: a snapshot is taken before the reset, with a
    /// shake, a fading red tint and cloud effects on 15 random cells. Walls are not removed by
    /// ReinitialisePalace.
    /// </summary>
    public void OnScrub() {
        AddPreviousState();
        MenuManager.UIConstructionController.canvasAnimator.SetTrigger("Shake");
        StartCoroutine(ColoredScreenAfterReinitCR());

        MakeReinitExplosions();

        ReinitialisePalace();
    }

    /// <summary>
    /// Three tints on the overlay with the third argument falling 0.75, 0.5, 0.25, each awaited and
    /// separated by 0.02 second pauses.
    /// </summary>
    IEnumerator ColoredScreenAfterReinitCR() {
        yield return StartCoroutine(UI_Utils.VisualTint(MenuManager.UIConstructionController.screenOverlay, Color.red, 0.75f, 0.2f));
        yield return new WaitForSeconds(0.02f);
        yield return StartCoroutine(UI_Utils.VisualTint(MenuManager.UIConstructionController.screenOverlay, Color.red, 0.5f, 0.2f));
        yield return new WaitForSeconds(0.02f);
        yield return StartCoroutine(UI_Utils.VisualTint(MenuManager.UIConstructionController.screenOverlay, Color.red, 0.25f, 0.2f));
    }

    /// <summary>
    /// Draws 15 distinct flat indices in [0, 96) by retrying duplicates; Random.Range with ints
    /// excludes the maximum. Index 21, for example, maps to row 21/8 = 2 and column 21 mod 8 = 5,
    /// the inverse of height*8+length used below.
    /// </summary>
    void MakeReinitExplosions() {
        // 15 squares randoms
        List<int> randints = new List<int>();
        for (int i = 0; i < 15; i++) {
            int rand;
            do {
                rand = Random.Range(0, k_height * k_length);
            } while (randints.Contains(rand));
            randints.Add(rand);
        }
        for (int height = 0; height < ConstructionController.k_height; height++) {
            for (int length = 0; length < ConstructionController.k_length; length++) {
                if (randints.Contains(height * k_length + length)) {
                    m_squares[height, length].ActivateCloudEffect(false);
                }
            }
        }
    }

    /// <summary>
    /// Instant feedback on touch-down. With a wall type selected, the whole footprint lights up,
    /// but only if no pawn is inside; otherwise only the touched cell lights up. UncolorAllItems
    /// clears this after the touch is handled.
    /// </summary>
    public void OnSimpleTouchNoDelay(Vector2 position) {
        SquareBuild square = GetSquareOnScreenPos(position);

        if (square != null) {
            SquareController.Decoration_Wall wallCreate = MenuManager.UIConstructionController.GetSelectedDecoWall();

            if (wallCreate != SquareController.Decoration_Wall.None) {
                if (Is_Wall_Instantiable(square)) {
                    List<SquareBuild> impacteds = Squares_Impacted(square);
                    foreach (SquareBuild sIt in impacteds) {
                        sIt.ColorItemIfPossible(true);
                    }
                }

            }
            else {
                square.ColorItemIfPossible(true);
            }
        }
    }

    public void UpdateEmptiness() {
        foreach (SquareBuild sIt in m_squares) {
            sIt.UpdateEmptiness();
        }
    }

    /// <summary>
    /// Loads a level string into the board as one BuildState through SetBuildState, so only the
    /// differences from the current board are applied. Decorations and walls get a random skin in 0
    /// to 2 and a 50 percent flip, since the level data holds no sprite choice. Null or empty
    /// content logs a warning and leaves the board unchanged.
    /// </summary>
    public void SetContent(string content) {
        if (string.IsNullOrEmpty(content)) {
            Debug.LogWarning("content is null");
            return;
        }
        BuildState newState = new BuildState();

        LevelManager.LevelInfo li = LevelManager.GetLevelInfo(content, true);

        for (int height = 0; height < k_height; height++) {
            for (int length = 0; length < k_length; length++) {
                newState.squares[height, length] = li.types[height, length];

                if (li.decoCases[height, length] != SquareController.Decoration_Case.None) {
                    newState.squaresDecoCases.Add(new BuildState.DecoCasePosition() {
                        square = new BuildState.Square() { height = height, length = length },
                        decoCase = li.decoCases[height, length],
                        skin = Random.Range(0, 3),
                        flip = Random.Range(0,2) == 0
                    });
                }

                if (li.centralDecoWalls[height, length] != SquareController.Decoration_Wall.None) {
                    newState.squaresDecoWall.Add(new BuildState.DecoWallPosition() {
                        center = new BuildState.Square() { height = height, length = length },
                        decoWall = li.centralDecoWalls[height, length],
                        skin = Random.Range(0, 3),
                        flip = Random.Range(0, 2) == 0
                    });
                }
            }
        }

        // Exactly four spawn cells are read, so the level data must provide at least four entries.
        for (int i = 0; i < 4; i++) {
            newState.players[i] = new BuildState.Square() {
                height = li.spawnPlayers[i].height,
                length = li.spawnPlayers[i].length
            };
        }

        SetBuildState(newState);
    }
}
