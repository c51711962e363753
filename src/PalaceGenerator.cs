using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays out the grid of a room's text as BasicTiles, one per character (column x, row y), and tells
/// which tile stands where.
/// </summary>
public class PalaceGenerator : MonoBehaviour
{
    public BasicTile tileModel;
    public Transform tilesParent;

    private BasicTile[,] tiles = new BasicTile[0, 0];

    public int Width { get { return tiles.GetLength(0); } }
    public int Height { get { return tiles.GetLength(1); } }

    /// <summary>
    /// Replaces the tiles with those of the room. Rows are set up top to bottom and left to right,
    /// so the top and left neighbours a tile draws its lines against already exist.
    /// </summary>
    public void Generate(string room)
    {
        foreach (Transform child in tilesParent)
        {
            Destroy(child.gameObject);
        }

        List<string> rows = LevelParser.GridRows(room);
        tiles = new BasicTile[rows.Count > 0 ? rows[0].Length : 0, rows.Count];

        for (int j = 0; j < Height; j++)
        {
            for (int i = 0; i < Width; i++)
            {
                tiles[i, j] = Instantiate(tileModel, tilesParent);
                tiles[i, j].SetUp(i, j, rows[j][i], this);
            }
        }
    }

    /// <summary>
    /// Null outside the grid.
    /// </summary>
    public BasicTile GetTileAt(int x, int y)
    {
        return x >= 0 && y >= 0 && x < Width && y < Height ? tiles[x, y] : null;
    }

    public void RefreshTiles()
    {
        foreach (BasicTile tile in tiles)
        {
            tile.SetUpLines();
        }
    }
}
