// The host's touch commands: tap, drag and type, delivered as Unity's input module would.
public static partial class Commands
{
	static void AddPointerCommands()
	{
	}
}
