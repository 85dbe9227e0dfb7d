/*
 * Holds one booth pose's body clip and frozen face settings.
 */
using UnityEngine;

public class PhotoBoothPoseGrp : MonoBehaviour {
    public AnimationClip humanClip;
    public int brow;
    public FaceData.MouthType mouth;
    public FaceData.EyeType eye;

}
