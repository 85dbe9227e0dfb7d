using UnityEngine;
public static class JsonHelper
{
    public static T[] FromJson<T>(string json,bool wrapperMissing=false)
    {
        // JsonUtility cannot parse a top-level array, so a bare array is wrapped as
        // {"Items":[...]} before parsing.
        Wrapper<T> tmp = UnityEngine.JsonUtility.FromJson<Wrapper<T>>(wrapperMissing ? "{\"Items\":" + json + "}" : json);
        return tmp.Items;
    }

    public static string ToJson<T>(T[] array)
    {
        Wrapper<T> wrapper = new Wrapper<T>();
        wrapper.Items = array;
        return UnityEngine.JsonUtility.ToJson(wrapper, true);
    }

    public static string ToJson<T>(T[] array, bool prettyPrint, bool removeWrapperJson=false)
    {
        Wrapper<T> wrapper = new Wrapper<T>();
        wrapper.Items = array;
        string tmp = UnityEngine.JsonUtility.ToJson(wrapper, prettyPrint);
        if (removeWrapperJson)
        {
            // Cuts everything up to the colon after "Items" and from the closing brace on,
            // then trims the whitespace that pretty printing leaves around the array.
            int start = tmp.IndexOf(':') + 1;
            return tmp.Substring(start, tmp.LastIndexOf('}') - start).Trim();
        }
        return tmp;
    }

    [System.Serializable]
    private class Wrapper<T>
    {
        public T[] Items;
    }
}
