using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The editor's tile palette: one entry per grid character of the level text, with its icon and the
/// prefab a BasicTile shows. The empty character ('x') has no entry, so it reads as an empty tile.
/// </summary>
public class TileAnims : MonoBehaviour
{
    public static TileAnims Instance { get; private set; }

    public enum tileType { basicTile, bigTile }
    public enum tileFlag { none, fakeStairs }

    [System.Serializable]
    public class TileInfo
    {
        public char character;
        public tileType type;
        public Sprite icon;
        public tileFlag flag;
        public bool makeAButton;
        public GameObject tileAnim;
    }

    public List<TileInfo> tileInfos;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// The first entry for that grid character, or null for the empty tile and unknown characters.
    /// </summary>
    public static TileInfo GetTileAnim(char c)
    {
        return Instance.tileInfos.Find(t => t.character == c);
    }
}
