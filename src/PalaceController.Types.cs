/*
 * Declares the nested types that the palace turn logic shares: a direction enum, two snapshot
 * classes and the delegate signatures for the turn actions. PalaceState keeps every per-player
 * value in parallel arrays, and positions are split into separate height and length arrays.
 * GameState is private and keeps whole grids of square types and states, plus one entry per player
 * in each of its per-player arrays.
 */
using UnityEngine;
using Photon;
using Random = UnityEngine.Random;

public partial class PalaceController : PunBehaviour {

    /// <summary>
    /// None comes first, so it is the value of any unassigned or default eDirection field.
    /// </summary>
    public enum eDirection
    {
        None, TopLeft, Top, TopRight, Right, BottomRight, Bottom, BottomLeft, Left
    }


    /// <summary>
    /// There is no constructor, so every array field starts null and has to be allocated before it
    /// is indexed.
    /// </summary>
    public class PalaceState
    {
        public int CurrentTeam;
        public int CurrentPlayerNbOfTeam;
        public bool[] PlayerHasMoved;
        public bool[] PlayerHasAttacked;
        public bool[] PlayerIsDead;
        public int NbActions;

        public int[] CurrentPlayersPositionsHeight;
        public int[] CurrentPlayersPositionsLength;
        public int[] CurrentDownCasesHeight;
        public int[] CurrentDownCasesLength;
        public int PreviousSquareHeight;
        public int PreviousSquareLength;

        public int NbMoves;
        public float Timer;
        public float CountDown;
    }

    private class GameState
    {
        public int playerTurn;
        public SquareController.eType[,] types;
        public SquareController.eState[,] states;
        public Square[] players;
        public bool[] hasMoved;
        public bool[] hasAttacked;
        public Square currentPreviousSquare;
        public bool[] isDead;

        public int nbActions;

        /// <summary>
        /// Grids are indexed [height, length]. Each per-player array has nbPlayers entries and
        /// starts as all false or zero-filled Squares. currentPreviousSquare starts at (0, 0).
        /// </summary>
        public GameState(int height, int length, int nbPlayers)
        {
            types = new SquareController.eType[height, length];
            states = new SquareController.eState[height, length];
            players = new Square[nbPlayers];
            hasMoved = new bool[nbPlayers];
            hasAttacked = new bool[nbPlayers];
            isDead = new bool[nbPlayers];
        }

        /// <summary>
        /// Square is a struct, so assigning it copies the height and length pair.
        /// </summary>
        public struct Square
        {
            public int height, length;
        }
    }

    private delegate void DelegateAimSquare(eDirection direction, int strength, bool previousStrengthWasZero);
    private delegate void DelegateAttack(eDirection direction, int strength);
    private delegate void DelegateEndTurn();
    private delegate void DelegateMove(SquareController squareFrom, SquareController squareTo);
    private delegate void DelegateSkipAttack();
    private delegate void DelegateSwitchCharacter(bool forceSuicide, bool playVoice, bool AIswitchBeforePlaying);
}
