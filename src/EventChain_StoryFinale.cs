/*
 * Runs the story finale as an EventState kept in QuestManager.storyFinale_state. A balloon exit
 * into Badgetown during returnBack shows the bulldozers. While showedBulldozers, Update waits for
 * the return trigger, plays a cutscene, and that cutscene's end callback moves the chain to
 * celebration. Entering celebration completes the return quest, starts the celebration quest,
 * removes the eviction and bulldozer objects, activates the Badgetown day and plays the last
 * cutscene. Until then, Badgetown loads stormy with a bulldozer prefab and tower music, and its
 * lighting is bent by lightingState.
 */
using System.Collections;
using UnityEngine;

public class EventChain_StoryFinale : WorldEventChain
{
    public enum EventState
    {
        none,
        returnBack,
        showedBulldozers,
        celebration,
        done,
    }


    public static EventChain_StoryFinale instance;

    /// <summary>
    /// Read only by ModifyLighting. SetLighting writes it through the static instance, so
    /// InitializeEventChain must have run first.
    /// </summary>
    public LightingState lightingState;
    public enum LightingState
    {
        normal,
        dim,
        bright,
    }
    
    /// <summary>
    /// Only clears the schedules of the finale NPCs and never sets a state, so the chain stays at
    /// none until something calls SetES.
    /// </summary>
    public override void InitializeEventChain(bool firstTime)
    {
        instance = this;
        
        NPCName[] npcs = new[]
        {
            NPCName.finale_demolition1,
            NPCName.finale_demolition2,
            NPCName.finale_demolition3,
            NPCName.finale_demolition4,
            NPCName.finale_gewne,
        };

        foreach (var npc in npcs)
        {
            NPCStatus.Get(npc).currentSchedule = null;
        }
    }

    TriggerList TL()
    {
        return ET().triggerList;
    }

    public EventTemplate ET()
    {
        return EventLibrary.Get().storyFinale;
    }

    public static EventState GetES()
    {
        return ManagerSingleton<QuestManager>.I().storyFinale_state;
    }

    /// <summary>
    /// ESChanged runs even when the state is unchanged, so setting returnBack or celebration twice
    /// repeats its side effects.
    /// </summary>
    public void SetES(EventState state)
    {
        
        if (GetES() != state)
        {
            ManagerSingleton<QuestManager>.I().storyFinale_state = state;
        }

        ESChanged(state);
    }

    void ESChanged(EventState state)
    {
        
        switch (state)
        {
            case EventState.returnBack:
                
                // Loads the template's default state before starting the return quest.
                LoadDefaultState(ET());
                ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.nobody, EventLibrary.Get().storyFinale_return);
                
                break;
            case EventState.celebration:
                
                ManagerSingleton<QuestManager>.I().CompleteQuest(EventLibrary.Get().storyFinale_return.questData);
                ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.nobody, EventLibrary.Get().storyFinale_celebrate);


                EventChain_Oobnet.instance.DestroyEvictionObject();
                DestroyBulldozerObjects();
                EventChain_BadgetownDay.instance.SetES(EventChain_BadgetownDay.EventState.isActive);
                EventChain_BadgetownDay.instance.SpawnDecor();
                
                Lighting.manualControl = false;
                StartCoroutine(LastCutscene());

                break;
                
        }
    }


    /// <summary>
    /// Removes two demolition NPCs and waits one frame before starting the final cutscene.
    /// </summary>
    IEnumerator LastCutscene()
    {
        NPCStatus.Get(NPCName.finale_demolition3).DestroyNPCInScene();
        NPCStatus.Get(NPCName.finale_demolition4).DestroyNPCInScene();

        yield return null;
        
        NewCutsceneSystem.StaticGO(ET().Cutscene("storyFinaleTinstle_cs"));
    }

    public static void SetLighting(LightingState state)
    {
        instance.lightingState = state;
    }

    /// <summary>
    /// Claims the balloon exit, returning true, only when landing in Badgetown during returnBack.
    /// It advances to showedBulldozers and starts the camera move. In any other case it returns
    /// false.
    /// </summary>
    public override bool BalloonExit_Instance(SceneTag s)
    {
        if (s == SceneTag.newBadgetown_whitebox && GetES() == EventState.returnBack)
        {
            SetES(EventState.showedBulldozers);
            
            FancyCameraMovement.instance.Go(false);
            return true;
        }

        return false;
    }

    [SerializeField] GameObject bulldozerObject;
    
    public override void SceneBeganLoad(SceneTag s)
    {
        
        

        // The window is returnBack or showedBulldozers. The day tag is forced to stormy before the
        // scene finishes loading.
        if (s == SceneTag.newBadgetown_whitebox)
        {
            if (GetES() != EventState.none && GetES() < EventState.celebration)
            {
                ServiceSingleton<GameManager>.I().todayTag = GameManager.DayTag.stormy;
            }
            
        }
    }

    public override void AnySceneLoaded(SceneTag s)
    {
        if (s == SceneTag.newBadgetown_whitebox)
        {
            if (GetES() != EventState.none && GetES() < EventState.celebration)
            {
                // Kept in bulldozerObject so DestroyBulldozerObjects can remove it when
                // celebration starts.
                bulldozerObject = Instantiate(EventLibrary.Get().finaleBulldozerPrefab);
                ManagerSingleton<MusicManager>.I().TransitionToThisMusic(MusicTag.tower, .5f,1f, 0f);
            }
            
        }
    }

    static LightingSystem mLighting;
    /// <summary>
    /// Caches the scene's LightingSystem and searches again whenever the cached reference compares
    /// equal to null, for example after a scene change destroys it.
    /// </summary>
    static LightingSystem Lighting
    {
        get
        {
            if (mLighting == null)
            {
                mLighting = FindObjectOfType<LightingSystem>();
            }

            return mLighting; 

        }
    }
    /// <summary>
    /// Applies only in Badgetown before celebration. The normal state, and any unlisted value,
    /// leaves the settings untouched. Dim and bright blend in the faded or bright finale preset
    /// with factor 1.
    /// </summary>
    public override void ModifyLighting(LightingSettings lightingSetting)
    {
        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.newBadgetown_whitebox)
        {
            if (GetES() < EventState.celebration)
            {
                //alter lighting
                switch (lightingState)
                {
                    case LightingState.normal:
                    default:
                        break;
                    case LightingState.dim:
                        LightingSettings set = EventLibrary.Get().storyFinale_fadedLighting;
                        DaySchedule.DayChunk.LerpedLighting(lightingSetting, lightingSetting, set, 1f, Lighting.runTimeRamp);
                        break;
                    case LightingState.bright:
                        set = EventLibrary.Get().storyFinale_brightLighting;
                        DaySchedule.DayChunk.LerpedLighting(lightingSetting, lightingSetting, set, 1f, Lighting.runTimeRamp);
                        break;
                }



            }
        }
    }

    /// <summary>
    /// Clearing the field makes a second call do nothing.
    /// </summary>
    public void DestroyBulldozerObjects()
    {
        if (bulldozerObject != null)
        {
            Destroy(bulldozerObject);
            bulldozerObject = null;
        }
    }

    /// <summary>
    /// The demolition NPCs never talk. The four main NPCs are silenced only during
    /// showedBulldozers, which is the window before the return cutscene ends.
    /// </summary>
    public override bool DisallowDialogue_Instance(NPCName whom)
    {
        switch (whom)
        {
            
            case NPCName.finale_demolition1:
            case NPCName.finale_demolition2:
            case NPCName.finale_demolition3:
            case NPCName.finale_demolition4:
                return true;
            case NPCName.arah:
            case NPCName.rugnolia:
            case NPCName.tinstle:
            case NPCName.finale_gewne:
                return GetES() == EventState.showedBulldozers;
            
        }



        return false;
    }





    void Update()
    {
        if (ServiceSingleton<GameManager>.I().currentState != 0)
        {
            return;
        }

        switch (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn())
        {
            case SceneTag.newBadgetown_whitebox:
                
                SceneUpdate_Badgetown();
                break;
            
        }
    }

    void SceneUpdate_Badgetown()
    {
        if (GetES() == EventState.showedBulldozers)
        {
            if (Trigger("return", TL()))
            {
                NewCutsceneSystem.StaticGO(ET().Cutscene("storyFinale_cs"));
                ManagerSingleton<QuestManager>.I().CompleteQuest(EventLibrary.Get().storyFinale_return.questData);
                NewCutsceneSystem.instance.endAction_beforeFade += PaperCutsceneDone;
            }
        }
    }

    /// <summary>
    /// Resets lightingState before celebration so the dim or bright mode does not persist.
    /// </summary>
    void PaperCutsceneDone()
    {
        SetLighting(LightingState.normal);
        SetES(EventState.celebration);
    }


}
