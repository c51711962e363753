/*
 * A single tab that forwards its clicks to its TabGroup and holds them back while the duels menu
 * is switching modes.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TabHeader : MonoBehaviour
{
	public TabGroup parentGroup;

	public int ID;

	private bool isWaitingModeSwitch;

	/// <summary>
	/// Locked tabs ignore Select and Unselect, so their locked appearance stays.
	/// </summary>
	public void Select()
	{
		if (base.GetComponentInChildren<ButtonLock>(true).Locked)
		{
			return;
		}
		base.GetComponent<Animator>().SetBool("Active", true);
		// The selected tab's button is made non-interactable, so it cannot be clicked again.
		base.GetComponentInChildren<Button>().interactable = false;
	}

	public void Unselect()
	{
		if (base.GetComponentInChildren<ButtonLock>(true).Locked)
		{
			return;
		}
		base.GetComponent<Animator>().SetBool("Active", false);
		base.GetComponentInChildren<Button>().interactable = true;
	}

	public void OnClick()
	{
		if (DuelsMenuController.IsSwitchingMode)
		{
			// Only one delayed click is queued. DelayClickCR checks every frame until the switch
			// ends, and any other clicks meanwhile are dropped.
			if (this.isWaitingModeSwitch)
			{
				return;
			}
			base.StartCoroutine(this.DelayClickCR());
		}
		else
		{
			this.parentGroup.OnClick(this.ID);
		}
	}

	private IEnumerator DelayClickCR()
	{
		this.isWaitingModeSwitch = true;
		while (DuelsMenuController.IsSwitchingMode)
		{
			yield return null;
		}
		this.parentGroup.OnClick(this.ID);
		this.isWaitingModeSwitch = false;
		yield break;
	}
}
