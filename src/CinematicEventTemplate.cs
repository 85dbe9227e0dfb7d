/*
 * Data-only asset holding a routine name with camera settings, eases, curves and numeric values.
 */
using Prime31.ZestKit;
using UnityEngine;

public class CinematicEventTemplate : ScriptableObject
{
	public string routineName = "Cemetary";

	public CameraSetting[] cameraSettings;

	public EaseType[] eases;

	public AnimationCurve[] curves;

	public float[] values;
}
