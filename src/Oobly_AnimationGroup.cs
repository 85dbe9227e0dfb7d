/*
 * Maps each ooblet rig type (stubbyBoy, longLeg, quadStack) to the animation data for that rig.
 * The data is a single clip and a dance speed multiplier per rig, a pool of clips picked at random
 * per rig, and per-joint position and rotation offsets. Callers pass a RigType and get the
 * matching field back. Rig types outside the three named ones get a default: empty, a multiplier
 * of 1, a null clip, or a logged error.
 */
using System;
using UnityEngine;

[Serializable]
public class OobletAnimationGroup
{
    public bool isDance; //dance have a random
    public float danceMultiplier = 1;
    public float long_danceMultiplier = 1;
    public float quad_danceMultiplier = 1;

    public AnimationClip stubby;
    public AnimationClip longleg;
    public AnimationClip quadstack;

    public AnimationClip Stubby()
    {
        return stubby;
    }

    public AnimationClip Longleg()
    {
        return longleg;
    }

    public AnimationClip Quadstack()
    {
        return quadstack;
    }

    /// <summary>
    /// True when the clip for the given rig is unassigned, and also for any other rig type, so an
    /// unknown rig reads the same as "no clip".
    /// </summary>
    public bool isEmpty(OobletSpeciesData.RigType rigType)
    {
        if(rigType == OobletSpeciesData.RigType.stubbyBoy)
        {
            return stubby == null;
        }
        else if (rigType == OobletSpeciesData.RigType.longLeg)
        {
            return longleg == null;
        }
        else if (rigType == OobletSpeciesData.RigType.quadStack)
        {
            return quadstack == null;
        }
        return true;
    }

    /// <summary>
    /// The stubby rig uses the unprefixed danceMultiplier field. Any other rig type gets 1, which
    /// leaves speed unchanged.
    /// </summary>
    public float DanceMultiplier(OobletSpeciesData.RigType rigType)
    {
        if(rigType == OobletSpeciesData.RigType.stubbyBoy)
        {
            return danceMultiplier;
        }
        else if (rigType == OobletSpeciesData.RigType.longLeg)
        {
            return long_danceMultiplier;
        }
        else if (rigType == OobletSpeciesData.RigType.quadStack)
        {
            return quad_danceMultiplier;
        }
        return 1;
    }

    /// <summary>
    /// Returns null both for an unassigned clip and for a rig type outside the three handled ones.
    /// </summary>
    public AnimationClip Get(OobletSpeciesData.RigType rigType, OobletSpecies species = OobletSpecies.none)
    {
        AnimationClip a = null;

        if (rigType == OobletSpeciesData.RigType.stubbyBoy)
        {
            a = Stubby();
        }
        else if (rigType == OobletSpeciesData.RigType.longLeg)
        {
            a = Longleg();
        }
        else if (rigType == OobletSpeciesData.RigType.quadStack)
        {
            a = Quadstack();
        }
        return a;
    }
}

[Serializable]
public class OobletAnimationArray
{
    

    public AnimationClip[] stubby;
    public AnimationClip[] longleg;
    public AnimationClip[] quadstack;

    /// <summary>
    /// Picks uniformly from the rig's array, because Unity's integer Random.Range excludes its max:
    /// with 4 clips the index is 0 to 3. The chosen array needs at least one clip, since Range(0,
    /// 0) returns 0 and indexing an empty array throws.
    /// </summary>
    public AnimationClip Get(OobletSpeciesData.RigType rigType)
    {
        if (rigType == OobletSpeciesData.RigType.stubbyBoy)
        {
            return stubby[UnityEngine.Random.Range(0, stubby.Length)];
        }
        else if (rigType == OobletSpeciesData.RigType.longLeg)
        {
            return longleg[UnityEngine.Random.Range(0, longleg.Length)];
        }
        else if (rigType == OobletSpeciesData.RigType.quadStack)
        {
            return quadstack[UnityEngine.Random.Range(0, quadstack.Length)];
        }

        Debug.LogError("No rig type found");
        return null;
    }
}

[Serializable]
public class OobletJointAnimOffset
{
    public bool jointExists;
    public Vector3 positionMultiplier;
    public float rotationMultiplier;
    public Vector3 positionOffset;
    public Vector3 rotationOffset;
    public Quaternion RotationOffsetQuaternion { get; private set; }

    /// <summary>
    /// RotationOffsetQuaternion keeps its default value until this runs. Call it after
    /// rotationOffset is set or changed, and before the property is read.
    /// </summary>
    public void CalculateQuaternion()
    {
        RotationOffsetQuaternion = Quaternion.Euler(rotationOffset);
    }
}
