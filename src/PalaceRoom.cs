/// <summary>
/// A room of the quest being edited, as DialogEditorContext holds it.
/// </summary>
public class PalaceRoom
{
}
