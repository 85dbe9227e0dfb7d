using UnityEngine;

public class NPC_Rhimy : MonoBehaviour
{
    [SerializeField]
    private GameObject[] coatObjs;

    void Awake()
    {
        // The coat is shown from the gotoRhimy story step onward.
        ToggleCoat(EventChain_TippyTop.GetES() >= EventChain_TippyTop.EventState.gotoRhimy);
    }

    public void ToggleCoat(bool enabled)
    {
        for (int i = 0; i < coatObjs.Length; i++)
        {
            coatObjs[i].SetActive(enabled);
        }
    }
}
