/*
 * Singleton panel that shows one sprite at its native pixel size; CloseIfInstanced closes it when
 * an instance is recorded and otherwise does nothing.
 */
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Prime31.ZestKit;
using UnityEngine.SceneManagement;

public class UI_TutorialImage : UI_Panel, IRecordInstance
{
	public static UI_TutorialImage instance;

	public Image img;

	public void RecordInstance()
	{
		instance = this;
	}

	public void DisplayImage(Sprite image)
	{
		img.sprite = image;
		img.SetNativeSize();
	}

	public static void CloseIfInstanced()
	{
		if (!(instance == null))
		{
			instance.BeginClose();
		}
	}
}
