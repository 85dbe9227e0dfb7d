/*
 * Makes a scene object respond to the interact button, either by speaking a line of the player's
 * own thoughts or, for certain tagged objects, by handing the interaction to a town project or
 * event chain. Awake runs first and removes the relic, lucky fake rock, statue piece and seal
 * objects the player already has, so collected items do not reappear. DetermineAction subscribes
 * Describe to completeAction only for button press 0, and Describe then branches on objTag,
 * destroying collectable objects once taken. CanBeInteractedWith gates the desk, relic and
 * not-lucky rock on project or quest state.
 */
using UnityEngine;
using Rewired;

public class EnvironmentalObject : MonoBehaviour, IInteractable
{
    /// <summary>
    /// Selects which branch Awake, Describe and CanBeInteractedWith take; tags with no branch of
    /// their own in Describe, such as printyPress or pantsabearNotLuckyRock, end in the plain
    /// description.
    /// </summary>
    public enum ObjTag
    {
        printyPress,
        deflatedBaloon,
        peaksnubsGate,
        cardboardDesk,
        pantsabearRelic,
        pantsabearLuckyFakeRock,
        pantsabearStatuePiece01,
        pantsabearNotLuckyRock,
        OCHSeal,

    }

    public ObjTag objTag;

    /// <summary>
    /// Text passed to description_obj; Describe overwrites it at runtime for the lucky fake rock
    /// when its quest is not active.
    /// </summary>
    public string description;

    void Awake()
    {

        if (objTag == ObjTag.pantsabearRelic)
        {
            // If the relic project's handler already holds the relic, the object is removed;
            // otherwise it sparkles only while CanBeInteractedWith is true, which for the relic
            // means the project is active.
            if ((TownProjectState.Get(TownProjects.TownProjectTag.pantsabearRelic).EV() as TP_EventHandler_PantsabearRelic).AlreadyHasRelicObject())
            {
                Destroy(gameObject);
            }
            else if (CanBeInteractedWith())
            {
                StaticPickup.SparkleItem(
                    gameObject,
                    null);
            }

        }
        else if (objTag == ObjTag.pantsabearLuckyFakeRock)
        {
            if (EventChain_PantsabearHill.instance.AlreadyHasFakeRock())
            {
                Destroy(gameObject);
            }
        }
        else if (objTag == ObjTag.pantsabearStatuePiece01)
        {
            if (EventChain_PantsabearHill.instance.AlreadyHasWorldStatuePiece())
            {
                Destroy(gameObject);
            }
        }
        else if (objTag == ObjTag.OCHSeal)
        {
            if (EventChain_BungleHQ.instance.AlreadyHasSeal())
            {
                Destroy(gameObject);
            }
        }


    }

    public void DetermineAction(PlayerInteraction i)
    {

        if (i.btnPress == 0)
        {
            i.completeAction += Describe;
        }
    }

    /// <summary>
    /// Rebuilt on every read from the current description, so a change to description shows up in
    /// the next dialogue line.
    /// </summary>
    public TextObject description_obj { get { return TextObject.QuickObj(description, "MiscDialogue", -1, "envir_", ""); } }

    #region Interactions

    public void Describe(PlayerInteraction i)
    {
        // For the desk, balloon and gate, the handler's bool result decides: true means the
        // project took the interaction and nothing else happens, while false falls through every
        // later branch and ends in the plain description at the bottom.
        if (
            objTag == ObjTag.cardboardDesk
            && (TownProjectState.Get(TownProjects.TownProjectTag.openTownHall).EV() as TP_EventHandler_Townhall).InteractedWithDesk(transform))
        {
            //NO NEED TO DO ANYTHING 
        }
        else if (
            objTag == ObjTag.deflatedBaloon
            && EventChain_TownProjects.instance.InteractedWithBalloon(transform)
            )
        {
            //NO NEED TO DO ANYTHING 
        }
        else if (
         objTag == ObjTag.peaksnubsGate
         && (TownProjectState.Get(TownProjects.TownProjectTag.peaksnubs).EV() as TP_EventHandler_Peaksnubs).InteractedWithGate(transform)
         )
        {
            //NO NEED TO DO ANYTHING 
        }
        else if (objTag == ObjTag.pantsabearRelic)
        {
            (TownProjectState.Get(TownProjects.TownProjectTag.pantsabearRelic).EV() as TP_EventHandler_PantsabearRelic).ObtainRelic();

            Destroy(gameObject);
        }
        else if (objTag == ObjTag.pantsabearLuckyFakeRock)
        {
            // Outside the fake rock quest the rock stays in the world and only speaks a fixed line
            // instead of being collected.
            if (
                EventChain_PantsabearHill.instance.IsFakeRockQuestActive()
                )
            {
                EventChain_PantsabearHill.instance.ObtainFakeRock();

                Destroy(gameObject);
            }
            else
            {
                description = "A slightly odd looking rock";

                DialogueHandler.I().JustSpeak_String(
                    NPCName.playersOwnThoughts,
                    description_obj,
                    DialogueHandler.ZoomType.none,
                    DialogueHandler.TravelMode.playerStay);
            }

        }
        else if (objTag == ObjTag.pantsabearStatuePiece01)
        {
            EventChain_PantsabearHill.instance.ObtainWorldStatuePiece();

            Destroy(gameObject);
        }
        else if (objTag == ObjTag.OCHSeal)
        {
            EventChain_BungleHQ.instance.ObtainSeal();

            // The stamp quest is completed in the same step as obtaining the seal, before the
            // object is destroyed.
            QuestManager.I().CompleteQuest(EventLibrary.Get().bungleHq_getStampQuest.questData);

            Destroy(gameObject);
        }
        else
        {
            DialogueHandler.I().JustSpeak_String(
                NPCName.playersOwnThoughts,
                description_obj,
                DialogueHandler.ZoomType.none,
                DialogueHandler.TravelMode.playerStay);
        }


    }
    #endregion

    /// <summary>
    /// Only the desk, relic and not-lucky rock are gated; every other tag returns true. Example:
    /// the desk returns false unless the town hall project status is exactly available.
    /// </summary>
    public bool CanBeInteractedWith()
    {
        if (objTag == ObjTag.cardboardDesk)
        {
            //DESK
            //only if town hall project is avaliable
            if (TownProjectState.Get(TownProjects.TownProjectTag.openTownHall).Status != TownProjects.TownProjectStatus.available)
            {
                return false;
            }
        }
        else if (objTag == ObjTag.pantsabearRelic)
        {
            //RELIC
            //only if relic project is in progress

            return TownProjectState.Get(TownProjects.TownProjectTag.pantsabearRelic).IsActive();
        }
        else if (objTag == ObjTag.pantsabearNotLuckyRock)
        {
            //not lucky rock 
            // only if quest is in progress
            if (!EventChain_PantsabearHill.instance.IsFakeRockQuestActive())
            {
                return false;
            }

        }

        return true;
    }

    public string[] FetchHeaders()
    {

        return new string[] { };
    }

}
