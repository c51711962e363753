/// <summary>
/// The AI's square states (AIManager.lookUpState): Free, Down and Occupied squares.
/// </summary>
public enum SquareState
{
    Empty,
    Dead,
    Alive
}
