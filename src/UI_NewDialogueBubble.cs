/*
 * Speech bubble panel for dialogue lines from the player or an NPC. Write_Player and Write_NPC
 * close the other speaker's bubbles, record who is talking, set the name labels and start
 * WriteRoutine. WriteRoutine types the text, animates the speaker's face and head, then shows
 * response buttons if SetResponses supplied a real choice. Each frame Update moves the bubble
 * toward the speaker's head hook, and outside UI_DialogueBubble_WithinModal it reads confirm input
 * to skip typing or to advance with response 0. Chosen responses go to
 * DialogueHelper.New_Response.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using LaundryBear;

public class UI_NewDialogueBubble : UI_Panel
{
    public RectTransform bubbleRoot;
    public Canvas canvas;

     NPCName whoIsTalking;
     bool playerTalking;

    string[] responses;
    bool[] possibleResponses;

    public NewScrollingText scrollingText;

    public UI_List responsesList;

    public GameObject confirmTooltip;

    public ContainedText nameContainer;
    public TMP_Text[] characterName;

    public bool keepBubbleOnScreenVerticalOnly;

    public bool keepBubbleOnScreen = true;

    public static bool debugBigDialogue;

    /// <summary>
    /// Returns 120 in both branches.
    /// </summary>
    public override int panelSizeScale {
        get {
            if (debugBigDialogue) {
                return 120;
            }
            return 120;
        }
    }

    public override float fontSizeScale {
        get {
            if (debugBigDialogue) {
                return 1.5f;
            }
            return base.fontSizeScale;
        }
    }

    int lastResponse;

    /// <summary>
    /// SetResponses should be called before writing, because WriteRoutine reads responses only once
    /// the text finishes.
    /// </summary>
    public void Write_Player (string text) {
        UI_DialogueBubble_NPC.CloseIfInstanced ();
        UI_DialogueBubble_NPC_Zoom.CloseIfInstanced ();

        whoIsTalking = NPCName.nobody;
        playerTalking = true;
        StartCoroutine (WriteRoutine (text));

        foreach (TMPro.TMP_Text t in characterName) {
            t.text = InventoryManager.I().PlayerName;
        }
        nameContainer.SetText (InventoryManager.I ().PlayerName);
    }

    IEnumerator WriteRoutine (string text) {
        scrollingText.DestroyChildren ();
        // Curly apostrophes are replaced with ASCII ones.
        text = text.Replace ("’",@"'");

        if (confirmTooltip != null) {
            confirmTooltip.SetActive (true);
        }
        // Responses are hidden while the text types.
        ResizeResponsesTo (0);

        scrollingText.BeginWrite (text, true);
        FaceAnimate (scrollingText);
        while (!scrollingText.IsComplete ()) {
            yield return null;
        }

        if (confirmTooltip != null) {
            // The confirm hint shows only when there is no real choice, since confirm then
            // advances the dialogue.
            confirmTooltip.SetActive (!MultiResponse());
        }
        ResizeResponsesTo (MultiResponse() ? responses.Length : 0);
    }

    void FaceAnimate (NewScrollingText t) {
        FaceAnimator f = null;
        Transform head = null;

        if (playerTalking) {
            f = Player.instance.GetComponentInChildren<FaceAnimator> ();
            head = Player.instance.head.parent;
        } else {
            // Either out value may come back null; each one is checked before use.
            FaceAnimator.GetNPCTalkersForDialogue (whoIsTalking, this, out f, out head);
        }

        DialogueGroup.DialogueEmote e = DialogueGroup.DialogueEmote.none;

        if (DialogueHelper.instance != null && DialogueHelper.instance.currentNode != null) {
            e = DialogueHelper.instance.currentNode.emote;
        }

        if (f != null) {
            f.StartTalking (t,e);
        }

        
        if (head != null) {
            GetHeadBopper (head).StartTalking (t, whoIsTalking, -1);
        }
    }

    /// <summary>
    /// Adds a HeadBopper on first use so later calls reuse the same component.
    /// </summary>
    public static HeadBopper GetHeadBopper (Transform joint) {
        HeadBopper t = joint.GetComponent<HeadBopper>();
        if (t == null) {
            t = joint.gameObject.AddComponent<HeadBopper> ();
        }
        return t;
    }

    bool MultiResponse() {
        if (responses == null || responses.Length == 0) {
            return false;
        }

        // A single "null" entry is the marker for no choice.
        if (responses.Length == 1 && responses[0] == "null") {
            return false;
        }

        return true;
    }

    void ResizeResponsesTo (int size) {
        if (responsesList == null) {	
            return;
        }

        responsesList.ResizeTo (size);
        OffsetIfResponsesEnabled (size >= 1);

        // possibleResponses needs at least size entries. A false entry shows its button disabled.
        for (int i = 0; i < size; i++) {
            responsesList.items[i].GetComponentInChildren<ContainedText> ().SetText (responses[i]);

            if (possibleResponses[i]) {
                responsesList.items[i].GetComponentInChildren<AltButtonJuice2>().UnDisable ();    
            } else {
                responsesList.items[i].GetComponentInChildren<AltButtonJuice2>().Disable ();
            }
        }

        if (size == 0) {
            return;
        }

        UIManager.I().SelectAButton (responsesList.transform);
    }

    public void SetResponses (string[] resp, bool[] poss) {
        responses = resp;
        possibleResponses = poss;
    }

    public virtual void Write_NPC (string text, NPCName who) {
        UI_DialogueBubble_Player.CloseIfInstanced ();
        UI_DialogueBubble_Player_Zoom.CloseIfInstanced ();
        
        whoIsTalking = who;
        playerTalking = false;
        StartCoroutine (WriteRoutine (text));

        DrawNPCName (who, nameContainer, characterName);
    }

    public static void DrawNPCName (NPCName who, ContainedText tc, TMP_Text[] names) {
        StaticNPCData sND = StaticNPCData.Get(who);

        string name = "";
        Color[] cs = new Color[]{Color.white};

        if (sND != null) {
            name = sND.npcNameShort_obj;
            cs = sND.npcColors;
        }

        foreach (TMPro.TMP_Text t in names) {
            t.text = name;
        }
        tc.SetText (name);

        string rb = RainbowText.GetRainbowText(cs, name);
        // With three labels, index 1 gets the fixed colour and index 2 the rainbow text; otherwise
        // indices 0 and 1 are used. Fewer than two labels throws.
        names[names.Length==3?1:0].color = HelperMonkey.HexToColor (0x372A72);
        names[names.Length==3?2:1].text = rb;
    }

    public void ResponseFromBtn (GameObject btn) {
        // Disabled buttons are ignored. The button's position in the list is the response index.
        if (btn.GetComponentInChildren<AltButtonJuice2>().IsDisabled ()) {
            return;
        }

        DialogueHelper.instance.New_Response (responsesList.GetIndex (btn), scrollingText);
        // Records the frame so ConfirmButton does not advance a second time in the same frame.
        lastResponse = Time.frameCount;
    }

    protected StayOnScreenElement mSos;

    private void Awake() {
        mSos = GetComponent<StayOnScreenElement>();
    }

    void Update () {
        if (closing) {
            return;
        }

        FollowMouth ();

        // This subclass skips confirm handling and only follows the speaker.
        if (GetType() == typeof(UI_DialogueBubble_WithinModal)) {
            return;
        }

        ConfirmButton ();
    }

    public virtual void OffsetIfResponsesEnabled (bool toggle) {
    }

    private void ConfirmButton() {
        if (lastResponse == Time.frameCount) {
            return;
        }

        InputController iC;
        Rewired.Player p;
        InputController.GetInputObjects (out iC, out p);
        bool lclick = iC.LeftClickDown ();
        // In the editor, left click is ignored while a cutscene system exists or dialogue debug
        // mode is on.
        if (Application.isEditor && NewCutsceneSystem.instance != null) {
            lclick = false;
        }
        if (Application.isEditor && DeveloperSettings.Get().debugMode_dialogue) {
            lclick = false;
        }

        if (iC.ConfirmButton(p) || lclick) {
            // The first press finishes the typing. A later press advances only when there is no
            // choice; with choices, confirm does nothing once the text is complete.
            if (scrollingText.IsComplete ()) {
                if (!MultiResponse ()) {
                    DialogueHelper.instance.New_Response (0, scrollingText);
                    lastResponse = Time.frameCount;
                    return;
                }
            } else {
                scrollingText.End ();
            }
        }
    }

    /// <summary>
    /// Distance beyond which SnapLerp jumps instead of easing.
    /// </summary>
    const float max = 150;

    public const float speed = 2f;

    public virtual void FollowMouth () {
        // The old position is captured before mSos moves the bubble, and the result is then eased
        // from old to new.
        Vector3 c = bubbleRoot.anchoredPosition;
        Vector3 d = MouthPosition ();


        if (keepBubbleOnScreen) {
            mSos.UpdatePositionWorldCam (d);
        } else if (keepBubbleOnScreenVerticalOnly) {
            // Vertical-only mode clamps through mSos and then restores the canvas x to the mouth's
            // x.
            float x = d.x;
            mSos.UpdatePositionWorldCam (d);
            Vector3 cnv = mSos.mCachedCanvas.transform.position;
	        cnv.x = x;
            mSos.mCachedCanvas.transform.position = cnv;

        }

        // Uses unscaled time so the easing keeps running when the time scale changes. At 60 fps t
        // is about 0.033, so the bubble closes about 3% of the gap each frame.
        bubbleRoot.anchoredPosition = SnapLerp (c, bubbleRoot.anchoredPosition, Time.unscaledDeltaTime * speed);
    }

    public Vector2 SnapLerp (Vector2 a, Vector2 b, float t) {
        // Gaps over 150 units snap at once instead of easing.
        if ((a - b).magnitude > max) {
            return b;
        }

        return Vector2.Lerp (a, b, t);
    }

    /// <summary>
    /// The player always uses the head hook. An NPC uses the head hook unless realMouth asks for
    /// its mouth.
    /// </summary>
    public Vector3 MouthPosition (bool realMouth = false) {
        if (playerTalking) {
            return Player.instance.GetHeadHookForDialogue().position;
        }

        if (realMouth) {
            return NPCController.Get (whoIsTalking).Mouth().position;
        }
        return NPCController.Get (whoIsTalking).GetHeadHookForDialogue().position;
    }
}
