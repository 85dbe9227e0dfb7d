/*
 * Captures one frame from the main camera at a given resolution and writes it as a PNG into the
 * application's data folder, reached through a singleton that is found or created on first use.
 */
using System;
using UnityEngine;

public class RuntimeScreenshotTaker : MonoBehaviour
{
	public static RuntimeScreenshotTaker instance;

	public static RuntimeScreenshotTaker I()
	{
		if (!instance)
		{
			instance = UnityEngine.Object.FindObjectOfType<RuntimeScreenshotTaker>();
		}
		if (!instance)
		{
			// Runs only when no instance exists in any loaded scene; the new GameObject is named
			// after the class so it can be spotted in the hierarchy.
			instance = new GameObject().AddComponent<RuntimeScreenshotTaker>();
			instance.gameObject.name = instance.GetType().ToString();
		}
		return instance;
	}

	public void Take(int w, int h)
	{
		RenderTexture renderTexture = new RenderTexture(w, h, 24);
		Camera.main.targetTexture = renderTexture;
		Texture2D texture2D = new Texture2D(w, h, TextureFormat.RGB24, mipChain: false);
		Camera.main.Render();
		// ReadPixels copies from whichever render texture is active, so the target must be made
		// active after Render and before the read.
		RenderTexture.active = renderTexture;
		texture2D.ReadPixels(new Rect(0f, 0f, w, h), 0, 0);
		Camera.main.targetTexture = null;
		RenderTexture.active = null;
		byte[] bytes = texture2D.EncodeToPNG();
		string text = Application.dataPath + "/oobletsTestScreenshot_" + Application.platform.ToString() + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".png";
		System.IO.File.WriteAllBytes(text, bytes);
		Debug.Log($"Took screenshot to: {text}");
	}
}
