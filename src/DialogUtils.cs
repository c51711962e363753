using System.Collections.Generic;

/// <summary>
/// Tables shared by the dialog editor and the dialog bubbles.
/// </summary>
public static class DialogUtils
{
    /// <summary>
    /// The dialog editor's area type dropdown: entry -> the command an area on tiles writes.
    /// </summary>
    public static Dictionary<int, string> triggerStrings = new Dictionary<int, string>
    {
        { 0, "slabText" },
        { 1, "slabTextAI" },
        { 2, "destroyText" },
    };

    /// <summary>
    /// Vizir index -> the letter that names it after '/' in a page's speaker override.
    /// </summary>
    public static Dictionary<int, char> overridenVizirs = new Dictionary<int, char>
    {
        { 20, 'D' },
        { 21, 'S' },
    };

    /// <summary>
    /// The first key holding value, or fallback when none does.
    /// </summary>
    public static K FindKeyByValue<K, V>(Dictionary<K, V> dictionary, K fallback, V value)
    {
        foreach (KeyValuePair<K, V> pair in dictionary)
        {
            if (EqualityComparer<V>.Default.Equals(pair.Value, value))
            {
                return pair.Key;
            }
        }
        return fallback;
    }
}
