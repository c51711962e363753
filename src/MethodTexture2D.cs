/*
 * Extension helpers that rearrange pixel data stored in Unity's row-major, bottom-up order. They
 * give a clockwise quarter turn for a whole texture or for a raw color array, and they stretch a
 * color array horizontally by repeating pixels.
 */
using UnityEngine;
public static class MethodTexture2D
{
    public static Texture2D Pivot90Right(this Texture2D texture)
    {
        Texture2D returnTexture = new Texture2D(texture.height, texture.width);
        Color[] returnColors = new Color[texture.height * texture.width];
        Color[] ColorsSpritePurpleDiamonds = texture.GetPixels();
        // Source pixel (x = j, y = i) lands at (x = i, y = width - 1 - j) in an image that is
        // height pixels wide; in a 2x3 image, source index 1 goes to index 0.
        for (int i = 0; i < texture.height; ++i)
            for (int j = 0; j < texture.width; ++j)
                returnColors[i + (texture.width - 1 - j) * texture.height] = ColorsSpritePurpleDiamonds[i * texture.width + j];
        returnTexture.SetPixels(returnColors);
        returnTexture.Apply();
        return returnTexture;
    }

    public static Color[] Pivot90Right(this Color[] colors, int width, int height)
    {
        Color[] returnColors = new Color[colors.Length];
        for (int i = 0; i < height; ++i)
            for (int j = 0; j < width; ++j)
                returnColors[i + (width - 1 - j) * height] = colors[i * width + j];
        return returnColors;
    }

    public static Color[] MultiplieWidthTexture(this Color[] colors, int width, int height, int multiplier)
    {
        Color[] returnColors = new Color[colors.Length * multiplier];
        for (int i = 0; i < colors.Length; ++i)
        {
            // Each pixel is repeated in place, so [a, b] with multiplier 3 becomes [a, a, a, b, b,
            // b], and each row becomes width * multiplier wide.
            for (int k = 0; k < multiplier; ++k)
                returnColors[i * multiplier + k] = colors[i];
        }
        return returnColors;
    }
}
