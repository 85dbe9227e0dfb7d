/*
 * Panel that shows a discovered lore object. Its mesh is rendered into the UI inside a horizontal
 * or vertical frame. Its texts go either into a chosen text box attached to that mesh or into a
 * scrolling line below it. Init picks the mesh, frame, size, material and text layout. Update then
 * handles input: confirm finishes the scrolling text, and cancel closes the panel once writing is
 * done.
 */
using UnityEngine;

public class UI_LoreItem : UI_Panel, IRecordInstance
{
    public static UI_LoreItem instance;

    public RenderUIMesh renderUIMesh_horiz;
    public RenderUIMesh renderUIMesh_vert;
    public Transform[] textBoxes;
    public NewScrollingText belowText;

    bool textWriting;
    
    bool skippedFrame;

    public void RecordInstance () {
        instance = this;
    }

    public void Init(RegionData.DiscoveryObject discoveryObject, MeshRenderer mr) {
        Mesh m = GetMesh (discoveryObject, mr);

        renderUIMesh_horiz.gameObject.SetActive(!discoveryObject.mesh_vertical);
        renderUIMesh_vert.gameObject.SetActive(discoveryObject.mesh_vertical);

        RenderUIMesh r = discoveryObject.mesh_vertical ? renderUIMesh_vert : renderUIMesh_horiz;

        // A meshSize of 0.1 or less is treated as unset and falls back to 4.
        r.sizeMultiplier = discoveryObject.meshSize > 0.1f ? discoveryObject.meshSize : 4;

        r.Render (m, discoveryObject.materialIfApplicable == null ? GraphicsLibrary.Get ().biggerSwatch : discoveryObject.materialIfApplicable);

        RenderText (discoveryObject, r);

        skippedFrame = false;
    }

    Mesh GetMesh (RegionData.DiscoveryObject discoveryObject, MeshRenderer mr) {
        
        Mesh mesh = null;
        
        // Either the mesh stored in the data is used, or the renderer's MeshFilter mesh is mapped
        // through DiscoveryLibrary.GetSub. A missing filter or mesh passes null on to GetCentered.
        if (discoveryObject.useDataMesh) {
            mesh = discoveryObject.meshIfApplicable;
        } else {
            MeshFilter mf = mr.GetComponent<MeshFilter>();
            mesh = mf == null ? null : mf.sharedMesh;
            mesh = mesh == null ? null : DiscoveryLibrary.Get ().GetSub (mesh); 
        }

        mesh = GraphicsLibrary.GetCentered (mesh);

        return mesh;
    }

    void RenderText (RegionData.DiscoveryObject discoveryObject, RenderUIMesh renderUIMesh) {
        for (int i = 0; i < textBoxes.Length; i++) {
            // renderTextMode picks one text box by index. That box is filled and reparented under
            // the mesh frame's grandchild so it shows with the mesh, and every other box is
            // hidden. A mode of -1 matches no box, so all boxes hide and the below text writes the
            // first text in quotes.
            if (i == discoveryObject.renderTextMode) {
                SpecialRender (textBoxes[i].transform, discoveryObject);
                textBoxes[i].transform.SetParent (renderUIMesh.transform.GetChild (0).GetChild(0), false);
            } else {
                textBoxes[i].gameObject.SetActive (false);
            }
        }

        if (discoveryObject.renderTextMode == -1) {
            textWriting = true;
            belowText.BeginWrite ("\"" + discoveryObject.texts_obj[0] + "\"");
        } else {
            belowText.gameObject.SetActive (false);
        }

    }

    void SpecialRender (Transform textHolder, RegionData.DiscoveryObject discoveryObject) {
        for (int i = 0; i < discoveryObject.texts_obj.Length; i++) {
            // Each text index needs a child named by its number ("0", "1", ...) in the holder, or
            // Find returns null and the GetComponent call throws. A rainbow renderer takes
            // precedence over plain text.
            NewRainbowText rtr = textHolder.transform.Find (i.ToString ()).GetComponent<NewRainbowText>();
            TMPro.TMP_Text textMeshPro = textHolder.transform.Find (i.ToString ()).GetComponent<TMPro.TMP_Text> ();

            if (rtr == null) {
                textMeshPro.text = discoveryObject.texts_obj[i];
            } else {
                rtr.Render (discoveryObject.texts_obj[i]);
            }
        }
    }

    public void Update() {
        if (closing || opening) {
            return;
        }

        // Init resets this flag, and the first Update after opening sets it again.
        if (!skippedFrame) {
            skippedFrame = true;
        }

        InputController iC;
        Rewired.Player p;

        InputController.GetInputObjects (out iC, out p);

        if (iC.ConfirmButton(p) && skippedFrame) {
            if (!belowText.IsComplete ()) {
                belowText.End ();
            }
        }

        // While the below text is still writing, cancel is ignored. In text-box mode textWriting
        // stays false, so cancel closes at once.
        if (textWriting && !belowText.IsComplete ()) {
            return;
        }

        if (iC.CancelBtn (p)) {
            BeginClose ();
        }
    }

    /// <summary>
    /// Both frames are ended whichever one was active.
    /// </summary>
    public override void OnPanelIsClosing() {
        renderUIMesh_horiz.End (0.2f);
        renderUIMesh_vert.End (0.2f);
    }

    /// <summary>
    /// The first press finishes any text still writing. Otherwise the button acts as cancel by
    /// simulating a cancel click.
    /// </summary>
    public void OkButton () {
        if (skippedFrame) {
            if (!belowText.IsComplete () && textWriting) {
                belowText.End ();
                return;
            }
        }

        InputController.I().Click_CancelBtn ();
    }
}
