/*
 * Keeps static copies of four managers fetched from the ServiceLocator, so other code can read
 * them without a lookup. The fields are filled by SetInstances, which runs when the locator
 * reports that initialization is complete. Until then each property returns null.
 */
using UnityEngine;
using LaundryBear;

public class Services : ServiceLocator
{

    private static DataManager sm_dataManager = null;
    public static DataManager DataManager
    {
        get
        {
            // Only returns the cached field; no lookup happens here.
            return sm_dataManager;
        }
    }

    private static AudioManager sm_audioManager = null;
    public static AudioManager AudioManager
    {
        get
        {
            return sm_audioManager;
        }
    }

    private static GameManager sm_gameManager = null;
    public static GameManager GameManager
    {
        get
        {
            return sm_gameManager;
        }
    }

    private static ServiceManager sm_serviceManager = null;
    public static ServiceManager ServiceManager
    {
        get
        {
            return sm_serviceManager;
        }
    }

    protected override void OnInitializationComplete()
    {
        // do all of your method calls that require the managers to be loaded then get called.
        SetInstances();
    }

    public void SetInstances()
    {
        // Each lookup writes straight into its static field, so calling this again refreshes all
        // four.
        ServiceLocator.TryGetService(out sm_dataManager);
        ServiceLocator.TryGetService(out sm_audioManager);
        ServiceLocator.TryGetService(out sm_gameManager);
        ServiceLocator.TryGetService(out sm_serviceManager);
    }


}
