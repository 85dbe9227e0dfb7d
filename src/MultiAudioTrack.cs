/*
 * Soundtrack asset built from layered clips: PushClips wraps each clip as an AudioTrack, and each
 * entry in sets names a group of track indices.
 */
using UnityEngine;
using UnityEngine.Audio;

[CreateAssetMenu(menuName = "SoundTrack", fileName = "New SoundTrack")]
public class MultiAudioTrack : ScriptableObject {
    public AudioClip[] clips;
    [HideInInspector] public AudioTrack[] tracks;

    public AudioMixerGroup grp;

    public bool interior;

    public void PushClips() {
        tracks = new AudioTrack[clips.Length];
        for(int i = 0; i < clips.Length; i++) {
            // Every track is given the first clip's sample count, so all layers share one length.
            // An empty clips array produces an empty tracks array.
            tracks[i] = new AudioTrack(clips[i], clips[0].samples);
        }
    }

    public TrackSet[] sets;

    public void NewSet(int[] tracks) {
        TrackSet set = new TrackSet();
        set.tracks = tracks;
        set.setName = "unNamed";
        sets = HelperMonkey.NewPushToArray(sets, set);
    }

    public void DeleteSet(int set) {
        sets = HelperMonkey.RemoveFromArray(sets, set);
    }

    public float bpm_ifKnown;
}
