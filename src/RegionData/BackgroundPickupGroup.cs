/*
 * Holds one saved pile of loose items in a region: the item, where it lies and how many. Spawn
 * turns the pile back into pickups through the pickup spawner's item explosion, and saving goes
 * through a dedicated save class.
 */
using System;
using OobSave;
using UnityEngine;

namespace RegionData
{
	[Serializable]
	public class BackgroundPickupGroup : SaveableClass
	{
		public BackgroundPickupGroup()
		{
		}

		public BackgroundPickupGroup(CollectableItem _itm, Vector3 _position, int _quantity)
		{
			this.itm = _itm;
			this.position = _position;
			this.quantity = _quantity;
		}

		public void Spawn()
		{
			// Spawns the whole quantity at the stored position in one burst. No field is cleared,
			// so a second call spawns the items again.
			PickupSpawner.I().ItemExplosion_New(this.itm, this.quantity, this.position, 0f, SceneTag.notApplicable, false, 1f, true);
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
			new RegionDataBackgroundPickupGroup_Save().Save(saveManager, this);
		}

		public CollectableItem itm;

		public Vector3 position;

		public int quantity;
	}
}
