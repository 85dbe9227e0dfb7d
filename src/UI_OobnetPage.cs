/*
 * Base class for browser pages: canClose is checked by the modal before leaving, Init is the
 * virtual setup hook, and UpdateAddressBar writes the same text into the "addressBar" and
 * "addressBar_tab" children. Any exception from a missing child or component is swallowed.
 */
using UnityEngine;
using UnityEngine.Events;

public class UI_OobnetPage : UI_Panel
{
    public GameObject addressBarAndTab;

    public bool canClose = true;
    public virtual void Init()
    {
        
    }
    public void UpdateAddressBar(string text)
    {
        try
        {

            addressBarAndTab.transform.Find("addressBar").GetComponent<TMPro.TMP_Text>().text = text;
            addressBarAndTab.transform.Find("addressBar_tab").GetComponent<TMPro.TMP_Text>().text = text;
        }
        catch { }
    }
}
