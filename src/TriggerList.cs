/*
 * Holds named proximity triggers that are tested against the player's position without a
 * MonoBehaviour. Callers poll IsTriggeredNow on an entry found by Get. A successful test sets that
 * entry's hasTriggered flag and the static lastTrigger, which every list shares.
 */
using System;
using UnityEngine;

//This is a no-monobehavior, tragger-checker thingy. Could be useful.
[CreateAssetMenu()]
public class TriggerList : ScriptableObject {
	public Trigger[] triggers;
	public static Trigger lastTrigger;
	/// <summary>
	/// Linear search by exact name; the first match wins and an unknown name gives null.
	/// </summary>
	public Trigger Get(string n) {
		for(int i = 0; i < triggers.Length; i++) {
			if(triggers[i].name == n) {
				return triggers[i];
			}
		}
		return null;
	}

	[Serializable]
	public class Trigger {
		public string name;
		public NumberLibrary.Radius[] radii;
		/// <summary>
		/// Private, so Unity does not serialize it; the flag lives only in memory.
		/// </summary>
		private bool hasTriggered = false;

		public enum TriggerType { once, everyEntry, constant }
		public Color renderColor;
		public Vector3 appropriateExit;
		public TriggerType triggerType;
		public bool reverseTrigger;

		public bool IsTriggeredNow() {
			if(triggerType == TriggerType.constant) {
				return PlayerIsInsideTrigger(reverseTrigger);
			}
			if(triggerType == TriggerType.once) {
				if(hasTriggered) {
					return false;
				}
				return PlayerIsInsideTrigger(reverseTrigger);
			}
			if(triggerType == TriggerType.everyEntry) {
				// Leaving the area clears the flag, so the trigger fires once per entry.
				if(hasTriggered && !PlayerIsInsideTrigger(reverseTrigger)) {
					hasTriggered = false;
				}

				if(hasTriggered) {
					return false;
				}
				return PlayerIsInsideTrigger(reverseTrigger);
			}
			return false;
		}

		private bool PlayerIsInsideTrigger(bool reverseTrigger) {
			if(reverseTrigger) {
				return PlayerIsOutsideTrigger();
			} else {
				return PlayerIsInsideTrigger();
			}
		}
		/// <summary>
		/// Succeeds only when the player is within no sphere; with an empty radii array it succeeds
		/// whenever a player exists.
		/// </summary>
		private bool PlayerIsOutsideTrigger() {
			if(!Player.HasInstance) {
				return false;
			}
			for(int i = 0; i < radii.Length; i++) {
				if(Vector3.Distance(radii[i].position, Player.instance.transform.position) < radii[i].radius) {
					return false;
				}
			}
			hasTriggered = true;
			lastTrigger = this;
			return true;
		}
		private bool PlayerIsInsideTrigger() {
			if(!Player.HasInstance) {
				return false;
			}
			// The distance must be strictly below the radius, so a point exactly on a sphere's
			// edge counts as outside.
			for(int i = 0; i < radii.Length; i++) {
				if(Vector3.Distance(radii[i].position, Player.instance.transform.position) < radii[i].radius) {
					hasTriggered = true;
					lastTrigger = this;
					return true;
				}
			}
			return false;
		}
	}
}
