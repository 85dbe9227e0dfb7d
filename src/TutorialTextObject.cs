/*
 * Holds one tutorial prompt's text, layout and arrow data, and shows or ends it. ShowIfNotShowing
 * stores the chosen prompt in TutorialTextLibrary.current, using overrideIfMouse instead when the
 * mouse is in use. It then either writes the first text into a speech bubble beside the named NPC
 * or passes the chosen prompt to the tutorial text panel. End closes whichever of the two the NPC
 * field selects.
 */
using UnityEngine;
using Prime31.ZestKit;

public class TutorialTextObject : ScriptableObject
{
    public enum SpecialBehaviour
    {
        none = 0,
        showCards,
        showBeats
    }

    [TextArea(3, 20)]
    public string[] texts;
    public Vector2 position;
    public Vector2 size;
    public Vector2 anchor = new Vector2(0.5f, 0.5f);
    public float overrideFontSize = -1f;
    public bool usesArrow;

    public Vector2[] arrowPos_l;

    public int[] arrowRot_l;

    public Vector2[] arrowPivot_l;

    public SpecialBehaviour specialBehaviour;
    public UI_TutorializedText.TutorializedTextType type;

    public NPCName npcSayingIt;

    public TutorialTextObject overrideIfMouse;

    public string[] tutorialTexts
    {
        get {
            // Texts are keyed by this asset's name, so renaming the asset changes the key. Every
            // read rebuilds the array.
            var textArray = TextObject.CreateArray("UI_TutorialTexts/" + this.name, texts, null);
            var strings = textArray.ToStrings();
            return strings;
        }
    }

    internal bool resizeTextBox
    {
        get {
            // Only these three types resize the text box.
            return type == UI_TutorializedText.TutorializedTextType.activeModal || type == UI_TutorializedText.TutorializedTextType.passive || type == UI_TutorializedText.TutorializedTextType.activeNonModal;
        }
    }

    public void ShowIfNotShowing()
    {
        TutorialTextLibrary.current = null;
        // The mouse override only replaces the stored current prompt. The NPC bubble path below
        // still uses this object's own text and NPC.
        if (ManagerSingleton<InputController>.I().UsingMouse() && overrideIfMouse != null)
        {
            TutorialTextLibrary.current = overrideIfMouse;
        }
        else
        {
            TutorialTextLibrary.current = this;
        }

        if (npcSayingIt != NPCName.nobody)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_DialogueBubble_WithinModal>();
            // The bubble's bottomLeft child is the hook the NPC portrait is placed on.
            var hook = UI_DialogueBubble_WithinModal.instance.transform.Find("bottomLeft").transform;
            UINPC.Get(npcSayingIt, hook);
            ManagerSingleton<UIManager>.I().GetPanel<UI_DialogueBubble_WithinModal>().Write_NPC(tutorialTexts[0], npcSayingIt);
            UI_DialogueBubble_WithinModal.instance.customHk = UINPC.Gat(npcSayingIt).mouth;
            // The bubble is tied to the portrait's mouth and shifted by a fixed offset.
            UI_DialogueBubble_WithinModal.instance.offset.x = -131.5f;
            UI_DialogueBubble_WithinModal.instance.offset.y = 407;
        }
        else
        {
            UI_TutorializedText.ShowIfNotShowing(TutorialTextLibrary.current);
        }
    }

    public void End()
    {
        // End chooses its path from this object's own npcSayingIt, not from the prompt stored as
        // current.
        if (npcSayingIt == NPCName.nobody)
        {
            UI_TutorializedText.End();
        }
        else
        {
            UINPC.End(npcSayingIt);
            UI_DialogueBubble_WithinModal.instance.BeginClose();
        }
    }
}
