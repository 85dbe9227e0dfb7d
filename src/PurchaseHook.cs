/*
 * Marks shop display slots in the scene. The static hooks array is a shared cache that GetHooks
 * refills on every static call, either from the whole scene or from the children of one group
 * object. Get finds a slot by index and display type. FinishAll draws the no-sell mesh on
 * unoccupied slots and adds navigation obstacles to occupied ones, and ResetAll clears occupancy
 * and destroys every purchaseable item.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// for random items. to buy. yes.
/// </summary>
public class PurchaseHook : MonoBehaviour
{

    public enum Currency
    {
        gummies,
        frunbunsToken,
        mimpinsToken,
        peaksnubsToken,
        mossproutsToken,
        gember,
        candies,
        arcadeTickets,
        baubles
    }
    public bool occupied;
    public GameObject displayBoxIfApplicable;
    public static PurchaseHook[] hooks;
    public ShopInventory.PurchaseHookDat hookData;
    public Currency currency;
    public bool isDecorationItem;
    public Mesh noSellMesh;
    public bool makeObstacle;
    public Transform discountSignTransform;

    /// <summary>
    /// Return the PurchaseHook according to a given index and displayType
    /// </summary>
    /// <remarks>helper for store methods</remarks>
    public static PurchaseHook Get(PurchaseDisplayType displayType, int index, GameObject limitToGrp)
    {
        // The index comes from the second underscore-separated part of the object name with "hk"
        // removed; for example, a hook named shelf_hk3 yields 3. Every hook name therefore needs
        // an underscore.
        GetHooks(limitToGrp);
        for (int i = 0; i < hooks.Length; i++)
        {
            string[] substrings = hooks[i].gameObject.name.Split("_"[0]);
            string indexString = substrings[1].Replace("hk", "");
            int out_index = -1;
            // The first hook whose index matches decides the result: if its display type differs,
            // the method returns null instead of searching further.
            if (int.TryParse(indexString, out out_index) && index == out_index)
            {
                if (displayType == hooks[i].hookData.displayType)
                {
                    return hooks[i];
                }
                else
                {
                    Debug.Log("UHM PROBLEM!!");
                    return null;
                }
            }
        }
        return null;
    }

    public static void ResetAll()
    {
        // Occupancy is reset on hooks across the whole scene, not on a single group.
        GetHooks(null);
        for (int i = 0; i < hooks.Length; i++)
        {
            hooks[i].occupied = false;
        }
        // Destroys every purchaseable item in the scene, whatever group it is in.
        PurchaseableItem[] items = FindObjectsOfType<PurchaseableItem>();
        foreach (PurchaseableItem i in items)
        {
            Destroy(i.gameObject);
        }
    }

    /// <summary>
    /// What to do with occupied status after setting all items. ie, make it not for sale
    /// </summary>
    public static void FinishAll(GameObject limitToGrp)
    {
        GetHooks(limitToGrp);
        for (int i = 0; i < hooks.Length; i++)
        {
            if (!hooks[i].occupied)
            {
                hooks[i].RenderNoSell();
            }
            // Obstacles go only on occupied hooks that have makeObstacle set.
            if (hooks[i].makeObstacle && hooks[i].occupied)
            {
                hooks[i].MakeObstacle();
            }
        }
    }

    public static void GetHooks(GameObject limitToGrp)
    {
        hooks = limitToGrp == null ? FindObjectsOfType<PurchaseHook>() : limitToGrp.GetComponentsInChildren<PurchaseHook>(); ;
    }

    public void MakeObstacle()
    {
        // Requires at least one child; the obstacle is added to the first one.
        transform.GetChild(0).gameObject.AddComponent<NavMeshObstacle>();
    }

    void RenderNoSell()
    {
        if (noSellMesh == null)
        {
            return;
        }
        // Creates a separate mesh object placed at the hook's world position and rotation.
        GameObject g = HelperMonkey.MakeMesh(noSellMesh);
        g.transform.position = transform.position;
        g.transform.rotation = transform.rotation;
    }

    /// <summary>
    /// Strips any mesh filter and renderer from the hook object at load, so the hook itself draws
    /// nothing in play.
    /// </summary>
    private void Awake()
    {
        MeshFilter meshFilter = GetComponent<MeshFilter>();
        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();

        if (meshFilter != null)
        {
            Destroy(meshFilter);
        }

        if (meshRenderer != null)
        {
            Destroy(meshRenderer);
        }
    }
}
