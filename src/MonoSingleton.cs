using UnityEngine;

/// <summary>
/// Base of the game's managers: the live instance of T is reached through the static instance.
/// SingletonInstantiator creates each manager once and they outlive scene loads, so a second
/// copy (a reloaded scene's) destroys itself on Awake.
/// </summary>
public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
	public static T instance { get; private set; }

	public static bool instanceExists { get { return instance != null; } }

	protected virtual void Awake()
	{
		if (instanceExists && instance != this) {
			Destroy(gameObject);
			return;
		}
		instance = (T)this;
		DontDestroyOnLoad(gameObject);
	}

	protected virtual void OnApplicationQuit()
	{
	}
}
