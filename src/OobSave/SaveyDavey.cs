using System;
using System.Collections.Generic;
using UnityEngine;

namespace OobSave
{
	/// <summary>
	/// Base of every flat save record. Save writes a live object into the record and appends the
	/// record to its list in NewSaveManager.asd; Load builds (or fills) the live object once and
	/// keeps it in loaded. Assets are stored by their referenceUUID and found again through
	/// SaveableReferencesList.
	/// </summary>
	[Serializable]
	public abstract class SaveyDavey
	{
		// Runtime state only: neither field is written to the save file.
		[NonSerialized] public bool isLoaded;
		[NonSerialized] public SaveableClass loaded;

		public abstract void Save(NewSaveManager sm, SaveableClass source);

		public abstract void Load(SaveableClass d = null);

		/// <summary>The save data being written or read (NewSaveManager.asd).</summary>
		public static NewSaveManager.AllSaveableData SD()
		{
			return SM().asd;
		}

		public static NewSaveManager SM()
		{
			return ManagerSingleton<NewSaveManager>.I();
		}

		/// <summary>A null asset is stored as null (written as an empty string).</summary>
		public string GetRef(ReferenceableObject obj)
		{
			if ((object)obj == null)
				return null;
			return obj.referenceUUID;
		}

		/// <summary>Null, empty and "null" references load as null.</summary>
		public ReferenceableObject LoadRef(string uuid)
		{
			if (string.IsNullOrEmpty(uuid) || uuid == "null")
				return null;
			return SaveableReferencesList.Get().GetObjectByUUID(uuid);
		}

		public string[] GetRefs_FromList<T>(List<T> list) where T : ReferenceableObject
		{
			if (list == null)
				return new string[0];
			return GetRefs_FromArray(list.ToArray());
		}

		public string[] GetRefs_FromArray<T>(T[] array) where T : ReferenceableObject
		{
			if (array == null)
				return new string[0];
			string[] res = new string[array.Length];
			for (int i = 0; i < array.Length; i++)
				res[i] = GetRef(array[i]);
			return res;
		}

		/// <summary>Entries keep their positions; one that cannot be found loads as null.</summary>
		public List<T> LoadRefs_ToList<T>(string[] uuids) where T : ReferenceableObject
		{
			List<T> list = new List<T>();
			if (uuids == null)
				return list;
			for (int i = 0; i < uuids.Length; i++)
				list.Add(LoadRef(uuids[i]) as T);
			return list;
		}

		public T[] LoadRefs_ToArray<T>(string[] uuids) where T : ReferenceableObject
		{
			return LoadRefs_ToList<T>(uuids).ToArray();
		}
	}
}
