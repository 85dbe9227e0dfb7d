/*
 * Tracks which mystery cans in one prefab group are still present in a scene. Spawn fills the
 * present array. SceneLoad sizes that array to the prefab's can count, instantiates the prefab and
 * hides collected cans, then hands each visible can this group and its index so that collection
 * comes back through CanCollected. Groups are matched to prefabs by prefabIndex, and NumPresent
 * feeds the scene's can count.
 */
using System;
using System.Collections.Generic;
using OobSave;
using Prime31.ZestKit;
using UnityEngine;

namespace RegionData
{
	[Serializable]
	public class MysteryCanGroup : SaveableClass
	{
		/// <summary>
		/// Returns this so that creating a group and assigning its index can be chained.
		/// </summary>
		public MysteryCanGroup Init(int i)
		{
			this.prefabIndex = i;
			return this;
		}

		public void Spawn(int numberOfCans)
		{
			this.present = new bool[numberOfCans];
			for (int i = 0; i < this.present.Length; i++)
			{
				this.present[i] = true;
			}
		}

		public void SceneLoad(SceneTag scene)
		{
			if (this.CanData(scene, this.prefabIndex) == null)
			{
				return;
			}
			int childCount = this.CanData(scene, this.prefabIndex).prefab.transform.Find("cans").childCount;
			// Resizing keeps present in step with the prefab's "cans" child count, so the loop
			// below can index both by the same number.
			this.present = HelperMonkey.ResizeArray<bool>(this.present, childCount);
			GameObject hatPrefab = UnityEngine.Object.Instantiate<GameObject>(this.CanData(scene, this.prefabIndex).prefab);
			for (int i = 0; i < this.present.Length; i++)
			{
				// Builds names such as "cans/can (3)" or "cans/can (12)". A can whose name doesn't
				// follow this pattern is skipped by the null check.
				string path = "cans/can (0)".Replace("0", i.ToString());
				Transform can = hatPrefab.transform.Find(path);
				if (!(can == null))
				{
					GameObject canObject = can.gameObject;
					canObject.SetActive(this.present[i]);
					if (canObject.activeSelf)
					{
						// Only visible cans are initialized with this group and their index.
						canObject.GetComponent<MysteryCanInWorld>().Init(this, i);
					}
				}
			}
		}

		public void CanCollected(Transform can, int canIndex)
		{
			this.present[canIndex] = false;
			// When the last can is collected, the particle system under the can's grandparent
			// stops and its "splodge" child tweens to zero scale with a duration of 1.
			if (this.NumPresent() == 0)
			{
				can.parent.parent.GetComponentInChildren<ParticleSystem>().Stop();
				Transform splodge = can.parent.parent.Find("splodge");
				splodge.ZKlocalScaleTo(Vector3.zero, 1f).start();
			}
		}

		public bool DayOne(SceneTag scene)
		{
			return this.CanData(scene, this.prefabIndex).DayOne();
		}

		public WorldLibrary.MysteryCanPrefab CanData(SceneTag scene, int index)
		{
			return WorldLibrary.MysteryCanPrefab.GetCanData(scene, index);
		}

		internal static MysteryCanGroup GetByPrefabIndex(List<MysteryCanGroup> grpList, int indexToSearchFor)
		{
			if (grpList == null)
			{
				return null;
			}
			for (int i = 0; i < grpList.Count; i++)
			{
				if (grpList[i].prefabIndex == indexToSearchFor)
				{
					return grpList[i];
				}
			}
			return null;
		}

		public int NumPresent()
		{
			// A group that was never spawned counts as empty.
			if (this.present == null)
			{
				return 0;
			}
			int count = 0;
			for (int i = 0; i < this.present.Length; i++)
			{
				if (this.present[i])
				{
					count++;
				}
			}
			return count;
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
			new RegionDataMysteryCanGroup_Save().Save(saveManager, this);
		}

		public int prefabIndex;

		public bool[] present;
	}
}
