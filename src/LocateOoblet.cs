/*
 * Marks a hiding spot where a quest or wildlands ooblet can be found. On Start it checks the quest
 * state to decide whether to spawn one here. It also listens for QuestManager broadcast strings,
 * which spawn one once the spot is off screen or remove it. Spawning picks stats from the NPC's
 * data, creates the ooblet and a particle effect, enables the Interactable, and sets an idle
 * animation chosen by field name from OobletLibrary. Interacting runs a short camera and dialogue
 * scene, then hands the ooblet to OobletManager as a guest owned by the NPC or by "wildlands".
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class LocateOoblet : MonoBehaviour, IInteractable
{
    public Transform cameraHook;

    [Header("Quest Settings")]
    public QuestData oobletFindQD;
    public StaticNPCData oobletNpcInfo;
    public NPCName npcIBelongTo;
    public bool randomNpcSpot;
    /// <summary>
    /// With npcIBelongTo set to nobody, the serialized data is used and may be null. Otherwise the
    /// data comes from the NPC lookup.
    /// </summary>
    public StaticNPCData getOobletNPCInfo
    {
        get
        {
            if (npcIBelongTo == NPCName.nobody)
            {
                return oobletNpcInfo;
            }
            else
            {
                return StaticNPCData.Get(npcIBelongTo);
            }
        }
    }
    [TextArea(2, 3)]
    public string playerDialogue;
    public bool wildlandsSpawnSpot;

    public string spotId;
    public string playerDialogue_uuid;
    public string playerDialogue_obj
    {
        get
        {
            // Dialogue is looked up by spotId, and "err" is used when there is no entry.
            // Placeholders in it are filled in during the cutscene.
            TextLibrary.LocateOobletResponse found = TextLibrary.LocateOobletResponse.Get(spotId);
            if(found != null)
            {
                return found.text_obj;
            }
            else
            {
                return "err";
            }
        }
    }

    [Header("Ooblet Animation Settings (Use dropdown below to edit)")]
    public string animationVariable;
    /// <summary>
    /// Used only when animationVariable names an array field.
    /// </summary>
    public int animationIndex;

    [Header("Fallback Ooblet")]
    public OobletStats oobStats;

    [Header("Testing")]
    public bool testSpawn;

    private GameObject spawnedOob;
    private GameObject particleObj;

    public void Update()
    {
        // testSpawn stays true during the respawn, so SpawnInteractableOoblet clones the current
        // stats instead of fetching new ones, and only then is testSpawn cleared.
        if (testSpawn)
        {
            RemoveInteractableOoblet();
            SpawnInteractableOoblet();
            testSpawn = false;
        }
    }

    public void Start()
    {
        // Stays disabled until something is spawned here.
        this.GetComponent<Interactable>().disabled = true;

        QuestStatus questStatus = ManagerSingleton<QuestManager>.I().GetQuestByData(oobletFindQD);

        if (!wildlandsSpawnSpot)
        {
            // Spawns only while the quest's first subquest is incomplete and the quest is in the
            // active list.
            if (questStatus && !questStatus.SubQuestIsComplete(0, false))         {
                if (ManagerSingleton<QuestManager>.I().quests.Contains(questStatus))
                {
                    if (questStatus.FirstIncompleteSubQuest().randomSpot == true)
                    {
                        // A random spot is chosen once per quest and kept on the quest status.
                        // Spots marked for this NPC are cleared before a new one is claimed. Only
                        // the spot whose id matches then spawns.
                        if (questStatus.findOobSpot == "" || questStatus.findOobSpot == null)
                        {

                            FindOobletLibrary.Get().RemoveAllOwnerMarkedSpots(questStatus.npc.ToString());

                            questStatus.findOobSpot = FindOobletLibrary.Get().GetAvailableSpotAndMarkIt(questStatus.npc.ToString());
                        }
                        if (questStatus.findOobSpot == spotId)
                        {
                            this.SpawnInteractableOoblet();
                        }

                    }
                    else
                    {
                        // Without random spots, every spot for this quest spawns the ooblet.
                        this.SpawnInteractableOoblet();
                    }
                }
            }
        }
        else
        {
            if (ManagerSingleton<QuestManager>.I().wildlandsC != null && ManagerSingleton<QuestManager>.I().wildlandsC.findOobSpawnSpot == spotId)
            {
                this.SpawnInteractableOoblet();
            }
        }
    }

    //when referenced with manager singleton, but scene doesnt have manager, these cause weird errors
    public void OnEnable()
    {
        ManagerSingleton<QuestManager>.I().broadcastAction += this.TrySpawnOoblet;
    }

    public void OnDisable()
    {
        // The HasInstance check avoids calling I() during teardown when no QuestManager exists.
        if (ManagerSingleton<QuestManager>.HasInstance)
        {
            ManagerSingleton<QuestManager>.I().broadcastAction -= this.TrySpawnOoblet;
        }
    }

    /// <summary>
    /// Message forms for a spot with id "cave1": "findOob_cave1" always spawns here. "findOob_"
    /// plus the NPC's name spawns at non-random spots that have nothing spawned yet. For a
    /// wildlands spot, "cave1" spawns if nothing is spawned and "remove_cave1" removes the ooblet.
    /// </summary>
    private void TrySpawnOoblet(string str)
    {
        if (!wildlandsSpawnSpot)
        {
            if (str == "findOob_" + this.getOobletNPCInfo.npc.ToString() && !randomNpcSpot)
            {
                if (spawnedOob != null)
                    return;

                StartCoroutine(this.SpawnOobletOnceOffscreen());
            }
            else if (str == "findOob_" + spotId)
            {
                StartCoroutine(this.SpawnOobletOnceOffscreen());
            }
        }
        else
        {
            if (str == spotId)
            {
                if (spawnedOob != null)
                    return;

                StartCoroutine(this.SpawnOobletOnceOffscreen());
            }
            else if (str == "remove_" + spotId)
            {
                if (spawnedOob != null)
                {
                    this.RemoveInteractableOoblet();
                }
            }
        }
    }

    private IEnumerator SpawnOobletOnceOffscreen()
    {
        //wait till spot is offscreen
        while (HelperMonkey.PositionIsOnScreen(this.transform.position))
        {
            yield return null;
        }

        this.SpawnInteractableOoblet();
    }

    private void SpawnInteractableOoblet()
    {
        // A wildlands spot spawns nothing while a wildlands guest exists. The found-ooblet scene
        // creates that guest with the same owner string.
        if (ManagerSingleton<OobletManager>.I().guestOobOwners.Contains("wildlands") && wildlandsSpawnSpot)
        {
            return;
        }

        if (!testSpawn)
        {
            if (wildlandsSpawnSpot)
            {
                this.oobStats = ManagerSingleton<OobletManager>.I().hidingWildlandsOoblet;
            }
            else
            {
                if (this.getOobletNPCInfo)
                {
                    SubQuest subquest = null;
                    // No break, so the last findOoblet subquest wins.
                    for (int i = 0; i < oobletFindQD.subQuests.Length; i++)
                    {
                        if (oobletFindQD.subQuests[i].type == SubQuest.SubQuestType.findOoblet)
                        {
                            subquest = oobletFindQD.subQuests[i];
                        }
                    }
                    if (subquest == null)
                    {
                        Debug.Log("QuestData doesn't have a findOob subquest for " + this.name);
                        return;
                    }

                    // Random-spot quests store the species on the quest status. Otherwise the
                    // subquest's tag decides, and the NPC's first ooblet of that species is used.
                    OobletSpecies species = subquest.randomSpot ? ManagerSingleton<QuestManager>.I().GetQuestByData(oobletFindQD).findOobSpecies : subquest.oobletTag;

                    int index = -1;
                    for (int i = 0; i < this.getOobletNPCInfo.ooblets.Length; i++)
                    {
                        if (this.getOobletNPCInfo.ooblets[i].species == species)
                        {
                            index = i;
                            break;
                        }
                    }

                    if (index == -1)
                    {
                        Debug.LogError("NPC " + this.getOobletNPCInfo.npc.ToString() + " doesn't have ooblet type " + subquest.oobletTag.ToString() + " to hide!");
                        return;
                    }

                    this.oobStats = this.getOobletNPCInfo.ooblets[index].GetStats();
                }
            }
        }
        else
        {
            this.oobStats = this.oobStats.Clone();
        }
        if (this.oobStats == null)
        {
            Debug.LogError("Ooblet stats not set on " + this.name + "!");
            return;
        }

        this.spawnedOob = this.oobStats.oobletType.SpawnOoblet(this.oobStats, this.transform.position, this.transform.rotation, null);
        this.spawnedOob.transform.SetParent(this.transform);

        this.particleObj = (GameObject)Instantiate(GraphicsLibrary.Get().findOob, this.transform.position, Quaternion.identity);
        this.particleObj.transform.SetParent(this.transform);
        // Without its NavMeshAgent the spawned ooblet has no pathing and stays at the spot.
        Destroy(this.spawnedOob.GetComponent<UnityEngine.AI.NavMeshAgent>());
        this.GetComponent<Interactable>().disabled = false;

        OobletLibrary oobLib = OobletLibrary.Get();
        // The first standard idle is the default. The reflection below replaces it with the public
        // OobletLibrary field named by animationVariable, taken directly when it is one group and
        // at animationIndex when it is an array.
        OobletAnimationGroup animationGroup = oobLib.standardIdles[0];
        FieldInfo[] oobLibVars = OobletLibrary.Get().GetType().GetFields();

        bool sucessfulVarFind = false;
        foreach (FieldInfo field in oobLibVars)
        {
            if (field.Name == animationVariable)
            {
                if (field.FieldType == new OobletAnimationGroup().GetType()) //if field is OobletAnimationGroup
                {
                    animationGroup = (OobletAnimationGroup)field.GetValue(oobLib);
                    sucessfulVarFind = true;
                    break;
                }
                else if (field.FieldType == new OobletAnimationGroup[] { }.GetType()) //if field is a OobletAnimationGroup[] array
                {
                    animationGroup = ((OobletAnimationGroup[])field.GetValue(oobLib))[this.animationIndex];
                    sucessfulVarFind = true;
                    break;
                }
            }
        }
        if (!sucessfulVarFind)
        {
            Debug.LogError("Invalid animation given to hidden ooblet " + this.name + ", try reselecting an animation from the dropdown!");
        }

        this.spawnedOob.GetComponent<OobletController>().OverrideIdle(animationGroup, 2f);
    }

    private void RemoveInteractableOoblet()
    {
        // Only an active ooblet is destroyed. The spot is freed in usedFindSpots in every case.
        if (this.spawnedOob && this.spawnedOob.activeSelf)
        {
            this.spawnedOob.GetComponent<OobletController>().PoofDestroy();

            this.spawnedOob = null;
            this.particleObj.SetActive(false);
            this.GetComponent<Interactable>().disabled = true;
        }
        ManagerSingleton<QuestManager>.I().usedFindSpots.Remove(this.spotId);
    }

    #region Interactable

    /// <summary>
    /// Set what the player is going to do with input
    /// </summary>
    /// <param name="i"></param>
    public void DetermineAction(PlayerInteraction i)
    {
        // Only button 0 attaches FindOoblet to the completed action.
        if (i.btnPress == 0)
        {
            i.completeAction += this.FindOoblet;
        }
    }

    /// <summary>
    /// Show quest text, button press feedback, destroy the interactable ooblet, then despawn it
    /// </summary>
    /// <param name="i"></param>
    public void FindOoblet(PlayerInteraction i)
    {
        // Ignored while dialogue is running or an info dialog is open.
        if(ServiceSingleton<GameManager>.I().currentState == GameManager.GameState.dialogue)
        {
            return;
        }
        if (UI_InfoDialog.instance != null)
        {
            return;
        }
        StartCoroutine(FindOobletCutscene());

        //the ooblet can't be cancelled once pressed, so we can remove it here
        ManagerSingleton<QuestManager>.I().usedFindSpots.Remove(this.spotId);
    }

    private IEnumerator FindOobletCutscene()
    {
        this.GetComponent<Interactable>().disabled = true;

        CameraLerp.instance.ChangeTarget(this.cameraHook);
        CameraLerp.instance.SwitchState("readingASign");
        CameraLerp.instance.Zoom(-1, true);
        CameraLerp.instance.InstantSnapToState();
        CameraLerp.instance.Zoom(1, true);

        ServiceSingleton<GameManager>.I().TransitionState(GameManager.GameState.cutscene, 0f);
        // Fills [oobletName], [nickname] and [npcName]. The last is skipped when there is no NPC
        // data.
        string dialogueText = this.playerDialogue_obj.Replace("[oobletName]", this.oobStats.oobletType.visualName);
        dialogueText = dialogueText.Replace("[nickname]", this.oobStats.NickName);
        if (this.getOobletNPCInfo != null)
        {
            dialogueText = dialogueText.Replace("[npcName]", StaticNPCData.Get(this.getOobletNPCInfo.npc).visualName);
        }
        DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, dialogueText, DialogueHandler.ZoomType.none, DialogueHandler.TravelMode.playerStay);
        // Waits for the dialogue state to end before the ooblet is hidden and turned into a guest.
        while (ServiceSingleton<GameManager>.I().currentState == GameManager.GameState.dialogue)
        {
            yield return null;
        }

        this.spawnedOob.SetActive(false);
        this.spawnedOob = null;
        this.particleObj.SetActive(false);

        if(!wildlandsSpawnSpot)
        {
            ManagerSingleton<OobletManager>.I().InstanceGuestOobletAtPlayer(this.oobStats, this.getOobletNPCInfo.npc.ToString());
        }
        else
        {
            ManagerSingleton<OobletManager>.I().InstanceGuestOobletAtPlayer(this.oobStats, "wildlands");
        }
    }

    #region IInteractable
    /// <summary>
    /// Always true. Whether the spot can be used is controlled by the Interactable's disabled flag.
    /// </summary>
    public bool CanBeInteractedWith()
    {
        return true;
    }

    public string[] FetchHeaders()
    {
        return new string[0];
    }
    #endregion
    #endregion
}
