/*
 * Holds one player interaction, covering its target, hotbar cell, timers, energy cost and action
 * handlers. DetermineAction lets the target's interactor and then the hotbar item's template
 * attach handlers and settings. Begin marks arrival and starts the animation, after which
 * CanComplete and CanEnd gate on delays counted from arrival. Complete runs the action once when
 * energy allows; in repeat mode each call is one tap, checked against a cooldown and a tap count
 * kept on the target.
 */
using System;
using UnityEngine;

/// <summary>
/// Represents an interaction that the player is performing
/// </summary>
[Serializable]
public class PlayerInteraction
{
    public PlayerInteraction(Interactable tg, InventoryCell tl, int b)
    {
        target = tg;
        hotbarItem = tl;
        btnPress = b;
        // Creation time is kept separately; the action and end delays are measured from
        // targetReachedAt, not from here.
        createdAt = Time.time;
    }

    /// <summary>
    /// When the interaction was created
    /// </summary>
    public float createdAt;
    public int btnPress;

    public Interactable target;
    public InventoryCell hotbarItem;

    /// <summary>
    /// Seconds after arrival before CanComplete allows completion; set through SetDelay.
    /// </summary>
    public float actionTime;
    /// <summary>
    /// Seconds after arrival before CanEnd allows ending, checked only once the interaction is
    /// complete; set through SetEndDelay.
    /// </summary>
    public float endTime;
    public float targetReachedAt;

    public bool interactionComplete;
    public bool atTarget;

    public string animationTag;
    public string animationTagForLoop;
    public AudioSequence audioSequence;

    public bool useTool;

    public delegate bool InteractionValidateDelegate(PlayerInteraction i);
    public event InteractionValidateDelegate canCompleteAction;
    public event InteractionDelegate completeAction;

    public delegate void TapInteractionDelegate(PlayerInteraction i, bool finalTap);
    public event TapInteractionDelegate tapAction;  //called on every tap

    //called if a player holds the button to start the interaction
    public event InteractionDelegate beginAction_forHold;
    public bool holdWasCancelled;

    public delegate void InteractionDelegate(PlayerInteraction i);

    public bool repeatAction;

    string mCompleteActionNameOverride = "";
    bool mUseCompleteActionNameOverride;
    
    /// <summary>
    /// Assigning any value, even an empty string, makes GetActionString use it in place of the
    /// handler's method name.
    /// </summary>
    public string completeActionNameOverride
    {
        get { return mCompleteActionNameOverride; }
        set
        {
            mCompleteActionNameOverride = value;
            mUseCompleteActionNameOverride = true;
        }
    }

    public float energyCost;

    //beginAction stuff
    bool doneBeginAction;

    public void Begin()
    {
        if (target != null)
            Player.instance.SetNonInteractionLookAt(target.transform.position);

        // Arrival time is set here, so CanComplete and CanEnd stay false until Begin runs.
        atTarget = true;
        targetReachedAt = Time.time;
        AnimateAction();
        // The audio is skipped when energy is short, matching AnimateAction, which then plays the
        // refusal instead.
        if (audioSequence != null && EnoughEnergy())
        {
            AudioManager.I().PlaySequence(audioSequence);
        }
    }

    /// <summary>
    /// Invokes sub-interactable determinactionactions, possibly overrides the action
    /// </summary>
    public void DetermineAction()
    {
        //invoke the sub-interactable method
        if (target != null && target.interactor != null && target.interactor is IInteractable)
        {
            ((IInteractable)target.interactor).DetermineAction(this);
        }

        //if action is already performed, the IP was overriden, so dont try to override it again
        if (completeAction != null)
        {
            // Once the interactor assigns a completion handler, the hotbar item is not asked.
            return;
        }

        if (hotbarItem != null && !hotbarItem.IsEmpty())
        {
            hotbarItem.template.DetermineAction(this);
        }
        return;
    }

    public void SetMeterValues(UI_LinearMeter meter)
    {
        var repeater = GetRepeatActionHelper();
        if (repeater != null)
        {
            // Fill is the smoothed tap count over the requirement; for example, 2 of 4 gives 0.5.
            // The white overlay shows how far the real count is ahead of the smoothed one.
            float normalizedMeterValue = repeater.timesTapped_lerp / (repeater.tapRequirement * 1f);
            meter.SetValues(normalizedMeterValue, 1f);

            meter.overlayWhite = repeater.timesTapped - repeater.timesTapped_lerp;
        }
        else
        {
            meter.SetValues(0, 1f);
            meter.overlayWhite = 0;
        }
    }

    //ui
    public string GetActionString(bool pretty=true)
    {
        if (completeAction == null)
        {
            return "null";
        }

        string s = "";
        if (pretty)
        {
            // The override name or the handler's method name is the key turned into display text;
            // a "[HOTBAR]" token is replaced with the selected item's name, or with nothing for an
            // empty slot.
            string methodName = mUseCompleteActionNameOverride ? completeActionNameOverride : completeAction.Method.Name;

            s = JobLibrary.Get().MethodStringToPrettyString(methodName);

            //insert hotbar item name
            InventoryCell hotbar = InventoryManager.I().SelectedHotbarItem();
            string cellname = (hotbar == null || hotbar.IsEmpty()) ? "" : hotbar.template.DisplayName(false);
            s = s.Replace("[HOTBAR]", cellname);
        }
        else
        {
            s = completeAction.Method.Name;
        }

        return s;
    }

    public string GetEnergyString()
    {
        return JobLibrary.GetEnergyString(energyCost);
    }

    public bool EnoughEnergy()
    {
        // Negative energy is clamped to zero as a side effect. The result is true when the energy
        // is at least the cost, so a cost of 0 always passes.
        if(InventoryManager.I().currentPlayerEnergy < 0f)
        {
            InventoryManager.I().currentPlayerEnergy = 0;
        }
        return InventoryManager.I().currentPlayerEnergy >= energyCost;
    }

    //player
    void AnimateAction()
    {
        // Nothing animates without a completion handler. With too little energy the "pleaseNo"
        // clip and a thought line play in place of the action.
        if (completeAction != null)
        {
            if (!EnoughEnergy())
            {
                Player.instance.PA().PlayClip("pleaseNo");
                DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, TextLibrary.iNeedANap, DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerStay);
                return;
            }

            // The "plant" tag goes through Player.Plant instead of the interaction clip.
            if (animationTag == "plant")
            {
                Player.instance.Plant();
            }
            else
            {
                PlayerAnimator anim = Player.instance.PA();
                if (anim != null)
                {

                    //animate if interactable is repeatable AND meets cooldown
                    //or if non repeatable
                    var repeatHelper = GetRepeatActionHelper();
                    // Repeat interactions skip the clip while within the tap cooldown, so quick
                    // taps do not restart it.
                    if(repeatHelper == null || !IsRepeatOnCoolDown(repeatHelper))
                        anim.PerformAnimationForInteraction(animationTag, target == null ? null : target.gameObject, useTool);
                }
            }
        }
    }

    /// <summary>
    /// Exact type checks mean subclasses of these interactors get the default of 1.0.
    /// </summary>
    public float GetStandDistance()
    {
        if (target.interactor.GetType() == typeof(PurchaseableItem))
        {
            return 1.5f;
        }
        if (target.interactor.GetType() == typeof(WaterHose))
        {
            return 0.8f;
        }
        return 1.0f;
    }

    /// <summary>
    /// An IStandHelper interactor decides first; tile interactors use the till distance; anything
    /// else gets min and max of 1.
    /// </summary>
    public NumberLibrary.MinMax GetStandDistances()
    {
        var interactable = target.interactor as IStandHelper;
        if(interactable != null)
        {
            return interactable.GetStandDistance();
        }

        if(target.interactor.GetType() == typeof(TileInteractor))
        {
            return NumberLibrary.Get().tillDistance;
        }

        return new NumberLibrary.MinMax(1,1);
    }

    /// <summary>
    /// Order matters: no handler or a placeable hotbar item needs no standing spot. An IStandHelper
    /// target answers before the type checks, and the listed types need none. Tiles need an exact
    /// distance for "Harvest" and a range otherwise. Other targets need an exact distance, and no
    /// target needs nothing.
    /// </summary>
    public StandRequirement GetStandRequirement(){
        if (completeAction == null)
        {
            return StandRequirement.none;
        }

        if (hotbarItem != null && hotbarItem.IsPlaceable())
        {
            return StandRequirement.none;
        }

        if (target != null)
        {
            //target is the thing we are interacting with
            var standy = target.interactor as IStandHelper;
            if(standy != null)
            {
                return standy.GetStandRequirement();
            }

            if (target.interactor.GetType() == typeof(HomeBuddy))
            {
                return StandRequirement.none;
            }

            if(target.interactor.GetType() == typeof(NPCController)){
                return StandRequirement.none;
            }

            if (target.interactor.GetType() == typeof(SleeperBed))
            {
                return StandRequirement.none;
            }

            if (target.interactor.GetType() == typeof(DoorToScene))
            {
                return StandRequirement.none;
            }

            if (target.interactor.GetType() == typeof(Gotsapon))
            {
                return StandRequirement.none;
            }

            if (target.interactor.GetType() == typeof(TileInteractor))
            {
                if (completeAction.Method.Name == "Harvest")
                {
                    return StandRequirement.specifyDistance;
                }
                return StandRequirement.range;
            }
            
            return StandRequirement.specifyDistance;
        }
        return StandRequirement.none;
    }

    public void PlayAudioIfSuccess()
    {
        if (completeAction != null)
        {
            AudioManager.I().PlayClick();
        }
    }

    public Transform GetTarget()
    {
        // Furniture is approached at its stand spot rather than its own transform.
        var furnitureInteractable = target.interactor as FurnitureInteractable;
        if (furnitureInteractable != null)
        {
            return furnitureInteractable.StandSpot;
        }
        else
        {
            return target.transform;
        }
    }

    #region Timers

    public void SetDelay(float amt)
    {
        this.actionTime = amt;
    }

    public void SetEndDelay(float amt)
    {
        this.endTime = amt;
    }

    public void NoAction()
    {
        completeAction = null;
    }

    public bool CanComplete()
    {
        if (!atTarget)
        {
            return false;
        }

        if (interactionComplete)
        {
            return false;
        }

        // Example: arrival at 10 s with actionTime 0.5 allows completion from 10.5 s on, and only
        // while the interaction is not yet complete.
        if (Time.time < this.targetReachedAt + this.actionTime)
        {
            return false;
        }

        return true;
    }

    public bool CanEnd()
    {
        if (!atTarget)
        {
            return false;
        }

        if (!interactionComplete)
        {
            return false;
        }

        if(Time.time < this.targetReachedAt + this.endTime)
        {
            return false;
        }
        return true;
    }

    #endregion

    #region Complete

    public void ConsumeEnergy()
    {
        // With energy depletion toggled off, no energy is taken.
        if (!SystemToggle.Get().energyDeplete)
        {
            return;
        }

        InventoryManager.I().SetEnergyByDelta(-energyCost);
    }

    public IRepeatActionHelper GetRepeatActionHelper()
    {
        if (target == null)
        {
            return null;
        }
        else
        {
            return target.interactor as IRepeatActionHelper;
        }
    }

    public bool IsRepeatOnCoolDown(IRepeatActionHelper r)
    {
        if (r == null) return false;

        // Taps less than 0.33 s apart are on cooldown.
        return Time.time < r.lastTap + 0.33f;
    }

    private bool CanTap()
    {
        var r = GetRepeatActionHelper();
        if (r == null) return false;

        //check cool down
        if (IsRepeatOnCoolDown(r))
        {
            return false;
        }

        // The tap count is kept on the target's helper, so it persists across interaction objects
        // aimed at the same target.
        if (r.timesTapped >= r.tapRequirement)
        {
            return false;
        }

        return true;
    }

    public void Complete()
    {
        // Once the interaction is complete, further calls do nothing.
        if (this.interactionComplete)
        {
            return;
        }

        //stop any looped animation
        Player.instance.PA().StopLoopedAction();

        if (EnoughEnergy())
        {
            TryToTriggerActionMethod();
        }
        else
        {
            // Without enough energy the interaction is marked complete without running its
            // handler, so it can still end.
            this.interactionComplete = true;
        }

        if (target != null)
        {
            // The target is notified whether or not the action ran.
            target.ObjectChanged();
        }
        
    }

    public void TryToTriggerActionMethod()
    {
        // No validation handler means the action is allowed.
        bool canComplete = true;
        if (canCompleteAction != null)
        {
            canComplete = canCompleteAction(this);
        }

        if (!repeatAction)
        {
            if (canComplete)
            {
                if (completeAction != null)
                {
                    // Energy is spent and the interaction is marked complete before the handler
                    // runs, so an exception leaves both in place. The player's interaction is
                    // cleared, and the quest HUD is not refreshed.
                    ConsumeEnergy();
                    interactionComplete = true;
                    try
                    {
                        completeAction(this);
                    }
                    catch(Exception e)
                    {
                        Debug.LogError(e);
                        if (Player.HasInstance)
                        {
                            Player.instance.NullInteraction();
                        }
                        return;
                    }
                }
            }
        }
        else
        {
            if (tapAction != null)
            {
                if (canComplete)
                {
                    if (CanTap())
                    {
                        var r = GetRepeatActionHelper();
                        // Checked before incrementing. For example, with a requirement of 3 and 2
                        // taps so far, this tap is final: energy is spent and the count reaches 3,
                        // which runs the completion handler.
                        bool isFinalTap = r.timesTapped == GetRepeatActionHelper().tapRequirement - 1;

                        r.lastTap = Time.time;
                        r.timesTapped++;
                        r.timesTapped_lerp = r.timesTapped;
                        tapAction(this, isFinalTap);

                        if (isFinalTap)
                        {
                            ConsumeEnergy();
                        }

                        if (r.timesTapped == r.tapRequirement)
                        {
                            completeAction(this);
                        }
                    }
                }
            }
            else
            {
                var r = GetRepeatActionHelper();
                // Without a tap handler, the meter's smoothed count is snapped to the real count.
                r.timesTapped_lerp = r.timesTapped;
            }

            // Each Complete call in repeat mode counts as one tap attempt and marks the
            // interaction complete whether or not the tap registered.
            interactionComplete = true;
        }

        UI_GameHUD.TryToRefreshQuestHUD();
    }

    #endregion

    /// <summary>
    /// Tells the movement code whether to stand anywhere, at one exact distance, or within a
    /// min/max range of the target.
    /// </summary>
    public enum StandRequirement
    {
        none,
        specifyDistance,
        range
    }
}
