/*
 * Holds playback state for one multi-track piece of music: a looping AudioSource per stem, a
 * toggle per stem, a shared volume and a loop counter. Stem 0 is the master and keeps playing even
 * when silent, so its timeSamples act as the clock. QueryLoopNow counts the master's wraps, and
 * Sync places every other stem at an offset from that clock. Sets from the source pick which stems
 * are on. Suspend destroys the sources, and Resume rebuilds them at the saved master position.
 */
using UnityEngine;
using System.Collections.Generic;
using Stats;

[System.Serializable]
public class TrackStatus {
    public bool brandNew = true;

    /// <summary>
    /// Last master sample seen by QueryLoopNow; wrap detection, Progress and Resume all depend on
    /// it.
    /// </summary>
    public int masterSamples;
    public int loops;

    public float volume;

    public bool currentlyPlaying;

    public AudioSource[] audioSources;
    public bool[] toggled;
    public MultiAudioTrack srcMat;
    float timeBegan;

    public float bpmIfKnown = 0;

    //For sets

    public List<int> setQueue;

    public TrackStatus(MultiAudioTrack sr, GameObject pref)
    {
        // With a null source the object stays empty: no arrays are allocated and no set is
        // applied.
        if (sr == null)
            return;

        bpmIfKnown = sr.bpm_ifKnown;

        srcMat = sr;
        Begin(sr, pref);
        // Set 0 decides which stems sound at first.
        PlaySet(0);
    }

    public void SyncTracks()
    {
        if (!currentlyPlaying)
            return;

        for (int i = 0; i < toggled.Length; i++)
        {
            if(toggled[i])
                Sync(i);
        }
    }

    public void Suspend()
    {
        currentlyPlaying = false;

        // toggled and audioSources are allocated with the same length in Begin. Destroyed sources
        // compare equal to null, so CreateAudioSource rebuilds them on Resume.
        for (int i = 0; i < toggled.Length; i++)
        {
            if(audioSources[i] != null)
                GameObject.Destroy(audioSources[i].gameObject);
        }
    }

    public void Resume(GameObject pref)
    {
        timeBegan = Time.unscaledTime;

        currentlyPlaying = true;

        for (int i = 0; i < toggled.Length; i++)
        {
            CreateAudioSource(pref, i);
            Toggled(i);
            // The master is repositioned while handling index 0, before later stems call Sync, so
            // they line up with the restored position.
            if (i == 0)//master
                audioSources[i].timeSamples = masterSamples;
        }
    }

    public float TimeRunning()
    {
        // Measured from the last Resume; before any Resume timeBegan is 0, giving seconds since
        // startup.
        return Time.unscaledTime - timeBegan;
    }

    public void CreateAudioSource(GameObject pref, int index)
    { 
        if (audioSources == null || audioSources.Length == 0)
            return;

        if (audioSources[index] != null)
            return;

        audioSources[index] = GameObject.Instantiate(pref).GetComponent<AudioSource>();
        audioSources[index].clip = srcMat.clips[index];
        audioSources[index].loop = true;
        // In audio-toy mode there is no mixer group, so the source plays directly.
        audioSources[index].outputAudioMixerGroup = ManagerSingleton<MusicManager>.I().justAudioToy ? null : srcMat.grp;
        audioSources[index].volume = 0;

        // Sources survive scene loads, so music keeps playing across scenes.
        GameObject.DontDestroyOnLoad(audioSources[index].gameObject);

        if (index == 0)//start master
        {
            audioSources[index].Play();
        }
    }

    public void Begin(MultiAudioTrack mat, GameObject pref)
    {
        if (currentlyPlaying)
            return;

        srcMat = mat;
        currentlyPlaying = false;
        volume = 0;

        audioSources = new AudioSource[mat.tracks.Length];

        toggled = new bool[mat.tracks.Length];

        for (int i = 0; i < audioSources.Length; i++)
        {
            CreateAudioSource(pref, i);
            toggled[i] = false;
            Toggled(i);
        }

        SyncTracks();
    }

    public void Sync(int index)
    {
        if (index == 0)
            return;

        //beat count
        int loopthis = loops % srcMat.tracks[index].loops;
        int dum = srcMat.tracks[0].samples * loopthis;
        dum = dum + audioSources[0].timeSamples;
        audioSources[index].timeSamples = dum;
    }

    public void Toggled(int index)
    {
        if (toggled[index])
        {
            audioSources[index].Play();
            Sync(index);
            audioSources[index].volume = volume;
            return;
        }
        else
        {
            // A disabled master keeps playing silently so the clock never stops; other disabled
            // stems are stopped.
            if(index == 0)//if master
                audioSources[index].Play();//keep time for when needed

            else
                audioSources[index].Stop();//save RAM

            audioSources[index].volume = 0;
        }
    }

    public void DoToggle(int index)
    {
        toggled[index] = !toggled[index];
        Toggled(index);
    }

    /// <summary>
    /// A wrap is detected when the master's position falls below the last recorded one. The call
    /// returns true when the wrap count reaches a multiple of loopAmt, so frequent calls are needed
    /// for wraps to be seen.
    /// </summary>
    public bool QueryLoopNow(int loopAmt)
    {
        if (!currentlyPlaying)
            return false;

        if (audioSources[0] == null)
            return false;

        bool did = false;

        int currentSample = audioSources[0].timeSamples;
        //if the track looped itself..
        if (currentSample < masterSamples)
        {
            loops += 1;
            if (loops % loopAmt == 0)
                did = true;
        }
        masterSamples = currentSample;

        return did;
    }

    public void ApplyMasterVolume()
    {
        for (int i = 0; i < audioSources.Length; i++)
        {
            // Untoggled stems stay at 0 whatever the master volume.
            if (audioSources[i] != null && toggled[i])
                audioSources[i].volume = volume;
        }
    }

    public void PlayRandomSet()
    {
        // The upper bound of the int Random.Range is exclusive, so any set index can come up.
        PlaySet(Random.Range(0, srcMat.sets.Length));
    }

    public void PlaySet(int index)
    {
        var set = srcMat.sets[index];

        PlaySet(set);
    }
    public void PlaySet(TrackSet set)
    {
        for (int i = 0; i < toggled.Length; i++)
        {
            bool switchb = false;
            // A stem is on when the set lists it. Only stems whose state changes are toggled, so
            // stems already playing are not restarted.
            for (int j = 0; j < set.tracks.Length; j++)
            {
                if(set.tracks[j] == i)
                {
                    switchb = true;
                    break;
                }
            }

            if(toggled[i] != switchb)
            {
                toggled[i] = switchb;
                Toggled(i);
            }


        }

        // Aligns the newly enabled stems to the master clock.
        SyncTracks();
    }

}
