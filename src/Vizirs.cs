/// <summary>
/// Indices of the story vizirs (VizirSelectorPanel presets).
/// </summary>
public static class Vizirs
{
    public enum VIZIRS
    {
        DARJAN = 20,
        SCORY = 21
    }
}
