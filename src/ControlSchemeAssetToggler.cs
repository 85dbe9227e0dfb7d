/*
 * Shows or hides something depending on whether the current control scheme appears in
 * disableIfNot, and re-evaluates on every scheme change. The delegate is subscribed in Awake and
 * removed only in OnDestroy, so an inactive object keeps reacting and can switch itself back on.
 * As the code reads, the GameObject is active only when the current scheme is in the list.
 * Alternatively, the listed components are enabled under that same condition or destroyed when it
 * fails.
 */
using UnityEngine;

public class ControlSchemeAssetToggler : MonoBehaviour
{
    //for determining whether or not to enable this based on disable criteria
    public DeveloperSettings.ControlScheme[] disableIfNot;

    //to disable it instead
    public bool componentsInstead;
    public bool toggleComponents;
    public Component[] components;

    public void Awake()
    {
        MetaManager.I().controlSwitchDelegate += Switch;
        Switch();
    }

    void OnDestroy()
    {
        MetaManager.I().controlSwitchDelegate -= Switch;
    }

    public void Switch()
    {
        if (this == null) { return; }
        bool enable = true;

        // enable stays true unless the current scheme matches an entry, and the loop stops at the
        // first match.
        for (int i = 0; i < disableIfNot.Length; i++)
        {
            if (disableIfNot[i] == MetaManager.I().ControlScheme())
            {
                enable = false;
                break;
            }
        }

        if (!componentsInstead)
        {
            gameObject.SetActive(!enable);
        }
        else
        {
            foreach (Component c in components)
            {
                if (toggleComponents)
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if(mb != null)
                    {
                        // Components that are not MonoBehaviours are skipped here, because only
                        // MonoBehaviour exposes enabled.
                        mb.enabled = !enable;
                    }
                }
                else
                {
                    // Destruction cannot be undone, so a later scheme switch does not bring these
                    // components back.
                    if (enable) { Destroy(c); }
                }
            }
        }
    }
}
