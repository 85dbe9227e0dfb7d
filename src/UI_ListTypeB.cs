/*
 * Pools clones of prefab under the prefab's parent, with disused holding one reuse flag per entry
 * in items. AddOne hands back the first object flagged disused, or instantiates a new one, and
 * activates it; SleepThis flags an object for reuse and optionally deactivates it.
 */
using System.Collections.Generic;
using UnityEngine;

public class UI_ListTypeB : MonoBehaviour
{
    public List<GameObject> items;
    List<bool> disused;
    public GameObject prefab;
    public bool disableDisused;

    private void Awake()
    {
        prefab.SetActive(false);
    }

    public GameObject AddOne()
    {
        int index = GetDisused();
        GameObject obj = null;
        if (index != -1)
        {
            obj = items[index];
        }

        if (obj == null)
        {
            obj = GetNew();
        }

        if (index != -1)
        {
            disused[index] = false;
        }

        obj.SetActive(true);

        return obj;
    }

    public void SleepThis(GameObject go)
    {
        // go must belong to items; IndexOf returns -1 otherwise and the list indexer throws.
        disused[items.IndexOf(go)] = true;

        if (disableDisused)
        {
            go.SetActive(false);
        }
    }

    GameObject GetNew()
    {
        GameObject obj = Instantiate(prefab);
        obj.transform.SetParent(prefab.transform.parent, false);
        // disused is only created here, alongside a fresh items list, which keeps both lists the
        // same length.
        if (items == null || items.Count == 0)
        {
            items = new List<GameObject>();
            disused = new List<bool>();
        }

        items.Add(obj);
        disused.Add(false);
        return obj;
    }

    int GetDisused()
    {
        if (items == null)
        {
            return -1;
        }

        for (int i = 0; i < items.Count; i++)
        {
            if (disused[i])
            {
                return i;
            }
        }

        return -1;
    }
}
