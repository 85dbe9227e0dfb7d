// Stand-in for Unity's UnityEngine.Rendering.ShadowCastingMode, written from how src/ calls it.
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1,
		TwoSided = 2,
		ShadowsOnly = 3
	}
}
