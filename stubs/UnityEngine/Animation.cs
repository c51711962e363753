// Stand-in for the Unity engine's animation (UnityEngine.Animator, AnimatorStateInfo,
// RuntimeAnimatorController, StateMachineBehaviour). No clips exist: the Animator keeps its
// parameters, triggers and current state; a state's clip is 1 s long, so its normalizedTime grows
// with game time (times speed) from the moment the state began.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
		internal RuntimeAnimatorController() { }
	}

	public struct AnimatorStateInfo
	{
		internal string m_name;
		internal float m_normalizedTime;

		public bool IsName(string name) { return m_name == name; }

		public float normalizedTime { get { return m_normalizedTime; } }

		/// <summary>Every state's clip lasts one second.</summary>
		public float length { get { return 1f; } }
	}

	public class Animator : Behaviour
	{
		internal const string DefaultState = "New State";

		// Every animator of a scene has its controller, as the scene's slots held one.
		RuntimeAnimatorController m_controller = new RuntimeAnimatorController();
		[NonSerialized] readonly Dictionary<string, object> m_parameters = new Dictionary<string, object>();
		[NonSerialized] string m_state = DefaultState;
		[NonSerialized] float m_stateStart = Time.time;

		public float speed { get; set; } = 1f;

		public RuntimeAnimatorController runtimeAnimatorController { get { return m_controller; } set { m_controller = value; } }

		/// <summary>The same handle as TriggerSet, for a bool parameter the clips follow.</summary>
		public static event Action<Animator, string, bool> BoolSet;

		public void SetBool(string name, bool value)
		{
			m_parameters[name] = value;
			BoolSet?.Invoke(this, name, value);
		}

		public bool GetBool(string name)
		{
			object v;
			return m_parameters.TryGetValue(name, out v) && v is bool b && b;
		}

		public void SetInteger(string name, int value) { m_parameters[name] = value; }

		/// <summary>A trigger stays set until a transition would consume it or ResetTrigger clears it.</summary>
		/// <summary>
		/// The host's handle (not a Unity API): no clip plays here, so the host plays what a
		/// clip started by a trigger would do (objects it shows, events it fires) where a job
		/// waits on it.
		/// </summary>
		public static event Action<Animator, string> TriggerSet;

		public void SetTrigger(string name)
		{
			m_parameters[name] = true;
			TriggerSet?.Invoke(this, name);
		}

		public void ResetTrigger(string name) { m_parameters[name] = false; }

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			m_state = stateName;
			m_stateStart = Time.time - (float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime / Math.Max(speed, 1e-6f));
		}

		/// <summary>Hash 0 restarts the current state; the stand-in knows states by name only.</summary>
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			Play(stateNameHash == 0 ? m_state : stateNameHash.ToString(), layer, normalizedTime);
		}

		/// <summary>Back to the default state, parameters cleared.</summary>
		public void Rebind()
		{
			m_parameters.Clear();
			m_state = DefaultState;
			m_stateStart = Time.time;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo { m_name = m_state, m_normalizedTime = (Time.time - m_stateStart) * speed };
		}
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}
}
