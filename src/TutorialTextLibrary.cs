/*
 * Data asset that groups the tutorial texts and is reached through DataLibrary via Get. The static
 * current field holds one active tutorial text shared by every caller. End finishes that text and
 * clears the slot, so further calls do nothing until another text becomes current.
 */
using UnityEngine;

public class TutorialTextLibrary : ScriptableObject
{
    public TutorialTextObject openGrumboire;
    public TutorialTextObject splainBattlePlan_new;
    public TutorialTextObject splainBattle_A;
    public TutorialTextObject splainBattle_A1;
    public TutorialTextObject splainBattle_A2;
    public TutorialTextObject splainBattle_B;
    public TutorialTextObject splainBattle_C;
    public TutorialTextObject splainBattle_D;
    public TutorialTextObject treabieFeedy;
    public TutorialTextObject hotbarSelect;
    public TutorialTextObject farmMode;
    public TutorialTextObject farmMode_water;
    public TutorialTextObject tillTheLand;
    public TutorialTextObject plantTheSeeds;
    public TutorialTextObject splainEnergy;
    public TutorialTextObject splainEnergy2;
    public TutorialTextObject splainEnergy3;
    public TutorialTextObject splainFishing;
    public TutorialTextObject splainFishing2;
    public TutorialTextObject splainWishies;
    public TutorialTextObject splainWishies2;
    public TutorialTextObject splainWishies3;
    public TutorialTextObject splainFurnitureInv;
    public TutorialTextObject splainFurnitureDecorMode;
    public TutorialTextObject halloweenPail;
    /// <summary>
    /// Static, so it is shared by all library instances rather than stored in the asset, and it is
    /// not saved with the asset's data.
    /// </summary>
    public static TutorialTextObject current;
    public Sprite wishiesUI;

    public static TutorialTextLibrary Get()
    {
        return DataLibrary.Get().tutorialTextLibrary;
    }

    public void End()
    {
        if (current == null)
        {
            return;
        }
        current.End();
        current = null;
    }
}
