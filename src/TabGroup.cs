/*
 * Keeps one selected tab among its headers. Setting SelectedHeader unselects every header, selects
 * the chosen one and switches the duels controller to that mode; clicks also save the choice as
 * the duel type.
 */
using System.Collections.Generic;
using UnityEngine;

public class TabGroup : MonoBehaviour
{
	public List<TabHeader> headers;

	public DuelsMenuController controller;

	private int selectedHeader;

	public int SelectedHeader
	{
		get
		{
			return this.selectedHeader;
		}
		set
		{
			this.selectedHeader = value;
			this.UpdateHeaders();
		}
	}

	private void Awake()
	{
		foreach (TabHeader tabHeader in this.headers)
		{
			tabHeader.parentGroup = this;
		}
	}

	private void UpdateHeaders()
	{
		foreach (TabHeader tabHeader in this.headers)
		{
			tabHeader.Unselect();
		}
		// selectedHeader is used as an index into headers, so the IDs must match the list
		// positions.
		this.headers[this.selectedHeader].Select();
		this.controller.SwitchMode(this.selectedHeader);
	}

	public void OnClick(int ID)
	{
		SaveManager.SettingsSaveInfo.duelType = ID;
		this.SelectedHeader = ID;
	}
}
