using UnityEngine;

public class NPC_Rhimy : MonoBehaviour
{
    [SerializeField]
    private GameObject[] coatObjs;

    void Awake()
    {
        // The coat is shown from the rhimy story step onward.
        ToggleCoat(EventChain_TippyTop.GetES() >= EventChain_TippyTop.EventState.rhimy);
    }

    public void ToggleCoat(bool enabled)
    {
        for (int i = 0; i < coatObjs.Length; i++)
        {
            coatObjs[i].SetActive(enabled);
        }
    }
}
