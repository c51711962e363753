// What the game's animation clips do where a job waits on them. No clip plays in the engine
// stand-in, so when the game sets a trigger on an animator, the host plays that clip's part:
// the events it fires, the objects it shows.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class Clips
{
	static readonly Dictionary<string, Action<Component>> s_clips = new Dictionary<string, Action<Component>>();

	static readonly Dictionary<string, Action<Animator, bool>> s_boolClips = new Dictionary<string, Action<Animator, bool>>();

	static Clips()
	{
		Animator.TriggerSet += Play;
		Animator.BoolSet += (animator, name, value) => {
			Action<Animator, bool> clip;
			if (s_boolClips.TryGetValue(animator.gameObject.name + "/" + name, out clip)) clip(animator, value);
		};
	}

	/// <summary>When a bool is set on the animator of the object of that name, plays the clip.</summary>
	public static void OnBool(string objectName, string parameter, Action<Animator, bool> clip)
	{
		s_boolClips[objectName + "/" + parameter] = clip;
	}

	/// <summary>
	/// When a trigger is set on the animator of an object that carries a T, plays the clip with
	/// that T (registering again replaces it).
	/// </summary>
	public static void On<T>(string trigger, Action<T> clip) where T : Component
	{
		s_clips["type " + typeof(T).Name + "/" + trigger] = c => clip((T)c);
	}

	/// <summary>The "On" clip of the animator of an object that carries a T shows that object, its "Off" clip hides it.</summary>
	public static void ShowHide<T>() where T : Component
	{
		On<T>("On", c => c.gameObject.SetActive(true));
		On<T>("Off", c => c.gameObject.SetActive(false));
	}

	/// <summary>When a trigger is set on the animator of the object of that name, plays the clip.</summary>
	public static void On(string objectName, string trigger, Action<Animator> clip)
	{
		s_clips["object " + objectName + "/" + trigger] = c => clip((Animator)c);
	}

	/// <summary>Fires animation events on a component after a clip's length, as the clip would.</summary>
	public static void Events(MonoBehaviour target, float after, params string[] methods)
	{
		target.StartCoroutine(EventsCR(target, after, methods));
	}

	static IEnumerator EventsCR(MonoBehaviour target, float after, string[] methods)
	{
		yield return new WaitForSeconds(after);
		foreach (var method in methods)
			if (target != null) Engine.CallMethod(target, method);
	}

	static void Play(Animator animator, string trigger)
	{
		Action<Component> byName;
		if (s_clips.TryGetValue("object " + animator.gameObject.name + "/" + trigger, out byName)) byName(animator);
		foreach (var c in animator.GetComponents<Component>()) {
			Action<Component> clip;
			if (s_clips.TryGetValue("type " + c.GetType().Name + "/" + trigger, out clip)) clip(c);
		}
	}
}
