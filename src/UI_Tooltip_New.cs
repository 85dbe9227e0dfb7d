/*
 * Singleton tooltip panel that stays visible only while ShowTooltip keeps being called: each call
 * stamps the frame, and Update hides the panel once more than two frames pass without a call.
 * Repeat calls from the same non-empty source only renew the stamp; a new source rewrites the
 * text, resizes the box and repositions. ForceRefresh forgets the source so the next call
 * rebuilds.
 */
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Prime31.ZestKit;
using UnityEngine.SceneManagement;

public class UI_Tooltip_New : UI_Panel, IRecordInstance
{
	public static UI_Tooltip_New instance;

	public TMP_Text text;

	public Image sprite;

	public RectTransform box;

	public RectTransform grp;

	private int lastCall;

	public float widthMultiplier;

	public float padding;

	private ToolTippableUI lastSrc;

	public void RecordInstance()
	{
		instance = this;
	}

	public void Update()
	{
		// A last call at frame 100 keeps it shown through frame 102; it hides from frame 103.
		if (Time.frameCount > lastCall + 2)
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
		if (lastSrc != null)
		{
			Pos();
		}
		GetCanvasGroup().alpha = 1f;
	}

	private void BeHidden()
	{
		GetCanvasGroup().alpha = 0f;
	}

	private bool Empty(string a, string b, string c, string d)
	{
		// Only an exact empty string counts, so a null field is not treated as empty.
		if (a == "" && b == "" && c == "" && d == "")
		{
			return true;
		}
		return false;
	}

	public void ShowTooltip(Vector3 position, ToolTippableUI src)
	{
		// An empty source never renews lastCall, so it falls through and hides.
		if (src == lastSrc && !Empty(src.tooltipMessage, src.aButton, src.xButton, src.yButton))
		{
			lastCall = Time.frameCount;
			return;
		}
		lastSrc = src;
		if (Empty(src.tooltipMessage, src.aButton, src.xButton, src.yButton))
		{
			BeHidden();
			return;
		}
		UpdateText(box, text, src.tooltipMessage);
		Pos();
		lastCall = Time.frameCount;
	}

	private void Pos()
	{
		grp.position = lastSrc.transform.position;
		grp.anchoredPosition3D += new Vector3(lastSrc.offset.x, lastSrc.offset.y, -800f);
	}

	private void UpdateText(RectTransform container, TMP_Text t, string message)
	{
		if (t == null)
		{
			return;
		}
		t.text = message;
		t.ForceMeshUpdate();
		float x = t.GetPreferredValues().x;
		// Width is the measured text width times widthMultiplier plus padding, e.g. 200 × 1.1 + 20
		// = 240; height is kept.
		container.sizeDelta = new Vector2(x * widthMultiplier + padding, container.sizeDelta.y);
	}

	public void ForceRefresh()
	{
		lastSrc = null;
	}

	public static void ForceRefresh_S()
	{
		if (!(instance == null))
		{
			instance.ForceRefresh();
		}
	}
}
