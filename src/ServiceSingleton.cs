/*
 * Lazy singleton for services. I() reuses a T already registered with ServiceLocator, or adds one
 * through it. The cached instance is cleared on destroy, so a later I() looks it up again.
 */
using LaundryBear;
using System.Collections;
using UnityEngine;

public class ServiceSingleton<T> : MonoBehaviour where T : ServiceSingleton<T>, IService
{
    static bool hasInstance = false;
    static T sm_instance = null;

    public static T instance
    {
        get
        {
            if (hasInstance)
                return sm_instance;
            return null;
        }
    }

    public static T I()
    {
        if (hasInstance == false)
        {
            if (!ServiceLocator.TryGetService<T>(out sm_instance))
            {
                IEnumerator routine;
                sm_instance = Singleton<ServiceLocator>.Instance.AddService<T>(out routine);
                // Drains the setup enumerator within this call, so the service is fully set up
                // before I() returns.
                while (routine.MoveNext()) { }

                sm_instance.gameObject.name = typeof(T).ToString();
            }

            hasInstance = true;
        }

        return sm_instance;
    }

    protected virtual void OnDestroy()
    {
        sm_instance = null;
        hasInstance = false;
    }
}
