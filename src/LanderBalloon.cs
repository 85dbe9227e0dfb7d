/*
 * Lets the player board a balloon and open the world map. A button-0 interaction queues
 * UseBalloon. When the mamoonia tower project is active or available, UseBalloon plays a boarding
 * cutscene and opens the UI only after it; otherwise it opens the UI at once. OpenUI starts one
 * coroutine that loads a UI asset while everyone boards. DepartViaBalloon later starts the
 * departure and releases that handle, so it relies on OpenSequence having set uiHandle first.
 */
using System.Collections;
using System.Collections.Generic;
using LaundryBear;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class LanderBalloon : MonoBehaviour, IInteractable, IStandHelper
{
    private AsyncOperationHandle uiHandle;
    /// <summary>
    /// Non-null while the open coroutine runs, so a second OpenUI call returns early; OpenSequence
    /// clears it at the end.
    /// </summary>
    private IEnumerator IEOpenSequence;

    public void DetermineAction(PlayerInteraction i)
    {
        // Only button index 0 registers an action; other presses leave completeAction untouched.
        if (i.btnPress == 0)
        {
            i.completeAction += UseBalloon;
        }
    }

    public bool CanBeInteractedWith()
    {
        return true;
    }

    public string[] FetchHeaders()
    {
        return new string[] { };
    }

    public NumberLibrary.MinMax GetStandDistance()
    {
        return new NumberLibrary.MinMax(1f, 1f);
    }

    public PlayerInteraction.StandRequirement GetStandRequirement()
    {
        return PlayerInteraction.StandRequirement.none;
    }

    public void UseBalloon(PlayerInteraction i)
    {
        var status = TownProjectState.Get(TownProjects.TownProjectTag.mamooniaTower).Status;
        // Only these two statuses trigger the boarding cutscene, and the project is marked as seen
        // in the same branch.
        if (status == TownProjects.TownProjectStatus.active || status == TownProjects.TownProjectStatus.available)
        {
            NewCutsceneSystem.StaticGO(UnlockLibrary.Get().tp_gettingOnBalloon_mamoonia);
            // The UI opens from the cutscene's after-fade event instead of straight away.
            NewCutsceneSystem.instance.endAction_afterFade += OpenUI;
            TownProjectState.Get(TownProjects.TownProjectTag.mamooniaTower).MarkAsSeen();
        }
        else
        {
            OpenUI();
        }
    }

    public void OpenUI()
    {
        if (IEOpenSequence != null)
        {
            return;
        }
        IEOpenSequence = OpenSequence();
        StartCoroutine(IEOpenSequence);
    }

    IEnumerator OpenSequence()
    {
        string path = "Assets/Data/Libraries/UICollections/collection13.asset";
        ServiceLocator.TryGetService(out SceneService sceneService);
        // The load starts before boarding so both run together; yielding the handle afterwards
        // waits only for whatever remains of the load.
        uiHandle = sceneService.LoadAsset<UICollection>(path);
        HotAirBalloonCaller balloon = FindObjectOfType<HotAirBalloonCaller>();
        // Yielding the Coroutine returned by StartCoroutine waits until the boarding routine has
        // finished.
        yield return balloon.StartCoroutine(balloon.EveryoneGetOnBoard());
        yield return uiHandle;
        var p = ManagerSingleton<UIManager>.I().GetPanel<UI_WorldMap>();
        
        // Reset so a later OpenUI call can run the sequence again.
        IEOpenSequence = null;
    }

    public void DepartViaBalloon(SceneTag scene)
    {
        HotAirBalloonCaller balloon = FindObjectOfType<HotAirBalloonCaller>();
        StartCoroutine(balloon.DoDepart(scene));
        // Releases the handle loaded in OpenSequence right after the departure coroutine is
        // started.
        Addressables.Release(uiHandle);
    }
}
