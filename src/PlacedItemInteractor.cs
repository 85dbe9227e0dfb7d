/*
 * Routes player interaction with a placed furniture object according to the tags on its
 * PlaceableItem template. Init must run first, because it stores both the furniture record (pwi2)
 * and the template that DetermineAction, CanBeInteractedWith and GetStandRequirement read.
 * DetermineAction does not act by itself: it subscribes one handler to the PlayerInteraction's
 * completeAction, and that handler later flips state saved on pwi2, opens a UI panel, or starts a
 * scene load. Other entry points animate the prefab, redraw the items on its surface and tear the
 * object down.
 */
using Prime31.ZestKit;
using System;
using System.Collections.Generic;
using TileStuff;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlacedItemInteractor : MonoBehaviour, IInteractable, IStandHelper
{
    /// <summary>
    /// Set only in Init; every tag check in the interaction methods reads it, so Init has to run
    /// before any of them.
    /// </summary>
    [NonSerialized]
    private PlaceableItem item;
    /// <summary>
    /// Furniture record that keeps the persistent state the handlers flip (lampTurnedOn,
    /// placeableToggle) and that the processor and surface panels are initialised with.
    /// </summary>
    public TileObject_Furniture pwi2;
    /// <summary>
    /// Last state passed to AnimatePrefab, so that repeated calls asking for the same state return
    /// early.
    /// </summary>
    private bool animationIsPlaying;
    /// <summary>
    /// Filled once by GetParticles and then reused; the lookup leaves out inactive children, so
    /// particle systems activated later are not in the array.
    /// </summary>
    private ParticleSystem[] particles;

    /// <summary>
    /// Minimum and maximum are both 1, so this range takes effect only when GetStandRequirement
    /// answers specifyDistance.
    /// </summary>
    public NumberLibrary.MinMax GetStandDistance()
    {
        return new NumberLibrary.MinMax(1f, 1f);
    }

    /// <summary>
    /// Ovens drop the stand-distance rule, and every other item uses the fixed range from
    /// GetStandDistance.
    /// </summary>
    public PlayerInteraction.StandRequirement GetStandRequirement()
    {
        if (item.IsTaggedAs(ItemTag.oven))
        {
            return PlayerInteraction.StandRequirement.none;
        }
        return PlayerInteraction.StandRequirement.specifyDistance;
    }

    public void RemoveItem_I(PlayerInteraction i)
    {
        RemoveItem();
    }

    /// <summary>
    /// With btnPress 1, only container items forward the interaction to pwi2. With btnPress 0, the
    /// tag checks run in order and the first branch that returns wins, so an item tagged both lamp
    /// and container toggles its light instead of opening. Other button values add nothing.
    /// </summary>
    public void DetermineAction(PlayerInteraction i)
    {
        if (i.btnPress == 1)
        {
            if (item.IsTaggedAs(ItemTag.container))
            {
                pwi2.DetermineAction(i);
            }
            return;
        }
        if (i.btnPress == 0)
        {
            if (item.IsTaggedAs(ItemTag.lamp))
            {
                i.completeAction += ToggleLamp;
                return;
            }
            if (item.IsTaggedAs(ItemTag.placeableToggle))
            {
                // Only the first toggle found, inactive children included, decides; if it refuses
                // interaction, control falls through to the later tag checks.
                IPlaceableItemToggle[] toggles = gameObject.GetComponentsInChildren<IPlaceableItemToggle>(true);
                if (toggles.Length > 0 && toggles[0].CanBeInteractedWith())
                {
                    i.completeAction += ToggleAction;
                    // The label is taken from the current toggle value, before ToggleAction flips
                    // it.
                    i.completeActionNameOverride = toggles[0].ActionName(pwi2.placeableToggle);
                    return;
                }
            }
            if (item.IsTaggedAs(ItemTag.mirror))
            {
                i.completeAction += ManagerSingleton<WorldItemManager>.I().OpenMirror;
                return;
            }
            if (item.IsTaggedAs(ItemTag.oobcoop))
            {
                i.completeAction += GoIntoOobCoop;
                return;
            }
            // Ovens share the container panel.
            if (item.IsTaggedAs(ItemTag.container) || item.IsTaggedAs(ItemTag.oven))
            {
                i.completeAction += ManagerSingleton<WorldItemManager>.I().OpenContainer;
                return;
            }
            if (item.IsTaggedAs(ItemTag.processor))
            {
                i.completeAction += OpenProcessor;
                return;
            }
            if (item.IsTaggedAs(ItemTag.bed))
            {
                // Beds hand the whole interaction to SleeperBed, which attaches its own actions.
                GetComponent<SleeperBed>().DetermineAction(i);
                return;
            }
            // Because && binds tighter than ||, a putStuffOnMe item gets the normal panel in any
            // scene, while a shop display gets it only outside the player shop. Inside the shop,
            // the next check attaches the shop variant instead.
            if (item.IsTaggedAs(ItemTag.putStuffOnMe) || item.IsTaggedAs(ItemTag.playerShopDisplay) && ServiceSingleton<GameManager>.I().currentScene != SceneTag.playerShop)
            {
                i.completeAction += OpenPlacerDoodadUI;
            }
            if (item.IsTaggedAs(ItemTag.playerShopDisplay) && ServiceSingleton<GameManager>.I().currentScene == SceneTag.playerShop)
            {
                i.completeAction += OpenShopPlacerDoodadUI;
            }
        }
    }

    /// <summary>
    /// Flips the saved lamp flag on pwi2, then shows or hides the light children to match it.
    /// </summary>
    private void ToggleLamp(PlayerInteraction i)
    {
        pwi2.lampTurnedOn = !pwi2.lampTurnedOn;
        RefreshLamp(gameObject, pwi2.lampTurnedOn);
    }

    /// <summary>
    /// Includes inactive children, because switching off deactivates the lights and switching on
    /// has to find them again.
    /// </summary>
    public static void RefreshLamp(GameObject lamp, bool status)
    {
        InteriorLight[] l = lamp.GetComponentsInChildren<InteriorLight>(true);
        for (int i = 0; i < l.Length; i++)
        {
            l[i].gameObject.SetActive(status);
        }
    }

    private void ToggleOn(PlayerInteraction i)
    {
        Toggle(i, true);
    }

    private void ToggleOff(PlayerInteraction i)
    {
        Toggle(i, false);
    }

    private void Toggle(PlayerInteraction i, bool isOn)
    {
    }

    /// <summary>
    /// The stored flag is flipped first, so every toggle component, inactive ones included,
    /// receives the new value.
    /// </summary>
    private void ToggleAction(PlayerInteraction i)
    {
        pwi2.placeableToggle = !pwi2.placeableToggle;
        IPlaceableItemToggle[] toggles = gameObject.GetComponentsInChildren<IPlaceableItemToggle>(true);
        foreach (IPlaceableItemToggle t in toggles)
        {
            t.OnToggle(pwi2.placeableToggle);
        }
    }

    public string[] FetchHeaders()
    {
        return new string[0];
    }

    /// <summary>
    /// Nothing can be interacted with during furniture placement. Otherwise a placeableToggle item
    /// whose first toggle refuses falls through to the remaining tag checks, and untagged items
    /// return false.
    /// </summary>
    public bool CanBeInteractedWith()
    {
        if (ServiceSingleton<GameManager>.I().currentState == GameManager.GameState.furniturePlacement)
        {
            return false;
        }
        if (item.IsTaggedAs(ItemTag.lamp))
        {
            return true;
        }
        if (item.IsTaggedAs(ItemTag.placeableToggle))
        {
            IPlaceableItemToggle[] cmp = gameObject.GetComponentsInChildren<IPlaceableItemToggle>(true);
            if (cmp.Length > 0 && cmp[0].CanBeInteractedWith())
            {
                return true;
            }
        }
        if (item.IsTaggedAs(ItemTag.sprinkler))
        {
            return true;
        }
        if (item.IsTaggedAs(ItemTag.oven) || item.IsTaggedAs(ItemTag.oobcoop) || item.IsTaggedAs(ItemTag.container) || item.IsTaggedAs(ItemTag.processor) || item.IsTaggedAs(ItemTag.bed) || item.IsTaggedAs(ItemTag.putStuffOnMe) || item.IsTaggedAs(ItemTag.mirror) || item.IsTaggedAs(ItemTag.playerShopDisplay))
        {
            return true;
        }
        return false;
    }


    /// <summary>
    /// Switches to the cutscene state, records pwi2 as the current coop together with a return
    /// pose, and then starts loading the oobcoop scene.
    /// </summary>
    public void GoIntoOobCoop(PlayerInteraction playerInteraction)
    {
        GameManager gm = ServiceSingleton<GameManager>.I();
        gm.TransitionState(GameManager.GameState.cutscene, 0f);
        gm.currentCoop = pwi2;
        // Falls back to this object's own transform when no child named with the entrance prefix
        // stands on a tile for which OnPath is true.
        Transform t = transform;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform t2 = transform.GetChild(i);
            // The first matching child in child order wins.
            if (t2.name.StartsWith("entrance") && ManagerSingleton<TileManager>.I().OnPath(t2.position))
            {
                t = t2;
                break;
            }
        }
        // Stored as position first, then Euler angles.
        gm.lastCoopEnteredPositionRotation = new Vector3[]
        {
        t.position,
        t.eulerAngles
        };
        gm.sceneTransition = new SceneTransition(SceneTag.oobcoop, 0.4f, 0.4f, SceneTransition.TravelMode.simpleWalk);
        // Both flags are set on the new transition before BeginLoadScene is called.
        gm.sceneTransition.doLoadFollowBabies = false;
        gm.sceneTransition.enterNormalMode = false;
        gm.BeginLoadScene();
    }

    public void OpenProcessor(PlayerInteraction i)
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_Processor>(null).Init(pwi2);
    }

    public void OpenPlacerDoodadUI(PlayerInteraction i)
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_PlacerDoodad>(null).Init(pwi2, false);
    }

    public void OpenShopPlacerDoodadUI(PlayerInteraction i)
    {
        // A failure while opening the shop panel is reported through the exception displayer
        // instead of escaping the completeAction callback.
        try
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_PlacerDoodad>(null).Init(pwi2, true);
        }
        catch (Exception ex)
        {
            OobletsExceptionDisplayer.OobletsException("could not open shop doodad", ex, true, false, "shop bug");
        }
    }

    public void RemoveItem()
    {
        pwi2.Remove(true);
    }

    /// <summary>
    /// Neighbour-aware items hand teardown to NeighbourAware.End and return, so for them this
    /// method neither removes a progress meter nor destroys the object.
    /// </summary>
    public void DestroySelf()
    {
        if (item.IsTaggedAs(ItemTag.neighbourAwareThing))
        {
            GetComponent<NeighbourAware>().End();
            return;
        }
        ManagerSingleton<UIManager>.I().GetPanel<UI_ProgressMeters>(null).RemoveMeter(this);
        UnityEngine.Object.Destroy(gameObject);
    }

    /// <summary>
    /// Neighbour-aware items recalculate with their neighbours and then zero both the saved
    /// rotation on p and the transform rotation. Processors register with the progress meter panel,
    /// and DestroySelf unregisters them. The fields are assigned last.
    /// </summary>
    public void Init(TileObject_Furniture p, PlaceableItem template)
    {
        if (template.IsTaggedAs(ItemTag.neighbourAwareThing))
        {
            GetComponentInChildren<NeighbourAware>().RecalculateInclNeighbours();
            p.rot = 0;
            transform.rotation = Quaternion.identity;
        }
        if (template.IsTaggedAs(ItemTag.processor))
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ProgressMeters>(null).MeImHere(this);
        }
        pwi2 = p;
        item = template;
    }

    public void Init_DeleteMe(TileObject_Furniture p, PlaceableItem template)
    {
        if (template.IsTaggedAs(ItemTag.neighbourAwareThing))
        {
            GetComponentInChildren<NeighbourAware>().RecalculateInclNeighbours();
            p.rot = 0;
            transform.rotation = Quaternion.identity;
        }
        if (template.IsTaggedAs(ItemTag.processor))
        {
            ManagerSingleton<UIManager>.I().GetPanel<UI_ProgressMeters>(null).MeImHere(this);
        }
        pwi2 = p;
        item = template;
    }

    /// <summary>
    /// Starts or stops each animation kind that the item's tags select; the item is passed in here
    /// rather than read from the field.
    /// </summary>
    public void AnimatePrefab(bool b, PlaceableItem itm)
    {
        // A call that repeats the current state does nothing. The flag starts false, so a first
        // call with false is ignored as well.
        if (b == animationIsPlaying)
        {
            return;
        }
        if (itm.IsTaggedAs(ItemTag.animateWithSpin))
        {
            GetComponentInChildren<SpinAThing>().enabled = b;
        }
        if (itm.IsTaggedAs(ItemTag.animateWithAnimation))
        {
            Animation anim = GetComponentInChildren<Animation>();
            if (anim != null)
            {
                if (b)
                {
                    if (!anim.isPlaying)
                    {
                        anim.Play();
                    }
                }
                else
                {
                    if (anim.isPlaying)
                    {
                        // Only an animation that was playing has its listed child parts tweened
                        // back to their prefab pose before it stops.
                        RevertAnimatedPrefab(itm);
                    }
                    anim.Stop();
                }
            }
        }
        if (itm.IsTaggedAs(ItemTag.animateWithParticle))
        {
            // Builds the particle array the first time it is needed.
            GetParticles();
            if (particles.Length > 0)
            {
                for (int i = 0; i < particles.Length; i++)
                {
                    if (b)
                    {
                        if (!particles[i].isPlaying)
                        {
                            particles[i].Play();
                        }
                    }
                    else if (particles[i].isPlaying)
                    {
                        particles[i].Stop();
                    }
                }
            }
        }
        animationIsPlaying = b;
    }

    public void GetParticles()
    {
        if (particles != null)
        {
            return;
        }
        particles = GetComponentsInChildren<ParticleSystem>();
    }

    /// <summary>
    /// Refreshes the contents state if the record has contents, then redraws the items on this
    /// object's surface and returns what DrawItemsOnSurface returns.
    /// </summary>
    public Transform[] RefreshSurface()
    {
        if (pwi2.contents != null)
        {
            pwi2.contents.HasStuffInside();
        }
        return UI_PlacerDoodad.DrawItemsOnSurface(gameObject, pwi2.item, pwi2, false);
    }

    /// <summary>
    /// Tweens the listed child parts back to the local position and scale of the parts with the
    /// same paths on the item's prefab, over 0.3 seconds. Only one item name has a list, so for
    /// every other item the loop runs zero times.
    /// </summary>
    public void RevertAnimatedPrefab(PlaceableItem itm)
    {
        string[] aniChildTiles = new string[0];
        if (itm.name == "cupcakePress")
        {
            aniChildTiles = new string[]
            {
            "cupcakePress_animated",
            "cupcakePress_animated/polySurface155",
            "cupcakePress_animated/polySurface156",
            "cupcakePress_animated/polySurface157"
            };
        }
        for (int i = 0; i < aniChildTiles.Length; i++)
        {
            transform.Find(aniChildTiles[i]).ZKlocalPositionTo(itm.prefab.transform.Find(aniChildTiles[i]).localPosition, 0.3f).start();
            transform.Find(aniChildTiles[i]).ZKlocalScaleTo(itm.prefab.transform.Find(aniChildTiles[i]).localScale, 0.3f).start();
        }
    }
}
