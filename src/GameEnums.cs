/// <summary>
/// Declares game enums for shop button states, menu music tracks, amethyst store articles, reward
/// badges, tracked statistics and coroutine run states.
/// </summary>
public enum Button_Mode
{
    /// <summary>
    /// DontUse0 to DontUse6 hold 0 to 6, so Purchase_Emoji keeps the value 7 and the later members
    /// count up from there to None at 21.
    /// </summary>
    DontUse0 = 0,
    DontUse1 = 1,
    DontUse2 = 2,
    DontUse3 = 3,
    DontUse4 = 4,
    DontUse5 = 5,
    DontUse6 = 6,
    Purchase_Emoji = 7,
    Emoji_To_Unlock = 8,
    Emoji_Unlockable = 9,
    Emoji_Already_Possessed = 10,
    Purchase_Devise = 11,
    Equip_Devise = 12,
    Unlock_Devise = 13,
    Orb_Equip = 14,
    Purchase_Orb = 15,
    Orb_To_Unlock = 16,
    Orb_Unlockable = 17,
    Orb_Already_Equip = 18,
    Purchase_Amethyste = 19,
    Amethyste_Already_Buy = 20,
    None = 21
}

public enum EnumMenuClip
{
    music_menuPrincipal = 0,
    music_construction = 1,
    music_boutique = 2,
    music_mystere = 3
}

public enum eAmethysteArticle
{
    bourse_10 = 0,
    coffre_25 = 1,
    sarcophage_100 = 2,
    palais_250 = 3,
    oasis_500 = 4,
    nope_0 = 5
}

public enum eGradeRewardBadge
{
    mellarel = 0,
    vip = 1,
    nope = 2
}

public enum eSuccess
{
    HoursPlayed = 0,
    Level = 1,
    DuelsAIWon = 2,
    DuelsLocalPlayed = 3,
    DuelsFriendPlayed = 4,
    DuelsRankedWon = 5,
    TournamentsParticipated = 6,
    TimesTop20 = 7,
    TimesTop1 = 8,
    PuzzlesSolved = 9,
    QuestsFinished = 10,
    BeetlesGet = 11,
    QuestsFinishedOptimally = 12,
    NonHiddenVizirsUnlocked = 13,
    HiddenVizirsUnlocked = 14,
    DevisesUnlocked = 15,
    EmojisLaunched = 16,
    BeetlesCrushed = 17,
    AmethystsSpent = 18
}

public enum SuperCoroutineState
{
    Ready = 0,
    Running = 1,
    Paused = 2,
    Finished = 3
}
