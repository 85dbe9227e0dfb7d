using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
#if !DISABLESTEAMWORKS && !AUDIODEMO
using Steamworks;
#endif
using LaundryBear;
using UnityEngine.Audio;
using System.Collections;
using UnityEngine.ResourceManagement.AsyncOperations;

public class AudioManager : ServiceSingleton<AudioManager>, IService
{
    [SerializeField] private AudioLibrary audioLib;
    public static Dictionary<int, float> LastTimeAudioPlayed = new Dictionary<int, float>();
    public AudioLibrary AudioLibrary { get { return audioLib; } }
    public AudioMixer audioMixer;
    List<AudioSource> srcPool;
    public string Name => "Audio Manager";
    public ServiceLocator.ServiceInitializationStatus InitializationStatus { get; private set; }

    public IEnumerator Initialize()
    {
        InitializationStatus = ServiceLocator.ServiceInitializationStatus.INITIALIZING;

        AsyncOperationHandle<AudioLibrary> request = Addressables.LoadAssetAsync<AudioLibrary>("Assets/Data/Libraries/AudioLibrary.asset");
        yield return request;
        audioLib = request.Result;

        InitializationStatus = ServiceLocator.ServiceInitializationStatus.INITIALIZED;
    }

    public void ResetInstanceVariables()
    {
        LastTimeAudioPlayed = new Dictionary<int, float>();
        srcPool = null;
        lastPlop = 0;
        lowPass = 0;
        highpass = 0;
        musicVolume = 0;
        mDelayedSources = new HashSet<int>();
        lastJibber = 0;
    }

    internal static void DebugGUI()
    {
        if (instance == null) { GUILayout.Box("no instance of this class exists yet"); return; }

        instance.DebugGUII();
    }

    void DebugGUII()
    {
        //buttons to play all the character voices, for the character animate moment
        if (GUILayout.Button("play all ooblet voices")) { StartCoroutine(Debug_PlayAllOobletVoices()); }
        if (GUILayout.Button("play all npc voices")) { StartCoroutine(Debug_PlayAllNPCVoices()); }

        selStrings = Enum.GetNames(typeof(MusicTag));
        // Draw a vertical toolbar
        GUILayout.BeginVertical();
        selGridInt = GUILayout.SelectionGrid(selGridInt, selStrings, 5);
        if (GUILayout.Button("Play Selected Music"))
        {
            Debug.Log("You chose " + selStrings[selGridInt]);
            MusicManager.I().TransitionToThisMusic((MusicTag)selGridInt,.5f);
        }
        GUILayout.EndVertical();

    }

    int selGridInt = 0;
    string[] selStrings;

    System.Collections.IEnumerator Debug_PlayAllNPCVoices()
    {
        //start at 1 because there is no 0 npc
        for (int i = 1; i < AudioLibrary.Get().voices.Length; i++)
        {
            for (int j = 0; j < AudioLibrary.Get().voices[i].collection.Length; j++)
            {
                AudioLibrary.Get().voices[i].collection[j].Play();
                yield return new WaitForSeconds(1.7f);
            }
        }
    }

    System.Collections.IEnumerator Debug_PlayAllOobletVoices()
    {
        for (int i = 0; i < AudioLibrary.Get().newOobletJibberish.Length; i++)
        {
            AudioLibrary.Get().newOobletJibberish[i].Play();
            yield return new WaitForSeconds(1f);
        }
    }

    float lastPlop = 0f;
    public void PlayPlop()
    {
        if (Time.time < lastPlop + .1f) { return; }
        lastPlop = Time.time;
        Play2D(audioLib.RandomPlop());
    }

    public void PlayBipBip()
    {
        Play2D(audioLib.bipbipbip);
    }

    public void PlayClick()
    {
        Play2D(audioLib.click);
    }

    public void PlayWoosh()
    {
        Play2D(audioLib.woosh);
    }

    public void PlayChirp()
    {
        Play2D(audioLib.chirp);
    }

    public void PlayPlunk()
    {
        Play2D(audioLib.plunk);
    }

    public static AudioSource Play3DClip(AudioProperties ap, Vector3 pos, float volMulitplier = 1, float pitchMultiplier = 1)
    {
        if (ap.rejectOffscreen && HelperMonkey.PositionIsOnScreen(pos) == false) { return null; }
        return AudioManager.I().Play3D(ap, pos, volMulitplier, pitchMultiplier);
    }

    public static AudioSource Play2DClip(AudioProperties ap)
    {
        return AudioManager.I().Play2D(ap);
    }

    float lowPass;
    float highpass;
    float musicVolume;

    public const int dayTimeVolume = -5;
    public const int nightTimeVolume = -15;
    public const float musicFadeTime = 1;

    private void Update()
    {
        if (!MetaManager.UserPrefsAreLoaded())
        {
            audioMixer.SetFloat("userMusicVolume", LogScaledVol(0f));
            audioMixer.SetFloat("userSFXVolume", LogScaledVol(0f));
        }

        if (InitializationStatus != ServiceLocator.ServiceInitializationStatus.INITIALIZED || ServiceLocator.IsInitialized != ServiceLocator.ServiceInitializationStatus.INITIALIZED) { return; }

        lowPass = Mathf.Lerp(lowPass, (UIManager.ShouldLowpass()) ? 0f : -80f, Time.unscaledDeltaTime * 3);
        highpass = Mathf.Lerp(highpass, ShouldHighpass() ? 0f : -80f, Time.unscaledDeltaTime * 3);

        musicVolume = dayTimeVolume;

        audioMixer.SetFloat("lowPassAmount", lowPass);
        audioMixer.SetFloat("highPassAmount", highpass);
        audioMixer.SetFloat("musicVolume", musicVolume);
    }

    bool SleepyMusic()
    {
        if (MusicManager.instance != null &&
            MusicManager.instance.currentMusic == MusicTag.sleepy
            )
        {
            return true;
        }
        return false;
    }

    public static float LogScaledVol(float vol)
    {
        if (vol == 0) { return -80f; }
        return Mathf.Log10(vol) * 20;
    }

    public float GetMusicVolume()
    {
        return musicVolume;
    }

    bool ShouldHighpass()
    {
        if (GameManager.I().currentState == GameManager.GameState.cutscene || GameManager.I().currentState == GameManager.GameState.battle || GameManager.I().currentState == GameManager.GameState.cutscene_noFrame)
        {
            return false;
        }

        if (UIManager.ShouldLowpass()) { return false; }

        if (GameManager.I().WhatSceneAreWeIn() == SceneTag.playerShop)
        {
            //PLAYER SHOP:
            if (PlayerShopManager.I().shopIsOpen)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        else
        {
            if (LightingSystem.instance != null && LightingSystem.instance.Interior()) { return true; }
        }

        return false;
    }

    public AudioSource Play3D(AudioProperties ap, Vector3 position, float additionalVolumeMultiplier = 1, float additionalPitchMultiplier = 1)
    {
        if (ap.disable) { return null; }
        AudioSource src = GetSrc(true);
        src.clip = ap.clip;
        src.loop = ap.loop;
        src.maxDistance = 30;

        src.volume = ap.volume * additionalVolumeMultiplier;
        src.gameObject.transform.position = position;
        src.outputAudioMixerGroup = ap.grp;
        src.pitch = ap.GetPitch() * additionalPitchMultiplier;

        src.Play();
        OnAudioPlayed(ap);
        return src;
    }

    public void Play3D_SrcSupplied(AudioProperties ap, AudioSource src, float additionalVolumeMultiplier = 1, float additionalPitchMultiplier = 1)
    {
        if (ap.disable) { return; }
        if (src == null) { return; }
        src.clip = ap.clip;
        src.loop = ap.loop;
        src.maxDistance = 30;

        src.volume = ap.volume * additionalVolumeMultiplier;
        src.outputAudioMixerGroup = ap.grp;
        src.pitch = ap.GetPitch() * additionalPitchMultiplier;

        src.Play();
        OnAudioPlayed(ap);
    }

    public AudioSource Play2D_SrcSupplied(AudioSource src, AudioProperties ap, float additionalVolumeMultiplier, float additionalPitchMultiplier)
    {
        if (ap.disable) { return null; }
        src.clip = ap.clip;
        src.volume = ap.volume * additionalVolumeMultiplier;
        src.loop = ap.loop;
        src.outputAudioMixerGroup = ap.grp;
        src.spatialBlend = 0;
        src.pitch = ap.GetPitch() * additionalPitchMultiplier;
        if (ap.delay == 0) { src.Play(); }
        else { PlayWithDelay(src, ap.delay); }

        RequireALH(ap.loopPoint, ap.loopPoint_end, src);
        OnAudioPlayed(ap);
        return src;
    }

    void OnAudioPlayed(AudioProperties ap)
    {
        int id = ap.GetID();

        if (!LastTimeAudioPlayed.ContainsKey(id))
        {
            LastTimeAudioPlayed.Add(id, 0);
        }

        LastTimeAudioPlayed[id] = Time.time;
    }

    public AudioSource Play2D(AudioProperties ap, float additionalVolumeMultiplier=1, float additionalPitchMultiplier = 1)
    {
        if (ap.disable) { return null; }
        AudioSource src = GetSrc(false);
        return Play2D_SrcSupplied(src, ap, additionalVolumeMultiplier, additionalPitchMultiplier);
    }

    HashSet<int> mDelayedSources = new HashSet<int>();

    void PlayWithDelay(AudioSource src, float delay)
    {
        StartCoroutine(PlayWithDelayRoutine(src, delay));
    }

    IEnumerator PlayWithDelayRoutine(AudioSource src, float delay)
    {
        int id = src.GetInstanceID();
        mDelayedSources.Add(id);

        yield return new WaitForSecondsRealtime(delay);

        mDelayedSources.Remove(id);
        src.Play();
    }

    void RequireALH(int loopPoint, int loopPoint_end, AudioSource src)
    {
        bool required = loopPoint > 0;
        AudioLoopHelper alh = src.GetComponent<AudioLoopHelper>();
        if (alh == null)
        {
            if (required)
            {
                alh = src.gameObject.AddComponent<AudioLoopHelper>();
            }
        }
        else
        {
            if (!required)
            {
                Destroy(alh);
            }
        }

        if (required)
        {
            src.loop = false;
            alh.loopPoint = loopPoint;
            alh.samplesChoppedOffEnd = loopPoint_end;
        }
    }

    float lastJibber = 0;
    public void MobletJibberish(bool newOrOld=true)
    {
        if (Time.unscaledTime < lastJibber + .1f) { return; }
        lastJibber = Time.unscaledTime;
        Play2D(audioLib.RandomOobletJibber());
    }

    public void PlayByVoiceTag(AudioLibrary.VoiceTag tag)
    {
        AudioProperties ap = audioLib.JibberByVoiceTag(tag);
        Play2D(ap);
    }

    public void PlayByVoiceTag_3D(AudioLibrary.VoiceTag tag, Vector3 position, float volMulti = 1)
    {
        AudioProperties ap = audioLib.JibberByVoiceTag(tag);
        Play2D(ap);
    }

    AudioSource GetSrc(bool spatialMode)
    {
        if (srcPool == null) { return NewSrc(spatialMode); }
        for (int i = 0; i < srcPool.Count; i++)
        {
            if (srcPool[i] != null && srcPool[i].transform.parent != null) { continue; }

            if (srcPool[i] == null)
            {
                // this can happen when a scene unloads...:
                return ReplaceDestroyedSrc(i, spatialMode);
            }

            int id = srcPool[i].GetInstanceID();

            if (srcPool[i].isPlaying == false && mDelayedSources.Contains(id) == false)
            {
                if (SpatialMatch(spatialMode, srcPool[i]))
                {
                    return srcPool[i];
                }
            }
        }

        return NewSrc(spatialMode);
    }

    AudioSource ReplaceDestroyedSrc(int index, bool spatialMode)
    {
        AudioSource src = null;
        if (spatialMode == true)
        {
            src = New3DSrc();
        }
        else
        {
            src = New2DSrc();
        }

        srcPool[index] = src;
        return src;
    }

    AudioSource NewSrc(bool spatialMode, bool doPool = true)
    {
        AudioSource NewInstance = null;
        if (spatialMode == true)
        {
            NewInstance = New3DSrc();
        }
        else
        {
            NewInstance = New2DSrc();
        }

        if (!doPool) { return NewInstance; }

        if (srcPool == null) { srcPool = new List<AudioSource>(); }
        srcPool.Add(NewInstance);
        return NewInstance;
    }

    public AudioSource UnPooled2D()
    {
        return NewSrc(false, false);
    }
    
    bool SpatialMatch(bool spatialMode, AudioSource src)
    {
        if (spatialMode)
        {
            if (src.spatialBlend > .1)
            {
                //3d
                //match
                return true;
            }
        }
        else
        {
            if (src.spatialBlend < .1) { return true; } //2d
        }

        return false;
    }

    AudioSource New3DSrc()
    {
        return Instantiate(audioLib.source3D).GetComponent<AudioSource>();
    }

    AudioSource New2DSrc()
    {
        return Instantiate(audioLib.source2D).GetComponent<AudioSource>();
    }

    public void PlaySequence3D(AudioSequence seq, Vector3 pos)
    {
        if (seq == null) { return; }
        StartCoroutine(SequenceRoutine(seq, true, pos));
    }

    public void PlaySequence(AudioSequence seq)
    {
        if (seq == null) { return; }
        StartCoroutine(SequenceRoutine(seq, false, Vector3.zero));
    }

    public IEnumerator SequenceRoutine(AudioSequence seq, bool threedee, Vector3 pos)
    {
        for (int i = 0; i < seq.loop; i++)
        {
            for (int j = 0; j < seq.chain.Length; j++)
            {
                yield return new WaitForSecondsRealtime(seq.timing[j]);

                if (threedee)
                {
                    AudioSource src = Play3D(seq.chain[j], pos, seq.volumeMultiplierForChain, seq.pitchMultiplierForChain);
                    if (seq.overrideDistance) { src.maxDistance = seq.distanceOverride; }
                }
                else
                {
                    Play2D(seq.chain[j], seq.volumeMultiplierForChain, seq.pitchMultiplierForChain);
                }


            }
            yield return new WaitForSecondsRealtime(seq.timeBetweenLoops);
        }
    }

    public void PlayRepeating_Increase(AudioProperties clip, float repeat, float incRate, int numberOfTimes)
    {
        StartCoroutine(PlayRepeating_Increase_Routine(clip, repeat, incRate, numberOfTimes));
    }

    IEnumerator PlayRepeating_Increase_Routine(AudioProperties clip, float repeat, float incRate, int numberOfTimes)
    {
        float pitch = 1;
        for (int i = 0; i < numberOfTimes; i++)
        {
            pitch += incRate;
            AudioManager.I().Play2D(clip, 1, pitch);
            yield return new WaitForSecondsRealtime(repeat);
        }
    }
}
