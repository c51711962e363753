using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Shared helpers: delayed actions (run as coroutines on GameManager), scenes, dates, texts.
/// Dates are stored as "year:month:day:hour:minute:second".
/// </summary>
public static class Utils
{
    /// <summary>
    /// Build indices of the scenes; 0 is the loader (MainLoader).
    /// </summary>
    public enum eScene
    {
        Main = 1,
        Palace = 2,
        Epilogue = 3
    }

    public class InfoValuePair
    {
        public string info;
        public object value;

        public InfoValuePair(string info, object value)
        {
            this.info = info;
            this.value = value;
        }
    }

    /// <summary>
    /// Stands for the space before ! ? : ; in texts shown by a Text, which does not keep a
    /// non-breaking space: a transparent dot that keeps the mark on its word's line.
    /// </summary>
    private const string k_orphanMarker = "<color=#00000000>.</color>";
    private const float k_connectionWait = 5f;

    private static System.Random m_randy;

    /// <summary>
    /// Shared random for decor sprites. Set to null, it starts again from the same seed, so the
    /// buttons built afterwards get the same picks.
    /// </summary>
    public static System.Random Randy
    {
        get { return m_randy ?? (m_randy = new System.Random(0)); }
        set { m_randy = value; }
    }

    #region Actions
    public static void WaitAndMakeAction(float seconds, Action action)
    {
        GameManager.instance.StartCoroutine(WaitAndMakeActionCR(seconds, action));
    }

    private static IEnumerator WaitAndMakeActionCR(float seconds, Action action)
    {
        yield return new WaitForSeconds(seconds);
        action();
    }

    public static void DoWaitDo(Action first, float seconds, Action then)
    {
        first();
        WaitAndMakeAction(seconds, then);
    }

    /// <summary>
    /// Waits up to a few seconds for the authentication, then runs action if it came.
    /// </summary>
    public static void TakeSomeTimeToConnect(Action action)
    {
        GameManager.instance.StartCoroutine(TakeSomeTimeToConnectCR(action));
    }

    private static IEnumerator TakeSomeTimeToConnectCR(Action action)
    {
        for (float waited = 0; !NetworkManager.IsAuthenticated && waited < k_connectionWait; waited += Time.deltaTime)
            yield return null;
        if (NetworkManager.IsAuthenticated)
            action();
    }

    /// <summary>
    /// Runs body while condition holds on value, at most maxLoops times.
    /// </summary>
    public static void CheckLoopFinality<T>(Predicate<T> condition, ref T value, Action body, int maxLoops = 1000)
    {
        for (int loops = 0; condition(value); loops++)
        {
            if (loops >= maxLoops)
            {
                Debug.LogWarning("Loop stopped after " + maxLoops + " tries");
                return;
            }
            body();
        }
    }
    #endregion

    #region Collections
    /// <summary>
    /// Pushes item and keeps only the maxSize most recent items.
    /// </summary>
    public static Stack<T> SpecialPush<T>(Stack<T> stack, T item, int maxSize)
    {
        stack.Push(item);
        return stack.Count <= maxSize ? stack : new Stack<T>(stack.Take(maxSize).Reverse());
    }

    public static T GetRandomElementOfList<T>(this IList<T> list)
    {
        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    public static bool IsNullOrEmpty<T>(T[] array)
    {
        return array == null || array.Length == 0;
    }

    public static string[] TrimExcessSpace(string[] strings)
    {
        return strings.Select(s => s.Trim()).ToArray();
    }

    public static int ToInt(this bool b)
    {
        return b ? 1 : 0;
    }
    #endregion

    #region Scenes
    public static int GetSceneNumber(eScene scene)
    {
        return (int)scene;
    }

    public static Scene GetLoadedScene(eScene scene)
    {
        return SceneManager.GetSceneByBuildIndex(GetSceneNumber(scene));
    }
    #endregion

    #region Dates
    public static string ConvertDateToString(DateTime? date, bool dateOnly)
    {
        DateTime d = date.Value;
        return d.Year + ":" + d.Month + ":" + d.Day + (dateOnly ? string.Empty : ":" + d.Hour + ":" + d.Minute + ":" + d.Second);
    }

    public static DateTime ConvertStringToDateTime(string date, char separator)
    {
        int[] p = date.Split(separator).Select(int.Parse).ToArray();
        // Year first, as ConvertDateToString writes; the game's own rooms are dated day first
        // (LevelManager.OnFirstLoad).
        bool dayFirst = p[2] > 31;
        return new DateTime(dayFirst ? p[2] : p[0], p[1], dayFirst ? p[0] : p[2], p.Length > 3 ? p[3] : 0, p.Length > 4 ? p[4] : 0, p.Length > 5 ? p[5] : 0);
    }

    /// <summary>
    /// Reads a period's start date, year first, whatever separates its numbers.
    /// </summary>
    public static DateTime ConvertStringDateToPeriod(string period)
    {
        return ConvertStringToDateTime(Regex.Replace(period.Trim(), @"\D+", ":"), ':');
    }

    /// <summary>
    /// Time since date (server time if known), e.g. "3d 4h".
    /// </summary>
    public static string ConvertStringDateToReadableTimeSpan(string date)
    {
        return ReadableTimeSpan((NetworkManager.Now ?? DateTime.UtcNow) - ConvertStringToDateTime(date, ':'));
    }

    public static string ConvertNbSecondsToReadableTimeSpan(float seconds)
    {
        return ReadableTimeSpan(TimeSpan.FromSeconds(seconds));
    }

    /// <summary>
    /// The two largest units of span, with the localized abbreviations.
    /// </summary>
    private static string ReadableTimeSpan(TimeSpan span)
    {
        string d = LocalizationManager.GetLocalizedText("MAINDUEL_ABBREV_DAY"), h = LocalizationManager.GetLocalizedText("MAINDUEL_ABBREV_HOUR");
        string m = LocalizationManager.GetLocalizedText("MAINDUEL_ABBREV_MINUTE"), s = LocalizationManager.GetLocalizedText("MAINDUEL_ABBREV_SECOND");
        if (span.Days > 0) return span.Days + d + " " + span.Hours + h;
        if (span.Hours > 0) return span.Hours + h + " " + span.Minutes + m;
        if (span.Minutes > 0) return span.Minutes + m + " " + span.Seconds + s;
        return span.Seconds + s;
    }

    public static void GetMinutesAndSeconds(int totalSeconds, out int minutes, out int seconds)
    {
        minutes = totalSeconds / 60;
        seconds = totalSeconds % 60;
    }

    public static void GetDisplayableMinutesAndSeconds(int totalSeconds, out string minutes, out string seconds)
    {
        GetMinutesAndSeconds(totalSeconds, out int m, out int s);
        minutes = m.ToString("00");
        seconds = s.ToString("00");
    }

    /// <summary>
    /// Seconds since 1970-01-01 UTC.
    /// </summary>
    public static int GetTimeStamp(DateTime date)
    {
        return (int)(date - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
    }

    public static DateTime ConvertUTCToSystem(DateTime utc)
    {
        return DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime();
    }

    /// <summary>
    /// Medal.k_nbMedalsElements strings per medal: rank, participants, simple mode, period,
    /// tournament number, matches won, matches lost.
    /// </summary>
    public static List<Medal> ConvertStringToMedalList(List<string> strings)
    {
        List<Medal> medals = new List<Medal>();
        for (int i = 0; i + Medal.k_nbMedalsElements <= strings.Count; i += Medal.k_nbMedalsElements)
        {
            // A saved medal was rewarded when it came in.
            medals.Add(new Medal(int.Parse(strings[i]), int.Parse(strings[i + 1]), bool.Parse(strings[i + 2]), strings[i + 3],
                int.Parse(strings[i + 4]), int.Parse(strings[i + 5]), int.Parse(strings[i + 6]), true));
        }
        return medals;
    }
    #endregion

    #region Texts
    /// <summary>
    /// Turns the [b], [i] and [color=...] tags of the texts into rich text tags.
    /// </summary>
    public static string ConvertToHTMLFormatting(this string str)
    {
        return Regex.Replace(str, @"\[(/?)(b|i|color(=[^\]]*)?)\]", "<$1$2>");
    }

    public static string RemoveTags(this string str)
    {
        return Regex.Replace(str, "<[^>]*>", string.Empty);
    }

    /// <summary>
    /// Keeps ! ? : ; on the line of the word before them: the space before them becomes a
    /// non-breaking space (useUnicode) or the orphan marker.
    /// </summary>
    public static string PreventOrphans(this string str, bool bobobioize, bool useUnicode = false)
    {
        if (bobobioize) str = EasterEggsManager.Bobobioize(str);
        return Regex.Replace(str, " ([!?:;])", (useUnicode ? "\u00A0" : k_orphanMarker) + "$1");
    }

    /// <summary>
    /// Leaves the bare dot of each orphan marker, which the typewriter draws transparent.
    /// </summary>
    public static string RemoveOrphanMarkers(string str)
    {
        return str.Replace(k_orphanMarker, ".");
    }

    public static string Bobobioize(this string str)
    {
        return EasterEggsManager.Bobobioize(str);
    }

    public static string KeepNFirstCharOfString(string str, int n, bool trimStart)
    {
        if (trimStart) str = str.TrimStart();
        return str.Length > n ? str.Substring(0, n) : str;
    }

    /// <summary>
    /// Keeps letters, digits, spaces, '-' and '_' in the field (only letters and digits when
    /// lettersAndDigitsOnly).
    /// </summary>
    public static void ValidateCharacters(InputField field, bool lettersAndDigitsOnly = false)
    {
        string valid = new string(field.text.Where(c => char.IsLetterOrDigit(c) || (!lettersAndDigitsOnly && (c == ' ' || c == '-' || c == '_'))).ToArray());
        if (valid != field.text) field.text = valid;
    }

    public static string GenerateRandomLevelFileName()
    {
        return Guid.NewGuid().ToString("N");
    }
    #endregion

    #region Misc
    public static string ConcatDebugInfos(string action, params InfoValuePair[] infos)
    {
        return action + "(" + string.Join(", ", infos.Select(x => x.info + ": " + x.value)) + ")";
    }

    /// <summary>
    /// Whether the rect is on screen: partly, or entirely when entirely is true.
    /// </summary>
    public static bool InViewPortCamera(RectTransform rectTransform, bool entirely = false)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
        foreach (Vector3 corner in corners)
        {
            Vector2 p = RectTransformUtility.WorldToScreenPoint(Camera.main, corner);
            if (entirely && (p.x < 0 || p.x > Screen.width || p.y < 0 || p.y > Screen.height)) return false;
            minX = Mathf.Min(minX, p.x);
            minY = Mathf.Min(minY, p.y);
            maxX = Mathf.Max(maxX, p.x);
            maxY = Mathf.Max(maxY, p.y);
        }
        return minX < Screen.width && maxX > 0 && minY < Screen.height && maxY > 0;
    }

    public static bool CurrentStateIsName(Animator animator, string name)
    {
        return animator.GetCurrentAnimatorStateInfo(0).IsName(name);
    }

    /// <param name="angle">In radians.</param>
    public static Vector2 RotateVector2(Vector2 v, float angle)
    {
        float cos = Mathf.Cos(angle), sin = Mathf.Sin(angle);
        return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
    }

    public static float GetLocalMainVersion()
    {
        return GameManager.MainVersion;
    }

    public static int GetLocalSubVersion()
    {
        return GameManager.SubVersion;
    }
    #endregion
}
