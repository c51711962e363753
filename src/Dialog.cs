/*
 * Holds one page of dialog: its text plus speaker, placement, help-bubble, glitch, emote and fade
 * settings. ToString hands it to LevelParser.DialogToString for the level text.
 */
using UnityEngine;

public class Dialog
{
    public string text = string.Empty;
    public int locutor;
    public string overridenVizir = string.Empty;
    public int locutee;
    public string locutorPosition = "left";
    public string bubblePosition = "center";
    public bool isHelpBubble;
    public bool isHelpHidden = false;
    public string helpBubbleTarget = string.Empty;
    public bool useGlitch;
    public bool useEmote;
    public string emote;
    public bool fadein;

    public Dialog(string s = "")
    {
        text = s;
    }

    public override string ToString()
    {
        return LevelParser.DialogToString(this);
    }
}
