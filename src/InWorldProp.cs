/*
 * Tracks a prop the player has placed. Init_New records it in WorldManager.playerPlacedProps,
 * Update keeps the position and rotation in its data current, and PlayerRemoved removes the entry.
 * SceneWasLoaded recreates each saved entry that belongs to the loaded scene.
 */
using System.Collections.Generic;
using UnityEngine;
using static RegionLog;

public class InWorldProp : MonoBehaviour
{
	InWorldPropData dat;

	bool ready;

	void Init_FromLoadingScene(RegionLog.InWorldPropData d)
	{
		this.dat = d;
		ready = true;
	}

	public void Init_New(CollectableItem item)
	{
		dat = new RegionLog.InWorldPropData();

		dat.item = item;
		dat.scene = GameManager.I().WhatSceneAreWeIn();
		dat.pos = transform.position;
		dat.rot = transform.localEulerAngles;
		
		if(WorldManager.I().playerPlacedProps == null)
			WorldManager.I().playerPlacedProps = new List<InWorldPropData>();

		WorldManager.I().playerPlacedProps.Add(dat);

		ready = true;
	}

	void Update()
	{
		// Nothing is written until one of the Init methods has supplied the data.
		if(ready)
		{
			this.dat.pos = this.transform.position;
			this.dat.rot = this.transform.localEulerAngles;
		}
	}

	public void PlayerRemoved()
	{
		WorldManager.I().playerPlacedProps.Remove(this.dat);
	}


	/// <summary>
	/// A null list means zero iterations, and entries for other scenes are skipped. Each item's
	/// prefab must carry an InWorldProp, which receives its entry.
	/// </summary>
	internal static void SceneWasLoaded(List<InWorldPropData> playerPlacedProps, SceneTag scene)
	{
		for(int i = 0; i < (playerPlacedProps == null ? 0 : playerPlacedProps.Count); i++)
		{
			var e = playerPlacedProps[i];

			if(e.scene != scene) continue;

			GameObject prop = MonoBehaviour.Instantiate(
				e.item.prefabIfApplicable, 
				e.pos,
				Quaternion.Euler(e.rot)
				);

			prop.GetComponent<InWorldProp>().Init_FromLoadingScene(e);
		}
	}
}
