/*
 * Runs the coop interior scene. Start takes the current coop from the game manager and, once a
 * player exists, scales the player, starts the director and opens the coop panel one second later.
 * Refresh spawns newly assigned ooblets that are not yet in the world and poof-destroys any ooblet
 * controller whose stats are not assigned to this coop. FixPlayer and AnimateEntry pin the player
 * in a fixed pose and tween this transform from fromHook to toHook before opening the panel.
 * EndOobCoop starts the load back to the player farm.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OobCoopInteriorSystem : MonoBehaviour
{
    public UnityEngine.AnimationClip clipForPlayer;
    Transform _transform;

    public TileStuff.TileObject_Furniture currentCoop;

    public RuntimeDirectorAssistant director;


    public Transform fromHook, toHook;

    public float timeA, timeB, timeC;

    public Prime31.ZestKit.EaseType easeA, easeB, easeC;

    private void Awake() {
        _transform = transform;
    }

    private void Start()
    {
        currentCoop = ServiceSingleton<GameManager>.I().currentCoop;

        StartCoroutine(GoGo());
    }

    IEnumerator GoGo() {
        // Waits frame by frame until the player has spawned.
        while (!Player.HasInstance) {
            yield return null;
        }

        Player.instance.transform.localScale = Vector3.one * 1.6f;
        director.Go();

        yield return new WaitForSeconds(1);

        ManagerSingleton<UIManager>.I().GetPanel<UI_OobCoopUI>().Init(currentCoop);
    }

    public void RenderOoblet(OobletStats oob) {
        GameObject go = new GameObject();
        // The temporary GameObject only carries a random position inside the herd's trigger radii
        // and a random yaw for the spawn. The spawned ooblet is then switched to WorkOoblet
        // behaviour.
        go.transform.position = HelperMonkey.GetRandomPositionInsideRadii(OobletLibrary.Get().coopHerd.triggerRadii);
        go.transform.rotation = Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0);
        oob.oobletType.SpawnOoblet(oob, go.transform.position, go.transform.rotation).GetComponent<OobletController>().BecomeOobletOfType<WorkOoblet>();
    }

    private IEnumerator FixPlayer()
    {
        while(!Player.HasInstance)
        {
            yield return null;
        }

        // Replaces the idle clip and disables the NavMeshAgent so it cannot move the player away
        // from this transform.
        Player.instance.GetComponent<PlayerAnimator>().OverrideIdleAnimation(clipForPlayer);
        Player.instance.transform.localScale = Vector3.one * 1.806182f;
        
        UnityEngine.AI.NavMeshAgent nma = Player.instance.GetComponentInChildren<UnityEngine.AI.NavMeshAgent>();
        nma.enabled = false;

        // Each added OffsetCharacterJoint bends its bone by a fixed rotation after animation,
        // posing the neck and arms.
        Player.instance.transform.Find("allPieces/Hips/Spine/Spine1/Spine2/Neck").gameObject.AddComponent<OffsetCharacterJoint>().rotOffset.x = -61.09f;

        Player.instance.transform.Find("allPieces/Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm").gameObject.AddComponent<OffsetCharacterJoint>().rotOffset = new Vector3(-19.55f,0,18.6f);

        Player.instance.transform.Find("allPieces/Hips/Spine/Spine1/Spine2/LeftShoulder/LeftArm/LeftForeArm").gameObject.AddComponent<OffsetCharacterJoint>().rotOffset = new Vector3(-61.9f,0,-43.3f);

        Player.instance.transform.Find("allPieces/Hips/Spine/Spine1/Spine2/RightShoulder/RightArm").gameObject.AddComponent<OffsetCharacterJoint>().rotOffset = new Vector3(-19.55f,0,-31.86f);

        Player.instance.transform.Find("allPieces/Hips/Spine/Spine1/Spine2/RightShoulder/RightArm/RightForeArm").gameObject.AddComponent<OffsetCharacterJoint>().rotOffset = new Vector3(-61.9f,0,26.08f);

        // GameObject.Find searches the whole scene by name and returns the first match; zero scale
        // hides the legs.
        GameObject.Find("LeftUpLeg").transform.localScale = Vector3.zero;
        GameObject.Find("RightUpLeg").transform.localScale = Vector3.zero;

        StartCoroutine(AnimateEntry());

        // Each frame, the player is pinned to this transform (which AnimateEntry tweens) and the
        // agent is disabled again.
        while(true)
        {
            nma.enabled = false;
            Player.instance.transform.position = _transform.position;
            Player.instance.transform.rotation = _transform.rotation;
            Player.instance.transform.localScale = _transform.localScale;
            yield return null;
        }
    }

    public void EndOobCoop() {
        // Marks the trip as fromOobCoop toward the player farm, then begins loading.
        ServiceSingleton<GameManager>.I().sceneTransition = new SceneTransition(SceneTag.playerFarm, .4f, .4f, SceneTransition.TravelMode.fromOobCoop);
        ServiceSingleton<GameManager>.I().BeginLoadScene();
    }

    IEnumerator AnimateEntry() {
        yield return new WaitForSeconds(1f);
        _transform.localScale = this.fromHook.localScale;
        _transform.position = this.fromHook.position;
        _transform.rotation = this.fromHook.rotation;
        // The three tweens start together, each with its own duration and ease, and the loop below
        // waits for all of them to finish.
        var t1 = _transform.ZKlocalScaleTo(toHook.localScale, timeA).setEaseType(easeA);
        t1.start();

        var t2 = _transform.ZKpositionTo(toHook.position, timeB).setEaseType(easeB);
        t2.start();
        
        var t3 = _transform.ZKrotationTo(toHook.rotation, timeC).setEaseType(easeC);
        t3.start();

        while(t1.isRunning() || t2.isRunning() || t3.isRunning()) {
            yield return null;
        }

        ManagerSingleton<UIManager>.I().GetPanel<UI_OobCoopUI>().Init(currentCoop);
    }

    public void Refresh() {
        // Copied into a list so Contains can be used for membership checks.
        List<OobletStats> currentOoblets = HelperMonkey.ArrayToList<OobletStats>(currentCoop.oobcoop_assignedOoblets);

        for (int i = 0; i < ManagerSingleton<OobletManager>.I().playerOoblets.Count; i++) {
            OobletStats stats = ManagerSingleton<OobletManager>.I().playerOoblets[i].stats;

            // Only ooblets in the oobcoop_new state are spawned, and only when they are assigned
            // to this coop and have no world object.
            if (stats.status == OobletStats.Status.oobcoop_new) {

                //player denotes they want this ooblet in this coop now
                if (currentOoblets.Contains(stats)) {

                    //we dont already have it spawned
                    if (stats.oobletInWorld == null) {

                        //actual spawn
                        RenderOoblet(stats);
                    }
                }
            }
        }

        List<OobletController> toBeRemoved = new List<OobletController>();

        // Every ooblet controller in the scene is checked, not only ones spawned here. Removals
        // are collected first and destroyed afterward.
        OobletController[] mobletsInScene = FindObjectsOfType<OobletController>();
        foreach (OobletController mobletController in mobletsInScene) {
            if (!currentOoblets.Contains(mobletController.stats)) {
                toBeRemoved.Add(mobletController);
            }
        }

        foreach(OobletController mobletController in toBeRemoved) {
            mobletController.PoofDestroy();
        }
    }
}
