/*
 * Slices a sprite sheet of 16x16 tiles into one color array per tile when the singleton wakes. The
 * arrays are exposed through static properties that read the singleton instance's fields. After
 * slicing, it builds a 128x192 texture covered with the ground tile and wraps that texture in a
 * sprite. Readers must wait until Awake has run, because every array field stays null until then.
 */
using UnityEngine;

public class ResourceManager : MonoSingleton<ResourceManager>
{
    /// <summary>
    /// Set in the Inspector. The whole texture is read, not just the sprite's rect, and GetPixels
    /// needs the texture to be marked readable in its import settings.
    /// </summary>
    [SerializeField]
    private Sprite miniPalaceSpriteSheet;
    /// <summary>
    /// Each array holds 16 * 16 = 256 colors copied from one tile, row by row starting from the
    /// tile's bottom row.
    /// </summary>
    private Color[] emptyColors;
    private Color[] groundColors;
    private Color[] ankhColors;
    private Color[] cannonColors;
    private Color[] cartColors;
    private Color[] hillColors;
    private Color[] peakColors;
    private Color[] torchColors;
    private Color[] portalColors;
    private Color[] waterColors;
    private Color[] wingsColors;
    private Color[] teamAColors;
    private Color[] teamBColors;
    private Color[] dirtColors;
    private Color[] skullColors;
    private Color[] leafColors;
    private Color[] holeColors;
    private Color[] vaseColors;
    private Color[] debrisColors;
    private Color[] fountainColors;
    private Color[] battlementColors;
    private Color[] reedsColors;

    /// <summary>
    /// Built at runtime in InitTmpMiniPalaceSprite rather than loaded from assets.
    /// </summary>
    private Sprite tmpMiniPalace;

    /// <summary>
    /// These accessors return the singleton's own arrays, so a write to a returned array changes it
    /// for every other caller.
    /// </summary>
    public static Color[] EmptyColors
    {
        get { return MonoSingleton<ResourceManager>.instance.emptyColors; }
    }
    public static Color[] GroundColors
    {
        get { return MonoSingleton<ResourceManager>.instance.groundColors; }
    }
    public static Color[] AnkhColors
    {
        get { return MonoSingleton<ResourceManager>.instance.ankhColors; }
    }
    public static Color[] CannonColors
    {
        get { return MonoSingleton<ResourceManager>.instance.cannonColors; }
    }
    public static Color[] CartColors
    {
        get { return MonoSingleton<ResourceManager>.instance.cartColors; }
    }
    public static Color[] HillColors
    {
        get { return MonoSingleton<ResourceManager>.instance.hillColors; }
    }
    public static Color[] PeakColors
    {
        get { return MonoSingleton<ResourceManager>.instance.peakColors; }
    }
    public static Color[] TorchColors
    {
        get { return MonoSingleton<ResourceManager>.instance.torchColors; }
    }
    public static Color[] PortalColors
    {
        get { return MonoSingleton<ResourceManager>.instance.portalColors; }
    }
    public static Color[] WaterColors
    {
        get { return MonoSingleton<ResourceManager>.instance.waterColors; }
    }
    public static Color[] WingsColors
    {
        get { return MonoSingleton<ResourceManager>.instance.wingsColors; }
    }
    public static Color[] TeamAColors
    {
        get { return MonoSingleton<ResourceManager>.instance.teamAColors; }
    }
    public static Color[] TeamBColors
    {
        get { return MonoSingleton<ResourceManager>.instance.teamBColors; }
    }
    public static Color[] DirtColors
    {
        get { return MonoSingleton<ResourceManager>.instance.dirtColors; }
    }
    public static Color[] SkullColors
    {
        get { return MonoSingleton<ResourceManager>.instance.skullColors; }
    }
    public static Color[] LeafColors
    {
        get { return MonoSingleton<ResourceManager>.instance.leafColors; }
    }
    public static Color[] HoleColors
    {
        get { return MonoSingleton<ResourceManager>.instance.holeColors; }
    }
    public static Color[] VaseColors
    {
        get { return MonoSingleton<ResourceManager>.instance.vaseColors; }
    }
    public static Color[] DebrisColors
    {
        get { return MonoSingleton<ResourceManager>.instance.debrisColors; }
    }
    public static Color[] FountainColors
    {
        get { return MonoSingleton<ResourceManager>.instance.fountainColors; }
    }
    public static Color[] BattlementColors
    {
        get { return MonoSingleton<ResourceManager>.instance.battlementColors; }
    }
    public static Color[] ReedsColors
    {
        get { return MonoSingleton<ResourceManager>.instance.reedsColors; }
    }

    public static Sprite TmpMiniPalace
    {
        get { return MonoSingleton<ResourceManager>.instance.tmpMiniPalace; }
    }

    protected override void Awake()
    {
        base.Awake();
        // Slicing in Awake fills the arrays before the Start method of any object present at scene
        // load can read them.
        InitColorsTabMiniPalaceTile();
    }

    private void InitColorsTabMiniPalaceTile()
    {
        // GetPixels takes x, y, width and height in pixels with the origin at the texture's
        // bottom-left. The first factor in each call is the tile column and the second is the tile
        // row counted from the bottom, so (3 * 16, 0 * 16) is the block starting at x = 48, y = 0.
        emptyColors = miniPalaceSpriteSheet.texture.GetPixels(3 * 16, 0 * 16, 16, 16);
        groundColors = miniPalaceSpriteSheet.texture.GetPixels(4 * 16, 4 * 16, 16, 16);
        ankhColors = miniPalaceSpriteSheet.texture.GetPixels(1 * 16, 3 * 16, 16, 16);
        cannonColors = miniPalaceSpriteSheet.texture.GetPixels(0 * 16, 3 * 16, 16, 16);
        cartColors = miniPalaceSpriteSheet.texture.GetPixels(1 * 16, 2 * 16, 16, 16);
        hillColors = miniPalaceSpriteSheet.texture.GetPixels(2 * 16, 4 * 16, 16, 16);
        peakColors = miniPalaceSpriteSheet.texture.GetPixels(1 * 16, 4 * 16, 16, 16);
        torchColors = miniPalaceSpriteSheet.texture.GetPixels(3 * 16, 3 * 16, 16, 16);
        portalColors = miniPalaceSpriteSheet.texture.GetPixels(0 * 16, 2 * 16, 16, 16);
        waterColors = miniPalaceSpriteSheet.texture.GetPixels(3 * 16, 4 * 16, 16, 16);
        wingsColors = miniPalaceSpriteSheet.texture.GetPixels(2 * 16, 3 * 16, 16, 16);
        teamAColors = miniPalaceSpriteSheet.texture.GetPixels(0 * 16, 0 * 16, 16, 16);
        teamBColors = miniPalaceSpriteSheet.texture.GetPixels(1 * 16, 0 * 16, 16, 16);
        dirtColors = miniPalaceSpriteSheet.texture.GetPixels(3 * 16, 2 * 16, 16, 16);
        skullColors = miniPalaceSpriteSheet.texture.GetPixels(0 * 16, 1 * 16, 16, 16);
        leafColors = miniPalaceSpriteSheet.texture.GetPixels(1 * 16, 1 * 16, 16, 16);
        holeColors = miniPalaceSpriteSheet.texture.GetPixels(2 * 16, 1 * 16, 16, 16);
        vaseColors = miniPalaceSpriteSheet.texture.GetPixels(3 * 16, 1 * 16, 16, 16);
        debrisColors = miniPalaceSpriteSheet.texture.GetPixels(4 * 16, 3 * 16, 16, 16);
        fountainColors = miniPalaceSpriteSheet.texture.GetPixels(4 * 16, 2 * 16, 16, 16);
        battlementColors = miniPalaceSpriteSheet.texture.GetPixels(4 * 16, 1 * 16, 16, 16);
        reedsColors = miniPalaceSpriteSheet.texture.GetPixels(4 * 16, 0 * 16, 16, 16);

        // Must come after the slicing above, because the generated sprite copies groundColors.
        InitTmpMiniPalaceSprite();
    }

    private void InitTmpMiniPalaceSprite()
    {
        //colors 8 * 12 tiles of 16x16
        Color[] colors = new Color[16 * 16 * 8 * 12];
        // i walks the 8 tile columns and j walks the 12 tile rows of an image 128 pixels wide.
        for (int i = 0; i < 8; ++i)
        {
            for (int j = 0; j < 12; ++j)
            {
                // Index of the tile's bottom-left pixel: i * 16 moves across, and j * 16 rows of
                // 128 pixels move up; for i = 1 and j = 2 this is 16 + 4096 = 4112.
                int tileIndex = i * 16 + j * 16 * 16 * 8;
                for(int k = 0; k < 16; ++k)
                {
                    for(int l = 0; l < 16; ++l)
                    {
                        // k is x and l is y inside the tile. With the example tile, k = 3 and l =
                        // 4 write index 4112 + 3 + 512 = 4627, which is x = 19, y = 36 in the
                        // image.
                        colors[tileIndex + k + l * 16 * 8] = groundColors[k + l * 16];
                    }   
                }
            }
        }

        // Width 128 and height 192 must match the 8 by 12 tile layout, since SetPixels expects
        // exactly width * height colors.
        Texture2D tempTexture = new Texture2D(16 * 8, 16 * 12);
        tempTexture.SetPixels(colors);
        // Apply uploads the pixels to the GPU; without it the sprite would show the texture's
        // initial contents.
        tempTexture.Apply();

        // The sprite covers the whole texture, and Vector2.zero puts its pivot at the bottom-left
        // corner.
        tmpMiniPalace = Sprite.Create(tempTexture, new Rect(0, 0, 16 * 8, 16 * 12), Vector2.zero);
    }
}
