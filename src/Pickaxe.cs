/*
 * Plays pickaxe sounds and handles a mining hit. Hit spawns a random amount of one resource from
 * the mine table fanned out around the drop point, logs a mine action, advances game time, spends
 * energy and plays rock effects at the particle position.
 */
using UnityEngine;

public class Pickaxe : MonoBehaviour
{
    public AudioSequence swooshAudio;
    public GameObject splash;
    public GameObject dangle;
    public AudioSequence rockA;
    public GameObject groundPuff_forMine;
    public GameObject groundPuff_forMine2;

    /// <summary>
    /// Angle in degrees between neighbouring spawned items.
    /// </summary>
    public float spacing = 20f;

    public const int energyCost = 5;
    void Start()
    {
        ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().fishingRodPickupSound);
    }

    public void Clonk()
    {
        ServiceSingleton<AudioManager>.I().PlaySequence(swooshAudio);
    }

    private void OnDestroy()
    {
        
    }

    public void SplodeItems()
    {
        int howMany;
        var item = GetSpawn(out howMany);
        var pickTuch = Pickaxe_Interactor.instance;

        float[] _f = new float[howMany];


        // Angles are centered on 90. For 3 items at spacing 20, da is 20 and the angles are 70, 90
        // and 110.
        float da = ((howMany - 1) * 0.5f) * spacing;
        for (int i = 0; i < howMany; i++)
        {
            _f[i] = i * spacing;
            _f[i] += 90 - da;
        }
        // The angle list is set on the spawner just before the explosion call.
        PickupSpawner.I().degreesOverride = _f;
        PickupSpawner.I().ItemExplosion_New(item, howMany, pickTuch.dropPosition.position, 1f, ServiceSingleton<GameManager>.I().WhatSceneAreWeIn(),false,3f,false);
    }

    CollectableItem GetSpawn(out int quantity)
    {
        var h = RandomizationHelperLibrary.Get().resources_nurnyMine.GetObjectHolder();

        // Picks one of 1, 2, 5 or 10 and clamps it to the holder's quantity, so the result can be
        // 0 if the holder has none.
        quantity = new int[] { 1, 2, 5, 10 }[Random.Range(0,4)];
        
        quantity = Mathf.Clamp(quantity, 0, h.quantity);

        return h.obj as CollectableItem;
    }

   

    public void Hit()
    {
        SplodeItems();
        ManagerSingleton<Stats.Statistics>.I().LogAction(Stats.ActionType.mine);
        ServiceSingleton<GameManager>.I().FastTickForward(amt:10);
        // Each hit costs energyCost, which is 5.
        ManagerSingleton<InventoryManager>.I().SetEnergyByDelta(-energyCost);
        SmashRockSoundAndEffects(Pickaxe_Interactor.instance.particlePosition);
    }

    public void SmashRockSoundAndEffects(Transform tr)
    {
        Instantiate(groundPuff_forMine, tr.position, tr.rotation);
        Instantiate(groundPuff_forMine2, tr.position, tr.rotation);
        ServiceSingleton<AudioManager>.I().PlaySequence(AudioLibrary.Get().repeatActionSound);
        ServiceSingleton<AudioManager>.I().PlaySequence(rockA);
    }
}
