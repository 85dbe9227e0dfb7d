/*
 * Holds the player's named animation clips and idle clips as serialized data, reached through
 * DataLibrary. GetClip finds a clip entry by name. The debug GUI lists every clip as a button that
 * plays it on the player.
 */
using UnityEngine;


public class PlayerAnimationLibrary : ScriptableObject
{
    [System.Serializable]
    public class AnimationClipHolder
    {
        public string name;
        public AnimationClip clip;
        public bool wholeBody;
        public float playbackMultiplier = 1;
        public bool snapback = true;
    }

    [System.Serializable]
    public class AnimationIdleHolder
    {
        public AnimationClip clip;
        public bool doSyncWithMusic;
        public float speedMultiplier;
    }

    public AnimationClipHolder[] playerClips;
    public AnimationIdleHolder[] playerIdles;
    public static PlayerAnimationLibrary Get()
    {
        return DataLibrary.Get().playerAnimationLibrary;
    }

    public AnimationClip[] clipsToAdd;
    public AnimatorOverrideController overrideController;

    /// <summary>
    /// Linear search that returns the first entry whose name matches exactly. A null or empty name
    /// returns null without logging. An unknown name logs an error and also returns null.
    /// </summary>
    public AnimationClipHolder GetClip(string clip)
    {
        if (clip == null || clip == "")
        {
            return null;
        }

        for (int i = 0; i < playerClips.Length; i++)
        {
            if (playerClips[i].name == clip)
            {
                return playerClips[i];
            }
        }
        Debug.LogError("could not find clip: " + clip);
        return null;
    }

    public static void Static_DebugGUI()
    {
        Get().DebugGUI();
    }
    /// <summary>
    /// Uses immediate-mode GUILayout, so it must run inside an OnGUI call. Each button passes the
    /// clip's name back to the player's PlayClip.
    /// </summary>
    public void DebugGUI()
    {
        foreach (var item in playerClips)
        {
            if (GUILayout.Button(item.name))
            {
                Player.instance.PA().PlayClip(item.name);
            }
        }
    }

    public string fruityGet;
    public string snapBranch;
    public string pickupTrashAnimation;
}
