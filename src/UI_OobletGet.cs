/*
 * Reveal panel shown when an ooblet is obtained. Go stores the stats, draws the ooblet's UI model
 * at oobletHook with a random dance idle, and starts GoRoutine. GoRoutine puts a random
 * exclamation in the header, waits wait2, scales the header box from zero up to 1.8 over
 * duration2, waits wait1 and then calls ShowReward. ShowReward fills in the name and description,
 * plays the sound and selects the gimme button. Update redraws the model every frame until the
 * panel is closing. The waits use real time and the tween ignores the time scale, so the sequence
 * still plays when time is stopped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

using Prime31.ZestKit;

using UnityEngine.UI;

public class UI_OobletGet : UI_Panel, IRecordInstance
{
    public static UI_OobletGet instance;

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

	public Button gimmeButton;

    public ContainedText oobletDescription;

	OobletStats oob;

	public Transform oobletHook;

	public ContainedText itemName;
    public const string
        itsOobletName = "it's {0}!";

    public void RecordInstance() { instance = this; }

	/// <summary>
	/// Requests the generic modal panel from the UI manager. OnPanelIsClosing closes it again
	/// through CloseIfInstanced.
	/// </summary>
	public void Awake()
	{
		ManagerSingleton<UIManager>.I().GetPanel<UI_GenericModal>(null, 5);
	}

	public void Go(OobletStats ooblet)
    {
		oob = ooblet;

		oob.UIOoblet(0).BeDrawn(oobletHook);

        // Random.Range with ints excludes the upper bound, so any idle in danceIdles can be
        // picked.
        oob.UIOoblet(0).OverrideIdle(OobletLibrary.Get().danceIdles[Random.Range(0, OobletLibrary.Get().danceIdles.Length)], 1);

        StartCoroutine(GoRoutine());
	}

	IEnumerator GoRoutine()
	{
		string[] randosRaw = new string[]
        {
            "who's that?",
            "woah",
            "cute!",
            "ahhh!",
            "oh look!"
        };

        // The English lines are passed together with the key to build the list of headers that is
        // shown.
        var randos = TextObject.CreateArray("UI_Misc/oobletGetHeaders", randosRaw).ToStrings();

		string chosenRando = randos[Random.Range(0, randos.Length)];

		// Every TMP_Text under the box gets the same line, so stacked copies of the text stay
		// matched.
		foreach(TMP_Text t in creatureNameBox.GetComponentsInChildren<TMP_Text>())
		{
			t.text = chosenRando;
        }

		yield return new WaitForSecondsRealtime(wait2);


        if (creatureNameBox != null)
		{
			creatureNameBox.transform.localScale = Vector3.zero;
			creatureNameBox.transform.ZKlocalScaleTo(Vector3.one * 1.8f, duration2).setEaseType(ease2).setIsTimeScaleIndependent().start();
		}

		yield return new WaitForSecondsRealtime(wait1);

		ShowReward();

    }

	public void ShowReward()
	{
		ShowOoblet(oob);

		ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().oobletGet);

        ManagerSingleton<InputController>.I().SelectThis(gimmeButton.gameObject);

    }

    public override void OnPanelIsClosing()
    {

        // Ends each mesh render under the panel, with 0.05 passed to End, before the generic modal
        // is closed.
        foreach(RenderUIMesh i in GetComponentsInChildren<RenderUIMesh>())
        {
			i.End(0.05f);

        }

		UI_GenericModal.CloseIfInstanced();
    }

	void Update()
	{
		if(closing){

			return;
        }

		oob.UIOoblet(0).BeDrawn(oobletHook);
	}


    void ShowOoblet(OobletStats item)
    {
		// Fills {0} in the header template with the ooblet type's visual name.
		string name = TextObject.Create("UI_Misc/oobletGet_header_itsWhom", itsOobletName).ToString(item.oobletType.visualName_obj);

        itemName.SetText(name);

		oobletDescription.SetText(item.oobletType.infoAboutOoblet_obj);
    }

    /// <summary>
    /// True when no instance has been recorded or the recorded one is already closing.
    /// </summary>
    public static bool ClosedOrClosing()
    {
        if (instance == null)
            return true;
        if (instance.closing)
            return true;
        return false;
    }

}
