/// <summary>
/// Declares callbacks for a clue event player and for palace-change listeners.
/// </summary>
public interface IClueSystemPlayerCallbackReceiver
{
    void OnNextEvent(int i);
    void OnPlay();
    void OnStop();
}

public interface MiniPalaceChangeListener
{
    void OnChange(string newPalace);
}
