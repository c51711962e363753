/// <summary>
/// The AI's square codes (AIManager.lookUpType), which index AI.lookUpRange.
/// </summary>
public class Character
{
    public enum Types
    {
        Empty,
        Reach,
        Crumble,
        Skyreach,
        Sidestep,
        VoidSpirit,
        Lure,
        Stun,
        Puppeteer,
        Ulti,
        Trap,
        Portal,
        ControlSpirit,
        Crystal
    }
}
