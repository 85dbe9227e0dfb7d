/*
 * Plays one legacy Animation clip from a start point given as a fraction of its length (offset).
 * The clip runs at a fixed speed, or at a speed scaled by the music BPM when syncToMusic is set;
 * objects with "boombox" in their name are switched to music sync in Start. Update restarts the
 * clip whenever the computed speed changes.
 */
using UnityEngine;

public class LegacyAnimationHelper : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        if (gameObject.name.ToLower().Contains("boombox")) {
			syncToMusic = true;
		}
		Play();
    }
	float lastKnownSpeed = 1;
	void Play() {
		animation[clipName].speed = PlaybackSpeed();
        animation[clipName].time = (offset * animation[clipName].length);
		lastKnownSpeed = PlaybackSpeed();
		animation.Play();
	}

	float PlaybackSpeed() {
		if (syncToMusic) {
			// Synced speed is clip length × playbackSpeed × BPM / 120. For example, a 2 s clip at
			// playbackSpeed 1 and 90 BPM plays at 2 × 0.75 = 1.5.
			return animation[clipName].length * playbackSpeed * (ManagerSingleton<MusicManager>.I().currentBPM / (float)120);
		}
		return playbackSpeed;
	}

    public float playbackSpeed = 1;
    public Animation animation;
    public float offset;
    public string clipName;
	public bool syncToMusic;

	// Update is called once per frame
	void Update()
	{
		// Play also resets time to the offset, so every tempo change restarts the clip from its
		// start point.
		if (PlaybackSpeed() != lastKnownSpeed) {
			Play();
		}
	}
}
