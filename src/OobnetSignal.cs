/*
 * Shows Oobnet signal bars as particle systems, one bar per active tower. Start counts active
 * towers and lights that many bars, or one fewer while any of five quest chains is at
 * runToBadgetownTower, so that bar can later be animated in by AddBar through BlinkNewBar. A tower
 * counts as active if its lever is flipped in the current scene or its quest or town project has
 * advanced far enough. BootRoutine chains the new-bar animation, a done sound, a particle shutdown
 * and the computer screen's bootup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OobnetSignal : MonoBehaviour
{
    public ParticleSystem[] signalParticles;
    public Texture2D[] barTextures;

    public ParticleSystem blinkParticle;
    public ParticleSystem backgroundParticle;

    [Header("Other Particles")]
    public ParticleSystem lineParticles;
    public ParticleSystem flashParticles;

    [Header("Boot Settings")]
    public ComputerScreenController screenController;
    public AudioSequence internetDoneSequence;
    public AudioSequence barIncreaseNoise;

    [Header("Debug Info")]
    public bool[] towerStates;

    private void Start()
    {
        int activeTowerNum = GetActiveTowerNum();
        bool isTurningOnBarState = IsTurningOnBarState();
        // For example, with 3 active towers in a turning-on state, 2 bars light here and the third
        // is left for BlinkNewBar.
        SetBarsOn(true, isTurningOnBarState ? activeTowerNum - 1 : activeTowerNum);
    }

    public int GetActiveTowerNum()
    {
        towerStates = GetTowerStates();
        int activeTowers = 0;
        for(int i = 0; i < towerStates.Length; i++)
        {
            if (towerStates[i])
                activeTowers++;
        }
        return activeTowers;
    }

    public bool IsTurningOnBarState()
    {
        // True if any of these five quest chains sits exactly at runToBadgetownTower; the tippyTop
        // chain is not checked here.
        return ManagerSingleton<QuestManager>.I().mamoonia_state == EventChain_Mamoonia.EventState.runToBadgetownTower ||
            ManagerSingleton<QuestManager>.I().nullwhere_state == EventChain_NullwhereTrail3.EventState.runToBadgetownTower ||
            ManagerSingleton<QuestManager>.I().portforward2_state == EventChain_PortForward.EventState.runToBadgetownTower ||
            ManagerSingleton<QuestManager>.I().pantsabearHill_state == EventChain_PantsabearHill.EventState.runToBadgetownTower ||
            ManagerSingleton<QuestManager>.I().oobnet_state == EventChain_Oobnet.EventState.runToBadgetownTower;
    }

    public static bool[] GetTowerStates()
    {
        // Six entries in the same order as the Tower enum. Each is true if that tower's lever is
        // flipped or its progress has reached the threshold; states are compared as ints, so the
        // check depends on the enum declaration order.
        return new bool[] { 
            CheckLever(SceneTag.badgetownTowerRoom) || TownProjectState.Get(TownProjects.TownProjectTag.badgetownOobnetTower).IsDone(), //badgetown
            CheckLever(SceneTag.mamoonia_towerRoom) || (int)ManagerSingleton<QuestManager>.I().mamoonia_state >= (int)EventChain_Mamoonia.EventState.runToBadgetownTower, //mamoonia
            CheckLever(SceneTag.nullwhere_towerRoom) || (int)ManagerSingleton<QuestManager>.I().nullwhere_state >= (int)EventChain_NullwhereTrail3.EventState.runToBadgetownTower, //nullwhere
            CheckLever(SceneTag.portforwardTowerRoom) || (int)ManagerSingleton<QuestManager>.I().portforward2_state >= (int)EventChain_PortForward.EventState.runToBadgetownTower, //portforward
            CheckLever(SceneTag.pantsabearHillTowerRoom) || (int)ManagerSingleton<QuestManager>.I().pantsabearHill_state >= (int)EventChain_PantsabearHill.EventState.runToBadgetownTower, //pantsabearHill
            CheckLever(SceneTag.tippytop) || (int)ManagerSingleton<QuestManager>.I().tippyTop_state >= (int)EventChain_TippyTop.EventState.turnedOn//tippytop
        };
    }

    public void AddBar(bool isFirstBar = false)
    {
        // The count is taken when this is called, so the new tower must already read as active
        // here.
        StartCoroutine(BlinkNewBar(GetActiveTowerNum()));
    }

    static bool CheckLever(SceneTag towerScene)
    {
        // A lever only counts while the player is in that tower's scene, and only the first
        // OobnetLever found is checked.
        if (ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == towerScene)
        {
            var foundLever = GameObject.FindObjectOfType<OobnetLever>();
            if (foundLever != null)
                return foundLever.isFlipped();
        }
        return false;
    }

    IEnumerator BlinkNewBar(int numberOn)
    {
        // The texture is picked by count: with 4 active towers, barTextures[3] is used.
        blinkParticle.GetComponent<Renderer>().material.mainTexture = barTextures[numberOn-1];
        // Timeline: blink at 0.2 s, sound at 0.7 s, bars set at 2.2 s.
        yield return new WaitForSeconds(0.2f);
        blinkParticle.Play();
        yield return new WaitForSeconds(0.5f);
        ServiceSingleton<AudioManager>.I().PlaySequence(barIncreaseNoise);
        yield return new WaitForSeconds(1.5f);
        SetBarsOn(true, numberOn);
    }

    void SetBarsOn(bool isOn, int numberOn)
    {
        for(int i = 0; i < signalParticles.Length; i++)
        {
            // Bars below numberOn are stopped and then played, which restarts them; the rest stop
            // emitting.
            if (isOn && i < numberOn)
            {
                signalParticles[i].Stop();
                signalParticles[i].Play();
            }
            else
            {
                //if we're not going to turn it on, why are we actively playing it?
                signalParticles[i].Stop(true,ParticleSystemStopBehavior.StopEmitting);
            }
        }
    }
    
    public void DisableParticles()
    {
        StartCoroutine(DisableParticlesDelay());
    }

    IEnumerator DisableParticlesDelay()
    {
        yield return null; //wait a frame for the on trigger to fire before we remove our particle system
        backgroundParticle.Stop();
        foreach(ParticleSystem system in signalParticles)
            system.Stop();
        lineParticles.Stop();
        flashParticles.Stop();
    }

    public void BootOobnet()
    {
        StartCoroutine(BootRoutine());
    }

    public IEnumerator BootRoutine()
    {
        AddBar();
        // Waits 2.5 s, longer than BlinkNewBar's 2.2 s, so the new bar is lit before the done
        // sound and the particle shutdown.
        yield return new WaitForSeconds(2.5f);
        ServiceSingleton<AudioManager>.I().PlaySequence(internetDoneSequence);
        // DisableParticles stops the particles one frame later, and the bootup screen starts a
        // second after that.
        DisableParticles();
        yield return new WaitForSeconds(1f);
        screenController.StartBootupScreen();
       
    }

    /// <summary>
    /// Members follow the order of the array built by GetTowerStates.
    /// </summary>
    public enum Tower
    {
        badgetown,
        mamoonia,
        nullwhere,
        portforward,
        pantsabearHill,
        tippyTop,

    }
}
