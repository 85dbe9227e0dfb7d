/*
 * Shows a town project's task, description and unlock requirement, and lets the player accept it.
 * Init aims the camera at the project's indicator, or at the given target when none is found,
 * enters cutscene state and then reuses Init_NoCam. Init_NoCam can also be called alone when the
 * camera should stay put. The noCam flag tells OnPanelIsClosing whether to restore the camera and
 * game state. Subscribers to action run on close only after Yes succeeded.
 */
using Rewired;

using UnityEngine;
using UnityEngine.UI;

public class UI_TinstleTaskInitiate : UI_Panel, IRecordInstance
{

    public static UI_TinstleTaskInitiate instance;
    public delegate void DoThis();
    public event DoThis action;
    public event DoThis cancelAction;
    public RectTransform tpRoot;
    public GameObject beaconMsg;
    public CameraSetting camSetting;
    public float[] camOffsets;
    public float[] camOffsets2;
    
    bool isLocked;
    static TextObject youCantDoThisYet;


    public void RecordInstance()
    {
        instance = this;
    }

    /// <summary>
    /// Returns true when no panel is recorded or the recorded one is already closing.
    /// </summary>
    public static bool ClosedOrClosing()
    {
        if(instance == null)
        {
            return true;
        }
        if(instance.closing)
        {
            return true;
        }

        return false;
    }
    public static void LocalizeStrings()
    {
        youCantDoThisYet = TextObject.Create("UI_General/youCantDoThisYet", "You can't do this task yet!", "");
    }
    public void Init(TownProjects.TownProjectTag tag, Transform _target, CameraSetting overrideCam = null)
    {
        Transform target = _target;

        TownProjectIndicator TPI = TownProjectIndicator.Find(tag);
        if(TPI != null)
        {
            target = TPI.transform;
        }

        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene, 0f);
        CameraLerp.instance.ChangeTarget(target, false);

        CameraSetting cs = null;
        // Without an override, a copy of camSetting is made so the per-tag offsets do not alter
        // the shared asset. The offsets are indexed by the tag's enum value, so a tag with value 2
        // reads camOffsets[2] and camOffsets2[2], and both arrays must cover every tag value.
        if(overrideCam == null)
        {
            cs = Instantiate(camSetting);
            cs.orientationOffsetFromTarget = camOffsets[(int)tag];
            cs.height += camOffsets2[(int)tag];
        }
        else
        {
            cs = overrideCam;
        }
        CameraLerp.instance.SwitchState(cs);

        Init_NoCam(tag);
        // Init_NoCam sets noCam to true, so it is cleared afterwards to record that this path
        // changed the camera.
        noCam = false;
    }

    internal void DisplayBeaconMessage()
    {
        if(beaconMsg != null)
        {
            beaconMsg.SetActive(true);
        }
    }

    bool cheat;


    bool noCam;
    public void NoButton()
    {
        GetComponentInChildren<AltButtonJuice2>().gameObject.transform.parent.gameObject.SetActive(false);
    }
    public void Init_NoCam(TownProjects.TownProjectTag tag)
    {
        noCam = true;

        isLocked = TownProjectState.Get(tag).EV().IsLocked();

        // Clears subscribers left from an earlier Init and resets didYes, so only handlers added
        // after this call can run.
        action = null;
        didYes = false;
        RenderTownProject(tag, tpRoot);
        if (isLocked)
        {
            GetComponentInChildren<AltButtonJuice2>().Disable();
        }
    }


    public ContainedText tpheader;
    public ContainedText toDoContainer;
    public ContainedText requirementContianer;
    public MyContentSizeFitter fitter;
    void RenderTownProject(TownProjects.TownProjectTag tag, RectTransform tpRootv)
    {
        tpheader.SetText(TownProjects.TownProject.Get(tag).projectDescription_obj);
        toDoContainer.SetText(TownProjects.TownProject.Get(tag).description_obj);

        // Without a requirement to show, the container is hidden; the fitter then resizes the
        // panel to the updated texts.
        if (TownProjects.TownProject.Get(tag).DisplayUnlockRequirement())
        {
            requirementContianer.SetText(TownProjects.TownProject.Get(tag).GetRequirementText());
        }
        else
        {
            requirementContianer.gameObject.SetActive(false);
        }


        fitter.Resize();
    }
    
    public void Yes()
    {
        if(!isLocked || cheat)
        {
            didYes = true;
            BeginClose();
        }
        else
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ErrorTip>(null, 0, -1).Init(youCantDoThisYet.ToString());
        }

        
    }

    bool didYes;

    /// <summary>
    /// The camera is reset only when Init changed it. The action runs only after a successful Yes,
    /// so closing with cancel skips it.
    /// </summary>
    public override void OnPanelIsClosing()
    {
        base.OnPanelIsClosing();
        if(!noCam)
        {
            CameraLerp.InstantDefault();
            ServiceSingleton<GameManager>.I().GoToNormalState();
        }
        
        if (didYes)
        {
            if(action != null)
            {
                action();
            }
         
        }
    }

 

    public void Update()
    {
        if(closing)
        {
            return;
        }
        InputController output; Rewired.Player player; InputController.GetInputObjects(out output, out player);
        // Closing here leaves didYes false, so no action runs.
        if (output.CancelBtn(player))
        {
            BeginClose();
        }
    }
}
