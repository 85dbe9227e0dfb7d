/*
 * Drives one line of conversation at a time. ShowDialogue records the speaker and picks the
 * current dialogue status through SetupDialogue, then resolves the node to show. For speech nodes
 * it runs the cutscene hook, camera framing, gesture, voice clip, bubble text and player head look
 * in that order; any other node is handed straight back to the dialogue group to advance. Shared
 * state lives in static fields of DialogueGroup and DialogueHandler (current speaker, current
 * status, talky order and index) and in the currentNode field here, which later calls such as
 * EndDialogueItem read. Text passes through ApplyReplacements, which swaps placeholder tokens for
 * names, counts, colours and input icons, and CloseIfInstanced closes every bubble and destroys
 * the helper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class DialogueHelper : MonoBehaviour
{
    /// <summary>
    /// Set lazily by I(), and not reset by CloseIfInstanced; Unity's overloaded == treats a
    /// destroyed object as null, so I() then finds or builds a fresh helper.
    /// </summary>
    public static DialogueHelper instance;

    /// <summary>
    /// The node being shown: set by ShowDialogue and read by CameraFocus, MouthPosition, the text
    /// coroutine and EndDialogueItem. NonSerialized keeps Unity from saving it with the component.
    /// </summary>
    [NonSerialized]
    public DialogueGroup.DialogueNode currentNode;

    public static DialogueHelper I()
    {
        // An existing helper in the scene is reused before a new one is made; a new helper sits on
        // a fresh GameObject named DialogueHelper.
        if (instance == null)
        {
            instance = FindObjectOfType<DialogueHelper>();
        }

        if (instance == null)
        {
            instance = new GameObject().AddComponent<DialogueHelper>();
            instance.name = "DialogueHelper";
        }

        return instance;
    }

    public static void CloseIfInstanced()
    {
        {
            // Each bubble's own CloseIfInstanced skips it when it is absent or already closing, so
            // calling this with no open bubbles is harmless.
            UI_DialogueBubble_Player.CloseIfInstanced();
            UI_DialogueBubble_NPC.CloseIfInstanced();
            UI_DialogueBubble_NPC_Zoom.CloseIfInstanced();
            UI_DialogueBubble_Player_Zoom.CloseIfInstanced();
            FaceAnimator[] fA = FindObjectsOfType<FaceAnimator>();
            for (int i = 0; i < fA.Length; i++)
            {
            }
        }
        // With no helper there is nothing to destroy; otherwise the whole GameObject goes and the
        // next I() call finds or builds a new one.
        if (instance == null)
        {
            return;
        }
        Destroy(instance.gameObject);
    }

    private void SetupTalkyOrder()
    {
        // A talky order is built only when none is loaded (null counts as length 0) and the
        // speaker has an NPCStatus. An existing order and index are left alone, so repeated calls
        // keep progress; a fresh order starts at index 0.
        if (TalkyOrderLength() == 0 && NPCStatus.Get(DialogueGroup.whoIsCurrentlyTalking) != null)
        {
            DialogueHandler.I().talkyOrder = NPCStatus.Get(DialogueGroup.whoIsCurrentlyTalking).GetTalkyOrder();
            DialogueHandler.I().talkyIndex = 0;
        }
    }

    public void SetupDialogue(NPCName whom)
    {
        // Must be set first, because the StaticNPCData, NPCStatus and GetNPCStatus lookups below
        // all read this static speaker.
        DialogueGroup.whoIsCurrentlyTalking = whom;
        //set up name replacer
        if (!NPCLibrary.NotNPC(whom))
        {
            DialogueHandler.I().AddStringReplacer("[oobletCount]",
                GraphicsLibrary.Get().HighlightRichText(StaticNPCData.Get(whom).ooblets.Length.ToString()));
        }

        DialogueHandler.I().AddStringReplacer("[playerOobletCount]",
            GraphicsLibrary.Get()
                .HighlightRichText(ManagerSingleton<OobletManager>.I().NumberOfFollowBabies().ToString()));


        // Runs before the status lookup at the end, which indexes talkyOrder[talkyIndex] and so
        // needs a non-empty order there.
        SetupTalkyOrder();
        // DG() reads DialogueGroup.currentDialogue as it stands before the assignments below, so
        // secondary speakers come from the group current on entry, or from the fallback group when
        // ShowDialogue has cleared it. Secondary NPCs without a controller in the scene are
        // skipped.
        DialogueGroup.whoElseIsCurrentlyTalking = DG().AllSecondaryNPCs().ToArray();
        for (int i = 0; i < DialogueGroup.whoElseIsCurrentlyTalking.Length; i++)
        {
            if (DialogueGroup.whoElseIsCurrentlyTalking[i] == NPCName.arah)
            {
                Debug.Log("BUT WHY?? " + DG().name);
            }

            NPCController curNpc = NPCController.Get(DialogueGroup.whoElseIsCurrentlyTalking[i]);
            if (curNpc != null)
            {
                //if important person does have character controller, make herm look at Player
                curNpc.MakeNPCStandForDialogue();
            }
        }

        // Player thoughts and the no-speaker case use fixed statuses from DialogueHandler and
        // return early, skipping the talky-order lookup and NPCsMet.
        if (whom == NPCName.playersOwnThoughts)
        {
            DialogueGroup.currentDialogue = DialogueHandler.playersOwnThoughts;

            return;
        }

        if (whom == NPCName.nobody)
        {
            DialogueGroup.currentDialogue = DialogueHandler.noNPCTalkingDialogueStatus;

            return;
        }

        // A normal NPC's status comes from its talky order at the current index; for example an
        // order of three entries with talkyIndex 1 picks the second entry's dialogue status.
        DialogueGroup.currentDialogue = GetNPCStatus().GetDialogueStatus(DialogueHandler.I().talkyOrder[DialogueHandler.I().talkyIndex]);
        DialogueGroup.NPCsMet();
    }

    public Transform GetHeadHelper(NPCName who)

    {
        // Any exception thrown while getting the controller or its head hook yields null.
        // PlayVoiceClip checks for that; CameraFocus hands the result to the camera unchanged.
        try
        {
            var anim = NPCController.Get(who);

            ;
            return anim.GetHeadHookForDialogue();
        }
        catch
        {
            return null;
        }
    }

    public void ShowDialogue(NPCName whom)
    {
        // Cleared so that DG() inside SetupDialogue uses NPCLibrary's fallback group until the new
        // status is assigned.
        DialogueGroup.currentDialogue = null;
        SetupDialogue(whom);
        bool npcTalking;
        npcTalking = false;

        // The node id comes from the chosen status; an id the group can't resolve drops back to
        // the group's first node.
        int curNode = DialogueGroup.currentDialogue.node;
        currentNode = DG().GetNode(curNode);

        if (currentNode == null)
        {
            currentNode = DG().nodes[0];
        }

        if (currentNode.type == DialogueGroup.NodeType.dialogue)
        {
            npcTalking = true;
        }

        // Only dialogue and playerDialogue nodes are shown. Any other type is advanced at once
        // with response 0, leaving bubbles, camera and sound untouched.
        if (currentNode.type != DialogueGroup.NodeType.dialogue &&
            currentNode.type != DialogueGroup.NodeType.playerDialogue)
        {
            DG().SetNextDialogueItem(currentNode, 0, true);
            return;
        }


        // CameraFocus, the gesture and the voice clip all read currentNode, which must already be
        // set above.
        NewCutsceneSystem.NodeBegan_S(currentNode);

        CameraFocus();
        PerformGesture(currentNode);
        PlayVoiceClip(currentNode);

        // playerDialogue nodes go to a player bubble. For them who stays nobody, because
        // GetNPCFromNode only resolves dialogue nodes.
        bool playerTalking = !npcTalking;
        NPCName who = GetNPCFromNode(currentNode);
        // StartCoroutine runs the body up to its first yield immediately, so the bubble is written
        // before PlayerHeadLook runs.
        StartCoroutine(WriteDialogueTextForCurrentNode(
            ApplyReplacements(currentNode.GetRichText(DG())), playerTalking, who));
        PlayerHeadLook(currentNode);
    }

    /// <summary>
    /// For NPC nodes a secondary speaker wins over the main one; with secondaryNPC nobody and main
    /// speaker X the result is X. Player and other node types give nobody.
    /// </summary>
    private NPCName GetNPCFromNode(DialogueGroup.DialogueNode node)

    {
        if (node.type == DialogueGroup.NodeType.dialogue)
        {
            return GetNPCFromNPC(node.secondaryNPC);
        }

        return NPCName.nobody;
    }

    private NPCName GetNPCFromNPC(NPCName who)

    {
        if (who == NPCName.nobody)
        {
            return DialogueGroup.whoIsCurrentlyTalking;
        }

        return who;
    }

    public void PlayerHeadLook(DialogueGroup.DialogueNode node)
    {
        if (node.type == DialogueGroup.NodeType.dialogue)
        {
            NPCName whoTalking = DialogueGroup.whoIsCurrentlyTalking;
            if (node.secondaryNPC != NPCName.nobody)
            {
                whoTalking = node.secondaryNPC;
            }

            // Same speaker choice as GetNPCFromNode. If no controller is found, the player keeps
            // looking at the NPC it looked at before; non-dialogue nodes change nothing.
            NPCController curNpc = NPCController.Get(whoTalking);

            PlayerAnimator.npcTalking = curNpc ? curNpc : PlayerAnimator.npcTalking;
        }
    }

    public void PlayVoiceClip(DialogueGroup.DialogueNode node)
    {
        // Defaults are the player voice at the player's position, or the world origin when there
        // is no player.
        Vector3 soundPos = Player.HasInstance ? Player.instance.transform.position : Vector3.zero;
        AudioLibrary.VoiceTag voice = AudioLibrary.Get().playerVoiceTag;
        if (node.type == DialogueGroup.NodeType.dialogue)
        {
            // The main speaker's static data is required even when a secondary speaker talks;
            // without it no sound plays at all.
            StaticNPCData data = StaticDat();
            if (data == null)
            {
                return;
            }

            voice = data.voiceTag;
            // Uses the head hook as the sound position when the speaker has one; otherwise keeps
            // the default position.
            Transform head = NPCHeadPosition(node);
            if (head != null)
            {
                soundPos = head.position;
            }
            // A secondary speaker's voice replaces the main one. The position already came from
            // the secondary-aware head lookup above.
            if (node.secondaryNPC != NPCName.nobody)
            {
                voice = StaticNPCData.Get(node.secondaryNPC).voiceTag;
            }
        }

        ServiceSingleton<AudioManager>.I().PlayByVoiceTag_3D(voice, soundPos);
    }

    internal static int TalkyOrderLength()

    {
        if (DialogueHandler.I().talkyOrder != null)
        {
            return DialogueHandler.I().talkyOrder.Length;
        }

        return 0;
    }

    /// <summary>
    /// node.gesture is cast to the DialogueGesture enum and passed on with node.fx. NPC nodes
    /// gesture only when the speaker has a controller, while player nodes always go to the player's
    /// animator.
    /// </summary>
    public void PerformGesture(DialogueGroup.DialogueNode node)
    {
        if (node.type == DialogueGroup.NodeType.dialogue)
        {
            NPCController curNPC = NPCController.Get(GetNPCFromNode(node));
            if (curNPC != null)
            {
                curNPC.PerformGesture((DialogueGroup.DialogueGesture)node.gesture, node.fx);
            }
        }

        if (node.type == DialogueGroup.NodeType.playerDialogue)
        {
            Player.instance.PA().PerformGesture((DialogueGroup.DialogueGesture)node.gesture, node.fx);
        }
    }

    private Transform NPCHeadPosition(DialogueGroup.DialogueNode node)
    {
        return GetHeadHelper(GetNPCFromNode(node));
    }

    /// <summary>
    /// Resolves the speaker the same way as GetNPCFromNPC but returns its controller, which may be
    /// null.
    /// </summary>
    public NPCController NPC(DialogueGroup.DialogueNode node)

    {
        return NPCController.Get(node.secondaryNPC == NPCName.nobody
            ? DialogueGroup.whoIsCurrentlyTalking
            : node.secondaryNPC);
    }

    /// <summary>
    /// Returns zero when no node is shown. Player nodes use the player's head, and every other node
    /// type uses the resolved NPC's mouth transform.
    /// </summary>
    private Vector3 MouthPosition()
    {
        if (currentNode == null)
        {
            return Vector3.zero;
        }

        if (currentNode.type == DialogueGroup.NodeType.playerDialogue)
        {
            return Player.instance.head.position;
        }

        return NPCController.Get(currentNode.secondaryNPC == NPCName.nobody
                ? DialogueGroup.whoIsCurrentlyTalking
                : currentNode.secondaryNPC).Mouth()
            .position;
    }

    private Transform PlayerHeadPosition()
    {
        return Player.instance.GetHeadHookForDialogue();
    }
    
    private void CameraFocus()
{
    // Camera framing only happens in autoZoom mode.
    if (DialogueHandler.zoomDialogue != DialogueHandler.ZoomType.autoZoom)
    {
        return;
    }

    string camSetting = "dialogueC";
    Transform camFocusOn;
    // NPC nodes frame the speaker's head with dialogueC; every other node frames the player's head
    // with dialogueB.
    if (currentNode.type == DialogueGroup.NodeType.dialogue)
    {
        camFocusOn = NPCHeadPosition(currentNode);
    }
    else
    {
        camFocusOn = PlayerHeadPosition();
        camSetting = "dialogueB";
    }

    // Reframes only when the setting name or target changes, so consecutive lines from the same
    // speaker keep the camera and don't restart the delayed zoom. A change snaps instantly, and
    // ZoomSlightlyInASec eases in a second later.
    if (CameraLerp.instance.cameraSetting.name != camSetting || camFocusOn != CameraLerp.instance.cameraTarget)
    {
        CameraLerp.instance.ChangeTarget(camFocusOn);
        CameraLerp.instance.SwitchState(camSetting);
        CameraLerp.instance.InstantSnapToState();
        StartCoroutine(ZoomSlightlyInASec());
    }
}

private IEnumerator ZoomSlightlyInASec()
{
    // WaitForSeconds counts scaled time, so this stalls while the time scale is 0.
    yield return new WaitForSeconds(1f);

    // Edits a copy so the shared camera setting keeps its values. The copy keeps the original
    // name, so CameraFocus's name check still matches and doesn't reframe on the next line.
    var nuState = CameraLerp.instance.cameraSetting;
    nuState = Instantiate(nuState);
    nuState.instanced = true;
    nuState.name = CameraLerp.instance.cameraSetting.name;

    // The GraphicsLibrary offsets add to the copied values; for example a zoom of 5 with an offset
    // of 1 becomes 6.
    nuState.zoom += GraphicsLibrary.Get().testZoomAmount;
    nuState.fieldOfView += GraphicsLibrary.Get().testFOVAmount;

    CameraLerp.instance.SwitchState(nuState);
}

    private NPCStatus GetNPCStatus()
    {
        return NPCStatus.Get(DialogueGroup.whoIsCurrentlyTalking);
    }

    private StaticNPCData StaticDat()
    {
        return StaticNPCData.Get(DialogueGroup.whoIsCurrentlyTalking);
    }

    /// <summary>
    /// Falls back to NPCLibrary's fallbackDialogue whenever no status or no group is set.
    /// </summary>
    private DialogueGroup DG()
    {
        if (DialogueGroup.currentDialogue == null || DialogueGroup.currentDialogue.dg == null)
        {
            return NPCLibrary.Get().fallbackDialogue;
        }

        return DialogueGroup.currentDialogue.dg;
    }

    /// <summary>
    /// DialogueHandler's registered replacers, such as [oobletCount], run first, followed by name
    /// tokens, colour tags, input icons and the quest ooblet name.
    /// </summary>
    private string ApplyReplacements(string sourceText)
    {
        string alteredText = sourceText;
        alteredText = DialogueHandler.I().TextReplacer(alteredText);

        StaticNPCData person = StaticNPCData.Get(DialogueGroup.whoIsCurrentlyTalking);

        // Without static data for the speaker, the NPC name tokens become empty strings. Both
        // spellings, with and without a space, are accepted.
        alteredText = alteredText.Replace("[NPCNAME]", person == null ? "" : person.npcName_obj)
            .Replace("[NPC NAME]", person == null ? "" : person.npcName_obj)
            .Replace("[PLAYERNAME]", ManagerSingleton<InventoryManager>.I().PlayerName)
            .Replace("[PLAYER NAME]", ManagerSingleton<InventoryManager>.I().PlayerName);

        alteredText = alteredText.Replace("[COL1BEGIN]", "<color=#9981c6>");
        alteredText = alteredText.Replace("[COLEND]", "</color>");

        // Icon lookups only run when a *ctrl token may be present, since each ControlRep2 call
        // queries the input controller.
        if (alteredText.Contains("*ctrl"))
        {
            alteredText = CtrlModeSpecificReplacements(alteredText);
        }

        // Unity's bool conversion guards the quest lookup, which needs the speaker's npc value.
        if (person)
        {
            alteredText = alteredText.Replace("[QUESTOOBNAME]",
                ManagerSingleton<QuestManager>.I().OobNameForNpcFindQuest(person.npc));
        }


        return alteredText;
    }

    /// <summary>
    /// The innermost call runs first: Sprint, the hotbar directions, EditMode, Context1, Grumboire,
    /// Select and MenuAction, then the literal mouse-click tokens, then the quest, arcade and
    /// horizontal tokens. Each call swaps *ctrl_&lt;keyword&gt;* for its action's icon; for example
    /// *ctrl_primaryBtn* becomes the ArcadeButton1 icon, and left and right each use one half of
    /// the Horizontal axis.
    /// </summary>
    public static string CtrlModeSpecificReplacements(string sourceText)
    {
        return ControlRep2(
            ControlRep2(
                ControlRep2(
                    ControlRep2(
                        ControlRep2(
                            ControlRep2(
                                ControlRep2(
                                    ControlRep2(
                                        ControlRep2(
                                            ControlRep2(
                                                ControlRep2(
                                                    ControlRep2(
                                                        ControlRep2(
                                                            ControlRep2(
                                                                ControlRep2(
                                                                    ControlRep2(
                                                                        ControlRep2(
                                                                            sourceText, "Sprint", "Sprint"),
                                                                        "NavigateHotbar+", "NavigateHotbar",
                                                                        AxisRange.Positive),
                                                                    "NavigateHotbar-", "NavigateHotbar",
                                                                    AxisRange.Negative), "EditMode", "EditMode"),

                                                            "Context1", "Context1"), "Grumboire", "Grumboire"),

                                                    "EditMode", "EditMode"),
                                                "Select", "Select"), "MenuAction", "MenuAction")
                                        .Replace("*ctrl_RightClick*",
                                            ControlsLibrary.SpriteToRichText(InputSpritesLibrary.Get()
                                                .rightClickSprite))
                                        .Replace("*ctrl_LeftClick*",
                                            ControlsLibrary.SpriteToRichText(
                                                InputSpritesLibrary.Get().leftClickSprite)),

                                    "ToggleQuestMenu", "ToggleQuestMenu"), "ExpandQuest", "ExpandQuest"),
                            "primaryBtn", "ArcadeButton1"), "minigameSecondaryBtn", "ArcadeButton2"),
                    "left", "Horizontal", AxisRange.Negative), "right", "Horizontal", AxisRange.Positive),
                "*ctrl_left*", "Horizontal", AxisRange.Negative),
            "*ctrl_right*", "Horizontal", AxisRange.Positive);
    }


    /// <summary>
    /// The token is made by putting the keyword in place of control, so Select gives *ctrl_Select*.
    /// Every occurrence of that token is then replaced with the icon as rich text.
    /// </summary>
    private static string ControlRep2(string sourceText, string controlKeyword, string actionName,
        AxisRange axisRange = AxisRange.Full)




    {
        Sprite icon = ManagerSingleton<InputController>.I().GetIconForAction(actionName, axisRange, false);

        string richText = "";
        // When the icon is one of the empty key sprites, the glyph's visual name (or its element
        // name when that is empty) is lowercased, wrapped in asterisks and appended at size 0.
        // With no glyph entry nothing is appended.
        if (InputSpritesLibrary.Get().emptyKeySprites.Contains(icon))
        {
            string visualName = "";
            InputSpritesLibrary.GlyphEntry getGlyphEntry =
                ManagerSingleton<InputController>.I().GetGlyphEntryForAction(actionName, axisRange, false);
            if (getGlyphEntry != null)
            {
                visualName = getGlyphEntry.visualName != "" ? getGlyphEntry.visualName : getGlyphEntry.elementName;
                visualName = visualName.ToLower();
                richText = "<size=0>*" + visualName + "*</size>";
            }
        }
        

        return sourceText.Replace("*ctrl_control*".Replace("control", controlKeyword),
            ControlsLibrary.SpriteToRichText(icon) + richText);
    }

    private IEnumerator WriteDialogueTextForCurrentNode(string text, bool player, NPCName who)

    {
        // Both response arrays are read from the node before writing and handed together to
        // SetResponses.
        string[] responseText = currentNode.GetResponses(DG());
        bool[] responseEnable = currentNode.GetResponsesPossible(DG());

        // Picks the zoomed bubble unless the mode is none; only NPC bubbles receive
        // responses.
        if (player)
        {
            if (DialogueHandler.zoomDialogue != DialogueHandler.ZoomType.none)
            {
                ManagerSingleton<UIManager>.I().GetPanel<UI_DialogueBubble_Player_Zoom>()
                    .Write_Player(text);
            }
            else
            {
                ManagerSingleton<UIManager>.I().GetPanel<UI_DialogueBubble_Player>()
                    .Write_Player(text);
            }
        }
        else
        {
            if (DialogueHandler.zoomDialogue != DialogueHandler.ZoomType.none)
            {
                ManagerSingleton<UIManager>.I().GetPanel<UI_DialogueBubble_NPC_Zoom>()
                    .Write_NPC(text, who);
                UI_DialogueBubble_NPC_Zoom.instance.SetResponses(responseText, responseEnable);
            }
            else
            {
                ManagerSingleton<UIManager>.I().GetPanel<UI_DialogueBubble_NPC>()
                    .Write_NPC(text, who);
                UI_DialogueBubble_NPC.instance.SetResponses(responseText, responseEnable);
            }
        }

        // Ends after one frame; all writing has already happened synchronously on the first step.
        yield return null;
    }

    /// <summary>
    /// Advances only once the scrolling text has finished. An earlier call is ignored and the line
    /// stays on screen.
    /// </summary>
    public void New_Response(int index, NewScrollingText cur)
    {
        if (cur.IsComplete())
        {
            EndDialogueItem(index);
        }
    }

    /// <summary>
    /// Hands the chosen response back to the group, which moves on from currentNode. Response 0 is
    /// also what ShowDialogue uses to skip non-speech nodes.
    /// </summary>
    public void EndDialogueItem(int responseIndex = 0)

    {
        DG().SetNextDialogueItem(currentNode, responseIndex, true);
    }

}
