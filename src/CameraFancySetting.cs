/*
 * Describes a scripted camera move as an asset: a starting pose and field of view, a start delay,
 * and an ordered list of keyframes, each with a pose, FOV, duration, hold and ease. Go passes the
 * whole asset to CameraLerp's shared instance to play.
 */
using System.Collections.Generic;
using Prime31.ZestKit;
using UnityEngine;

[CreateAssetMenu]
public class CameraFancySetting : ScriptableObject
{
	[System.Serializable]
	public class FancySetting
	{
		public Vector3 targetPos;

		public Vector3 targetRot;

		public float cameraFov;

		public float time;

		public float hold = 1f;

		public EaseType easeType;

		/// <summary>
		/// Snapshots the camera's current pose and FOV as a 1-second linear keyframe. Its hold is
		/// 0, which overrides the field default of 1.
		/// </summary>
		public FancySetting(Camera cam)
		{
			targetPos = cam.transform.position;
			targetRot = cam.transform.eulerAngles;
			time = 1f;
			easeType = EaseType.Linear;
			hold = 0f;
			cameraFov = cam.fieldOfView;
		}
	}

	public Vector3 startPos;

	public Vector3 startRot;

	public float startFov;

	public CameraSetting setting;

	public float startDelay;

	public List<FancySetting> fancySettings;

	public void Go()
	{
		CameraLerp.instance.PlayFancyCamera(this);
	}
}
