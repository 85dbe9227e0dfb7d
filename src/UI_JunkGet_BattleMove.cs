/*
 * Presents a list of battle moves one at a time in a popup. Go stores the moves, sets the headers
 * and starts GoRoutine, which animates in and shows the first move. Each accepted GetItems call
 * advances showingIndex after 0.3 s and shows the next move; after the last one it shrinks the
 * renderers and closes. While a move is on screen, Update steers its spinner's speed so that it
 * comes to rest near the upright rotation.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Prime31.ZestKit;

public class UI_JunkGet_BattleMove : UI_Panel, IRecordInstance
{
	public static UI_JunkGet_BattleMove instance;
	public Transform circle;
	public EaseType ease1;
	public EaseType ease2;
	public EaseType ease3;
	public EaseType ease4;
	public float duration1;
	public float duration2;
	public float duration3;
	public float duration4;
	public float wait1;
	public float wait2;
	public float wait3;
	public float wait4;
	public Transform creatureNameBox;

	BattleMove_New[] allMoves;

	public Transform meshHook;

	int showingIndex;

	int numberOfItems;

	/// <summary>
	/// Blocks repeat GetItems presses while the 0.3 s advance is pending.
	/// </summary>
	bool gettingItems;

	public Image modalTexture;
	public Color[] modalColors;

	public TMP_Text[] headerTexts;

	/// <summary>
	/// The spinner taken from the current move renderer; Update does nothing while it is null.
	/// </summary>
	SpinAThing spinner;

	public TMP_Text itemName;

	public UI_List uiMeshes;

	public void RecordInstance()
	{
		instance = this;
	}

	public void Go(BattleMove_New[] moves, string msg)
	{
		// Picks a random color from modalColors, so the array must not be empty; integer
		// Random.Range(0, n) returns 0 to n-1.
		modalTexture.color = modalColors[Random.Range(0,modalColors.Length)];
		showingIndex = 0;
		allMoves = moves;
		numberOfItems = moves.Length;
		StartCoroutine (GoRoutine ());

		headerTexts[0].text = msg;
		headerTexts[1].text = msg;
		RainbowText.RenderRainbowText(GraphicsLibrary.Get().rainbowText, headerTexts[1]);
	}

	/// <summary>
	/// Uses the same realtime timeline as the item popup, with the name box moving to y 266.7. Go
	/// must be given at least one move, since allMoves[0] is read at the end.
	/// </summary>
	IEnumerator GoRoutine()
	{
		circle.GetComponent<Transform>().ZKlocalScaleTo (new Vector3 (1f, 1f, 1f), duration3).setEaseType (ease3).setIsTimeScaleIndependent ().start ();

		yield return new WaitForSecondsRealtime(wait2);

		((RectTransform)creatureNameBox).ZKanchoredPositionTo (new Vector2(0f, 266.7f), duration2).setIsTimeScaleIndependent().setEaseType(ease2).start();
		creatureNameBox.GetComponent<Transform>().ZKlocalScaleTo(new Vector3(1,1,1), duration2).setEaseType(ease2).setIsTimeScaleIndependent().start();

		yield return new WaitForSecondsRealtime(wait1);

		ShowMove(allMoves[showingIndex]);
	}

	/// <summary>
	/// Asks GetMoveRenderer for a single renderer, so each move replaces the previous one instead
	/// of adding to it. The spinner is then taken from that renderer for Update.
	/// </summary>
	public void ShowMove(BattleMove_New move)
	{
		UI_BattleMoveRenderer2 r = GetMoveRenderer(1)[0];
		r.Render(move, false, null, 0);
		spinner = r.GetComponentInChildren<SpinAThing>();
		itemName.text = move.visualName_obj;
		ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().junkGet);
	}

	public override void OnPanelIsClosing ()
	{
		// Clears a static flag on UI_OobletEarnXP as this panel closes.
		UI_OobletEarnXP.earnRoutineInProgress = false;
	}

	/// <summary>
	/// Shrinks each move renderer to zero over 0.3 s, but starts closing after only 0.1 s, so the
	/// close overlaps the shrink.
	/// </summary>
	IEnumerator Done()
	{
		foreach(UI_BattleMoveRenderer2 r in GetComponentsInChildren<UI_BattleMoveRenderer2>())
		{
			r.transform.ZKlocalScaleTo(Vector3.zero, 0.3f).setIsTimeScaleIndependent().start();
		}
		yield return new WaitForSecondsRealtime(0.1f);
		BeginClose();
	}

	void Update()
	{
		if(spinner == null)
		{
			return;
		}

		// By default the spinner keeps turning toward speed 50 at a gentle lerp rate.
		float desiredSpeed = 50f;
		float desiredLerp = 1.5f;

		// Within 45 degrees of upright and below speed 100, the target becomes 0 at double the
		// rate, so a slow spin settles facing forward while a faster one passes through. Example:
		// speed 80, unscaledDeltaTime 0.02 and rate 3 give t = 0.06, so the new speed is 75.2.
		if(Quaternion.Angle(spinner.transform.localRotation, Quaternion.identity) < 45f)
		{
			if(spinner.speed < 100f)
			{
				desiredSpeed = 0;
				desiredLerp = 3f;
			}
		}

		spinner.speed = Mathf.Lerp(spinner.speed, desiredSpeed, Time.unscaledDeltaTime * desiredLerp);
	}

	/// <summary>
	/// Resets the list, resizes it to quantity, then returns the UI_BattleMoveRenderer2 of each of
	/// the first quantity items.
	/// </summary>
	UI_BattleMoveRenderer2[] GetMoveRenderer(int quantity)
	{

		uiMeshes.Reset();
		uiMeshes.ResizeTo(quantity);

		UI_BattleMoveRenderer2[] ret = new UI_BattleMoveRenderer2[quantity];
		for(int i = 0; i < quantity; i++)
		{
			ret[i] = uiMeshes.items[i].GetComponent<UI_BattleMoveRenderer2>();
		}
		return ret;
	}

	public void GetItems()
	{
		// Ignored while the panel is opening or closing, or while an advance is pending.
		if(opening || closing || gettingItems)
		{
			return;
		}

		gettingItems = true;
		StartCoroutine(GetItemsRoutine());
	}
		
	IEnumerator GetItemsRoutine()
	{


		showingIndex++;

		yield return new WaitForSecondsRealtime(0.3f);
		// Cleared before the next move is shown so that the following press is accepted.
		gettingItems = false;

		if(showingIndex >= numberOfItems)
		{
			StartCoroutine(Done());
		}
		else
		{
			ShowMove(allMoves[showingIndex]);
		}

	}

	public static bool ClosedOrClosing ()
	{
		if(instance == null)
		{
			return true;
		}
		if(instance.closing == true)
		{
			return true;
		}
		return false;
	}
}
