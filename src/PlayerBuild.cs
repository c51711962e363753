using UnityEngine;

/// <summary>
/// Holds the grid coordinates of a player square plus optional team data; -1 means no team or slot
/// is assigned.
/// </summary>
public class PlayerBuild : MonoBehaviour
{
    //i'm not allowed to put those var in SO
    private int m_height;
    private int m_length;


    //In case we want it to box a player
    private int m_team = -1;
    public int Team
    {
        get { return m_team; }
        set { m_team = value; }
    }

    //In case we want it to box a player change team
    private int m_playerNbOfTeam = -1;
    public int PlayerNbOfTeam
    {
        get { return m_playerNbOfTeam; }
        set { m_playerNbOfTeam = value; }
    }



    public int Height { get { return m_height; } }
    public int Length { get { return m_length; } }

    /// <summary>
    /// Height is the row and Length the column, in the same order SquareBuild uses to index
    /// Squares.
    /// </summary>
    public void SetSquare(int height, int length)
    {
        m_height = height;
        m_length = length;
    }
}
