/*
 * The shop's register as an interactable. Button 0 checks out the customer at the head of
 * PlayerShopManager's checkout queue, button 1 opens the weekly events panel and button 2 the
 * upgrade catalog. Checkout paths the player to goIntoHere, switches to the ringing-up camera and
 * enters the cutscene state. PlayerRingUpAnim then pauses the customer's wait, opens the shopping
 * tooltip with the checkout time and plays the till clip. Update shows the indicator only while a
 * customer is waiting outside cutscenes, and the mesh follows the ring-up boost level.
 */
using System.Collections;
using UnityEngine;

public class ShopRegisterInteractor : MonoBehaviour, IInteractable
{
    [SerializeField]
    public Transform goIntoHere;
    public GameObject registerIndicator;

    [Header("UpgradeMeshes")]
    public Mesh baseMesh;
    public Mesh tierOneMesh;
    public Mesh tierTwoMesh;
    public Mesh tierThreeMesh;

    /// <summary>
    /// Seconds the player may spend walking to the till before being teleported.
    /// </summary>
    float maxwalkTime = 3;

    public CameraSetting ringingUpCustomer;

    public bool CanBeInteractedWith()
    {
        return true;
    }

    public NumberLibrary.MinMax GetStandDistance()
    {
        return new NumberLibrary.MinMax(1, 1);
    }

    public PlayerInteraction.StandRequirement GetStandRequirement()
    {
        return PlayerInteraction.StandRequirement.none;
    }

    /// <summary>
    /// Only the head of the queue is checked. If that customer is not WaitingToCheckout, this
    /// returns null even when later customers are.
    /// </summary>
    public CustomerState GetWaitingCustomer()
    {
        if (ManagerSingleton<PlayerShopManager>.I().peopleInShop != null &&
            ManagerSingleton<PlayerShopManager>.I().checkoutQueue != null &&
            ManagerSingleton<PlayerShopManager>.I().checkoutQueue.Count > 0 &&
            ManagerSingleton<PlayerShopManager>.I().checkoutQueue[0].purchaseState == CustomerState.PurchaseState.WaitingToCheckout)
        {
            return ManagerSingleton<PlayerShopManager>.I().checkoutQueue[0];
        }

        return null;
    }

    public string[] FetchHeaders()
    {
        return new string[0];
    }

    public void DetermineAction(PlayerInteraction i)
    {
        if (i.btnPress == 0) //Interact
        {

            if (GetWaitingCustomer() != null)
            {
                i.completeAction += CheckoutCustomer;
            }
            else
            {
                i.completeAction += NoCustomer;
            }
        }

        if (i.btnPress == 1) //ContextAction
        {
            i.completeAction += CheckEvents;
        }

        if (i.btnPress == 2) //Pickup
        {
            i.completeAction += CheckUpgrades;
        }

    }

    /// <summary>
    /// The base time scaled by the manager's multiplier, for example 4 × 0.5 = 2 seconds.
    /// </summary>
    public float CheckoutTime()
    {
        return PlayerShopLibrary.Get().checkoutBaseTime  *  ManagerSingleton<PlayerShopManager>.I().RegisterTimeMultiplier();
    }

    public void CheckoutCustomer(PlayerInteraction i)
    {
        CustomerState customer = GetWaitingCustomer();
        // The customer is looked up again when the action completes, since the queue checked in
        // DetermineAction may have changed.
        if (customer == null)
        {
            NoCustomer(i);
            return;
        }

        Player.instance.SetPathTargetWithFixedOrientation(goIntoHere.position, goIntoHere.position + goIntoHere.forward);

        CameraLerp.InstantSwitch(this.transform, ringingUpCustomer);
        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene);
        StartCoroutine(PlayerRingUpAnim(customer));
    }
    public IEnumerator PlayerRingUpAnim(CustomerState waitingCustomer)
    {
        waitingCustomer.pauseWaitTime = true;

        float timer = 0;
        // Distance ignores height. The timer is checked after each yield, so the player is
        // teleported on the first frame after maxwalkTime has passed.
        while (HelperMonkey.FlattenedDistance(Player.instance.transform.position, goIntoHere.transform.position) > 0.2f)
        {
            timer += Time.deltaTime;

            yield return null;

            if (timer >= maxwalkTime)
            {
                Player.instance.Teleport(goIntoHere.transform);
                break;
            }
        }

        float checkoutTime = CheckoutTime();

        ManagerSingleton<UIManager>.I().GetPanel<UI_ShoppingTooltip>().Init(checkoutTime, waitingCustomer);

        Player.instance.PA().PlayClip("ringingUpTill");

        // CheckoutTime is read again here, and the idle animation is restored 0.1 s before that
        // time ends.
        yield return new WaitForSeconds(CheckoutTime()-0.1f);
        Player.instance.PA().OverrideIdleAnimation(GraphicsLibrary.Get().standardPlayerIdle);

    }


    public void NoCustomer(PlayerInteraction i)
    {
        
    }

    public void CheckEvents(PlayerInteraction i)
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_WeeklyEvents>().Init();
    }

    public void CheckUpgrades(PlayerInteraction i)
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_PlayerShopCatalog>().Init();
    }

    public void Update()
    {
        // && binds tighter than ||, so the indicator is hidden during any cutscene, or when it is
        // shown but no customer is waiting.
        if(registerIndicator.activeSelf && GetWaitingCustomer() == null || ServiceSingleton<GameManager>.I().currentState == GameManager.GameState.cutscene)
        {
            registerIndicator.SetActive(false);
        }
        if (!registerIndicator.activeSelf && GetWaitingCustomer() != null && ServiceSingleton<GameManager>.I().currentState != GameManager.GameState.cutscene)
        {
            registerIndicator.SetActive(true);
        }
    }

    public void LateUpdate()
    {
        // Runs after Update so that the indicator faces the main camera every frame.
        registerIndicator.transform.LookAt(Camera.main.transform);
    }

    public void Start()
    {
        UpdateModel();
    }

    public void UpdateModel()
    {
        Mesh meshVersion = null;
        // Boost levels 0 to 3 pick a mesh. Any other value leaves null, which clears the
        // MeshFilter's mesh.
        switch (ManagerSingleton<PlayerShopManager>.I().ringupBoostLvl)
        {
            case 0:
                meshVersion = baseMesh;
                break;
            case 1:
                meshVersion = tierOneMesh;
                break;
            case 2:
                meshVersion = tierTwoMesh;
                break;
            case 3:
                meshVersion = tierThreeMesh;
                break;
            default:
                break;
        }


        this.GetComponent<MeshFilter>().mesh = meshVersion;
    }
}
