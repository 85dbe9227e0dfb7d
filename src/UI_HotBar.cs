/*
 * Draws the hotbar as a row of cells showing the first slots of the player inventory, and lets
 * hot-item inputs move the selection. Refresh resizes the list and fills cellies, so it must run
 * before Start's setup loop or BounceNewItem touch any cell. The static helpers forward to the
 * recorded instance and do nothing when there is none.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Animations;
using Rewired;
using TMPro;
using Prime31.ZestKit;

public class UI_HotBar : UI_Panel, IRecordInstance {

	public static UI_HotBar instance;

	#region IRecordInstance implementation
	public void RecordInstance()
	{
		instance = this;
	}
	#endregion

	public UI_List cellsList;
	public int[] inventoryNumbers;
	List<UI_HotbarCell> cellies;

	public override float fontSizeScale {
		get{ return 1.3f; }
	}
	public override int panelSizeScale {
		get {return 130;}
	}

	void Start()
	{
		Refresh ();
		for (int i = 0; i < cellies.Count; i++)
		{
			// Pairs cell i with entry i of inventoryNumbers, with -1 given to SafeFetch as the
			// fallback.
			int itemIndex = HelperMonkey.SafeFetch(i, inventoryNumbers, -1);
			cellies[i].Setup(i, itemIndex);
		}
	}


	public static void BounceCellIfInstanced(int i)
	{
		if (instance == null)
			return;

		instance.BounceNewItem(i);
	}

	public static void CloseLatest()
	{
		if (instance == null)
			return;

		instance.BeginClose();
	}


	void Update()
	{

		InputController INPUT;
		Rewired.Player PLAYER;

		InputController.GetInputObjects (out INPUT, out PLAYER);

		// Both inputs are checked on their own, so pressing down and up in the same frame applies
		// -1 and then +1.
		if (INPUT.HotItemDown (PLAYER))
		{
			ManagerSingleton<InventoryManager>.I().HotbarItemIncrement(-1);
		}

		if (INPUT.HotItemUp (PLAYER))
		{
			ManagerSingleton<InventoryManager>.I().HotbarItemIncrement(1);
		}
	}

	public static void RefreshIfInstanced()
	{
		if (!instance)
			return;

		instance.Refresh();
	}

	public void ClickedHotbarItem(int i)
	{
		ManagerSingleton<InventoryManager>.I().SelectHotbarItem(i);
	}

	public void Refresh () {
	
			int total = NumberLibrary.PlayerCharacterProperties.HotbarSize();
			List<InventoryCell> inv = InventoryManager.PlayerInv().itms;

			// Cells are fetched again after resizing so that cellies matches the new count.
			cellsList.ResizeTo(total);
			cellies = cellsList.GetComponentsInItems<UI_HotbarCell>();
			for (int j = 0; j < total; j++)
			{
				// state
				if (ManagerSingleton<InventoryManager>.I().selectedItem == j)
				{
					cellies[j].isSelected = true;
				}else{
					cellies[j].isSelected = false;
				}
				
				// contents
				if (j < inv.Count)
				{
					if (inv[j].IsEmpty())
					{ cellies[j].DrawEmpty (); }
					else
					{ cellies[j].DrawItem (inv[j]); }
				}
				else
				{ cellies[j].DrawEmpty (); }
			}
	}


	public void BounceNewItem(int index)
	{
		// The index must be below the count set by the last Refresh, or the list lookup throws.
		RectTransform cRT = cellies[index].bg.rectTransform;
 
		 HelperMonkey.I().PopThis(cRT, true, 1f);
	}
}
