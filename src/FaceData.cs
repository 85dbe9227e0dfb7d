/*
 * Stores a character's face parts as mesh-and-transform entries for mouths, eyebrows and eyes,
 * plus the face routines used for conversation, neutral and emotion states. The two enums name the
 * eye and mouth slots that FaceRoutine sequences refer to.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class FaceData : ScriptableObject
{
    public MeshTransform[] mouths;
    [System.Serializable] public class MeshTransform {
        public Mesh mesh;
        public Vector3 localPosition;
        public Vector3 localEulerAngles;
        /// <summary>
        /// A single uniform scale, defaulting to 1 so new entries keep the mesh size.
        /// </summary>
        public float localScale = 1;
    }
    public MeshTransform[] eyebrows;
    public MeshTransform[] eyes;

    [FormerlySerializedAs("frownyFace")] public FaceRoutine conversationRoutine;
    [FormerlySerializedAs("normalFace")] public FaceRoutine neutralRoutine;


    public string replaceThis;
    public string withThis;

    public FaceRoutine[] emotion;


    public GameObject replacementHelper_forEyesAndMouths;

    /// <summary>
    /// Six eye slots and sixteen mouth slots, named by number.
    /// </summary>
    public enum EyeType {
        eye0, eye1, eye2, eye3, eye4, eye5
    }

    public enum MouthType {
        mouth0, mouth1, mouth2, mouth3, mouth4, mouth5, mouth6, mouth7, 
        mouth8, mouth9, mouth10, mouth11, mouth12, mouth13, mouth14, mouth15
    }
}
