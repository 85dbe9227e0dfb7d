/*
 * Runs a printer that builds figurines or trinkets from meshes and unlocks trinkets from floppy
 * disks. Both uses need at least one logged ooblet scan. A primary press runs a camera cutscene
 * and opens the printer panel. BeginPrint runs Print_Routine, which waits for that panel to close
 * and shows a two-stage mask reveal at hookA and hookB. The routine then grants the item and
 * consumes nurny. Ooblets' children are hidden for the whole print and shown again after it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prime31.ZestKit;
using UnityEngine.AI;

public class ThreeDeePrinter : MonoBehaviour, IInteractable
{
    public float oobletScale = 0.5f;
    public Transform dialogueHook;
    
    public Transform hookA, hookB;
    public float maskPos = 2;
    public Transform mask;
    TextObject iDontThink, loadDiskQuery, blankDisk, noDisk, itemLoaded;
    
    public Material unpainted_maskable, unpainted_unmasked, painted_maskable, painted_unmasked;
    public CameraSetting cameraSetting, cameraSetting2;
    /// <summary>
    /// Nurny prices. PrintItem_Routine charges trinketNurnyCost.
    /// </summary>
    public const int figurineNurnyCost = 5, trinketNurnyCost = 100;
    public ParticleSystem woosh, woosh2;
    public void DetermineAction(PlayerInteraction i)
    {
        if (i.btnPress == 0)
        {
            i.completeAction += Print;
        }

        if (i.btnPress == 1 && Stats.Statistics.I().GetCountOfAction(Stats.ActionType.scanOoblet) > 0)
        {
            i.completeAction += LoadFloppy;
        }
    }

    private void Awake()
    {
        iDontThink = TextObject.Create("PlayerCharSpeak/IDontThink", "I don't think I can use this just yet...");
        loadDiskQuery = TextObject.Create("UI_Printer/loadDiskQuery", "Load {0} into printer?");
        blankDisk = TextObject.Create("PlayerCharSpeak/blankDisk", "It says disk blank, what a ripoff!");
        noDisk = TextObject.Create("PlayerCharSpeak/noDisk", "I don't have anything that fits in this drive...");
        itemLoaded = TextObject.Create("UI_Printer/itemLoaded", "{0} loaded.");
    }

    void LoadFloppy(PlayerInteraction i)
    {
        if (InventoryManager.PlayerInv().HasItem(ItemLibrary.Get().floppyDisk))
        {
            // A disk with no trinket left to unlock is used up by nothing; the player only
            // comments that it's blank.
            if (FigurineLibrary.Get().GetUnlockableTrinket() != null)
            {
                UIManager.I().GetPanel<UI_ConfirmationDialog>(null, 1).Init(loadDiskQuery.ToString(ItemLibrary.Get().floppyDisk.DisplayName(false)), 0);
                UI_ConfirmationDialog.instance.action += ConfirmedLoadFloppy;
            }
            else
            {
                DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, blankDisk.ToString());
            }
        }
        else
        {
            DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, noDisk.ToString());
        }
    }

    void ConfirmedLoadFloppy()
    {
        // Fetches the trinket again at confirmation time, then consumes one disk and unlocks it.
        CollectableItem it = FigurineLibrary.Get().GetUnlockableTrinket();
        UIManager.I().GetPanel<UI_BetterLittleAlert>().Go(itemLoaded.ToString(it.DisplayName(false)), 100, "", 3, 0, AudioLibrary.Get().scanComplete);
        
        InventoryManager.PlayerInv().ConsumeThis(ItemLibrary.Get().floppyDisk, 1);
        InventoryManager.I().UnlockTrinket(it);
    }

    void Print(PlayerInteraction i)
    {
        if (Stats.Statistics.I().GetCountOfAction(Stats.ActionType.scanOoblet) <= 0)
        {
            DialogueHandler.I().JustSpeak_String(NPCName.playersOwnThoughts, iDontThink.ToString());
            return;
        }
        
        StartCoroutine(PrintRoutine());
    }

    IEnumerator PrintRoutine()
    {
        GameManager.I().TransitionState(GameManager.GameState.cutscene, 0);
        CameraLerp.instance.ChangeTarget(transform.parent);
        CameraLerp.instance.SwitchState(cameraSetting2);
        CameraLerp.instance.InstantSnapToState();
        // The panel opens only after the camera has held on the printer for two seconds.
        yield return new WaitForSeconds(2);
        
        UIManager.I().GetPanel<UI_Printer>().Init();
    }
    
    public bool CanBeInteractedWith()
    {
        return true;
    }
    
    public string[] FetchHeaders()
    {
        return new string[0];
    }

    public TownProjects.TownProjectStatus TPStatus1()
    {
        return TownProjectState.Get(TownProjects.TownProjectTag.scanner).Status;
    }

    public IEnumerator Print_Routine(Mesh mesh, bool scaleMesh = false)
    {
        UI_Printer.CloseIfInstanced();
        // Waits until the printer UI has actually closed before starting the cutscene.
        while (UI_Printer.instance != null)
        {
            yield return null;
        }
        
        GameManager.I().TransitionState(GameManager.GameState.cutscene, 0);
        CameraLerp.InstantSwitch(hookA, cameraSetting, false);
        Transform figMesh_unpainted = HelperMonkey.MakeMesh_CustomMaterial(mesh, unpainted_maskable).transform;
        figMesh_unpainted.position = hookA.position;
        figMesh_unpainted.rotation = hookA.rotation;

        if (scaleMesh)
        {
            Bounds mshSz = figMesh_unpainted.GetComponent<MeshRenderer>().bounds;
            float biggestVert = HelperMonkey.BiggestNumber(new float[3] {mshSz.size.x, mshSz.size.y, mshSz.size.z}, false);
            // Normalizes size. If the mesh's largest bounds side is 2, the scale becomes 1/2 * 0.3
            // = 0.15. Other meshes use hookA's scale times oobletScale (0.5 by default).
            figMesh_unpainted.localScale = Vector3.one * (1 / (biggestVert)) * 0.3f;
        }
        else
        {
            figMesh_unpainted.localScale = hookA.localScale * oobletScale;
        }

        Player.instance.Teleport(transform.Find("playerHook"));
        woosh.Play();
        if (woosh2 != null)
        {
            woosh2.Play();
        }
        AudioManager.I().PlaySequence3D(AudioLibrary.Get().scanner, hookA.position);

        
        yield return StartCoroutine(TweenMask());

        // After the first mask pass, the unpainted model is switched to its unmasked material. The
        // copy made next therefore starts unmasked before it gets painted_maskable for the second
        // pass.
        figMesh_unpainted.GetComponent<MeshRenderer>().sharedMaterial = unpainted_unmasked;

        // The painted copy keeps the unpainted model's rotation and scale, and only its position
        // moves to hookB.
        Transform figMesh_painted = Instantiate(figMesh_unpainted.gameObject).transform;
        figMesh_painted.position = hookB.position;
        figMesh_painted.GetComponent<MeshRenderer>().sharedMaterial = painted_maskable;


        yield return StartCoroutine(TweenMask());

        Destroy(figMesh_unpainted.gameObject);
        Destroy(figMesh_painted.gameObject);
        
        GameManager.I().GoToNormalState();
        CameraLerp.InstantDefault();
    }

    public IEnumerator TweenMask()
    {
        // Linear move of the mask to (0, maskPos, 0) over 3 s. After it finishes and a 0.25 s
        // pause, the mask snaps back to the origin so the next pass starts from the same place.
        var tween = mask.ZKlocalPositionTo(new Vector3(0, maskPos, 0), 3f).setEaseType(EaseType.Linear);
        tween.start();
        while (tween.isRunning())
        {
            yield return null;
        }
        
        yield return new WaitForSeconds(0.25f);
        mask.localPosition = Vector3.zero;
    }

    public IEnumerator PrintFigurine_Routine(OobletSpecies spec, OobletSpeciesData.SpeciesVariation.Rarity rarity)
    {
        HideOoblets(false);
        FigurineItem fig = FigurineLibrary.Get().GetFig(spec, rarity);
        
        yield return StartCoroutine(Print_Routine(fig.GetMesh(0)));
        
        //spawn fig
        InventoryManager.PlayerInventoryGetItem(fig, false, 1);
        // The figurine is granted only after the print animation. Five nurny are then taken, with
        // no check in this routine that the player has them.
        InventoryManager.PlayerInv().ConsumeThis(ItemLibrary.Get().nurny as CollectableItem, 5);
        
        HideOoblets(true);
    }

    void HideOoblets(bool on)
    {
        // Toggles every child of every OobletController while the root objects stay active. false
        // hides them for the print, and true brings them back.
        OobletController[] ooblets = FindObjectsOfType<OobletController>();
        for (int i = 0; i < ooblets.Length; i++)
        {
            for (int k = 0; k < ooblets[i].transform.childCount; k++)
            {
                ooblets[i].transform.GetChild(k).gameObject.SetActive(on);
            }
        }
    }

    public IEnumerator PrintItem_Routine(CollectableItem itm)
    {
        HideOoblets(false);
        
        yield return StartCoroutine(Print_Routine(itm.GetMesh(0), true));
        
        InventoryManager.PlayerInventoryGetItem(itm, false, 1);
        InventoryManager.PlayerInv().ConsumeThis(ItemLibrary.Get().nurny as CollectableItem, trinketNurnyCost);
        
        HideOoblets(true);
    }
    
    internal void BeginPrint(OobletSpecies species, OobletSpeciesData.SpeciesVariation.Rarity rarity)
    {
        StartCoroutine(PrintFigurine_Routine(species, rarity));
    }

    public void BeginPrint(CollectableItem item)
    {
        StartCoroutine(PrintItem_Routine(item));
    }
}
