/*
 * Runs a salon seat for changing hair, facial hair or hair colour. DetermineAction picks the mode
 * from the facialHair and colour flags and, when a hat is worn, registers a spoken error instead
 * of the chair. Every launch path runs Sit, which seats the player with a salon animator, opens
 * the matching chooser panel and waits for it to close. If the static didChangeHair flag was set
 * meanwhile, AnimatePoopRoutine plays the spray sequence before Sit restores the animator, player
 * position, game state and camera.
 */
using Prime31.ZestKit;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HairLauncher : MonoBehaviour, IInteractable
{
    public Transform sitHook;
    public Transform cameraHook;

    /// <summary>
    /// Static so chooser panels can report a change; this class only resets it, in Sit.
    /// </summary>
    public static bool didChangeHair;

    public Transform standHook;

    public bool facialHair;

    public bool colour;

    public void DetermineAction(PlayerInteraction i)
    {
        switch (i.btnPress)
        {
            case 0:
                // facialHair is checked before colour, so when both are set the facial hair
                // chooser is used.
                if (facialHair)
                {
                    if(WearingAHat())
                    {
                        i.completeAction += WearingAHatError_FacialHair;
                    }
                    else
                    {
                        i.completeAction += LaunchFacialHairUI;
                    }
                }
                else if (colour)
                {
                    if (WearingAHat())
                    {
                        i.completeAction += WearingAHatError_Colour;
                    }
                    else
                    {
                        i.completeAction += LaunchColourUI;
                    }

                }
                else
                {
                    if (WearingAHat())
                    {
                        i.completeAction += WearingAHatError_Hair;
                    }
                    else
                    {
                        i.completeAction += LaunchHairUI;
                    }
                }
                break;
        }
    }
    void WearingAHatError_FacialHair(PlayerInteraction i)
    {
        WearingAHatError();
    }
    void WearingAHatError_Colour(PlayerInteraction i)
    {
        WearingAHatError();
    }
    void WearingAHatError_Hair(PlayerInteraction i)
    {
        WearingAHatError();
    }
    public bool WearingAHat()
    {
        return ManagerSingleton<InventoryManager>.I().GetWornItemInSlot(WearableType.hat) != null;
    }
    public void WearingAHatError()
    {
        // A worn hat blocks all three modes and shows this thought line instead.
        DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, UI_HairChooser_New.takeOffHat.ToString());
    }
    public void LaunchFacialHairUI(PlayerInteraction i)
    {
        // The three launch handlers are the same; Sit reads facialHair and colour itself to choose
        // the panel.
        StartCoroutine(Sit());
    }

    public void LaunchColourUI(PlayerInteraction i)
    {
        StartCoroutine(Sit());
    }
    public void LaunchHairUI(PlayerInteraction i)
    {
        StartCoroutine(Sit());
    }

    public bool CanBeInteractedWith()
    {
        return true;
    }

    public string[] FetchHeaders()
    {
        return new string[0];
    }

    #region mirror mirror on the wall

    private IEnumerator Sit()
    {
        // Reset before the chooser opens so an earlier visit cannot trigger the animation.
        didChangeHair = false;

        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);

        CameraLerp.instance.ChangeTarget(cameraHook);
        CameraLerp.instance.SwitchState("hairPoops2");
        CameraLerp.instance.InstantSnapToState();
        // Saved so the player's own animator controller can be restored after the salon one.
        RuntimeAnimatorController originalAnimator = Player.instance.animator.runtimeAnimatorController;
        Player.instance.DisableForBeingMovedInCode(true);
        Player.instance.transform.position = sitHook.position;
        Player.instance.transform.rotation = sitHook.transform.rotation;
        Player.instance.animator.runtimeAnimatorController = DataLibrary.Get().salonAnimator;
        yield return new WaitForSeconds(0.5f);
        // Zooms in one step after the half-second seat pause, then waits another 0.7 seconds
        // before the panel.
        CameraLerp.instance.cameraSetting.zoom--;
        yield return new WaitForSeconds(0.7f);

        if(!colour)
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_HairChooser_New>().Init(facialHair);
            // The chooser's static instance becomes null once it closes, ending the wait.
            while (UI_HairChooser_New.instance != null)
            {
                yield return null;
            }
        }
        else
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_HairColourChooser>().Init();
            while (UI_HairColourChooser.instance != null)
            {
                yield return null;
            }
        }
        
        if(didChangeHair)
        {
            yield return StartCoroutine(AnimatePoopRoutine());
        }
        // Restore runs whether or not the hair changed, and places the player at standHook rather
        // than back at the seat.
        Player.instance.animator.runtimeAnimatorController = originalAnimator;
        Player.instance.ResumePlayerControl();
        Player.instance.transform.position = standHook.position;
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);

        CameraLerp.instance.ChangeTargetToPlayer();
        CameraLerp.instance.DefaultState();
        CameraLerp.instance.InstantSnapToState();

    }

    private IEnumerator AnimatePoopRoutine()
    {
        ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().hairSquirtNoise);
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);
        // The head is made bald first so the new hair can grow out of the sprayed shape.
        PlayerCreator.worldInstance.GoBald();
        CameraLerp.instance.ChangeTarget(Player.instance.head);
        CameraLerp.instance.SwitchState("hairPoops");
        CameraLerp.instance.MatchButDontFollow(180f);
        yield return new WaitForSeconds(0.25f);
        // Starts with the first shape mesh; the loop below swaps through all of them.
        MeshFilter mf = HelperMonkey.MakeMesh_CustomMaterial(ItemLibrary.Get().hairPoops[0], GraphicsLibrary.Get().reColourableMaterial).GetComponent<MeshFilter>();
        try
        {
            Material material = GraphicsLibrary.Get().reColourableMaterial;
            if (material == null)
            {
                throw new System.Exception("No material");
            }

            // Index comes from the facial hair colour or the head hair colour, per mode; on a
            // failed lookup the error is logged and the sequence continues with the material's
            // current colour.
            NumberLibrary.ColourPairing pairing = ItemLibrary.Get().hairColours[facialHair ? ManagerSingleton<InventoryManager>.I().facialHairColour : ManagerSingleton<InventoryManager>.I().hairColor];
            material.color = pairing.A;
        }
        catch (System.Exception exception)
        {
            Debug.LogError("Failed to color chair! \n" + exception);
        }

        // Kept at the hook's local origin so it sits on the head.
        mf.transform.SetParent(Player.instance.head.Find("poopHook"), worldPositionStays: false);
        GameObject can = Instantiate(GraphicsLibrary.Get().hairSprayerPrefab, Player.instance.head.Find("poopHook"));
        ParticleSystem[] sys = can.GetComponentsInChildren<ParticleSystem>();
        int i = 0;
        i = 0;
        // Each shape shows for poopWait seconds, so the spray lasts the shape count times
        // poopWait.
        while (i < ItemLibrary.Get().hairPoops.Length )
        {
            mf.sharedMesh = ItemLibrary.Get().hairPoops[i];
            yield return new WaitForSeconds(GraphicsLibrary.Get().poopWait);
            i++;
        }
        can.GetComponent<SpinAThing>().speed = 0f;
        yield return new WaitForSeconds(0.5f);
        // The can rises one unit over 0.3 seconds while its particles stop.
        can.transform.ZKlocalPositionTo(can.transform.localPosition + Vector3.up, 0.3f).start();
        for (i = 0; i < sys.Length; i++)
        {
            sys[i].Stop();
        }
        Object.Instantiate(GraphicsLibrary.Get().splat, Player.instance.head.Find("poopHook"));
        CameraLerp.instance.Shake(GraphicsLibrary.Get().poopShake, GraphicsLibrary.Get().poopShake);
        yield return new WaitForSeconds(0.1f);
        CameraLerp.instance.cameraSetting.twist = -5f;
        PlayerCreator.worldInstance.WearHair();
        // flag is true when the chosen mode has no hair object after WearHair, which skips the
        // grow-in tween that would need it.
        bool flag = false;
        if (facialHair)
        {
            if (PlayerCreator.worldInstance.facialHair == null)
            {
                flag = true;
            }
        }
        else if (PlayerCreator.worldInstance.hair == null)
        {
            flag = true;
        }


        if (!flag)
        {
            Component thingToAnimate = (facialHair ? PlayerCreator.worldInstance.facialHair.transform : PlayerCreator.worldInstance.hair.transform);
            Vector3 scale = thingToAnimate.transform.localScale;
            thingToAnimate.transform.localScale = Vector3.zero;
            // Grows from zero back to the saved scale, overshooting slightly before settling.
            thingToAnimate.transform.ZKlocalScaleTo(scale, 0.2f).setEaseType(EaseType.BackOut).start();
        }
        mf.transform.ZKlocalScaleTo(Vector3.zero, 0.2f).setEaseType(EaseType.SineIn).start();
        yield return new WaitForSeconds(0.25f);
        // Destroyed after the 0.2-second shrink finishes.
        Object.Destroy(mf.gameObject);
        Object.Destroy(can);
        yield return new WaitForSeconds(1.5f);
        CameraLerp.instance.DefaultState();
        CameraLerp.instance.ChangeTargetToPlayer();
        // Sit repeats the camera reset and normal state right after this routine returns.
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.normal);
    }
    #endregion
}
