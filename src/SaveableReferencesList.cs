/*
 * Holds the registry of referenceable assets, reached through the DataManager service, and looks
 * them up by UUID or by subclass.
 */
using System.Collections.Generic;
using UnityEngine;

public class SaveableReferencesList : ScriptableObject
{
    public ReferenceableObject[] allData;
    public string[] allData_guids;

    public static SaveableReferencesList Get()
    {
        return ServiceSingleton<DataManager>.I().SaveRefs();
    }

    public ReferenceableObject GetObjectByUUID(string uuid)
    {
        // Linear scan returning the first UUID match; a miss is logged and yields null.
        for (int i = 0; i < allData.Length; i++)
        {
            if (allData[i].referenceUUID == uuid)
                return allData[i];
        }
        Debug.Log("couldn't find asset with uuid: " + uuid);
        return null;
    }

    internal T[] GetObjectsOfType<T>() where T : ReferenceableObject
    {
        List<T> found = new List<T>();
        for (int i = 0; i < allData.Length; i++)
        {
            // The as-cast yields null for entries of other types, so only T instances are kept, in
            // registry order.
            if ((ReferenceableObject)(allData[i] as T) != (ReferenceableObject)null)
                found.Add(allData[i] as T);
        }
        return found.ToArray();
    }
}
