/*
 * Keeps per-tag music state in trackStatuses, an array indexed by MusicTag value that is created
 * lazily, and drives transitions between tags. Each frame Update asks every track whether its loop
 * count has just reached a multiple of two. When it has, WhatShouldWeDo picks a remix, a new tag
 * from the scene's ambience, or nothing. TransitionToThisMusic stores the fade settings and starts
 * TransitionToNextMusic, which waits out running fades, fades the current tag out and then fades
 * the next one in through FadeRoutine. A separate lost-battle routine lowers the mixer's
 * musicPitch and later switches to battle results or silence.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.AddressableAssets;
using Stats;

//Keeps track of song progress and selects transitions
//Does not play sound

public class MusicManager : ManagerSingleton<MusicManager> {
    /// <summary>
    /// Compared with unscaled time, so resyncing keeps running while the game is paused.
    /// </summary>
    float lastSync;//when did we last sync all tracks
    /// <summary>
    /// When set, WhatShouldWeDo always returns -2 so the music never changes by itself, and
    /// TrackStatus gives new sources no mixer group.
    /// </summary>
    public bool justAudioToy;

    /// <summary>
    /// Slot (int)tag belongs to that tag and stays null until GetTrack loads it.
    /// </summary>
    public TrackStatus[] trackStatuses;

    /// <summary>
    /// Handles kept so CancelLostBattlePitchAndMusic can stop exactly these coroutines.
    /// </summary>
    IEnumerator mIELost;
    IEnumerator volFade;

    public void LostBattlePitchAndMusic(float fadeOutAfterSecs, bool xpIsEarned)
    {
        // Cancelling first means only one lost-battle routine runs at a time.
        CancelLostBattlePitchAndMusic();
        mIELost = LostBattlePitchAndMusicRoutine(fadeOutAfterSecs, xpIsEarned);
        StartCoroutine(mIELost);
    }
    public void CancelLostBattlePitchAndMusic()
    {
        // The pitch reset and the stopping of volFade happen only while a lost-battle routine is
        // recorded.
        if (mIELost != null)
        {
            StopCoroutine(mIELost);
            mIELost = null;
            Mixer().SetFloat("musicPitch", 1);

            if(volFade != null)
            {
                StopCoroutine(volFade);
                volFade = null;
            }
        }
    }

    public const float fadeSpeed = 0.5f;
    /// <summary>
    /// The pitch falls by 0.05 per real second, so going from 1 to 0.5 takes about 10 seconds. It
    /// uses unscaled time, so it still runs when the time scale is 0. The value is written after
    /// the yield, so the last value written can dip slightly below 0.5.
    /// </summary>
    IEnumerator LostBattlePitchAndMusicRoutine(float fadeOutAfterSecs, bool xpIsEarned){

        volFade = SpeedFadeOutVolumeRoutine(fadeOutAfterSecs, xpIsEarned);
        StartCoroutine(volFade);

        float val = 1;
        while (val > fadeSpeed)
        {
            val = val - (Time.unscaledDeltaTime * fadeSpeed * 0.1f);
            yield return null;
            Mixer().SetFloat("musicPitch", val);
        }
    }

    IEnumerator SpeedFadeOutVolumeRoutine(float fadeOutAfterSecs, bool didEarn)
    {
        yield return new WaitForSecondsRealtime(fadeOutAfterSecs);
        // Fade out 2 s, fade in 0 (clamped later to 0.01 s) and a 0.5 s delay. MusicTag.none fades
        // to silence.
        TransitionToThisMusic((didEarn ? AudioLibrary.Get().battleResults : MusicTag.none), 2, 0, fadeSpeed);
    }

    AudioMixer Mixer()
    {
        return ServiceSingleton<AudioManager>.I().audioMixer;
    }

    /// <summary>
    /// Stops every coroutine, destroys each stem's source object and releases each loaded asset
    /// through Addressables, then destroys the manager itself.
    /// </summary>
    public void ManualEnd()
    {
        StopAllCoroutines();
        for (int i = 0; i < trackStatuses.Length; i++)
        {
            if (trackStatuses[i] != null && trackStatuses[i].audioSources != null)
            {
                for (int j = 0; j < trackStatuses[i].audioSources.Length; j++)
                {
                    if(trackStatuses[i].audioSources[j] != null)
                        Destroy(trackStatuses[i].audioSources[j].gameObject);
                }

                Addressables.Release(trackStatuses[i].srcMat);
            }
        }
        Destroy(gameObject);
    }

    GameObject GetPrefab()
    {
        return AudioLibrary.Get().source2D;
    }

    void Update()
    {
        if (trackStatuses == null)
            return;

        CheckTracks();//loop them

        // Resyncs every 2 seconds because the stems drift from the master's sample clock over
        // time.
        if(Time.unscaledTime > lastSync + 2)//resync timing between tracks periodically
        {
            for (int i = 0; i < trackStatuses.Length; i++)
                if (trackStatuses[i] != null)
                    trackStatuses[i].SyncTracks();

            lastSync = Time.unscaledTime;
        }
    }

    void CheckTracks()
    {
        for (int i = 0; i < trackStatuses.Length; i++)
        {
            //check if this current track has finished its last loop (first track)
            if (trackStatuses[i] != null && trackStatuses[i].QueryLoopNow(2))
            {
                //we have hit the end, determine what the next track should be
                int nextTrackChosen = WhatShouldWeDo(i);
                // -2 keeps the current music, -1 remixes the same tag, and any other value is a
                // MusicTag to switch to.
                if(nextTrackChosen != -2)
                {
                    if(nextTrackChosen == -1)
                    {
                        trackStatuses[i].PlayRandomSet();//its just a remix
                    }
                    else
                    {
                        // Automatic changes use a 2 s fade out, a 3 s fade in and a 3 s delay.
                        TransitionToThisMusic((MusicTag)nextTrackChosen, 2, 3, 3);
                    }
                }
            }
        }
    }

    //returns
    //-1 if only remix same track using other remix set
    //-2 if this music keeps going
    int WhatShouldWeDo(int i)
    {
        if (justAudioToy)
            return -2;

        // Until a tag has run durationOfTrack seconds since its last Resume, it only switches to
        // another remix set.
        if (trackStatuses[i].TimeRunning() < AudioLibrary.Get().durationOfTrack)
            return -1;

        SceneTag ourscene = ServiceSingleton<GameManager>.I().WhatSceneAreWeIn();

        if (ourscene == SceneTag.notApplicable)
            return -1;

        MusicTag nextTrack = AudioLibrary.Get().GetAmbienceFor(ourscene).RandomMusicBecauseItsTime();


        // Picking the same tag would be ignored by TransitionToThisMusic, so it remixes instead.
        if (nextTrack == currentMusic || nextTrack == MusicTag.none)
            return -1;


        return (int)nextTrack;

    }

    public void BeginFadeout(int index)
    {
        // Uses the fade-out length stored by the latest TransitionToThisMusic call.
        float fadSpe = currentFadeOut;

        TrackStatus targ = trackStatuses[index];
        if (targ == null) return;//.. just in case
        StartCoroutine(FadeRoutine(targ, false, fadSpe, index));
    }

    public void BeginFadein(int index)
    {
        // MusicTag.none means silence, so there is nothing to fade in.
        if (index == (int)MusicTag.none)
            return;

        float fadSpe = currentFadeIn;
        float del = currentDelay;

        TrackStatus targ = trackStatuses[index];
        if (targ == null) return;//.. just in case

        StartCoroutine(FadeRoutine(targ, true, fadSpe, index, del));
    }

    bool fadingIn;
    bool fadingOut;

    /// <summary>
    /// direction true fades in and false fades out. The flags tell TransitionToNextMusic and
    /// TransitionToThisMusic that a fade is in progress.
    /// </summary>
    public IEnumerator FadeRoutine(TrackStatus track, bool direction, float fadeDuration, int index, float delay = 0)
    {
        if (direction)
            fadingIn = true;
        else
            fadingOut = true;

        // A fade in first rebuilds the sources, because Suspend destroyed them at the end of the
        // previous fade out.
        if(direction)
            track.Resume(GetPrefab());
        track.volume = direction ? 0 : 1;

        if (delay != 0)
            yield return new WaitForSecondsRealtime(delay);

        float startTime = Time.unscaledTime;
        float timeAsFactor = 0;
        while (timeAsFactor < 1)
        {
            var dur = Time.unscaledTime - startTime;
            timeAsFactor = dur / fadeDuration;
            // For example, over a 3 s fade in, the volume is 0.5 after 1.5 s. The final pass has a
            // factor of at least 1, so the volume ends at exactly the target.
            track.volume = Mathf.Lerp(direction ? 0 : 1, direction ? 1 : 0, timeAsFactor);
            track.ApplyMasterVolume();
            yield return null;
        }

        // Once silent, the faded-out track's sources are destroyed and playback is marked stopped.
        if(!direction)
            track.Suspend();

        fadingIn = false;
        fadingOut = false;
    }

    public MusicTag currentMusic;
    public MusicTag nextMusic;

    float currentFadeOut;
    float currentFadeIn;
    float currentDelay;

    /// <summary>
    /// Falls back to 120 when the track has no known BPM or the tag is none.
    /// </summary>
    public float currentBPM;
    //how far through the music are we? (in ratio)
    public float Progress()
    {
        if (currentMusic == MusicTag.none)
            return 0;

        // The master stem's last recorded sample over the first clip's length. For example, 22050
        // of 88200 samples gives 0.25.
        return trackStatuses[(int)currentMusic].masterSamples * 1f / (trackStatuses[(int)currentMusic].srcMat.clips[0].samples * 1f);
    }
    //returns a near-zero fade-in instead of srcFadein if music progress is zero
    public float NoFadeInIfMusicProgressIsZero(MusicTag tag, float srcFadein)
    {
        // 0.01 s is returned for a track that is missing or has advanced fewer than 10 samples, so
        // a track that has not really started comes in almost at once.
        if (trackStatuses == null || trackStatuses.Length == 0)
            return 0.01f;

        if (trackStatuses[(int)tag] == null)
            return 0.01f;


        if (trackStatuses[(int)tag].masterSamples < 10)
            return 0.01f;

        return srcFadein;
    }
    public void TransitionToThisMusic(MusicTag tag, float fadeOut = 0.5f, float fadeIn = 1.00f, float delay = 0)
    {
        // Only the playing tag is compared, so a request that repeats a pending nextMusic still
        // goes through.
        if (currentMusic == tag)
            return;

        if (ServiceSingleton<GameManager>.I().gameRunning)
            Statistics.I().LogAction_SpecificDetails(ActionType.heardMusic, (int)tag, 1);

        currentFadeOut = fadeOut;
        // The clamp keeps FadeRoutine from dividing by zero; a fade in of 0 becomes 0.01 s.
        currentFadeIn = Mathf.Clamp(fadeIn,0.01f,100);
        currentDelay = delay;
        nextMusic = tag;

        // Loading the track here creates its TrackStatus, which starts the master stem silently so
        // it is ready to fade in.
        GetTrack(tag);
 
        //get BPM
        currentBPM = tag == MusicTag.none ? 0 : GetTrack(tag).bpmIfKnown;
        if (currentBPM == 0)
            currentBPM = 120;

        //just to be sure...
        if (!fadingOut)
            StartCoroutine(TransitionToNextMusic());
    }

    public TrackStatus GetTrack(MusicTag tag)
    {
        if (tag == MusicTag.none)
            return null;

        if (trackStatuses == null || trackStatuses.Length == 0)
            trackStatuses = new TrackStatus[System.Enum.GetNames(typeof(MusicTag)).Length];

        // A track is rebuilt when its slot is empty or its source material was cleared.
        if (trackStatuses[(int)tag] == null || trackStatuses[(int)tag].srcMat == null)
        {
            MultiAudioTrack mat = AudioLibrary.Get().GetMultiTrack(tag);
            if (mat == null)
            {
                Debug.LogError("Failed to load track: " + tag.ToString());
                // Debug.Break pauses the editor; the TrackStatus is still built, and with a null
                // source its constructor sets nothing up.
                Debug.Break();
            }
            trackStatuses[(int)tag] = new TrackStatus(mat, GetPrefab());
        }

        return trackStatuses[(int)tag];
    }

    IEnumerator TransitionToNextMusic()
    {
        while (fadingIn || fadingOut)
        {
            yield return null;
        }

        if(currentMusic != MusicTag.none)
        {
            // The old tag must be fully faded out before currentMusic changes.
            BeginFadeout((int)currentMusic);
            while (fadingOut)
            {
                yield return null;
            }
        }

        currentMusic = nextMusic;

        // Clears any lost-battle pitch drop, so the new tag plays at normal pitch.
        CancelLostBattlePitchAndMusic();

        Mixer().SetFloat("musicPitch", 1);

        BeginFadein((int)nextMusic);
    }
}
