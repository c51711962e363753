/*
 * Holds the game's named UI colours, each built from red, green, blue and alpha bytes of 0 to 255;
 * Color32 converts to Color by dividing each byte by 255, so alpha 128 gives about 0.5 and 80
 * about 0.31.
 */
using UnityEngine;

/// <summary>
/// The game's named UI colours.
/// </summary>
public static class CustomColors
{
    public static readonly Color purple = new Color32(90, 45, 129, 255);
    public static readonly Color lightPurple = new Color32(188, 136, 253, 255);
    public static readonly Color selectedPurple = new Color32(110, 50, 160, 255);
    /// <summary>
    /// An alias copies the value at initialization; static fields initialize in textual order, so
    /// an alias must stay below the field it names, or it reads an unset Color.
    /// </summary>
    public static readonly Color outlinePurple = purple;
    /// <summary>
    /// Same value as uiGrey, but a separate field: changing one leaves the other as it is.
    /// </summary>
    public static readonly Color greyOnPurple = new Color32(163, 163, 163, 255);
    public static readonly Color buttonBeige = new Color32(227, 217, 177, 255);
    /// <summary>
    /// The transparent variants repeat their base colour's bytes with alpha 128 and don't follow an
    /// edit to the base field.
    /// </summary>
    public static readonly Color buttonBeigeTransparent = new Color32(227, 217, 177, 128);
    public static readonly Color outlineBeige = buttonBeige;
    public static readonly Color greenOK = new Color32(97, 186, 98, 255);
    public static readonly Color greenXP = new Color32(130, 210, 70, 255);
    public static readonly Color equippedGreen = new Color32(60, 150, 60, 255);
    public static readonly Color darkGreen = new Color32(30, 110, 40, 255);
    public static readonly Color darkRed = new Color32(176, 0, 0, 255);
    public static readonly Color gold = new Color32(230, 180, 50, 255);
    public static readonly Color goldTransparent = new Color32(230, 180, 50, 128);
    public static readonly Color goldYellow = new Color32(255, 233, 54, 255);
    public static readonly Color yellow = new Color32(255, 220, 0, 255);
    public static readonly Color ash = new Color32(120, 120, 120, 255);
    public static readonly Color uiGrey = new Color32(163, 163, 163, 255);
    public static readonly Color necropalaceGrey = new Color32(54, 54, 54, 255);
    public static readonly Color necropalaceGreyTransparent = new Color32(54, 54, 54, 128);
    public static readonly Color semiWhite = new Color32(255, 255, 255, 128);
    public static readonly Color localBlue = new Color32(49, 66, 184, 255);
    public static readonly Color tileShadow = new Color32(0, 0, 0, 80);
    public static readonly Color buttonExtraGreen = greenOK;
    public static readonly Color buttonExtraGold = gold;
}
