using System;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;
using System.Text.RegularExpressions;
public static class HelperMonkeyStatic
{

    /// <summary>
    /// Copies every writable property and every field declared on the target's exact runtime type
    /// onto target; members inherited from base types are skipped because of DeclaredOnly.
    /// </summary>
    public static T GetCopyOf<T>(this Component target, T source) where T : Component
    {
        Type type = target.GetType();
        // only works for same component. 
        if (type != source.GetType())
            return null;

        BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
        var propertyInfos = type.GetProperties(flags);
        foreach (var info in propertyInfos)
        {
            if (!info.CanWrite)
                continue;
            // Some component properties throw when set or read, so each property copy is attempted
            // on its own and failures are ignored.
            try
            {
                info.SetValue(target, info.GetValue(source, null), null);
            }
            catch { } // In case of NotImplementedException being thrown. For some reason specifying that exception didn't seem to catch it, so I didn't catch anything specific.
        }

        var fieldInfos = type.GetFields(flags);
        foreach (var finfo in fieldInfos)
        {
            // Fields are copied without a try, so any exception here aborts the copy partway
            // through.
            finfo.SetValue(target, finfo.GetValue(source));
        }

        return target as T;
    }

    public static T AddComponent<T>(this GameObject go, T sourceComponent) where T : Component
    {
        // The new component starts with defaults, then takes the source's declared values.
        Component newComp = go.AddComponent<T>();
        return newComp.GetCopyOf(sourceComponent);
    }

    /// <summary>
    ///  Search down the hierarchy for a child that contains a specific name
    /// </summary>
    /// <param name="root">where to start</param>
    /// <param name="searchPatterns">patterns to search for.</param>
    /// <param name="result">result, if found</param>
    /// <returns></returns>
    public static bool ChildSearch(this Transform root, out Transform result, params string[] searchPatterns)
    {
        // Returns the first match in depth-first order, or null with false when nothing matches.
        Transform[] tmp;
        bool foundAny = ChildSearch(root, out tmp, searchPatterns);
        if (foundAny)
        {
            result = tmp[0];
            return foundAny;
        }
        result = null;
        return foundAny;
    }
    /// <summary>
    ///  Search down the hierarchy for all children that contain a any specific name in the list of search patterns
    /// </summary>
    /// <param name="root">where to start</param>
    /// <param name="searchPatterns">patterns to search for.</param>
    /// <param name="results">results, if found</param>
    /// <returns></returns>
    public static bool ChildSearch(this Transform root, out Transform[] results, params string[] searchPatterns)
    {
        // Declared first and assigned after so the lambda can call itself.
        Action<Transform> recursiveSearch = null; // https://stackoverflow.com/questions/9326973/c-sharp-local-function
        List<Transform> tmp = new List<Transform>();

        bool foundAny = false;
        recursiveSearch = (tr) =>
        {
            int maxTransform = tr.childCount;

            for (int t = 0; t < maxTransform; t++)
            {
                Transform child = tr.GetChild(t);
                for (int sp = 0; sp < searchPatterns.Length; sp++)
                {
                    // Each pattern is a regular expression matched anywhere in the name, so "Arm"
                    // also matches "LeftArm".
                    if (Regex.Match(child.name, searchPatterns[sp]).Success)
                    {
                        foundAny = true;
                        tmp.Add(child);
                        // One hit is enough; break stops a child being added twice when several
                        // patterns match.
                        break;
                    }

                }
                // Recursion continues under matched children too, so nested matches are returned
                // as well; the root itself is never tested.
                recursiveSearch(child);// no else; we want to keep searching
            }
        };

        recursiveSearch(root);
        results = tmp.ToArray();
        return foundAny;
    }
}
