/// <summary>
/// Emote indices, in the order of UI_EmotePanel.Emotes and of a vizir's emote clips.
/// </summary>
public enum Emotes
{
    Laughing,
    Oops,
    Happy,
    Sad,
    Surprised,
    Angry,
    Humming,
    Bored,
    Mocking,
    Perplex,
    Kissing,
    Tribal
}
