// The scene builders: each makes a scene's root objects with the game's own components and
// leaves the rest to the engine stand-in's placeholder rule, setting only what a job needs and
// the game cannot set itself.
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Scenes
{
	public const int Loader = 0, Main = 1, Palace = 2, Epilogue = 3;

	public static void Register()
	{
		Engine.RegisterScene(Loader, "MainLoader", () => { });
	}

	/// <summary>Registers the builders, loads the first scene and runs its first frame.</summary>
	public static void Start(bool editor)
	{
		Register();
		SceneManager.LoadScene(Loader);
		Engine.Frame();
	}
}
