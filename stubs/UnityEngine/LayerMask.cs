// Stand-in for Unity's UnityEngine.LayerMask (bit mask with int conversions and a small layer-name table), written from how src/ calls it.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		[SerializeField] int m_Mask;

		// Unity's built-in layers; user layers are unnamed here.
		static readonly string[] Names = BuildNames();

		static string[] BuildNames()
		{
			var n = new string[32];
			n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI";
			return n;
		}

		public static implicit operator int(LayerMask mask) => mask.m_Mask;
		public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			for (int i = 0; i < Names.Length; i++)
				if (Names[i] == layerName) return i;
			return -1;
		}
	}
}
