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
            // Cuts the 9-character {"Items": prefix and the closing brace; with pretty printing
            // the leading whitespace and newlines make these offsets cut the text in a different
            // place.
            return tmp.Substring(9, tmp.Length - 10);
        }
        return tmp;
    }

    [System.Serializable]
    private class Wrapper<T>
    {
        public T[] Items;
    }
}
