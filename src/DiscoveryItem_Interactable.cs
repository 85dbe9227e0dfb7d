/*
 * Places a discoverable object in a region and handles the player opening it. The object can be a
 * lore sign, a collectable resource, a container or a spoken comment. Awake resolves tag to its
 * DiscoveryItem_Data and DiscoveryObject records and deactivates the object when ShouldBeInWorld
 * says no. For resources it builds a spinning item mesh, and it adds a sparkle while the item is
 * unseen and active. A button press queues OpenDiscovery, which marks the item seen, gives any
 * reward, runs the behaviour for its type and notifies other discoveries. The seen flag and the
 * activeIfDate promotion are written to the DiscoveryItem_Data record.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using Prime31.ZestKit;
using Stats;
using TownProjects;

public class DiscoveryItem_Interactable : MonoBehaviour, IInteractable, IStandHelper
{

    /// <summary>
    /// The key used to look up this object's records. The value "gameObject" is replaced with the
    /// GameObject's name in Awake. This field hides the inherited Component.tag.
    /// </summary>
    public string tag;

    public bool randomizeRotation = false;

    RegionData.DiscoveryItem_Data discoveryItem;

    RegionData.DiscoveryObject discoveryObject;

    public Transform container_closed;
    public Transform container_open;

    private GameObject sp;

    /// <summary>
    /// One helper transform shared by all instances. It is created on first use and moved to a
    /// mesh's bounds centre to serve as a camera target, so each call overwrites the last position.
    /// </summary>
    private static Transform reusableHk;

    /// <summary>
    /// Order matters here: tag must be final before the lookups, and the lookups must run before
    /// ShouldBeInWorld reads them.
    /// </summary>
    private void Awake()
    {
        HideOpenTransform();

        if (tag == "gameObject")
        {
            tag = gameObject.name;
        }

        if (randomizeRotation)
        {
            // The integer Range gives a yaw from 0 to 179 degrees.
            transform.localEulerAngles = new Vector3(0, Random.Range(0, 180), 0);
        }

        discoveryItem = RegionData.DiscoveryItem_Data.Get(tag);

        discoveryObject = RegionData.DiscoveryObject.Get(tag);

        //going to hide the entire object if it is used


        if (!ShouldBeInWorld())
        {
            gameObject.SetActive(false);
            return;
        }

        if (discoveryObject.discoveryType == RegionData.DiscoveryObject.DiscoveryType.resource)
        {
            CollectableItem item = discoveryItem.Resource();

            GameObject mesh;


            // Clubhouse tokens use their first wild mesh; all other items use the general item
            // mesh.
            if (item.IsTaggedAs(ItemTag.clubhouseToken))
            {
                mesh = HelperMonkey.MakeMesh(item.wildMeshes[0], null);
            }
            else
            {
                mesh = HelperMonkey.MakeItemMesh(discoveryItem.Resource());
            }


            // The mesh is lifted half its world size above the pivot, then resized by height to
            // that size.
            float size = item.worldSizeMultiplier;

            mesh.transform.position = transform.position;
            mesh.transform.parent = transform;
            mesh.transform.position += Vector3.up * size * .5f;

            GraphicsLibrary.ResizeMesh(mesh.transform, mesh.GetComponent<MeshRenderer>(), RenderUIMesh.SizeAdjusterMethod.height, size);


            mesh.AddComponent<SpinAThing>().speed = 300;
        }
        else if (discoveryObject.discoveryType == RegionData.DiscoveryObject.DiscoveryType.container)
        {
            // A container with no resource returns here before the sparkle is created, so it gets
            // no sparkle.
            if (discoveryItem.Resource() == null) //probably not for us
            {
                return;
            }

            //don't spawn sparkle if it is empty
        }







        // Adds a sparkle only for unseen items whose date has arrived. InactiveDate may promote
        // the state as a side effect. Resources get sparkle C and every other type gets B.
        if (!discoveryItem.seen && !InactiveDate())
        {


            GameObject sparkle = DataLibrary.Get().sparklePrefabB;
            if (discoveryObject.discoveryType == RegionData.DiscoveryObject.DiscoveryType.resource)
            {
                sparkle = DataLibrary.Get().sparklePrefabC;
            }

            sp = Instantiate(sparkle) as GameObject;
            sp.transform.position = transform.position;
            sp.transform.parent = transform;
        }



    }

    /// <summary>
    /// A fixed distance of 1. Only resources ask the player to keep it, through specifyDistance.
    /// </summary>
    public NumberLibrary.MinMax GetStandDistance()
    {
        return new NumberLibrary.MinMax(1f, 1f);
    }

    public PlayerInteraction.StandRequirement GetStandRequirement()
    {
        switch (discoveryObject.discoveryType)
        {
            case RegionData.DiscoveryObject.DiscoveryType.discovery:

                return PlayerInteraction.StandRequirement.none;

            case RegionData.DiscoveryObject.DiscoveryType.resource:

                return PlayerInteraction.StandRequirement.specifyDistance;

            default:
                return PlayerInteraction.StandRequirement.none;
        }
    }

    #region IInteractable

    /// <summary>
    /// True while the container open and close coroutine runs. DetermineAction ignores input during
    /// that time, so the animation cannot restart midway.
    /// </summary>
    bool openingContainer;

    public void DetermineAction(PlayerInteraction i)
    {
        if (openingContainer)
        {
            return;
        }

        // A global toggle can turn off all pickups.
        if (!SystemToggle.Get().pickupStuff)
        {
            return;
        }

        // Every listed type queues the same OpenDiscovery, and resources also set the plant
        // animation. Any other type queues nothing.
        if (i.btnPress == 0)
        {


            switch (discoveryObject.discoveryType)
            {
                case RegionData.DiscoveryObject.DiscoveryType.discovery:

                    i.completeAction += OpenDiscovery;

                    break;
                case RegionData.DiscoveryObject.DiscoveryType.resource:

                    i.completeAction += OpenDiscovery;

                    i.animationTag = "plant";

                    break;
                case RegionData.DiscoveryObject.DiscoveryType.container:

                    i.completeAction += OpenDiscovery;

                    break;
                case RegionData.DiscoveryObject.DiscoveryType.comment:

                    i.completeAction += OpenDiscovery;

                    break;
                default:
                    break;
            }


        }
    }

    void OpenDiscovery(PlayerInteraction i)
    {
        // This one tag is tied to the printyPress town project. When the status equals the enum
        // default, nothing happens. While the project is available, a prompt to start it appears
        // instead of the object opening. Any other status falls through to a normal open.
        if (tag == "arah6")
        {
            var tpStatus = PrintyPressTownProject();


            if (tpStatus == default(TownProjectStatus))
            {
                return;
            }

            if (tpStatus == TownProjectStatus.available)
            {
                UIManager.I().GetPanel<UI_TinstleTaskInitiate>().Init(TownProjectTag.printyPress, transform, null);

                // BeginPrintyPressTP runs when the prompt's action fires.
                UI_TinstleTaskInitiate.instance.action += BeginPrintyPressTP;
                return;
            }

            //else just open the thing
                

        }

        OpenDiscovery();
    }

    void BeginPrintyPressTP()
    {
        TownProjectState.Get(TownProjectTag.printyPress).Begin();
    }


    TownProjectStatus PrintyPressTownProject()
    {
        TownProjectState state = TownProjectState.Get(TownProjectTag.printyPress);

        return state.Status;
    }



    /// <summary>
    /// doGive is true only on the first open of an item whose date has arrived. It gates marking
    /// the item seen, the statistics entry, the container reward, the sound and TriggerOthers. The
    /// action for the type runs on every open either way.
    /// </summary>
    void OpenDiscovery()
    {
        bool doGive = !discoveryItem.seen;


        if (InactiveDate())
            doGive = false;

        if (doGive)
        {
            discoveryItem.seen = true;

            ManagerSingleton<Statistics>.I().LogAction(ActionType.discovery);
        }

        if (sp)
        {
            NewAutoDestroy.Particles(sp, 0);
        }


        switch (discoveryObject.discoveryType)
        {
            case RegionData.DiscoveryObject.DiscoveryType.discovery:

                OpenDiscovery_Normal();

                break;
            case RegionData.DiscoveryObject.DiscoveryType.resource:

                CollectResource();

                break;
            case RegionData.DiscoveryObject.DiscoveryType.container:

                OpenContainer(doGive);

                break;
            case RegionData.DiscoveryObject.DiscoveryType.comment:

                // A comment speaks only the first of its texts, as the player's own thought.
                DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, discoveryObject.texts_obj[0]);

                break;
            default:
                break;
        }

        if (doGive)
        {
            AudioManager.I().PlaySequence(AudioLibrary.Get().discovery);

            TriggerOthers();
        }




    }

    #region CONTAINER
    void OpenContainer(bool doGiveItem)
    {
        Debug.Log("yeah " + doGiveItem);
        StartCoroutine(OpenContainer_R(doGiveItem));
    }

    /// <summary>
    /// Tweens the lid to the open pose over 0.3 s, waits 0.75 s and hands over the item if
    /// doGiveItem is set. It then tweens back to the pose saved on entry and clears
    /// openingContainer once both tweens have ended. container_open only supplies the target pose.
    /// </summary>
    IEnumerator OpenContainer_R(bool doGiveItem)
    {
        openingContainer = true;
        Vector3 origPos = container_closed.localPosition;
        Quaternion origRot = container_closed.localRotation;

        container_closed.ZKlocalRotationTo(container_open.localRotation, 0.3f).start();
        container_closed.ZKlocalPositionTo(container_open.localPosition, 0.3f).start();

        yield return new WaitForSeconds(0.75f);


        if (doGiveItem)
        {
            var item = discoveryItem.Resource();
            if (item != null)
            {
                InventoryManager.PlayerInventoryGetItem(item);
            }
        }

        ITween<Quaternion> t1 = container_closed.ZKlocalRotationTo(origRot, 0.3f);
        t1.start();
        ITween<Vector3> t2 = container_closed.ZKlocalPositionTo(origPos, 0.3f);
        t2.start();

        while (t1.isRunning() || t2.isRunning())
        {
            yield return null;
        }

        openingContainer = false;
    }
    #endregion

    #region DISCOVERY

    /// <summary>
    /// Opens the lore panel, snaps the camera to the mesh centre in the reading state, hides the
    /// player and enters the dialogue state. EndDiscovery undoes all of this once the panel has
    /// gone.
    /// </summary>
    void OpenDiscovery_Normal()
    {
        UIManager.I().GetPanel<UI_LoreItem>().Init(discoveryItem.GetDiscoveryObject(), FindMesh());

        CameraLerp.instance.ChangeTarget(CenterOfMesh(transform));
        CameraLerp.instance.SwitchState("readingASign2");
        CameraLerp.instance.InstantSnapToState();

        Player.BeInvisible();

        GameManager.I().TransitionState(GameManager.GameState.dialogue, 0);

        StartCoroutine(EndDiscovery());
    }

    /// <summary>
    /// FindMesh searches this object, not src. When no MeshRenderer is found, src itself is
    /// returned as the target.
    /// </summary>
    Transform CenterOfMesh(Transform src)
    {
        MeshRenderer mr = FindMesh();
        if (mr == null)
        {
            return src;
        }

        if (reusableHk == null)
        {
            reusableHk = new GameObject().transform;
        }

        reusableHk.position = mr.bounds.center;
        return reusableHk;
    }

    MeshRenderer FindMesh()
    {
        // Checks this object's own renderer first, then the first renderer among its children.
        MeshRenderer mr = transform.GetComponent<MeshRenderer>();

        if (mr == null)
        {
            mr = transform.GetComponentInChildren<MeshRenderer>();
        }
        return mr;
    }

    /// <summary>
    /// Gives the resource on every collection. The object shrinks away only if ShouldBeInWorld now
    /// says no, for example a non-permanent resource that OpenDiscovery has just marked seen.
    /// </summary>
    void CollectResource()
    {
        InventoryManager.PlayerInventoryGetItem(discoveryItem.Resource());

        if (!ShouldBeInWorld())
        {
            transform.ZKlocalScaleTo(Vector3.zero, 0.3f).start();
        }

        ManagerSingleton<Statistics>.I().LogAction_SpecificItem(ActionType.forageableCollected_specific, discoveryItem.Resource(), 1);

    }

    /// <summary>
    /// Tells every discovery in the library that this tag was seen, then calls Repeat on this
    /// object's record.
    /// </summary>
    void TriggerOthers()
    {

        for (int i = 0; i < DiscoveryLibrary.Get().discoveries.Length; i++)
        {
            DiscoveryLibrary.Get().discoveries[i].OtherItemSeen(this.tag);
        }

        discoveryObject.Repeat();
    }

    /// <summary>
    /// Polls every frame until the info dialog is closing or closed and the lore panel instance is
    /// null. It then restores the player's visibility, the camera and the normal game state.
    /// </summary>
    IEnumerator EndDiscovery()
    {

        while (!UI_InfoDialog.ClosingOrClosed() || UI_LoreItem.instance != null)
        {
            yield return null;
        }

        Player.BeVisible();
        CameraLerp.instance.ChangeTargetToPlayer();
        CameraLerp.instance.DefaultState();
        CameraLerp.instance.Zoom(1, true);
        CameraLerp.instance.InstantSnapToState();
        CameraLerp.instance.Zoom(-1, true);


        GameManager.I().TransitionState(GameManager.GameState.normal);


        // Shrinks away when the item no longer qualifies, such as a non-permanent discovery that
        // has now been seen.
        if (!ShouldBeInWorld())
        {
            transform.ZKlocalScaleTo(Vector3.zero, 0.3f).start();
        }
    }
    #endregion

    #endregion

    #region making sure item can or can't be in the scene / interacted
    /// <summary>
    /// Missing data, or a resource with no item, keeps the object out of the world. Permanent
    /// objects and containers stay regardless of whether they have been seen. Everything else
    /// defers to CanBeDiscovered.
    /// </summary>
    bool ShouldBeInWorld()
    {
        if (discoveryItem == null)
        {
            Debug.LogError("err");
            return false;
        }

        if (discoveryItem.GetDiscoveryObject() == null)
        {
            Debug.LogError("err");
            return false;
        }

        if (discoveryItem.GetDiscoveryObject().discoveryType == RegionData.DiscoveryObject.DiscoveryType.resource)
        {
            if (discoveryItem.Resource() == null)
            {
                return false;
            }
        }

        if (discoveryItem.GetDiscoveryObject().permanent)
        {
            return true;
        }

        if (discoveryItem.GetDiscoveryObject().discoveryType == RegionData.DiscoveryObject.DiscoveryType.container)
        {
            return true;
        }

        return CanBeDiscovered();
    }

    /// <summary>
    /// A non-permanent item stops qualifying once it has been seen. An activeIfDate item is
    /// promoted to active once its date has passed, and that change is written back to the record.
    /// Only active items qualify.
    /// </summary>
    public bool CanBeDiscovered()
    {
        if (discoveryItem == null)
        {
            return false;
        }

        if (discoveryObject.discoveryType == RegionData.DiscoveryObject.DiscoveryType.container)
        {
            if (discoveryItem.Resource() == null) //probably not for us
            {
                return false;
            }
        }

        if (!discoveryItem.GetDiscoveryObject().permanent)
        {
            if (discoveryItem.seen)
            {
                return false;
            }
        }


        if (discoveryItem.state == RegionData.DiscoveryItem_Data.ActiveState.activeIfDate)
        {
            if (discoveryItem.activeTime.HasPassed())
            {
                discoveryItem.state = RegionData.DiscoveryItem_Data.ActiveState.active;
            }
        }

        if (discoveryItem.state != RegionData.DiscoveryItem_Data.ActiveState.active)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Does the same date promotion as CanBeDiscovered and returns true for any state other than
    /// active, so calling it can change discoveryItem.state.
    /// </summary>
    public bool InactiveDate()
    {
        if (discoveryItem.state == RegionData.DiscoveryItem_Data.ActiveState.activeIfDate)
        {
            if (discoveryItem.activeTime.HasPassed())
            {
                discoveryItem.state = RegionData.DiscoveryItem_Data.ActiveState.active;
            }
        }


        if (discoveryItem.state != RegionData.DiscoveryItem_Data.ActiveState.active)
        {
            return true;
        }

        return false;
    }


    /// <summary>
    /// Adds the readOnlyOnce rule on top of ShouldBeInWorld. A permanent read-once object therefore
    /// stays in the world after being seen but can no longer be used.
    /// </summary>
    public bool CanBeInteractedWith()
    {
        if (discoveryItem == null)
        {
            return false;
        }
        
        if (discoveryItem.GetDiscoveryObject() == null)
        {
            return false;
        }


        if (discoveryObject.discoveryType == RegionData.DiscoveryObject.DiscoveryType.container)
        {
            if (discoveryItem.Resource() == null) //probably not for us
            {
                return false;
            }
        }

        if (discoveryItem.GetDiscoveryObject().readOnlyOnce)
        {
            if (discoveryItem.seen)
            {
                return false;
            }
        }

        return ShouldBeInWorld();
    }
    #endregion

    public string[] FetchHeaders()
    {
        return new string[0];
    }

    /// <summary>
    /// Hides the open-pose marker, which only serves as a tween target.
    /// </summary>
    void HideOpenTransform()
    {
        if (container_open != null)
        {
            container_open.gameObject.SetActive(false);
        }
    }
}
