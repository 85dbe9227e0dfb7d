/*
 * A saveable record pairing a furniture tile object with a list of Vector3 points. The
 * parameterless constructor starts with an empty list. Save passes this instance to
 * ShopDisplayPoints_Save, and isImportantInstance always returns true.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ShopDisplayPoints : SaveableClass
{
    public TileStuff.TileObject_Furniture furnitureObject;
    public List<Vector3> accessablePoints;

    public ShopDisplayPoints(TileStuff.TileObject_Furniture item, List<Vector3> newPoints)
    {
        furnitureObject = item;
        accessablePoints = newPoints;
    }

    public ShopDisplayPoints()
    {
        accessablePoints = new List<Vector3>();
    }

    public int savedIndex { get; set; }

    public bool isSaved { get; set; }

    public bool isImportantInstance
    {
        get
        {
            return true;
        }
    }

    public void Save(OobSave.NewSaveManager saveManager)
    {
        new OobSave.ShopDisplayPoints_Save().Save(saveManager, this);
    }
}
