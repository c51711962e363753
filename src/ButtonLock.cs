using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A menu button that LockedContent keeps locked until the player's level opens it: while
/// locked it can't be pressed.
/// </summary>
public class ButtonLock : MonoBehaviour
{
	public bool Locked { get; private set; }

	public void Lock()
	{
		SetLocked(true);
	}

	public void Unlock()
	{
		SetLocked(false);
	}

	void SetLocked(bool locked)
	{
		Locked = locked;
		Button button = GetComponent<Button>();
		if (button != null)
			button.interactable = !locked;
	}
}
