/*
 * Plays a scripted camera fly-through. Each MovementStep places a temporary hook at its transform,
 * snaps CameraLerp to it with that step's setting, then tweens the hook forward and holds. The
 * game enters the cutscene state at the start and, unless another cutscene follows, returns to
 * normal with the camera on the player. endAction listeners run last. Setting dogo before Start
 * makes this instance play automatically.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Prime31.ZestKit; 

public class FancyCameraMovement : MonoBehaviour {

    public delegate void DoThis();

    public static event DoThis endAction; 

    /// <summary>
    /// dogo and showText are read in Start, and dogo is cleared there so one request plays the
    /// sequence once.
    /// </summary>
    public static bool dogo = false;
    public static bool showText = true;
    public static bool isGoing = false;

    [System.Serializable]
    public class MovementStep
    {
        public Transform hook;
        public CameraSetting setting;
        public float time;
        public float speed;
        public Prime31.ZestKit.EaseType easeType;
        public float hold = 1f;
    }

    public MovementStep[] movementSteps;

    public bool cutsceneAfterThis = false; 

    public static FancyCameraMovement instance;

    public void Go( bool withText = true)
    {
        StartCoroutine(Go_Routine(withText));
    }

    public void Start()
    {
        instance = this;
        if(dogo)
        {
            isGoing = true; 
            Go(showText);
        }
        dogo = false;
    }

    IEnumerator Go_Routine(bool withText)
    {
        isGoing = true; 
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene, 0f);

        // One hook object is reused for every step.
        Transform camhook = new GameObject().transform;

        for (int i = 0; i < movementSteps.Length;i++)
        {
            // The location title is shown as the second step begins.
            if(i == 1 && withText)
            {
                string locationOrWhatever = SceneInfo.Get(ServiceSingleton<GameManager>.I().WhatSceneAreWeIn()).sceneVisualName_obj;
                    ManagerSingleton<UIManager>.I().GetPanel<UI_KapowText>().Go_ScreenPosition(locationOrWhatever, GraphicsLibrary.Get().sceneIntroKapow, GraphicsLibrary.Get().sceneIntroKapowDeets); 
            }
            MovementStep ms = movementSteps[i];

            camhook.position = ms.hook.position;
            camhook.rotation = ms.hook.rotation;

           

            CameraLerp.instance.ChangeTarget(camhook);
            CameraLerp.instance.SwitchState(ms.setting);
            CameraLerp.instance.InstantSnapToState();

            // Travel distance is time × speed along the hook's forward axis; a 3-second step at
            // speed 2 moves 6 units.
            float moveDistance = ms.time * ms.speed;
            ITween<Vector3> returnToLastState = camhook.ZKpositionTo(camhook.position + (camhook.forward * moveDistance), ms.time).setEaseType(ms.easeType); 


            returnToLastState.start();

            while(returnToLastState.isRunning())
            {
                yield return null; 
            }
            // hold uses scaled time, as does the final one-second wait.
            yield return new WaitForSeconds(ms.hold); 
        }

        if(!cutsceneAfterThis)
        {
            CameraLerp.instance.DefaultState();
            CameraLerp.instance.ChangeTargetToPlayer();
            CameraLerp.instance.InstantSnapToState();
            yield return new WaitForSeconds(1f);
            ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal, 0f);
        }
        isGoing = false;
        if (endAction != null)
            endAction(); 
    }
}
