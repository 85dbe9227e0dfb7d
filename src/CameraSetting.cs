using UnityEngine;

/// <summary>
/// Camera preset. Each value can drift linearly over time through cameraAnimation.
/// </summary>
public class CameraSetting : ScriptableObject
{
	[System.Serializable]
	public class CameraAnimation
	{
		public bool enabled;

		public float orientationSpeed;

		public float twistSpeed;

		public float zoomSpeed;

		public float fieldOfViewSpeed;

		public Vector3 offsetSpeed;

		public float pitchSpeed;

		public float animationTime;

		/// <summary>
		/// Caps animationTime so drifting values stop growing.
		/// </summary>
		public float maxAnimationTime = 1e+08f;
	}

	[System.NonSerialized]
	public bool instanced;

	public float orientation;

	public float fieldOfView = 20f;

	public float zoom;

	public float pitch;

	public float twist;

	public float height;

	public bool matchOrientationOfTarget;

	public bool matchScenePreferedOrientation;

	public float orientationOffsetFromTarget;

	public float positionalLerpSpeed;

	public float rotationalLerpSpeed;

	public Vector3 offset;

	public CameraAnimation cameraAnimation;

	public NumberLibrary.MinMax playerRotOffset;

	public NumberLibrary.MinMax playerPitchOffset;

	public float directionalPlayerOffset;

	public float dirSpeed;

	public float shakeBlast;

	public float continuousShake;

	public bool dontZoomConsole;

	public float getZoom
	{
		get
		{
			if (doZoomConsoleGet)
			{
				return DeveloperSettings.TranslateZoom(zoom);
			}
			return zoom;
		}
	}

	public float getFieldOfView
	{
		get
		{
			if (doZoomConsoleGet)
			{
				return DeveloperSettings.TranslateFOV(fieldOfView);
			}
			return fieldOfView;
		}
	}

	/// <summary>
	/// Console zoom and FOV translation is on only when the global toggle is set and this preset
	/// doesn't opt out.
	/// </summary>
	public bool doZoomConsoleGet => !dontZoomConsole && DeveloperSettings.toggleCameraOffset;

	/// <summary>
	/// Instantiate appends "(Clone)", which is 7 characters, so a name of 7 or fewer characters
	/// can't be a clone. A positive result is cached in instanced.
	/// </summary>
	public bool HasBeenInstanced()
	{
		if (instanced)
		{
			return true;
		}
		if (base.name.Length <= 7)
		{
			return false;
		}
		if (base.name.Substring(base.name.Length - 7) == "(Clone)")
		{
			instanced = true;
			return true;
		}
		return false;
	}

	public void Animate(float deltaTime)
	{
		// The check runs before adding, so the final step can pass the cap by up to one deltaTime.
		if (cameraAnimation.animationTime > cameraAnimation.maxAnimationTime)
		{
			return;
		}
		cameraAnimation.animationTime += deltaTime;
	}

	public float Pitch()
	{
		// Linear drift: pitch 10, pitchSpeed 2 and animationTime 3 give 16.
		return pitch + cameraAnimation.animationTime * cameraAnimation.pitchSpeed;
	}

	public Vector3 Offset()
	{
		return offset + cameraAnimation.animationTime * cameraAnimation.offsetSpeed;
	}

	public float FieldOfView()
	{
		return getFieldOfView + cameraAnimation.animationTime * cameraAnimation.fieldOfViewSpeed;
	}

	public float Orientation()
	{
		return orientation + cameraAnimation.animationTime * cameraAnimation.orientationSpeed;
	}

	public float OrientationOffsetFromTarget()
	{
		// Shares orientationSpeed with Orientation, so both drift together.
		return orientationOffsetFromTarget + cameraAnimation.animationTime * cameraAnimation.orientationSpeed;
	}

	public float Twist()
	{
		return twist + cameraAnimation.animationTime * cameraAnimation.twistSpeed;
	}

	public float Zoom()
	{
		return getZoom + cameraAnimation.animationTime * cameraAnimation.zoomSpeed;
	}

	/// <summary>
	/// Returns a clone fixed at the target's yaw plus offset. The shared asset stays unchanged, and
	/// the clone counts as instanced.
	/// </summary>
	public CameraSetting MatchButDontFollow(Transform target, float offset)
	{
		CameraSetting cameraSetting = Instantiate(this);
		cameraSetting.orientation = target.eulerAngles.y + offset;
		cameraSetting.matchOrientationOfTarget = false;
		return cameraSetting;
	}
}
