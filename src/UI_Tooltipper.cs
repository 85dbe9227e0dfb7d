/*
 * Singleton tooltip panel that lists up to seven labelled entries (four buttons, two clicks, a
 * stack modifier) for a ToolTipper source. ShowTooltip shows or hides each entry by whether its
 * string is set, positions the panel on the source and stamps the frame; Update keeps it visible
 * only within two frames of that stamp and while the source has any text. Source values of -1 for
 * depth and sorting order fall back to -800 and 180.
 */
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Prime31.ZestKit;
using UnityEngine.SceneManagement;

public class UI_Tooltipper : UI_Panel, IRecordInstance
{
	public static UI_Tooltipper instance;

	public GameObject btn0;

	public GameObject btn1;

	public GameObject btn2;

	public GameObject btn3;

	public GameObject click0;

	public GameObject click1;

	public GameObject stackModifier;

	public RectTransform main;

	public float yOffset;

	public float xOffset;

	public RectTransform globalBG;

	private int lastCall;

	private ToolTipper src;

	public override float fontSizeScale => 1.5f;

	public void RecordInstance()
	{
		instance = this;
	}

	public void Update()
	{
		// Besides the two-frame timeout, the panel hides with no source or when every string is
		// empty.
		if (Time.frameCount > lastCall + 2 || src == null || Empty(src.allStrings))
		{
			BeHidden();
		}
		else
		{
			BeShown();
		}
	}

	private void BeShown()
	{
		if (src != null)
		{
			Pos(main);
		}
		// Texts are flagged for refresh only on the switch to visible, not on every shown frame.
		if (GetCanvasGroup().alpha != 1f)
		{
			GetCanvasGroup().alpha = 1f;
			ContainedText[] componentsInChildren = GetComponentsInChildren<ContainedText>();
			foreach (ContainedText containedText in componentsInChildren)
			{
				containedText.refreshNow = true;
			}
		}
	}

	/// <summary>
	/// Flags every ContainedText for refresh regardless of visibility; does nothing without an
	/// instance.
	/// </summary>
	public static void RefreshTextSize()
	{
		if (instance == null)
		{
			return;
		}
		ContainedText[] componentsInChildren = instance.GetComponentsInChildren<ContainedText>();
		foreach (ContainedText containedText in componentsInChildren)
		{
			containedText.refreshNow = true;
		}
	}

	private void BeHidden()
	{
		GetCanvasGroup().alpha = 0f;
	}

	private bool Empty(string[] tooltips)
	{
		// Null and empty strings both count as empty, and an array with no elements is empty.
		for (int i = 0; i < tooltips.Length; i++)
		{
			if (!string.IsNullOrEmpty(tooltips[i]))
			{
				return false;
			}
		}
		return true;
	}

	public void ShowTooltip(Vector3 position, ToolTipper src)
	{
		this.src = src;
		if (Empty(this.src.allStrings))
		{
			BeHidden();
			return;
		}
		lastCall = Time.frameCount;
		UpdateText(btn0, src.btn0);
		UpdateText(btn1, src.btn1);
		UpdateText(btn2, src.btn2);
		UpdateText(btn3, src.btn3);
		UpdateText(click0, src.click0);
		UpdateText(click1, src.click1);
		UpdateText(stackModifier, src.stackModifier);
		Pos(main);
		lastCall = Time.frameCount;
		// Forces canvas layout so the entries toggled above are laid out before the panel draws.
		Canvas.ForceUpdateCanvases();
	}

	private void Pos(RectTransform grp)
	{
		if (!(grp == null))
		{
			grp.position = src.transform.position;
			grp.anchoredPosition += Vector2.right * xOffset;
			// A depth of -1 means use -800; any other value is applied as the z offset.
			grp.anchoredPosition3D += new Vector3(src.offset.x, src.offset.y, src.depthIfApplicable == -1 ? (-800) : src.depthIfApplicable);
			GetComponent<Canvas>().sortingOrder = ((src.sortingOrderIfApplicable == -1) ? 180 : src.sortingOrderIfApplicable);
		}
	}

	private void UpdateText(GameObject container, string message)
	{
		// The slot is shown only for a non-empty message, and a hidden slot keeps its old text.
		container.SetActive(!string.IsNullOrEmpty(message));
		if (!container.activeSelf)
		{
			return;
		}
		ContainedText containedText = container.GetComponentInChildren<ContainedText>();
		if (containedText != null)
		{
			// Enlarged UI uses font size 32, otherwise 22.
			if (MetaManager.I().UserPrefs().EnlargedUIToggled())
			{
				containedText.textComponent.fontSize = 32f;
			}
			else
			{
				containedText.textComponent.fontSize = 22f;
			}
			containedText.text = message;
		}
	}

	public void ForceRefresh()
	{
		src = null;
	}

	public static void ForceRefresh_S()
	{
		if (!(instance == null))
		{
			instance.ForceRefresh();
		}
	}
}
