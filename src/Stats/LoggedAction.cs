/*
 * One counter in the statistics log, keyed by action type, a details number (-1 for none) and an
 * optional item. number accumulates, and lastChange records the time of the latest update.
 */
using System;
using OobSave;
using UnityEngine;

namespace Stats
{
	[Serializable]
	public class LoggedAction : SaveableClass
	{
		public LoggedAction(ActionType a, int d = -1, CollectableItem itm = null)
		{
			this.actionType = a;
			this.details = d;
			this.item = itm;
		}

		public LoggedAction()
		{
			this.details = -1;
		}

		public int savedIndex { get; set; }

		public bool isSaved { get; set; }

		public bool isImportantInstance
		{
			get
			{
				return true;
			}
		}

		public void Save(NewSaveManager saveManager)
		{
			new StatsLoggedAction_Save().Save(saveManager, this);
		}

		public ActionType actionType;

		public CollectableItem item;

		public int number;

		public int details = -1;

		public OobletsTime lastChange;
	}
}
