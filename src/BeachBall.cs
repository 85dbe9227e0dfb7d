/*
 * Spins a NavMeshAgent-driven ball's visual child from the agent's velocity and slowly bleeds that
 * velocity off. LateUpdate records the last moving velocity, which Update then damps toward zero.
 * Picking the ball up turns it into an inventory item and removes it.
 */
using UnityEngine;
using UnityEngine.AI;

public class BeachBall : MonoBehaviour, IInteractable
{
    public Transform child;
    public NavMeshAgent agent;

    public float slowSpeed = 1f;
    public const float rotateSpeed = 3f;

    public Vector3 lastVelocity;

    public bool disallowPickup;

    private void Awake()
    {
        child.transform.localEulerAngles = new Vector3(
            Random.Range(0f, 180f)
            , Random.Range(0f, 180f)
            , Random.Range(0f, 180f)
            );
    }

    void Update()
    {
        child.Rotate(VelToRot() * rotateSpeed);
        // This overrides the agent only after it has lost speed since the recorded velocity,
        // easing from that velocity toward zero; with deltaTime 0.02 and slowSpeed 1 the agent
        // keeps 98% of it.
        if(lastVelocity.magnitude > agent.velocity.magnitude)
        {
            agent.velocity = Vector3.Lerp(lastVelocity, Vector3.zero, Time.deltaTime * slowSpeed);
        }
    }

    Vector3 VelToRot()
    {
        return new Vector3( agent.velocity.z, agent.velocity.y, agent.velocity.x);
    }

    private void LateUpdate()
    {
        // Stationary frames are skipped, so lastVelocity keeps the last moving value.
        if(agent.velocity.magnitude > 0) { lastVelocity = agent.velocity; }
    }

    public void DetermineAction(PlayerInteraction i)
    {
       if(i.btnPress == 0)
        {
            i.completeAction += PickUp;
        }
        
    }

    void PickUp(PlayerInteraction i)
    {
        InventoryManager.PlayerInventoryGetItem(FullItemLibrary.Get().GetItemByUUID("edf9c1bff94e07249b124ee81a10fee5"), true, 0, 1);
        GetComponent<InWorldProp>().PlayerRemoved();
        Destroy(this.gameObject);
    }

    public bool CanBeInteractedWith()
    {
        return disallowPickup == false;
    }

    public string[] FetchHeaders()
    {
        return new string[0];
    }
}
