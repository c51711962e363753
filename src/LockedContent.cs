/*
 * Locks and unlocks menu features according to player level. Awake builds a table of (level,
 * feature name) pairs. For each name it also builds an UnlockBehaviour that finds the public field
 * of the same name by reflection and applies lock and unlock delegates to that field's objects.
 * Poll locks everything first, then unlocks every feature whose level is at or below the player's.
 * Awake registers Poll to run on first load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Global = Mellarel.Global;
using UnityEngine;

public class LockedContent : MonoBehaviour
{
	/// <summary>
	/// Pairs a feature name with the GameObjects it controls and the delegates used to lock or
	/// unlock them.
	/// </summary>
	private class UnlockBehaviour
	{
		public delegate void DoLockDelegate(GameObject obj);

		public delegate void DoUnlockDelegate(GameObject obj);

		public string command;

		public GameObject[] gameObjects;

		public LockedContent.UnlockBehaviour.DoLockDelegate doLock;

		public LockedContent.UnlockBehaviour.DoUnlockDelegate doUnlock;

		/// <summary>
		/// Reads the field named s from the singleton, so LockedContent.instance must already be
		/// set; Awake assigns it before building any behaviour. The two binary names hold arrays.
		/// Every other name holds one GameObject, which is wrapped in a one-element array. A name
		/// with no matching field leaves gameObjects null, so DoLock and DoUnlock do nothing. The
		/// default delegates toggle a ButtonLock.
		/// </summary>
		public UnlockBehaviour(string s)
		{
			this.command = s;
			if (LockedContent.instance.GetType().GetField(s) != null)
			{
				if (s != "binary" && s != "adventureBinary")
				{
					this.gameObjects = new GameObject[]
					{
						(GameObject)LockedContent.instance.GetType().GetField(s).GetValue(LockedContent.instance)
					};
				}
				else
				{
					this.gameObjects = (GameObject[])LockedContent.instance.GetType().GetField(s).GetValue(LockedContent.instance);
				}
			}
			this.doLock = new LockedContent.UnlockBehaviour.DoLockDelegate(LockedContent.instance.SimpleLock);
			this.doUnlock = new LockedContent.UnlockBehaviour.DoUnlockDelegate(LockedContent.instance.SimpleUnlock);
		}

		public void DoLock()
		{
			if (this.gameObjects == null || this.doLock == null)
			{
				return;
			}
			GameObject[] array = this.gameObjects;
			for (int i = 0; i < array.Length; i++)
			{
				GameObject obj = array[i];
				this.doLock(obj);
			}
		}

		public void DoUnlock()
		{
			if (this.gameObjects == null || this.doUnlock == null)
			{
				return;
			}
			GameObject[] array = this.gameObjects;
			for (int i = 0; i < array.Length; i++)
			{
				GameObject obj = array[i];
				this.doUnlock(obj);
			}
		}
	}

	/// <summary>
	/// Assigned in Awake; GetUnlockLevelFor and the UnlockBehaviour constructor both read it.
	/// </summary>
	public static LockedContent instance;

	/// <summary>
	/// Feature names must be unique, because Awake adds each one to unlockBehaviours with
	/// Dictionary.Add, which throws on duplicates.
	/// </summary>
	private List<KeyValuePair<int, string>> unlocks;

	private Dictionary<string, LockedContent.UnlockBehaviour> unlockBehaviours;

	public GameObject duels;

	public GameObject duelIA;

	public GameObject duelLocal;

	public GameObject duelOnline;

	public GameObject duelRanked;

	public GameObject profile;

	public GameObject secrets;

	public GameObject[] binary;

	public GameObject[] adventureBinary;

	/// <summary>
	/// Returns the level of the first matching entry, or 0 for a name that is not in the table; for
	/// example, "duelRanked" gives 5.
	/// </summary>
	public static int GetUnlockLevelFor(string s)
	{
		using (List<KeyValuePair<int, string>>.Enumerator enumerator = LockedContent.instance.unlocks.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<int, string> current = enumerator.Current;
				if (current.Value == s)
				{
					return current.Key;
				}
			}
		}
		return 0;
	}

	private void Awake()
	{
		LockedContent.instance = this;
		this.unlocks = new List<KeyValuePair<int, string>>();
		this.unlocks.Add(new KeyValuePair<int, string>(2, "duels"));
		this.unlocks.Add(new KeyValuePair<int, string>(2, "duelIA"));
		this.unlocks.Add(new KeyValuePair<int, string>(3, "duelLocal"));
		this.unlocks.Add(new KeyValuePair<int, string>(3, "duelOnline"));
		this.unlocks.Add(new KeyValuePair<int, string>(3, "profile"));
		this.unlocks.Add(new KeyValuePair<int, string>(4, "adventureBinary"));
		this.unlocks.Add(new KeyValuePair<int, string>(4, "secrets"));
		this.unlocks.Add(new KeyValuePair<int, string>(4, "binary"));
		this.unlocks.Add(new KeyValuePair<int, string>(5, "duelRanked"));
		this.unlockBehaviours = new Dictionary<string, LockedContent.UnlockBehaviour>();
		foreach (KeyValuePair<int, string> current in this.unlocks)
		{
			this.unlockBehaviours.Add(current.Value, new LockedContent.UnlockBehaviour(current.Value));
		}
		// The binary groups are shown or hidden outright through SetActive instead of through a
		// ButtonLock.
		this.unlockBehaviours["binary"].doLock = new LockedContent.UnlockBehaviour.DoLockDelegate(this.BinaryLock);
		this.unlockBehaviours["binary"].doUnlock = new LockedContent.UnlockBehaviour.DoUnlockDelegate(this.BinaryUnlock);
		this.unlockBehaviours["adventureBinary"].doLock = new LockedContent.UnlockBehaviour.DoLockDelegate(this.BinaryLock);
		this.unlockBehaviours["adventureBinary"].doUnlock = new LockedContent.UnlockBehaviour.DoUnlockDelegate(this.BinaryUnlock);
		Global.Events.OnFirstLoad.Do(new Action(this.Poll));
	}

	public void Poll()
	{
		this.Poll(SaveManager.PlayerSaveInfo.playerLevel);
	}

	/// <summary>
	/// Each level from 1 up to playerLevel unlocks only its own entries. A level 3 player therefore
	/// gets duels and duelIA from level 2, plus duelLocal, duelOnline and profile from level 3. A
	/// level of 0 or less leaves everything locked.
	/// </summary>
	public void Poll(int playerLevel)
	{
		this.LockEverything();
		for (int i = 1; i <= playerLevel; i++)
		{
			this.CheckForUnlocks(i, this.unlocks.ToLookup((KeyValuePair<int, string> kvp) => kvp.Key, (KeyValuePair<int, string> kvp) => kvp.Value));
		}
	}

	public void LockEverything()
	{
		foreach (KeyValuePair<string, LockedContent.UnlockBehaviour> current in this.unlockBehaviours)
		{
			current.Value.DoLock();
		}
	}

	/// <summary>
	/// An ILookup returns an empty sequence for a missing key, so a level with no entries, such as
	/// 1, unlocks nothing.
	/// </summary>
	private void CheckForUnlocks(int level, ILookup<int, string> lookup)
	{
		using (IEnumerator<string> enumerator = lookup[level].GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				string current = enumerator.Current;
				this.unlockBehaviours[current].DoUnlock();
			}
		}
	}

	/// <summary>
	/// Null objects and objects without a ButtonLock are skipped silently.
	/// </summary>
	private void SimpleLock(GameObject obj)
	{
		if (obj == null)
		{
			return;
		}
		ButtonLock component = obj.GetComponent<ButtonLock>();
		if (component == null)
		{
			return;
		}
		component.Lock();
	}

	private void SimpleUnlock(GameObject obj)
	{
		if (obj == null)
		{
			return;
		}
		ButtonLock component = obj.GetComponent<ButtonLock>();
		if (component == null)
		{
			return;
		}
		component.Unlock();
	}

	private void BinaryLock(GameObject obj)
	{
		if (obj == null)
		{
			return;
		}
		obj.SetActive(false);
	}

	private void BinaryUnlock(GameObject obj)
	{
		if (obj == null)
		{
			return;
		}
		obj.SetActive(true);
	}
}
