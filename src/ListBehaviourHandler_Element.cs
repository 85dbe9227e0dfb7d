using UnityEngine;

public class ListBehaviourHandler_Element : MonoBehaviour
{
    ListBehaviourHandler listIBelongTo;

    /// <summary>
    /// Must be called before Click, which dereferences the stored list.
    /// </summary>
    public void Init(ListBehaviourHandler lbh)
    {
        listIBelongTo = lbh;
    }

    // this is on ui clicked callback

     public void Click() 
    {
         listIBelongTo.Submit(gameObject); // this pass the gameobject clicked and handler board all the relevant information to the procedural handler
     }
}
