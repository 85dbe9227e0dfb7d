/*
 * Shows the chosen player name and either starts a new game or, on cancel, returns to
 * UI_PlayerCreator. BeginGame initialises the starting scenario, switches MetaManager to the game
 * state and queues a scene load with music off.
 */
using TMPro;
using UnityEngine;

public class UI_PreviewCharacter : UI_Panel, IRecordInstance
{
    public static UI_PreviewCharacter instance;

    public TMP_Text[] playerName;

    public void RecordInstance()
    {
        instance = this;
    }

    public const bool doGiveOobletNow = false;

    void Start()
    {
        foreach (TMP_Text t in playerName)
        {
            t.text = ManagerSingleton<InventoryManager>.I().PlayerName;
        }
        RainbowText.RenderRainbowText(GraphicsLibrary.Get().rainbowText, playerName[2]);
    }

    /// <summary>
    /// Set once BeginGame has queued the load, so later calls do nothing.
    /// </summary>
    bool done;

    void Update()
    {
        InputController input;
        Rewired.Player controller;
        InputController.GetInputObjects(out input, out controller);

        if (input.CancelBtn(controller))
        {
            GoBack();
        }
    }

    public void BeginGame()
    {
        if (done)
        {
            return;
        }

        if (opening || closing)
        {
            return;
        }

        StartingScenario.Get().Initialize();





        MetaManager.I().EnterState(MetaManager.MetaManagerState.game);

        // Both fade durations are 0.4; the transition's doPlayMusic is switched off before loading
        // starts.
        ServiceSingleton<GameManager>.I().sceneTransition = new SceneTransition(SceneTag.newBadgetown_whitebox, 0.4f, 0.4f, SceneTransition.TravelMode.simpleWalk);
        ServiceSingleton<GameManager>.I().sceneTransition.doPlayMusic = false;
        ServiceSingleton<GameManager>.I().BeginLoadScene();
        done = true;


        BeginClose();
    }

    public void GoBack()
    {
        BeginClose();

        ManagerSingleton<UIManager>.I().GetPanel<UI_PlayerCreator>();
    }
}
