/*
 * Saves ShopDisplayPoints as an index to its furniture object and an array copy of its list of
 * points, and rebuilds that list on load. A null list stays null in the record. On load a null
 * array leaves the target's accessablePoints as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace OobSave
{
    [Serializable]
    public class ShopDisplayPoints_Save : SaveyDavey
    {
        public int furnitureObject;
        public Vector3[] accessablePoints;

        public override void Save(NewSaveManager sm, SaveableClass source)
        {
            if (source.isSaved)
                return;

            var thisdata = source as ShopDisplayPoints;

            this.furnitureObject = sm.GetSaved(thisdata.furnitureObject);
            // ToArray copies the List<Vector3> into a new array, so later changes to the live list
            // do not alter the record.
            this.accessablePoints = thisdata.accessablePoints == null ? default : thisdata.accessablePoints.ToArray();
            thisdata.savedIndex = sm.SaveThis(SD().listOfShopDisplayPoints, this);
            sm.LogSavedFile(source);
        }

        public override void Load(SaveableClass d = default)
        {
            if (isLoaded)
                return;

            var data = d as ShopDisplayPoints;
            if (data == null)
                data = new ShopDisplayPoints();

            data.furnitureObject = SM().GetLoadedObject<TileStuff.TileObject_Furniture, TileStuffTileObject_Furniture_Save>(this.furnitureObject, SD().listOfTileStuffTileObject_Furniture);

            if (this.accessablePoints != default)
            {
                // A new list is built from the array, because the live type holds a List<Vector3>.
                data.accessablePoints = new List<Vector3>();
                for (int i = 0; i < this.accessablePoints.Length; i++)
                {
                    data.accessablePoints.Add(this.accessablePoints[i]);
                }
            }

            this.loaded = data;
            isLoaded = true;

        }
    }
}
