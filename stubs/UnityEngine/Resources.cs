// Stand-in for Unity's UnityEngine.Resources (loads through the same AssetRegistry as Addressables), written from how src/ calls it.
using System;
using System.IO;

namespace UnityEngine
{
	public class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;

		public Object asset => m_Asset;
	}

	public static class Resources
	{
		public static Object Load(string path) => Load(path, typeof(Object));

		/// <summary>Registry address path first, then the data file Assets/Resources/&lt;path&gt;.asset.</summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (string.IsNullOrEmpty(path)) return null;
			if (AssetRegistry.Exists(path) && AssetRegistry.Load(path, systemTypeInstance) is Object o) return o;
			string address = "Assets/Resources/" + path + ".asset";
			if (AssetRegistry.Exists(address)) return AssetRegistry.Load(address, systemTypeInstance) as Object;
			return null;
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			var r = new ResourceRequest { m_Asset = Load(path, typeof(T)) };
			r.Complete();
			return r;
		}
	}
}
