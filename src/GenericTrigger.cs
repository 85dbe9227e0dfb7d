/*
 * Fires triggerAction when the player enters any of a set of spherical zones, each centred on a
 * transform with half its world X scale as radius. triggered stays set until the player leaves
 * every zone, so the event fires once per entry.
 */
using UnityEngine;

public class GenericTrigger : MonoBehaviour {

    public Transform[] radii;

    [System.NonSerialized]
    public bool triggered; 

    public delegate void TriggerDelegate(); 

    public event TriggerDelegate triggerAction;

    public Transform sendBackHook;

    public bool thisForcesPlayerBack; 
    
    private void Start()
    {
        for(int i = 0; i < radii.Length;i++)
        {
            // The zone markers' renderers are hidden at start.
            Renderer r = radii[i].GetComponent<Renderer>();
            if (r != null)
                r.enabled = false;
        }
    }

    private void Update()
    {
        if (!triggered && PlayerIsInsideTrigger())
            Trigger(); 
        if (triggered && !PlayerIsInsideTrigger())
            UnTrigger(); 
    }
    void Trigger()
    {
        triggered = true; 

        if(thisForcesPlayerBack)
        {
            // With thisForcesPlayerBack the entry is marked as triggered but the event is not
            // raised.
            return; 
        }
        if (triggerAction != null)
            triggerAction(); 
    }
    void UnTrigger()
    {
        triggered = false; 
    }
    bool PlayerIsInsideTrigger()
    {
        if (Player.HasInstance == false)
            return false; 
        for(int i = 0; i < radii.Length;i++)
        {
            // A marker scaled 4 on X gives a 2-unit radius.
            if (Vector3.Distance(radii[i].transform.position, Player.instance.transform.position) < radii[i].lossyScale.x * .5f)
                return true; 
        }
        return false; 
    }
}
