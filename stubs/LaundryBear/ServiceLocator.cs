// Stand-in for LaundryBear's service locator (IService, ServiceLocator, Singleton<T>), written from how src/ calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LaundryBear
{
    public interface IService
    {
        string Name { get; }
        ServiceLocator.ServiceInitializationStatus InitializationStatus { get; }
        IEnumerator Initialize();
    }

    /// <summary>
    /// The MonoBehaviour singleton of a scene: the object found in the scene, or a new one.
    /// </summary>
    public static class Singleton<T> where T : MonoBehaviour
    {
        static T s_instance;

        public static T Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = UnityEngine.Object.FindObjectOfType<T>();
                    if (s_instance == null) s_instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
                return s_instance;
            }
        }
    }

    /// <summary>
    /// Registers service objects (the IService components of a services prefab, or a component
    /// added by type), finds them by their class or any interface they implement, and initializes
    /// them in registration order. The registry lives on the locator object, which survives scene
    /// loads; destroying it clears the registry and the initialization listeners.
    /// </summary>
    public class ServiceLocator : MonoBehaviour
    {
        public enum ServiceInitializationStatus
        {
            NOT_INITIALIZED,
            INITIALIZING,
            INITIALIZED
        }

        sealed class Entry
        {
            public IService service;
            public GameObject prefab;
            public bool initStarted;
        }

        static ServiceLocator s_instance;
        readonly List<Entry> entries = new List<Entry>();
        ServiceInitializationStatus status = ServiceInitializationStatus.NOT_INITIALIZED;

        public static event Action ManagersInitializedEvent;

        public static ServiceLocator Instance
        {
            get
            {
                if (s_instance == null) s_instance = FindObjectOfType<ServiceLocator>();
                return s_instance;
            }
        }

        public static ServiceInitializationStatus IsInitialized
        {
            get
            {
                ServiceLocator locator = Instance;
                return locator == null ? ServiceInitializationStatus.NOT_INITIALIZED : locator.status;
            }
        }

        protected virtual void Awake()
        {
            if (s_instance != null && s_instance != this)
            {
                Destroy(gameObject);
                return;
            }
            s_instance = this;
            DontDestroyOnLoad(gameObject);
        }

        protected virtual void OnDestroy()
        {
            if (s_instance == this)
            {
                s_instance = null;
                ManagersInitializedEvent = null;
            }
        }

        protected virtual void OnInitializationComplete()
        {
        }

        /// <summary>
        /// Puts a copy of the services prefab under the locator and registers every IService on
        /// it, in component order.
        /// </summary>
        public void AddServicesGameObject(GameObject servicesPrefab)
        {
            if (servicesPrefab == null) return;
            GameObject go = Instantiate(servicesPrefab, transform);
            go.name = servicesPrefab.name;
            foreach (IService service in go.GetComponentsInChildren<IService>(true))
                Register(service, servicesPrefab);
        }

        /// <summary>
        /// Adds a T on a new child object and registers it. initRoutine runs its Initialize();
        /// if nobody runs it, Initialize() of the locator does.
        /// </summary>
        public T AddService<T>(out IEnumerator initRoutine) where T : MonoBehaviour, IService
        {
            var go = new GameObject(typeof(T).Name);
            go.transform.SetParent(transform, false);
            T service = go.AddComponent<T>();
            Entry entry = Register(service, null);
            initRoutine = RunInitialize(entry);
            return service;
        }

        Entry Register(IService service, GameObject prefab)
        {
            var entry = new Entry { service = service, prefab = prefab };
            entries.Add(entry);
            return entry;
        }

        static IEnumerator RunInitialize(Entry entry)
        {
            entry.initStarted = true;
            IEnumerator routine = entry.service.Initialize();
            if (routine == null) yield break;
            while (routine.MoveNext()) yield return routine.Current;
        }

        /// <summary>
        /// Runs each registered service's Initialize() in registration order (services added
        /// meanwhile included), then completes: status INITIALIZED, OnInitializationComplete(),
        /// ManagersInitializedEvent.
        /// </summary>
        public IEnumerator Initialize()
        {
            status = ServiceInitializationStatus.INITIALIZING;
            for (int i = 0; i < entries.Count; i++)
            {
                Entry entry = entries[i];
                if (entry.initStarted || IsGone(entry)) continue;
                IEnumerator routine = RunInitialize(entry);
                while (routine.MoveNext()) yield return routine.Current;
            }
            status = ServiceInitializationStatus.INITIALIZED;
            OnInitializationComplete();
            ManagersInitializedEvent?.Invoke();
        }

        static bool IsGone(Entry entry)
        {
            return entry.service is UnityEngine.Object o && o == null;
        }

        bool Find<T>(out T service)
        {
            for (int i = 0; i < entries.Count; i++)
            {
                if (IsGone(entries[i])) continue;
                if (entries[i].service is T t)
                {
                    service = t;
                    return true;
                }
            }
            service = default(T);
            return false;
        }

        public static T GetService<T>()
        {
            ServiceLocator locator = Instance;
            if (locator != null && locator.Find(out T service)) return service;
            Debug.LogWarning("ServiceLocator: no service of type " + typeof(T).Name);
            return default(T);
        }

        public static bool TryGetService<T>(out T service)
        {
            ServiceLocator locator = Instance;
            if (locator != null) return locator.Find(out service);
            service = default(T);
            return false;
        }

        /// <summary>
        /// Replaces the registered T with a fresh one (a new copy of the prefab it came from, or a
        /// new component) and yields the new service's initialization.
        /// </summary>
        public static IEnumerable<IEnumerator> ReloadService<T>() where T : MonoBehaviour, IService
        {
            ServiceLocator locator = Instance;
            if (locator == null) yield break;
            int index = locator.entries.FindIndex(e => !IsGone(e) && e.service is T);
            if (index < 0) yield break;

            Entry old = locator.entries[index];
            var oldComponent = (MonoBehaviour)old.service;
            GameObject oldObject = oldComponent.gameObject;
            bool sharesObject = locator.entries.Exists(e => e != old && !IsGone(e) && e.service is MonoBehaviour m && m.gameObject == oldObject);

            T fresh;
            if (old.prefab != null)
            {
                GameObject go = Instantiate(old.prefab, locator.transform);
                go.name = old.prefab.name;
                fresh = go.GetComponentInChildren<T>(true);
                foreach (IService other in go.GetComponentsInChildren<IService>(true))
                    if (!ReferenceEquals(other, fresh)) DestroyImmediate((MonoBehaviour)other);
            }
            else
            {
                var go = new GameObject(typeof(T).Name);
                go.transform.SetParent(locator.transform, false);
                fresh = go.AddComponent<T>();
            }

            if (sharesObject) DestroyImmediate(oldComponent);
            else DestroyImmediate(oldObject);

            var entry = new Entry { service = fresh, prefab = old.prefab };
            locator.entries[index] = entry;
            yield return RunInitialize(entry);
        }
    }
}
