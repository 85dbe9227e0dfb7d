/*
 * Shows a reward popup for either inventory items or an amount of gummies, one reward at a time. A
 * Go overload stores what to show, writes the header texts and starts GoRoutine, which animates
 * the circle and name box in unscaled time and then shows the first reward. Each GetItems call
 * grants the reward on screen, then shows the next one or closes the panel. The state these steps
 * share is _contents, showingIndex, numberOfItems and money.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Prime31.ZestKit;

public class UI_JunkGetScreen : UI_Panel, IRecordInstance
{
	/// <summary>
	/// Set by RecordInstance and read by ClosedOrClosing.
	/// </summary>
	public static UI_JunkGetScreen instance;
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

	/// <summary>
	/// Rewards granted in order; showingIndex points at the one on screen and numberOfItems holds
	/// its length.
	/// </summary>
	InventoryCell[] _contents;

	public Transform meshHook;

	public Button gimmeButton;

	int showingIndex;

	/// <summary>
	/// A nonzero amount sends GetItemsRoutine down the gummies branch instead of the inventory
	/// branch.
	/// </summary>
	public int money;

	int numberOfItems;

	public Image modalTexture;
	public Color[] modalColors;

	public TMP_Text[] headerTexts;

	public TMP_Text itemName;

	public void RecordInstance()
	{
		instance = this;
	}

	/// <summary>
	/// Wraps one item, looked up by name in FullItemLibrary, into a one-cell array with amount 1,
	/// then passes it on with the default header. Only this overload picks a random modal color.
	/// </summary>
	public void Go (string itemName)
	{
		modalTexture.color = modalColors[Random.Range(0,modalColors.Length)];
		InventoryCell[] contents = new InventoryCell[]
		{
			new InventoryCell()
		};

		contents[0].amt = 1;
		contents[0].template = FullItemLibrary.Get().GetItem(itemName);
		Go (contents, "whoa lookit this junk!");
	}

	/// <summary>
	/// Sets up a gummies reward with numberOfItems at 1, so one GetItems call grants the money and
	/// closes. StartCoroutine runs GoRoutine only up to its first yield, which just starts the
	/// circle tween, so the headers are written before anything else appears.
	/// </summary>
	public void Go (int m)
	{
		money = m;
		showingIndex = 0;
		numberOfItems = 1;
		StartCoroutine (GoRoutine ());

		var txt = "gummies!";
		foreach(var t in headerTexts)
		{
			t.text = txt;
		}


		// Only headerTexts[1] gets rainbow rendering, so the array needs at least two entries.
		RainbowText.RenderRainbowText(GraphicsLibrary.Get().rainbowText, headerTexts[1]);
	}

	public void Go (InventoryCell[] contents, string msg = "whoa lookit this junk!")
	{
		showingIndex = 0;
		_contents = contents;
		numberOfItems = contents.Length;

		StartCoroutine (GoRoutine ());

		foreach(TMP_Text t in headerTexts)
		{
			t.text = msg;
		}
		
		RainbowText.RenderRainbowText(GraphicsLibrary.Get().rainbowText, headerTexts[1]);
	}

	/// <summary>
	/// Runs the realtime timeline: the circle scales over duration3, then after wait2 the name box
	/// slides to y 270 and scales up over duration2, then after wait1 the first reward is shown.
	/// Time-scale independent tweens and realtime waits keep this moving while game time is paused
	/// or slowed.
	/// </summary>
	IEnumerator GoRoutine ()
	{
		circle.GetComponent<Transform>().ZKlocalScaleTo (new Vector3 (1f, 1f, 1f), duration3).setEaseType (ease3).setIsTimeScaleIndependent ().start ();

		yield return new WaitForSecondsRealtime(wait2);

		((RectTransform)creatureNameBox).ZKanchoredPositionTo (new Vector2(0f, 270f), duration2).setIsTimeScaleIndependent().setEaseType(ease2).start();
		creatureNameBox.GetComponent<Transform>().ZKlocalScaleTo(new Vector3(1,1,1), duration2).setEaseType(ease2).setIsTimeScaleIndependent().start();

		yield return new WaitForSecondsRealtime(wait1);

		// Takes the money branch only when there are no item cells and money is positive.
		if(_contents == null || _contents.Length == 0)
		{
			if(money > 0)
			{
				ShowMoney();
				yield break;
			}
		}

		ShowInventoryItem(_contents[showingIndex], showingIndex);
	}

	/// <summary>
	/// Ends every child mesh renderer over 0.05 s as the panel closes.
	/// </summary>
	public override void OnPanelIsClosing ()
	{
		RenderUIMesh[] comps = GetComponentsInChildren<RenderUIMesh>();
		foreach(RenderUIMesh c in comps)
		{
			c.End(0.05f);
		}
	}

	void ShowInventoryItem(InventoryCell c, int i)
	{

		RenderUIMesh uiMesh = GetComponentInChildren<RenderUIMesh>();

		// Doubles the item's own multiplier; for example, 0.75 gives 1.5.
		uiMesh.sizeMultiplier = 2f * c.template.GetJunkGetSizeMultiplier();

		ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().junkGet);

		// Items with a replacement texture render with their own texture and no swatch. Others use
		// the shared swatch.
		if(c.template.useReplacementTexture == true)
		{
			uiMesh.Render(c.template.GetMesh(0), null, c.template.GetTexture());
		}
		else
		{
			uiMesh.Render(c.template.GetMesh(0), GraphicsLibrary.Get().biggerSwatch);
		}

		itemName.text = c.template.DisplayName(false);

		// Selects the re-enabled button so controller input lands on it; GetItems hides it again.
		gimmeButton.gameObject.SetActive(true);
		InputController.I().SelectThis(gimmeButton.gameObject);
	}

	void ShowMoney()
	{
		ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().junkGet);
		GetComponentInChildren<RenderUIMesh>().Render(GraphicsLibrary.Get().gummiesMesh, GraphicsLibrary.Get().justForGummies);
		itemName.text = money.ToString () + " gummies";

		gimmeButton.gameObject.SetActive(true);
		InputController.I().SelectThis(gimmeButton.gameObject);
	}

	/// <summary>
	/// Hides the button first, so the same reward can't be claimed again during the 0.3 s wait.
	/// </summary>
	public void GetItems()
	{
		gimmeButton.gameObject.SetActive(false);
		StartCoroutine(GetItemsRoutine());
	}
		
	IEnumerator GetItemsRoutine()
	{

		// When money is 0, the current cell's template and amount go into the player inventory;
		// otherwise the whole money amount is received.
		if(money == 0)
		{
			InventoryManager.I().playerInventory.Add(_contents[showingIndex].template, _contents[showingIndex].amt);
		}
		else
		{
			InventoryManager.I().RecieveMoney(money);
		}

		// Example: with 3 cells, the presses move showingIndex to 1, 2 and 3, and at 3 >= 3 the
		// panel closes.
		showingIndex++;

		yield return new WaitForSecondsRealtime(0.3f);

		if(showingIndex >= numberOfItems)
		{
			BeginClose();
		}
		else
		{
			ShowInventoryItem(_contents[showingIndex], showingIndex);
		}

	}


	/// <summary>
	/// True when no instance has been recorded or the recorded one is closing.
	/// </summary>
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
