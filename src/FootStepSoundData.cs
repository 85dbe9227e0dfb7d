/*
 * Asset pairing a movement mode with footstep contexts, each linking an id and foot tag to sounds.
 */
using UnityEngine;


[CreateAssetMenu(menuName = "Foot step data")]
public class FootStepSoundData : ScriptableObject
{
    public MoveMode move;
    public FootStepSoundContext[] footstepContexts;
}

[System.Serializable]
public class FootStepSoundContext
{
    public string id = "";
    public FootTag footTag;
    public AudioProperties[] sounds;
}
