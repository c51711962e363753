using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Writes the editor's dialogs in the room text format that LevelManager.GetLevelInfo reads, and
/// splits a room's text into its grid and its other lines.
/// </summary>
public static class LevelParser
{
    /// <summary>
    /// Commands that carry dialog texts.
    /// </summary>
    private static readonly string[] textCommands = { "intro", "doorText", "turnText", "slabText", "slabTextAI", "destroyText", "helpText", "stolenKey", "tooManyMoves" };

    /// <summary>
    /// One command line: the area's type, then its turn (turnText) or its square "row,col" (with the
    /// player first when a slabText is limited to one character, and the width and height after
    /// when it spans more than one tile), then one page per '|'.
    /// </summary>
    public static string DialogAreaToString(DialogArea area)
    {
        string type = area.forceType ? area.forcedType : area.actualType;
        string target = string.Empty;

        if (type == "turnText")
        {
            target = area.triggerOnTurn + "|";
        }
        else if (area.tileRef != null)
        {
            target = (int)area.tileRef.Position.y + "," + (int)area.tileRef.Position.x;
            if ((area.w > 1 || area.h > 1) && type != "destroyText")
            {
                target += "," + area.w + "," + area.h;
            }
            if (type == "slabText" && area.limitToOneCharacter > 0)
            {
                target = area.limitToOneCharacter + "," + target;
            }
            target += "|";
        }

        return type + "|" + target + string.Join("|", area.Dialogs.Select(d => d.ToString()).ToArray());
    }

    /// <summary>
    /// One page with the markup UI_PalaceDialogs and UI_BubblePanel read: "[/bubble/side/speaker/listener]"
    /// (the speaker's slot 1-4, 0 for the guard, or the letter of an overriding vizir), then glitch,
    /// emote and text; a help bubble is "##helpBubble:[row, col]" and its text.
    /// </summary>
    public static string DialogToString(Dialog dialog)
    {
        if (dialog.isHelpBubble)
        {
            return "##helpBubble:[" + dialog.helpBubbleTarget + "] " + (dialog.isHelpHidden ? "#hideme# " : string.Empty) + dialog.text;
        }

        string speaker = dialog.overridenVizir.Length > 0 ? dialog.overridenVizir : dialog.locutor.ToString();
        return (dialog.fadein ? "##fadein " : string.Empty)
            + "[/" + dialog.bubblePosition + "/" + dialog.locutorPosition + "/" + speaker + "/" + dialog.locutee + "] "
            + (dialog.useGlitch ? "##glitch " : string.Empty)
            + (dialog.useEmote ? "##emote(" + dialog.locutor + ") " + dialog.emote + " " : string.Empty)
            + dialog.text;
    }

    /// <summary>
    /// The room's text without its dialog commands (with their "&gt;&gt;" continuation lines): the grid
    /// and the room's settings, one line each, every line ending with a newline.
    /// </summary>
    public static string ExtractRoomInfos(string room, string content)
    {
        string infos = string.Empty;
        bool keep = true;

        foreach (string rawLine in content.Replace("\r", string.Empty).Split('\n'))
        {
            string line = rawLine.Trim();
            if (line == string.Empty)
            {
                continue;
            }
            if (!line.StartsWith(">>"))
            {
                string keyword = line.Split('|')[0].Trim();
                keep = !textCommands.Contains(keyword) && !keyword.StartsWith("stifleText");
            }
            if (keep)
            {
                infos += line + "\n";
            }
        }

        return infos;
    }

    /// <summary>
    /// The grid rows as LevelManager.GetLevelInfo reads them: the lines before the first one holding
    /// a '|', with tabs and spaces removed and blank lines dropped.
    /// </summary>
    public static List<string> GridRows(string content)
    {
        List<string> rows = new List<string>();

        foreach (string rawLine in content.Replace("\t", string.Empty).Replace("\n>>", "|").Replace("\r", string.Empty).Split('\n'))
        {
            string line = rawLine.Trim();
            if (line.Contains("|"))
            {
                break;
            }
            if (line != string.Empty)
            {
                rows.Add(line.Replace(" ", string.Empty));
            }
        }

        return rows;
    }
}
