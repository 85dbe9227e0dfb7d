/*
 * Runs the character-creation scene: it keeps the player pinned to this object's transform every
 * frame and spawns four creatures that play random animations. When statistics exist and at least
 * one npcMet action has been counted, the creatures are spawned at once. Otherwise a coroutine
 * waits for the Player, sets default appearance values, snaps the camera, opens the save-file
 * creator panel and only then spawns them.
 */
using Prime31.ZestKit;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerCreatorScene : MonoBehaviour
{
    OobletController[] ooblets;
    public int outfit = -1;
    void Start()
    {
        outfit = -1;
        if (ManagerSingleton<Stats.Statistics>.HasInstance && ManagerSingleton<Stats.Statistics>.I().GetCountOfAction(Stats.ActionType.npcMet, -1, null) > 0)
        {
            CreateOoblets();
        }
        else
        {
            StartCoroutine(StartRoutine());
        }
    }

    IEnumerator StartRoutine()
    {
        // Polls once per frame until a Player exists, because the appearance and camera setup
        // below need it.
        while (!Player.HasInstance)
        {
            yield return null;
        }
        // Each default takes entry 0 of its creator list. The eyebrow colour is looked up from the
        // chosen skin, so it has to be set after playerSkinIndex.
        ManagerSingleton<InventoryManager>.I().playerSkinIndex = ItemLibrary.Get().playerCreator_possibleSkinColours[0];
        ManagerSingleton<InventoryManager>.I().hair = ItemLibrary.Get().playerCreator_possibleHairs[0];
        ManagerSingleton<InventoryManager>.I().eyebrowColour = ItemLibrary.Get().playerSkins[ManagerSingleton<InventoryManager>.I().playerSkinIndex].matchingEyebrow;
        ManagerSingleton<InventoryManager>.I().hairColor = ItemLibrary.Get().playerCreator_possibleHairColours[0];
        PlayerCreator.RefreshHairAndHats();
        ManagerSingleton<InventoryManager>.I().GetPlayerCharacterTexture();
        CameraLerp.instance.SwitchState(SceneData.instance.cameraSetting);
        CameraLerp.instance.ChangeTargetToPlayer();
        CameraLerp.instance.InstantSnapToState();
        ManagerSingleton<UIManager>.I().GetPanel<UI_SaveFileCreator2>(null);
        CreateOoblets();
    }

    void CreateOoblets()
    {
        // The array has five slots, but the loop fills only 1 to 4 and leaves slot 0 null.
        ooblets = new OobletController[5];
        for (int i = 1; i < 5; i++)
        {
            Clubhouse clubhouse = (Clubhouse)i;
            OobletStats ot = OobletSpeciesData.Get(UI_ClubhouseChooser2.ClubhouseOobletType(clubhouse)).defaultStats[0].Clone();
            // The name of each clubhouse value must match a scene object, whose position anchors
            // the spawn before the fixed offset and the doubled scale are applied.
            Transform t = GameObject.Find(clubhouse.ToString()).transform;
            GameObject puppet = ot.oobletType.SpawnOoblet(ot, t.position, Quaternion.Euler(new Vector3(0f, -131f, 0f)), null);
            puppet.transform.position += new Vector3(-0.6f, 0f, -1f);
            puppet.transform.localScale *= 2f;
            OobletController c = puppet.GetComponent<OobletController>();
            ooblets[i] = c;
            c.GetAnimator();
            c.OverrideIdle(OobletLibrary.Get().standardIdles[0], 1f);
        }
        StartCoroutine(OobletDanceTick());
    }

    IEnumerator OobletDanceTick()
    {
        while (true)
        {
            // Every 1 to 3 seconds of scaled time, one random creature plays a random clip, for as
            // long as this object lives. Random.Range with ints excludes the upper bound, so
            // indices 1 to 4 are picked and null slot 0 never is.
            yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 3f));
            PlayAnAnimation(ooblets[UnityEngine.Random.Range(1, ooblets.Length)]);
        }
    }

    void PlayAnAnimation(OobletController OC)
    {
        OC.OverrideAnimation(OobletLibrary.Get().GetRandomClip(OC.RigType()), "Stubby_spin");
        OC.PlayOnceInitialized(1f);
    }

    // Update is called once per frame
    void Update()
    {
        // The player follows this transform every frame, which overrides any other movement while
        // the scene is active.
        if (Player.HasInstance)
        {
            Player.instance.transform.position = transform.position;
            Player.instance.transform.rotation = transform.rotation;
        }
    }

    public void OpenPreviewCharacter()
    {
        ManagerSingleton<UIManager>.I().GetPanel<UI_PreviewCharacter>(null);
    }
}
