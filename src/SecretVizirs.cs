using System.Collections.Generic;

/// <summary>
/// Keeps the active secret vizir triggers and unlocks their vizirs.
/// </summary>
public static class SecretVizirs
{
    /// <summary>
    /// Index of the success whose image takes the taps of Evvivel's trigger: the hidden vizirs one.
    /// </summary>
    public const int EvvivelTrigger = (int)eSuccess.HiddenVizirsUnlocked;

    static readonly List<SecretVizirTrigger> m_triggers = new List<SecretVizirTrigger>();

    public static void Register(SecretVizirTrigger trigger)
    {
        m_triggers.Add(trigger);
    }

    public static void Unregister(SecretVizirTrigger trigger)
    {
        m_triggers.Remove(trigger);
    }

    public static void ResetAllCounters()
    {
        foreach (SecretVizirTrigger trigger in m_triggers)
            trigger.Reset();
    }

    /// <summary>
    /// A vizir already unlocked or owned is left as it is.
    /// </summary>
    public static void UnlockVizir(Vizir vizir, bool flip)
    {
        if (ItemSaveWrapper.HasUnlockedOrAcquiredItem(ItemSaveWrapper.eTypeItem.Vizir, vizir.index))
            return;
        ItemSaveWrapper.UnlockVizir(vizir.index);
        MenuManager.UIMainController.display_vizir.UpdateVizir(vizir.index);
        MonoSingleton<Success_Manager>.instance.IncrementSuccess(eSuccess.HiddenVizirsUnlocked, 1);
        MenuManager.UIMainController.xpAnims.unlockedSecretVizir.ShowUnlockedVizir(vizir, flip);
    }
}
