/*
 * Asset listing ooblet species, each with a seedsDone flag.
 */
using System;
using UnityEngine;

public class Tracker : ScriptableObject {
	public TrackerObject[] trackers;

	[Serializable]
	public class TrackerObject {
		public OobletSpecies spec;
		public bool seedsDone;
	}
}
