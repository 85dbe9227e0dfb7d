/*
 * Keeps one on/off flag per event chain in the GameManager's bool array, indexed by the numeric
 * value of EventChainType, and creates the matching chain objects through WorldManager. SetEL
 * writes a single flag; BeginEC also builds the chain at once, while EndEC clears the flag and
 * ends a running chain it is given. Load first switches a fixed list of chains on with
 * ForceEventChain, then builds a chain for every flag that is set, and finally moves the
 * port-forward chain to its done state once its tower project is finished. LoadEC is the single
 * switch that maps each chain type to the chain class it builds.
 */
#pragma warning disable 0168
using UnityEngine;
using System;
using TownProjects;

[System.Serializable]
public class EventChainHelper
{
    public static void SetEL(EventChainType ec, bool toggle)
    {
        // Before writing, the array is passed through ResizeArray with the count of enum names, so
        // a chain type added to the enum gets a slot here even when an older, shorter array was
        // loaded.
        var len = Enum.GetNames(typeof(EventChainType)).Length;
        ServiceSingleton<GameManager>.I().eventChains = HelperMonkey.ResizeArray<bool>(ServiceSingleton<GameManager>.I().eventChains, len);
        ServiceSingleton<GameManager>.I().eventChains[(int)ec] = toggle;
    }
    public static void EndEC(EventChainType ec, WorldEventChain runningChain)
    {
        SetEL(ec, false);
        // The reference is used as a condition, so a missing chain is skipped and only the flag is
        // cleared.
        if (runningChain)
        {
            runningChain.EndChain();
        }
    }
    public static void BeginEC(EventChainType ec)
    {
        SetEL(ec, true);
        // BeginEC always builds the chain with firstTime set to true, unlike Load, which passes on
        // its caller's value.
        LoadEC(ec, true);
    }
    public static bool ForceEventChain(EventChainType eventChain)
    {
        int evan = (int)eventChain;

        // A flag that is already true leaves the array untouched and returns false, so callers can
        // tell whether this call switched the chain on.
        if (HelperMonkey.SafeFetch(evan, ServiceSingleton<GameManager>.I().eventChains) == true)
        { // Already Done.
            return false;
        }

        // The array only grows when it is too short for this index: with a length of 3 and an
        // index of 5, it is resized to 6 before the write.
        if (ServiceSingleton<GameManager>.I().eventChains.Length < evan + 1)
        {
            ServiceSingleton<GameManager>.I().eventChains = HelperMonkey.ResizeArray<bool>(ServiceSingleton<GameManager>.I().eventChains, (evan + 1));
        }
        ServiceSingleton<GameManager>.I().eventChains[evan] = true;
        return true;
    }
    public static void Load(bool firstTime)
    {
        // These chains are switched on every time Load runs, whatever the saved flags say, and the
        // returned values are ignored. Forcing them before the loop below means they are built in
        // the same pass as any saved chain.
        EventChainHelper.ForceEventChain(EventChainType.newNullwhere);
        EventChainHelper.ForceEventChain(EventChainType.halloweenEvent);
        EventChainHelper.ForceEventChain(EventChainType.portForward);
        EventChainHelper.ForceEventChain(EventChainType.dirigible);
        EventChainHelper.ForceEventChain(EventChainType.pantsabearHill);
        EventChainHelper.ForceEventChain(EventChainType.tippyTop);
        EventChainHelper.ForceEventChain(EventChainType.oobnet);
        EventChainHelper.ForceEventChain(EventChainType.bungleMine);
        EventChainHelper.ForceEventChain(EventChainType.bungleFactory);
        EventChainHelper.ForceEventChain(EventChainType.bungleHQ);
        EventChainHelper.ForceEventChain(EventChainType.afterHq);
        EventChainHelper.ForceEventChain(EventChainType.storyFinale);
        EventChainHelper.ForceEventChain(EventChainType.oobletIslands);
        EventChainHelper.ForceEventChain(EventChainType.badgetownDay);

        // Every true flag is cast back to its enum value and built, including the chains forced on
        // just above.
        for (int i = 0; i < ServiceSingleton<GameManager>.I().eventChains.Length; i++)
        {
            if (ServiceSingleton<GameManager>.I().eventChains[i])
            {
                LoadEC((EventChainType)i, firstTime);
            }
        }
        // This runs after the loop, so the port-forward chain built there (if any) is the instance
        // that receives the done state; the project lookup is null-checked before IsDone is
        // called.
        if (TownProjectState.Get(TownProjects.TownProjectTag.portforwardTower, true) != null && TownProjectState.Get(TownProjects.TownProjectTag.portforwardTower, true).IsDone() && EventChain_PortForward.instance != null)
        {
            EventChain_PortForward.instance.SetES(EventChain_PortForward.EventState.done);
        }
    }
    public static void LoadEC(EventChainType ec, bool firstTime)
    {
        // Chain types with no case reach the default branch and only log an error, so a new enum
        // member needs its own case here.
        switch (ec)
        {
            case EventChainType.dirigible:
                ManagerSingleton<WorldManager>.I().MakeChain<EventChain_Dirigible>(firstTime);
                break;
            case EventChainType.normal:
                ManagerSingleton<WorldManager>.I().MakeChain<EventChain_Default>(firstTime);
                break;
            case EventChainType.townProjects:
                ManagerSingleton<WorldManager>.I().MakeChain<EventChain_TownProjects>(firstTime);
                break;
            case EventChainType.mamoonia:
                ManagerSingleton<WorldManager>.I().MakeChain<EventChain_Mamoonia>(firstTime);
                break;
            case EventChainType.colaA:
                ManagerSingleton<WorldManager>.I().MakeChain<EventChain_Cola_A>(firstTime);
                break;
            case EventChainType.colaB:
                ManagerSingleton<WorldManager>.I().MakeChain<EventChain_Cola_B>(firstTime);
                break;
            case EventChainType.colaC:
                ManagerSingleton<WorldManager>.I().MakeChain<EventChain_Cola_C>(firstTime);
                break;
            case EventChainType.colaD:
                ManagerSingleton<WorldManager>.I().MakeChain<EventChain_Cola_D>(firstTime);
                break;
            case EventChainType.newNullwhere:
                ManagerSingleton<WorldManager>.I().MakeChain<EventChain_NullwhereTrail3>(firstTime);
                break;
            case EventChainType.halloweenEvent:
                // A set Halloween flag only builds the chain when the date check passes; otherwise
                // no chain is made and the quest state is marked not active, while the flag itself
                // stays true.
                if (GameManager.HalloweenDate(false))
                {
                    ManagerSingleton<WorldManager>.I().MakeChain<EventChain_HalloweenEvent>(firstTime);
                }
                else
                {
                    ManagerSingleton<QuestManager>.I().halloween_state = EventChain_HalloweenEvent.EventState.notActive;
                }
                break;
            case EventChainType.portForward:
                ManagerSingleton<WorldManager>.I().MakeChain<EventChain_PortForward>(firstTime);
                break;
            case EventChainType.pantsabearHill:
                ManagerSingleton<WorldManager>.I().MakeChain<EventChain_PantsabearHill>(firstTime);
                break;
            case EventChainType.bungleMine:
                ManagerSingleton<WorldManager>.I().MakeChain<EventChain_BungleMine>(firstTime);
                break;
            case EventChainType.bungleHQ:
                ManagerSingleton<WorldManager>.I().MakeChain<EventChain_BungleHQ>(firstTime);
                break;
            case EventChainType.tippyTop:
                ManagerSingleton<WorldManager>.I().MakeChain<EventChain_TippyTop>(firstTime);
                break;
            case EventChainType.oobnet:
                ManagerSingleton<WorldManager>.I().MakeChain<EventChain_Oobnet>(firstTime);
                break;
            case EventChainType.bungleFactory:
                ManagerSingleton<WorldManager>.I().MakeChain<EventChain_BungleFactory>(firstTime);
                break;
            case EventChainType.afterHq:
                ManagerSingleton<WorldManager>.I().MakeChain<EventChain_AfterHq>(firstTime);
                break;
            case EventChainType.storyFinale:
                ManagerSingleton<WorldManager>.I().MakeChain<EventChain_StoryFinale>(firstTime);
                break;
            case EventChainType.oobletIslands:
                ManagerSingleton<WorldManager>.I().MakeChain<EventChain_OobletIslands>(firstTime);
                break;
            // The four intro types are matched on purpose but build nothing, which keeps them out
            // of the error branch.
            case EventChainType.newIntroA:
                break;
            case EventChainType.newIntroB:
                break;
            case EventChainType.newIntroC:
                break;
            case EventChainType.newIntroD:
                break;
            case EventChainType.badgetownDay:
                ManagerSingleton<WorldManager>.I().MakeChain<EventChain_BadgetownDay>(firstTime);
                break;
            default:
                Debug.LogError("event chain switch not set up for " + ec.ToString());
                break;
        }
    }

}
