/*
 * Holds a list of animation clips with playback speeds for each rig type. GetClips returns the
 * list for a rig; an unlisted rig type logs an error and returns null, which callers must handle.
 */
using UnityEngine;

public class BattleMoveAnimationQueue : ScriptableObject
{
    [System.Serializable]
    public class AnimationQueueClip
    {
        public AnimationClip clip;
        public float speed;
    }

    public AnimationQueueClip[] stubby;

    public AnimationQueueClip[] longLeg;

    public AnimationQueueClip[] quadStack;

    public AnimationQueueClip[] GetClips(OobletSpeciesData.RigType rigType)
    {
        switch (rigType)
        {
            case OobletSpeciesData.RigType.stubbyBoy:
                return stubby;
            case OobletSpeciesData.RigType.longLeg:
                return longLeg;
            case OobletSpeciesData.RigType.quadStack:
                return quadStack;
        }
        Debug.LogError("No rig type found");
        return null;
    }
}
