/*
 * Builds one info row for each ooblet alive when the battle panel starts, and each frame sets
 * lookingAt to what the player is looking at, but only while the battle state is in
 * appropriateStates. The static calls act on the recorded instance and do nothing when none
 * exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_BattleOobletButtons : UI_Panel, IRecordInstance
{
	public static UI_BattleOobletButtons instance;
	[NonSerialized]
	public BattleOoblet lookingAt;

	List<BattleOoblet> allOoblets;
	public UI_List oobletData;
	List<UI_BattleOobletInfo> infoComponents;
	
	public bool hideAll_cuzCutscene;
	public BattleHandler.BattleState[] appropriateStates;

	public void RecordInstance()
	{
		instance = this;
	}

	void Start()
	{
		// The list is taken once at Start and not rebuilt when ooblets die later.
		allOoblets = ManagerSingleton<BattleHandler>.I().AllLivingOoblets();

		oobletData.ResizeTo(allOoblets.Count);
		infoComponents = new List<UI_BattleOobletInfo>();

		for(int i = 0; i < allOoblets.Count; i++)
		{
			var instance = oobletData.items[i].GetComponent<UI_BattleOobletInfo>();
			instance.Init(allOoblets[i]);

			infoComponents.Add(instance);
		}
	}

	public static void PleaseHide()
	{
		if(instance == null)
		{
			return;
		}

		// Hiding disables only the Canvas, so the panel and its Update keep running.
		instance.GetComponent<Canvas>().enabled = false;
	}

	public static void PleaseShow()
	{
		if(instance == null)
		{
			return;
		}

		instance.GetComponent<Canvas>().enabled = true;
	}

	public static void CloseIfOpen()
	{
		if(instance == null)
		{
			return;
		}

		instance.BeginClose ();
	}

	public void Update()
	{
		if(StateIsAppropriate())
		{
			lookingAt = ManagerSingleton<BattleHandler>.I().PlayerIsCurrentlyLookingAt();
		}
		else 
		{
			lookingAt = null;
		}
	}

	public bool StateIsAppropriate()
	{
		var currentState = ManagerSingleton<BattleHandler>.I().battleState_new;

		// An empty appropriateStates array makes this always false, so lookingAt stays null.
		foreach(var i in appropriateStates)
		{
			if(i == currentState)
			{
				return true;
			}
		}
		return false;
	}
}
