/*
 * Lets the player cycle through preset outfits in the character creator scene. Start points the
 * camera at the player using setting cs. If no outfit has been picked (-1), GetReady waits half a
 * second, picks outfit 0 and shows it. Until ready is set, all input is ignored. Update turns left
 * and right into steps through the outfits, and its cancel and confirm handling closes the panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UI_OutfitChooser : UI_Panel, IRecordInstance {
public static UI_OutfitChooser instance;

    public CameraSetting cs;

    PlayerCreatorScene pcs;

    bool ready;

    public const bool skipClubhouseChoose = true;

    public void RecordInstance() { instance = this; }

    /// <summary>
    /// Finds the PlayerCreatorScene on first use and caches it for later calls.
    /// </summary>
    private PlayerCreatorScene PCS()
    {
        if (pcs == null)
        {
            pcs = FindObjectOfType<PlayerCreatorScene>();
        }

        return pcs;
    }

    void Start()
    {
        CameraLerp.instance.ChangeTargetToPlayer();
        CameraLerp.instance.SwitchState(cs);

        if (PCS().outfit == -1)
        {
            StartCoroutine(GetReady());
            return;
        }

        // An outfit is already set, so input is allowed at once without the delay.
        ready = true;
    }

    private IEnumerator GetReady()
    {
        yield return new WaitForSeconds(0.5f);

        // Checks again after the delay, so an outfit set in the meantime is kept.
        if (PCS().outfit == -1)
        {
            PCS().outfit = 0;
            ShowOutfit();
        }
        ready = true;
    }

    void Update()
    {
        if (opening || closing)
            return;

        if (!ready)
            return;

        if (RepeatInput.I().right.now)
            OutfitInc(1);
        if (RepeatInput.I().left.now)
            OutfitInc(-1);

        InputController r;
        Rewired.Player p;
        InputController.GetInputObjects(out r, out p);

        // Cancel closes this panel and requests the UI_PlayerCreator panel from the UI manager.
        if (r.CancelBtn(p))
        {
            BeginClose();
            var pc = ManagerSingleton<UIManager>.I().GetPanel<UI_PlayerCreator>();
        }

        // The confirm button is ignored while the mouse is in use. Confirm is public, so it can
        // also be called from outside this method.
        if (r.ConfirmButton(p))
            if (!r.UsingMouse())
                Confirm();
    }

    public void Confirm()
    {
        if (opening || closing || !ready)
            return;

        BeginClose();

        // Looks the scene up again instead of using the cached PCS().
        FindObjectOfType<PlayerCreatorScene>().OpenPreviewCharacter();
    }

    public void OutfitInc(int amt)
    {
        if (!ready)
            return;
        // Wraps the index both ways. With 5 outfits: 0 - 1 = -1, plus 5 is 4, and 4 % 5 stays 4.
        // Going the other way, 4 + 1 = 5 and 5 % 5 gives 0.
        PCS().outfit += amt;
        if (PCS().outfit < 0)
            PCS().outfit += ItemLibrary.Get().playerCreator_possibleOutfits.Length;
        PCS().outfit = PCS().outfit % ItemLibrary.Get().playerCreator_possibleOutfits.Length;

        ShowOutfit();
    }

    void ShowOutfit()
    {
        // Clears the old wearable meshes before the preset is applied. The character texture is
        // refreshed before the new meshes are put on.
        PlayerCreator.RemoveWearableMeshes();
        PlayerCreator.AssignPreset(ItemLibrary.Get().playerCreator_possibleOutfits[PCS().outfit], true);
        ManagerSingleton<InventoryManager>.I().GetPlayerCharacterTexture();
        PlayerCreator.WearWearableMeshes();
    }
}
