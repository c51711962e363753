// The start: does the Unity player's part and no more. It registers the scene builders, loads
// the loader scene, runs frames and reads commands, one a line, from standard input or from the
// file given as argument (README.md lists them).
using System;
using System.IO;

public static class Program
{
	public static int Main(string[] args)
	{
		bool editor = args.Length > 0 && args[0] == "--editor";
		string file = args.Length > (editor ? 1 : 0) ? args[editor ? 1 : 0] : null;
		Scenes.Start(editor);
		using (var reader = file == null ? Console.In : new StreamReader(file))
			Commands.Run(reader);
		return 0;
	}
}
