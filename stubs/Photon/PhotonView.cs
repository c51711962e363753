// Stand-in for Photon PUN classic's PhotonView: a networked object's id, its instantiation data,
// and RPCs sent by method name to the [PunRPC] methods of the MonoBehaviours on its GameObject.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class PhotonView : MonoBehaviour
{
	/// <summary>Set by PhotonNetwork while it instantiates a networked prefab: the new views take it on first use (from Awake on).</summary>
	internal static PhotonNetwork.Spawn s_pending;

	int m_viewID;
	object[] m_instantiationData;
	bool m_initialized;

	internal static PhotonView Get(Component component)
	{
		var view = component.GetComponent<PhotonView>();
		return view != null ? view : component.gameObject.AddComponent<PhotonView>();
	}

	internal void TakePending()
	{
		if (m_initialized) return;
		m_initialized = true;
		var spawn = s_pending;
		if (spawn == null || spawn.Taken) return;
		spawn.Taken = true;
		m_instantiationData = spawn.Data;
		SetViewID(spawn.ViewID);
		PhotonNetwork.s_instantiated.Add(gameObject);
	}

	public int viewID
	{
		get { TakePending(); return m_viewID; }
		set { TakePending(); SetViewID(value); }
	}

	void SetViewID(int value)
	{
		PhotonNetwork.UnregisterView(this, m_viewID);
		m_viewID = value;
		PhotonNetwork.RegisterView(this, value);
	}

	/// <summary>The data given to PhotonNetwork.Instantiate, on every client.</summary>
	public object[] instantiationData
	{
		get { TakePending(); return m_instantiationData; }
		set { TakePending(); m_instantiationData = value; }
	}

	/// <summary>All: runs here now and on the others; Others: on the others only. Others receive in the order sent.</summary>
	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		PhotonNetwork.SendRpc(this, methodName, target, parameters ?? new object[0]);
	}

	/// <summary>Runs the [PunRPC] method of that name on this GameObject's behaviours, converting the arguments to its parameters.</summary>
	internal void Execute(string methodName, object[] args, PhotonPlayer sender)
	{
		foreach (var behaviour in GetComponents<MonoBehaviour>()) {
			for (var type = behaviour.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType) {
				foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (method.Name != methodName || !method.IsDefined(typeof(PunRPC), true)) continue;
					var p = method.GetParameters();
					bool withInfo = p.Length > 0 && p[p.Length - 1].ParameterType == typeof(PhotonMessageInfo);
					if (p.Length - (withInfo ? 1 : 0) != args.Length) continue;
					var values = new object[p.Length];
					for (int i = 0; i < args.Length; i++) values[i] = Convert(args[i], p[i].ParameterType);
					if (withInfo) values[p.Length - 1] = new PhotonMessageInfo(sender);
					try {
						method.Invoke(behaviour, values);
					} catch (TargetInvocationException e) {
						Debug.LogException(e.InnerException);
					}
					return;
				}
			}
		}
		Debug.LogError("PhotonView with ID " + m_viewID + " has no method \"" + methodName + "\" marked with the [PunRPC] attribute taking " + args.Length + " arguments.");
	}

	/// <summary>Arguments typed by hand (numbers, names, "1,2,3" for arrays) are turned into the parameter's type.</summary>
	internal static object Convert(object value, Type type)
	{
		if (value == null || type.IsInstanceOfType(value)) return value;
		if (type.IsArray) {
			var items = value is string s ? s.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : ((System.Collections.IEnumerable)value).Cast<object>().ToArray();
			var array = Array.CreateInstance(type.GetElementType(), items.Length);
			for (int i = 0; i < items.Length; i++) array.SetValue(Convert(items[i] is string t ? t.Trim() : items[i], type.GetElementType()), i);
			return array;
		}
		if (type.IsEnum) return value is string name ? Enum.Parse(type, name) : Enum.ToObject(type, value);
		return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
	}

	void OnDestroy()
	{
		PhotonNetwork.UnregisterView(this, m_viewID);
	}
}
