/*
 * Singleton overlay of bouncing tutorial arrows, shown only while PointAt keeps being called
 * within two frames, like the tooltip panels. PointAt rebuilds the arrow list only when positions,
 * rotations or anchors differ from the last call, so repeated identical calls just keep it
 * visible. Each arrow is anchored and pivoted at its anchor point, rotated, and ping-pong tweened
 * 35 units along a direction chosen from its rotation.
 */
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Prime31.ZestKit;
using UnityEngine.SceneManagement;

public class UI_TutorialPointer : UI_Panel, IRecordInstance
{
	public static UI_TutorialPointer instance;

	public UI_List pointersList;

	private int lastCall;

	public EaseType ease;

	private Vector2[] lastPos;

	private int[] lastRot;

	private Vector2[] lastAnchor;

	public void RecordInstance()
	{
		instance = this;
	}

	public void Update()
	{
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
		GetCanvasGroup().alpha = 1f;
	}

	private void BeHidden()
	{
		GetCanvasGroup().alpha = 0f;
	}

	private bool ArrowMatch(Vector2[] positions, int[] rot, Vector2[] anchor)
	{
		// Before the first rebuild the stored arrays are null, so nothing matches and arrows are
		// built.
		if (lastPos == null || lastRot == null || lastAnchor == null)
		{
			return false;
		}
		if (lastPos.Length != positions.Length || lastRot.Length != rot.Length || lastAnchor.Length != anchor.Length)
		{
			return false;
		}
		for (int i = 0; i < positions.Length; i++)
		{
			if (positions[i] != lastPos[i])
			{
				return false;
			}
		}
		for (int j = 0; j < rot.Length; j++)
		{
			if (rot[j] != lastRot[j])
			{
				return false;
			}
		}
		for (int k = 0; k < anchor.Length; k++)
		{
			if (anchor[k] != lastAnchor[k])
			{
				return false;
			}
		}
		return true;
	}

	public void PointAt(Vector2[] positions, int[] rot, Vector2[] anchors)
	{
		lastCall = Time.frameCount;
		if (!ArrowMatch(positions, rot, anchors))
		{
			// Clones are stored so later changes to the caller's arrays cannot make the next
			// comparison match wrongly; the elements are value types, so the copies are complete.
			lastPos = positions.Clone() as Vector2[];
			lastRot = rot.Clone() as int[];
			lastAnchor = anchors.Clone() as Vector2[];
			pointersList.Reset();
			// The arrow count follows positions, so rot and anchors must be at least as long.
			pointersList.ResizeTo(positions.Length);
			for (int i = 0; i < positions.Length; i++)
			{
				PointAt(i, positions[i], rot[i], anchors[i]);
			}
		}
	}

	private void PointAt(int index, Vector2 position, int rot, Vector2 anchor)
	{
		RectTransform rectTransform = pointersList.items[index].transform as RectTransform;
		rectTransform.anchorMin = new Vector2(anchor.x, anchor.y);
		rectTransform.anchorMax = new Vector2(anchor.x, anchor.y);
		// Anchors and pivot share one point, so anchoredPosition is measured from that point of
		// the parent.
		rectTransform.pivot = new Vector2(anchor.x, anchor.y);
		rectTransform.sizeDelta = new Vector2(1920f, 1080f);
		rectTransform.ForceUpdateRectTransforms();
		rectTransform.anchoredPosition = position;
		rectTransform.GetChild(0).eulerAngles = new Vector3(0f, 0f, rot);
		rectTransform.GetChild(0).GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		// Bounce direction by rotation: 0 moves down, 270 left, 180 up, and any other value, such
		// as 90, right; all 35 units.
		Vector2 b = Vector2.right * 35f;
		if (rot == 0)
		{
			b = Vector2.up * -35f;
		}
		if (rot == 270)
		{
			b = Vector2.right * -35f;
		}
		if (rot == 180)
		{
			b = Vector2.up * 35f;
		}
		// Stopping the arrow's running tweens first keeps a rebuilt arrow from running two at
		// once.
		ZestKit.StopOn(rectTransform.GetChild(0), true);
		// Each leg takes 0.3 seconds, ping-ponging up to 1000 loops, and runs regardless of time
		// scale.
		rectTransform.GetChild(0).GetComponent<RectTransform>().ZKanchoredPositionTo(b, 0.3f).setLoops(LoopType.PingPong, 1000)
			.setEaseType(ease)
			.setIsTimeScaleIndependent()
			.start();
	}
}
