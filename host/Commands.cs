// The host's commands (README.md): frames, wait, call, add, screen, quit; the touch commands
// are in Commands.Pointer.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

public static partial class Commands
{
	/// <summary>
	/// Maps a command's first word to its action, which receives the remaining words; the lookup is
	/// case-sensitive, so "Frames" is an unknown command.
	/// </summary>
	static readonly Dictionary<string, Action<string[]>> s_commands = new Dictionary<string, Action<string[]>>();

	static Commands()
	{
		// A missing argument makes a[0] throw IndexOutOfRangeException, which Execute catches:
		// "frames" alone prints an [error] line and the script goes on.
		s_commands["frames"] = a => Engine.Frames(int.Parse(a[0]));
		// Seconds parse with the invariant culture, so "0.5" reads the same on every machine;
		// RunSeconds turns them into whole frames, 0.5 s giving 30.
		s_commands["wait"] = a => Engine.RunSeconds(float.Parse(a[0], CultureInfo.InvariantCulture));
		s_commands["call"] = a => Call(a[0], a.Skip(1).ToArray());
		// The type's full name is also the new object's name.
		s_commands["add"] = a => Engine.AddToScene(a[0], FindType(a[0]));
		s_commands["screen"] = a => Console.Write(Screen());
		s_commands["quit"] = a => Application.Quit();
		// The other command groups go into the same table, so a word registered again replaces the
		// earlier action.
		AddPointerCommands();
		AddPeerCommands();
	}

	public static void Run(TextReader reader)
	{
		string line;
		while (!Engine.QuitRequested && (line = reader.ReadLine()) != null) Execute(line);
	}

	public static void Execute(string line)
	{
		var words = Split(line);
		// Blank lines and lines whose first word starts with # do nothing; Split has already
		// removed quotes, so a quoted "#x" is skipped too.
		if (words.Count == 0 || words[0].StartsWith("#")) return;
		Action<string[]> command;
		if (!s_commands.TryGetValue(words[0], out command)) {
			Console.WriteLine("unknown command: " + words[0]);
			return;
		}
		try {
			command(words.Skip(1).ToArray());
		} catch (Exception e) {
			// A command that reaches its target through MethodInfo.Invoke gets the target's
			// exception wrapped, and reporting the inner one names the real failure. No exception
			// leaves Execute, so one bad line never stops Run.
			if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
			Console.WriteLine("[error] " + words[0] + ": " + e.GetType().Name + ": " + e.Message);
		}
	}

	/// <summary>Words separated by spaces; a "quoted string" is one word.</summary>
	static List<string> Split(string line)
	{
		// Trace: call A.B "x y" 3 gives call, A.B, x y, 3. A quote toggles quoting anywhere in a
		// word, so a"b c"d is the one word ab cd, and "" alone is one empty word because any is
		// set. Only spaces split; tabs stay inside words.
		var words = new List<string>();
		var word = new StringBuilder();
		bool quoted = false, any = false;
		foreach (char c in line.Trim()) {
			if (c == '"') {
				quoted = !quoted;
				any = true;
			} else if (c == ' ' && !quoted) {
				if (any) words.Add(word.ToString());
				word.Clear();
				any = false;
			} else {
				word.Append(c);
				any = true;
			}
		}
		if (any) words.Add(word.ToString());
		return words;
	}

	public static Type FindType(string name)
	{
		// The name must be a full runtime name, namespace included; the first loaded assembly that
		// knows it wins.
		var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null);
		if (type == null) throw new ArgumentException("no type " + name);
		return type;
	}

	/// <summary>Calls Method on the active component of Type (or a static method), as a scene button's listener would.</summary>
	public static object Call(string target, params string[] args)
	{
		// The last dot splits type from method, so UnityEngine.UI.Button.Select finds type
		// UnityEngine.UI.Button; a target with no dot makes Substring throw
		// ArgumentOutOfRangeException, which Execute reports.
		int dot = target.LastIndexOf('.');
		var type = FindType(target.Substring(0, dot));
		// Billing answers unpaid: only a test's own call may mark a purchase paid, never the start.
		if (type.Namespace == "UnityEngine.Purchasing") throw new InvalidOperationException("the billing stand-in can't be called from the start");
		if (type == typeof(IAPManager) || type == typeof(ItemSaveWrapper)) throw new InvalidOperationException(type.Name + " grants what the store sells: it can't be called from the start");
		string name = target.Substring(dot + 1);
		// Takes the first method of that name, in reflection order, that has at least as many
		// parameters as words and defaults on all the extra ones: Foo(int a, int b = 2) fits one
		// or two words, not three. Overloads are not ranked.
		var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
			.FirstOrDefault(m => m.Name == name && m.GetParameters().Length >= args.Length && m.GetParameters().Skip(args.Length).All(p => p.HasDefaultValue));
		if (method == null) throw new MissingMethodException(type.Name, name);
		var parameters = method.GetParameters();
		// Words fill parameters in order; the parameters left over take their declared defaults.
		var values = parameters.Select((p, i) => i < args.Length ? Parse(args[i], p.ParameterType) : p.DefaultValue).ToArray();
		object instance = null;
		if (!method.IsStatic) {
			// The instance is the first Behaviour of the type that is active and enabled; a
			// component that is not a Behaviour is never found, and static methods get null.
			instance = UnityEngine.Object.FindObjectsOfType(type).OfType<Behaviour>().FirstOrDefault(b => b.isActiveAndEnabled);
			if (instance == null) throw new InvalidOperationException("no active " + type.Name);
		}
		return method.Invoke(instance, values);
	}

	/// <summary>
	/// Enums parse by member name or number, bool accepts true or false in any case, and everything
	/// else goes through Convert with the invariant culture; a word that doesn't fit throws, and
	/// Execute reports it.
	/// </summary>
	static object Parse(string word, Type type)
	{
		if (type == typeof(string)) return word;
		if (type.IsEnum) return Enum.Parse(type, word);
		if (type == typeof(bool)) return bool.Parse(word);
		return Convert.ChangeType(word, type, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Joins names from the root down, e.g. Canvas/Panel/Title.
	/// </summary>
	public static string Path(Transform t) { return t.parent == null ? t.name : Path(t.parent) + "/" + t.name; }

	/// <summary>The active objects' texts and buttons, by hierarchy path.</summary>
	public static string Screen()
	{
		// Any component with a public string property named text counts as text. Newlines are
		// escaped so each item stays on one line, and a Button line is written only when that
		// component showed no text. Disabled Behaviours are skipped; other components always
		// count.
		var sb = new StringBuilder();
		foreach (var g in Engine.AllObjects().Where(g => g.activeInHierarchy))
			foreach (var c in g.GetComponents<Component>()) {
				if (c is Behaviour b && !b.enabled) continue;
				var text = c.GetType().GetProperty("text", typeof(string));
				if (text != null && !string.IsNullOrEmpty((string)text.GetValue(c)))
					sb.AppendLine(Path(g.transform) + ": \"" + ((string)text.GetValue(c)).Replace("\n", "\\n") + "\"");
				else if (c.GetType().Name == "Button")
					sb.AppendLine(Path(g.transform) + " [button]");
			}
		return sb.ToString();
	}
}
