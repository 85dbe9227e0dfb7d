/*
 * Registry of camera assets, reached through DataLibrary.
 */
using UnityEngine;

public class CameraLibrary : ScriptableObject
{
	public float header_allCameras;

	public CameraSetting[] allCameras;

	public CameraFancySetting[] allFancyCameras;

	public static CameraLibrary Get()
	{
		return DataLibrary.Get().cameraLibrary;
	}

	/// <summary>
	/// Linear scan by asset name. With duplicate names the first match wins, and an unknown name
	/// returns null.
	/// </summary>
	public CameraSetting GetCameraSetting(string n)
	{
		for (int i = 0; i < allCameras.Length; i++)
		{
			if (allCameras[i].name == n)
			{
				return allCameras[i];
			}
		}
		return null;
	}

	public CameraFancySetting GetCameraFancySetting(string n)
	{
		for (int i = 0; i < allFancyCameras.Length; i++)
		{
			if (allFancyCameras[i].name == n)
			{
				return allFancyCameras[i];
			}
		}
		return null;
	}
}
