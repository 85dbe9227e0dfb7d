/*
 * Shows a celebration panel when a town project task ends. Awake opens a generic modal, and Init
 * saves and swaps the music, tints that modal, spawns the tinstle NPC at npcHook playing its
 * celebrate animation and renders the project into tinstleTaskRenderer. Cancel input closes the
 * panel once it is neither opening nor closing, and closing restores the music, ends the NPC and
 * closes the modal.
 */
using Rewired;

using UnityEngine;
using UnityEngine.UI;

public class UI_TinstleTaskEnded : UI_Panel, IRecordInstance
{
    public static UI_TinstleTaskEnded instance;

    public Transform npcHook;
    UINPC tinstle;

    public MusicTag music;
    public Color modalColor;
    MusicTag oldMusic;

    public Transform tinstleTaskRenderer;

    public TMPro.TMP_Text[] headerTexts;

    public void RecordInstance()
    {
        instance = this;
    }

    private void Awake()
    {
        // Opened in Awake so that UI_GenericModal.instance exists by the time Init sets its
        // colour.
        ManagerSingleton<UIManager>.I().GetPanel<UI_GenericModal>(null, 4, -1);
    }

    public void Init(TownProjects.TownProjectTag tag)
    {
        oldMusic = ManagerSingleton<MusicManager>.I().currentMusic;
        ManagerSingleton<MusicManager>.I().TransitionToThisMusic(music, .01f, .3f);

        UI_GenericModal.instance.SetColor(modalColor);

        tinstle = UINPC.Get(NPCName.tinstle, npcHook);
        tinstle.OverrideAnimation(NPCLibrary.Get().tinstleCelebrate);
        UI_TinstleTasks_New.RenderTP_S(tag, tinstleTaskRenderer);
    }
    public override void OnPanelIsClosing()
    {
        ManagerSingleton<MusicManager>.I().TransitionToThisMusic(oldMusic, .01f, 1f);
        UINPC.End(NPCName.tinstle);
        UI_GenericModal.CloseIfInstanced();
    }

    public void Update()
    {
        if (closing || opening) return;
        InputController output; Rewired.Player player; InputController.GetInputObjects(out output, out player);
        if (output.CancelBtn(player))
        {
            BeginClose();
        }
    }
}
