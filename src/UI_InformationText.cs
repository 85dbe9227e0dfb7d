/*
 * Shows an information popup in one of three layouts: plain text, text with a sprite, or text with
 * a rendered mesh. Each Go_ method turns on its group, writes the same title into every text of
 * that layout's title array, fills in the message and visual, and then starts Ready. Input in
 * Update and calls to Done are ignored until Ready sets ready a second later. This keeps a held or
 * repeated button from dismissing the popup at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;


public class UI_InformationText : UI_Panel, IRecordInstance {

	public static UI_InformationText instance;

	#region IRecordInstance implementation
	public void RecordInstance()
	{
		instance = this;
	}
	#endregion

    public GameObject simpleGrp;
    public GameObject meshGrp;
    public GameObject graphicGrp;

    public void Go_Simple (string title, string message)
    {
        simpleGrp.SetActive(true);

        foreach (TMP_Text t in simple_title)
        {
            t.text = title;
        }

        simple_message.text = message;

        StartCoroutine(Ready());
    }

    public void Go_Graphic(string title, string message, Sprite graphic)
    {
        graphicGrp.SetActive(true);

        foreach (TMP_Text t in graphic_title)
        {
            t.text = title;
        }

        graphic_message.text = message;
        graphic_sprite.sprite = graphic;

        StartCoroutine(Ready());
    }

    public void Go_Mesh(string title, string message, Mesh mesh)
    {
        meshGrp.SetActive(true);

        foreach (TMP_Text t in mesh_title)
        {
            t.text = title;
        }

        mesh_message.text = message;
        msh.Render(mesh, GraphicsLibrary.Get().biggerSwatch, null);

        StartCoroutine(Ready());
    }

    IEnumerator Ready()
    {
        // The wait uses real time, so the one-second delay still passes when the game's time scale
        // is zero.
        yield return new WaitForSecondsRealtime(1f);
        ready = true;
    }
    public TMP_Text[] simple_title;
    public TMP_Text[] mesh_title;
    public TMP_Text[] graphic_title;
    public TMP_Text mesh_message;
    public TMP_Text simple_message;
    public TMP_Text graphic_message;
    public Image graphic_sprite;
    public RenderUIMesh msh;
    public override void OnPanelIsClosing()
    {

        RenderUIMesh[] switches = GetComponentsInChildren<RenderUIMesh>();

        foreach (RenderUIMesh f in switches)
        {
            f.End(0.05f);
        }
    }
    bool ready;
    public void Update()
    {
        if (closing)
            return;

        if (!ready)
            return;

        InputController INPUT;
        Rewired.Player PLAYER;
        InputController.GetInputObjects(out INPUT, out PLAYER);
        if (INPUT.CancelBtn(PLAYER) || INPUT.ConfirmButton(PLAYER, false))
        {
            BeginClose();
        }
    }

    /// <summary>
    /// Returns true both when no panel has been recorded and when the recorded one is already
    /// closing, so callers can treat a missing instance as closed.
    /// </summary>
    public static bool ClosingOrClosed()
    {
        if (instance == null)
            return true;

        if (instance.closing)
            return true;

        return false;
    }

    public void Done()
    {

        // Clicks that arrive before the one-second Ready delay are ignored, the same as the input
        // check in Update.
        if (!ready)
            return;

        BeginClose();
    }
}
