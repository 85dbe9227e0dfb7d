/*
 * Reset rebuilds the display of a recipe's inputs. It destroys the earlier clumps and glimmy,
 * expands each item input into one entry per unit, and shuffles them. It then places one scaled,
 * randomly rotated mesh on each child slot of clumpsRoot. For example, an input of three stones
 * gives three stone entries.
 */
using System.Collections.Generic;
using UnityEngine;

public class GlimmyGlobeSpot : MonoBehaviour
{
    public Transform clumpsRoot;
    public GameObject bowl;

    public GameObject spawnedGlimmy;

    private List<GameObject> spawnedClumps;

    public void Reset(CraftingRecipe rec)
    {
        if (spawnedClumps != null)
        {
            foreach (var i in spawnedClumps)
            {
                Destroy(i);
            }
        }

        if (spawnedGlimmy != null)
        {
            Destroy(spawnedGlimmy);
            spawnedGlimmy = null;
        }

        bowl.SetActive(true);
        clumpsRoot.gameObject.SetActive(true);


        List<CollectableItem> clumpItems = new List<CollectableItem>();

        // Only inputs of the item type become clumps; all other input types are ignored.
        for (int i = 0; i < rec.inItems.Length; i++)
        {
            if (rec.inItems[i].type == CraftingRecipe.ProcessorRecipeItem.ItemType.item)
            {
                CollectableItem singlePartType = rec.inItems[i].itm;

                for (int j = 0; j < rec.inItems[i].amt; j++)
                {
                    clumpItems.Add(singlePartType);
                }
            }
        }

        HelperMonkey.RandomizeList(clumpItems); //JUST TO BE SURE

        // l counts placed clumps and picks the slot child; it advances only when a clump is
        // placed.
        int l = 0;
        spawnedClumps = new List<GameObject>();
        for (int i = 0; i < clumpItems.Count; i++)
        {
            if (HelperMonkey.OutOfRange(l, clumpsRoot.childCount))
            {
                continue;
            }

            GameObject clump = HelperMonkey.MakeMesh(clumpItems[i].GetMesh(), null);
            spawnedClumps.Add(clump);

            Vector3 size = clump.GetComponent<MeshRenderer>().bounds.size;
            float biggestAxis = size.magnitude;

            // Divides 2.5 by the diagonal of the clump's bounds, so a clump with a diagonal of 5
            // gets scale 0.5.
            clump.transform.localScale = Vector3.one * (1f / biggestAxis) * 2.5f;

            clump.transform.SetParent(clumpsRoot.GetChild(l), false);
            // A float range times 90 gives any angle from 0 to 360 degrees on each axis.
            clump.transform.localEulerAngles = new Vector3(Random.Range(0f, 4f) * 90f, Random.Range(0f, 4f) * 90f, Random.Range(0f, 4f) * 90f);
            l++;
        }
    }
}
