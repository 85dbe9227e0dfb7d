/*
 * Lazy singleton base for MonoBehaviour managers. I() first searches the scene for a T; if none
 * exists, it creates a GameObject named after T, adds the component, and runs Init and then
 * SingletonBehaviour. SingletonBehaviour keeps the object across scene loads when Persistent is
 * true, and removes it with an error if more than one T exists. OnDestroy clears the cache so the
 * next I() searches again.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class ManagerSingleton<T> : MonoBehaviour where T : ManagerSingleton<T>
{
    static T sm_instance = null;
    static bool hasInstance = false;

    protected virtual bool Persistent
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Returns the cached value without searching or creating, so it is null until I() has run.
    /// </summary>
    public static T instance { get
        {
            return sm_instance;
        } }
    public static bool HasInstance { get { return hasInstance; } }

    public static T I()
    {
        if (hasInstance == false)
        {
            // An instance found in the scene is cached as is; I() does not call Init or
            // SingletonBehaviour on it.
            sm_instance = FindObjectOfType<T>();

            if (sm_instance == null)
            {
                SceneManager.GetActiveScene();
                GameObject go = new GameObject();
                go.name = typeof(T).ToString();
                sm_instance = go.AddComponent<T>();

                hasInstance = sm_instance != null;
                
                sm_instance.Init();
                sm_instance.SingletonBehaviour();
            }
            else
                hasInstance = true;
        }

        return sm_instance;
    }

    protected virtual void Init()
    {

    }

    protected virtual void SingletonBehaviour()
    {
        if (Persistent == true)
        {
            DontDestroyOnLoad(this.gameObject);
        }

        // The count includes this object. With two instances, the one running this check destroys
        // its own GameObject.
        if(GameObject.FindObjectsOfType<T>().Length != 1)
        {
            Destroy(gameObject);
            Debug.LogError("multi instance error - " + (this != null && GetType() != null ? GetType().ToString() : "unknown"));
            OobletsExceptionDisplayer.OobletsException("multi instance error - " + (this != null && GetType() != null ? GetType().ToString() : "unknown"), null, false, true, "instanceErr", true, true);
        }
    }

    protected virtual void OnDestroy()
    {
        sm_instance = null;
        hasInstance = false;
    }
}
