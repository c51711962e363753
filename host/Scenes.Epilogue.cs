// The Epilogue scene, loaded over the palace after the last quest: one of four epilogues plays
// (EpilogueManager picks it from the save), its texts shown one after another by EpilogueText.
using System.Collections;
using System.Reflection;
using UnityEngine;

public static partial class Scenes
{
	static partial void BuildEpilogue()
	{
		// One root: the palace destroys the epilogue's first root object when it ends.
		var root = Canvas("Epilogue");
		var manager = Add<EpilogueManager>("EpilogueManager", root);
		foreach (var name in new[] { "scoryEscapesEpilogue", "scoryDoesNotEscapeEpilogue", "seleniteWasChosenEpilogue", "darjanWasChosenEpilogue" }) {
			var epilogue = Obj(name, root, typeof(RectTransform), typeof(Animator), typeof(Epilogue));
			epilogue.GetComponent<Epilogue>().manager = manager;
			epilogue.SetActive(false);
			typeof(EpilogueManager).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager, epilogue);
		}
		var text = manager.epilogueText = Add<EpilogueText>("EpilogueText", root);
		text.manager = manager;
		text.animator = text.gameObject.AddComponent<Animator>();
		text.text1 = Text("text1", text.transform, "");
		text.text2 = Text("text2", text.transform, "");
		text.gameObject.SetActive(false);
		// The epilogue's clip shows its first text; each text's clip ends with StopText, upon
		// which the epilogue's clip goes on to its next text, or ends.
		manager.StartCoroutine(FirstEpilogueText());
		Clips.On<EpilogueText>("go", t => Clips.Events(t, 3f, "StopText"));
		Clips.On<Epilogue>("next", e => Clips.Events(e, 1f,
			(int)typeof(Epilogue).GetField("textIndex", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(e) < e.keys.Count ? "ShowText" : "SetFinished"));
	}

	static IEnumerator FirstEpilogueText()
	{
		Epilogue epilogue;
		while ((epilogue = Object.FindObjectOfType<Epilogue>()) == null) yield return null;
		Clips.Events(epilogue, 2f, "ShowText");
	}
}
