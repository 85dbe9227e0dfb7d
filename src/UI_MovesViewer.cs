/*
 * Shows one card for each dance move of an ooblet, with locked moves hidden behind a "?". It also
 * redraws the ooblet's model every frame and closes on the cancel button. Init stores the ooblet
 * and fills the card list. The list then calls RenderCard for each card. RenderCard reads from the
 * stored ooblet, so Init must run before the list draws any cards.
 */
using UnityEngine;
using TMPro;

public class UI_MovesViewer : UI_Panel, IRecordInstance
{
	public static UI_MovesViewer instance;
	public void RecordInstance() { instance = this; }

    public ListBehaviourHandler cardRenderers;
    public OobletStats oobletToView;
    public Mesh msh;
    public Texture2D tex;
    public ContainedText header;
    public Transform oobletHook;

    public void Update()
    {
        if (closing)
        {
            return;
        }

        // The model is drawn while the panel opens as well, and is skipped only while it closes.
        oobletToView.UIOoblet().BeDrawn(oobletHook);

        if (opening)
        {
            return;
        }

        // Input is read only while this panel is the top modal and fully open, so cancel presses
        // meant for a dialog above it are ignored.
        if (ManagerSingleton<UIManager>.I().highestModal != this)
        {
            return;
        }

        InputController IC;
        Rewired.Player rp;
        InputController.GetInputObjects(out IC, out rp);
        if (IC.CancelBtn(rp))
        {
            BeginClose();
        }
    }

    public override void OnPanelIsClosing()
    {
        // Ends every mesh renderer started by RenderCard when the panel closes.
        foreach (var renderer in GetComponentsInChildren<RenderUIMesh>())
        {
            renderer.End();
        }
    }

    public void Init(OobletStats ooblet)
    {
        oobletToView = ooblet;

        int hmm = ooblet.moveSet.moves.Length;
        cardRenderers.renderDelegate += RenderCard;
        cardRenderers.FillList(hmm);

        header.SetText(TextObject.Create("UI_General/battleMoveViewer_header", "{0}'s dance moves").ToString(ooblet.NickName));
    }

    void RenderCard(int index, Transform root)
    {
        var render = root.GetComponentInChildren<RenderUIMesh>();
        var move = oobletToView.moveSet.moves[index].moveObj;
        bool unlocked = oobletToView.moveSet.moves[index].hasBeenUnlocked;
        // Every card starts from the same mesh and texture. Unlocked moves then get their own
        // treatment applied to the rendered mesh.
        render.Render(msh, null, tex);

        root.Find("nameOfCard_unlocked").gameObject.SetActive(unlocked);
        root.Find("nameOfCard_locked").gameObject.SetActive(!unlocked);

        if (unlocked)
        {
            root.Find("nameOfCard_unlocked").GetComponent<ContainedText>().SetText(move.visualName_obj);
            OtugItem.SpecialMeshRender_Static(render.GetRendereredMesh(), move);
        }
        else
        {
            root.Find("nameOfCard_locked").GetComponent<ContainedText>().SetText("?");
        }
    }
}
