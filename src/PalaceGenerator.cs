using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays out the grid of a room's text as BasicTiles, one per character (column x, row y), and tells
/// which tile stands where; the edits go back into the room's text.
/// </summary>
public class PalaceGenerator : MonoBehaviour
{
    public BasicTile tileModel;
    public Transform tilesParent;

    private BasicTile[,] tiles = new BasicTile[0, 0];
    /// <summary>
    /// The name of the room being edited in CurrentEditedQuest.AllRooms, and its text when opened.
    /// </summary>
    private string room;
    private string roomText;

    public int Width { get { return tiles.GetLength(0); } }
    public int Height { get { return tiles.GetLength(1); } }

    /// <summary>
    /// Replaces the tiles with those of the room. Rows are set up top to bottom and left to right,
    /// so the top and left neighbours a tile draws its lines against already exist.
    /// </summary>
    public void Generate(string room)
    {
        this.room = room;
        roomText = CurrentEditedQuest.AllRooms[room];

        foreach (Transform child in tilesParent)
        {
            Destroy(child.gameObject);
        }

        List<string> rows = LevelParser.GridRows(roomText);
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

    /// <summary>
    /// Writes the edits back into the room's text: the grid rows as the tiles stand (an untouched tile
    /// keeps its character), a spawn line for each placed vizir's slot in place of the old one, and
    /// the dialog areas' lines.
    /// </summary>
    public void UpdateRoom()
    {
        if (room == null)
        {
            return;
        }

        PalacePainter painter = GetComponent<PalacePainter>();
        string spawns = "\n";
        foreach (BasicTile tile in tiles)
        {
            if (tile.HasVizir())
            {
                spawns += "spawnPlayer" + (painter.vizirSelector.GetCharacterIndex(tile.Vizir) + 1) + "|" + (int)tile.Position.y + "," + (int)tile.Position.x + "\n";
            }
        }

        List<string> rows = LevelParser.GridRows(roomText);
        string text = string.Empty;
        int j = 0;
        foreach (string line in roomText.Replace("\r", string.Empty).Split('\n'))
        {
            if (j < rows.Count && line.Trim() != string.Empty && !line.Contains("|"))
            {
                char[] row = rows[j].ToCharArray();
                for (int i = 0; i < Width; i++)
                {
                    if (tiles[i, j].CurrentTile != TileAnims.GetTileAnim(row[i]))
                    {
                        row[i] = tiles[i, j].CurrentTile == null ? 'x' : tiles[i, j].CurrentTile.character;
                    }
                }
                text += new string(row) + "\n";
                j++;
            }
            // The old spawn line of a slot placed here gives way to the new one.
            else if (!spawns.Contains("\n" + line.Split('|')[0] + "|"))
            {
                text += line + "\n";
            }
        }

        CurrentEditedQuest.AllRooms[room] = text + spawns.Substring(1) + painter.dialogEditor.ExportDialogs();
    }

    public void RefreshTiles()
    {
        foreach (BasicTile tile in tiles)
        {
            tile.SetUpLines();
        }
    }
}
