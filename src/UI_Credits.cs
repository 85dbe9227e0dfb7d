/*
 * Credits panel that turns its mask on in Awake and starts closing when the cancel button is
 * pressed. Once closing has begun, it ignores input.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UI_Credits : UI_Panel, IRecordInstance
{
	public static UI_Credits instance;

	public override int panelSizeScale { get { return 105; } }

	public void RecordInstance()
	{
		instance = this;
	}

	public Mask mask;
	
	private void Awake()
	{ 
		this.mask.enabled = true;
	}

	public void Update()
	{
		if (this.closing)
		{
			return;
		}
		InputController inputController; Rewired.Player player;
		InputController.GetInputObjects(out inputController, out player);

		if (inputController.CancelBtn(player))
		{
			base.BeginClose();
		}
	}
}
