/*
 * Holds dialogue gesture and idle animation entries, reached through a static cache filled once
 * from NPCLibrary and then reused, so a replaced library asset is not picked up later.
 */
using UnityEngine;

public class DialogueGestureLibrary : ScriptableObject
{
    public static DialogueGestureLibrary cache;

    public static DialogueGestureLibrary Get() {
        if(cache == null) {
            cache = NPCLibrary.Get().gestureLib;
        }
        return cache;
    }

    public Gesture[] gestures;
    public Gesture[] idles;

    [System.Serializable] public class Gesture {

        public string name;
        public AnimationClip clip;
        public bool upperBodyOnly;
        public bool disallowHeadLook;
        public int index;

        /// <summary>
        /// Gives "index: name" only when name equals the DialogueGesture enum name for index, and
        /// an empty string otherwise.
        /// </summary>
        public override string ToString() {
            string defaultName = ((DialogueGroup.DialogueGesture)index).ToString();
            if(name == defaultName)return index.ToString() + ": " + name;
            return "";
        }
    }
    /// <summary>
    /// Exact name match over gestures only; idles are not searched, and null comes back when
    /// nothing matches.
    /// </summary>
    public Gesture GetGestureByName(string gestureName) {
        foreach(Gesture g in gestures) {
            if(g.name == gestureName)return g;
        }

        return null;
    }
}
