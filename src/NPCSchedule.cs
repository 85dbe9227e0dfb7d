/*
 * A schedule template shared by many NPCs. It holds four block lists (A to D) and maps each
 * weekday to one of them. TickSchedule finds today's block that contains the given time and ticks
 * it. A block that differs from the NPC's current block sets the stand point, starts a journey or
 * teleports, and records itself as current. AddBlockAfter and RemoveBlock rebuild a day's list and
 * store it back in the group that day maps to, so every day sharing that group changes too.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

//not a component but a template, many npc's use same template
public class NPCSchedule : ReferenceableObject
{
	public enum ScheduleGroup
	{
		scheduleA, scheduleB, scheduleC, scheduleD
	}

	[Serializable]
	public class ScheduleBlocking
	{
		public int startTime;
		public int endTime;
		public string standHook;
		public SceneTag scene;
		public SceneInfo.StandPoint GetStandPoint()
		{
			var sceneRepresentation = SceneInfo.Get(scene);
			if (sceneRepresentation == null)
				return null;
			return sceneRepresentation.GetStandPoint(standHook);
		}
		/// <summary>
		/// Blocks are compared by reference, so repeat ticks within the same block do nothing.
		/// </summary>
		public void Tick(NPCName who, NPCStatus npcData)
		{
			if (npcData.currentScheduleBlock == this)
				return;
			BlockChanged(who,npcData.currentScheduleBlock, npcData);
		}

		private void BlockChanged(NPCName who, ScheduleBlocking oldBlock, NPCStatus npcStatus)
		{
			npcStatus.standPoint = GetStandPoint();

			SceneTag current = npcStatus.currentScene;
			SceneTag goal = this.scene;
			bool inSameScene = current == goal;
			bool journeyAlreadyGoingToScene = npcStatus.currentJourney != null
				&& npcStatus.currentJourney.to == goal
				&& !npcStatus.currentJourney.journeyCompleted;

			// An overworld goal only sets the scene. Any other goal starts a journey, unless one
			// is already heading there and unfinished. A goal in the same scene also starts a
			// journey, to move between hooks.
			if (goal == SceneTag.overworld)
			{
				npcStatus.currentScene = goal;
			}
			else
			{

				if (!inSameScene)
				{
					if (!journeyAlreadyGoingToScene)
						BeginJourney(oldBlock, npcStatus);
				}
				else
				{
					BeginJourney(oldBlock, npcStatus);
				}

			}
			npcStatus.currentScheduleBlock = this;
		}

		public void FallbackTeleport(NPCStatus npcStatus)
		{
			npcStatus.currentJourney = null;
			npcStatus.currentScene = scene;
			npcStatus.DestroyNPCInScene();
		}
		private void BeginJourney(ScheduleBlocking oldBlock, NPCStatus npcStatus)
		{
			// With no previous block to start from, or when the journey cannot begin, the NPC is
			// teleported: its journey is cleared, its scene is set and its in-scene instance is
			// destroyed.
			if (oldBlock == null)
			{
				FallbackTeleport(npcStatus);
				return;
			}

			string hookTo = this.standHook;
			string hookFrom = oldBlock.standHook;
			var success = npcStatus.BeginJourney(scene, npcStatus.currentScene, hookFrom, hookTo);
			if (!success)
			{
				FallbackTeleport(npcStatus);
			}
		}
	}
	public ScheduleBlocking[] GetScheduleForDay(int day)
	{
		var grp = GetGrp(day);
		if (grp == ScheduleGroup.scheduleA)
			return blocks;
		if (grp == ScheduleGroup.scheduleB)
			return blocksB;
		if (grp == ScheduleGroup.scheduleC)
			return blocksC;
		if (grp == ScheduleGroup.scheduleD)
			return blocksD;

		return null;
	}
	public ScheduleGroup GetGrp(int day)
	{
		// Days 0 to 6 map to mon to sun. Any other day falls back to scheduleA.
		ScheduleGroup group = ScheduleGroup.scheduleA;
		if (day == 0)
			group = mon;
		if (day == 1)
			group = tue;
		if (day == 2)
			group = wed;
		if (day == 3)
			group = thur;
		if (day == 4)
			group = fri;
		if (day == 5)
			group = sat;
		if (day == 6)
			group = sun;
		return group;
	}
	public void AddBlockAfter(int index, int day)
	{
		var list = HelperMonkey.ArrayToList(GetScheduleForDay(day));
		var newBlock = new ScheduleBlocking();
		// The new block starts when the block at index ends, lasts 60 time units and keeps its
		// scene; its stand hook is left unset.
		newBlock.startTime = list[index].endTime;
		newBlock.endTime = newBlock.startTime + 60;
		newBlock.scene = list[index].scene;
		list.Insert(index + 1, newBlock);
		var grp = GetGrp(day);
		SetBlockList(list.ToArray(), grp);

	}

	public void RemoveBlock(int index, int day)
	{
		var list = HelperMonkey.ArrayToList(GetScheduleForDay(day));
		list.Remove(list[index]);
		var grp = GetGrp(day);
		SetBlockList(list.ToArray(), grp);
	}

	public void SetBlockList(ScheduleBlocking[] b, ScheduleGroup grp)
	{
		if (grp == ScheduleGroup.scheduleA)
			blocks = b;
		if (grp == ScheduleGroup.scheduleB)
			blocksB = b;
		if (grp == ScheduleGroup.scheduleC)
			blocksC = b;
		if (grp == ScheduleGroup.scheduleD)
			blocksD = b;
	}

	//other days can point to these schedules
	public ScheduleGroup mon, tue, wed, thur, fri, sat, sun;
	public SceneTag[] helperTagsForGenerator;
	public SceneTag helperTagForGenerator_workScene;
	public SceneTag helperTagForGenerator_homeScene;
	public ScheduleBlocking[] blocks;
	public ScheduleBlocking[] blocksB;
	public ScheduleBlocking[] blocksC;
	public ScheduleBlocking[] blocksD;

	public ScheduleBlocking GetCurrentBlock(int time, int specifyDay = -111)
	{
		int day = specifyDay;
		// -111 means today, worked out as GameManager.day % 7.
		if (day == -111)
			day = ServiceSingleton<GameManager>.I().day % 7;	
		return GetCurrentBlockFrom(GetScheduleForDay(day), time);
	}

	public ScheduleBlocking GetCurrentBlockFrom(ScheduleBlocking[] b, int time)
	{
		// The first match wins and both ends are inclusive. With blocks 480–540 and 540–600, time
		// 540 returns the first block. It returns null if no block matches.
		for (int i = 0; i < b.Length; i++)
		{
			if (time >= b[i].startTime && time <= b[i].endTime)
			{
				return b[i];
			}
		}
		return null;
	}
	public void TickSchedule(int time, NPCName whom, NPCStatus status)
	{
		var blck = GetCurrentBlock(time, -111);
		if (blck == null)
		{
			Debug.Log("<color=red>" + whom.ToString() + "could not find schedule block huh</color>");
			return;
		}
		blck.Tick(whom, status);
	}
}
