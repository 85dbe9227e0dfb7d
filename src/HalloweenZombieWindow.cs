/*
 * Builds darkened, shadowless animated copies of the NPCs in npcs under zombiesParent and shows
 * them only during night ticks. Start clones each NPC prefab and strips its controller, navigation
 * agent and face object. It places each clone under a new animated root whose animation is offset
 * by index, and swaps every material for darkMat. isActive mirrors whether zombiesParent is shown,
 * and Update flips it whenever IsNight changes.
 */
using UnityEngine;

public class HalloweenZombieWindow : MonoBehaviour
{
    public Material darkMat;
    public Transform zombiesParent;
    public RuntimeAnimatorController rootCtrl;
    public RuntimeAnimatorController npcCtrl;
    public NPCName[] npcs;
    bool isActive;

    bool IsNight()
    {
        // Night covers both ends of the tick range: values above 1284 or below 120 are night,
        // anything in between is day.
        return ServiceSingleton<GameManager>.I().timeOfDayInTicks > 1284f
            || ServiceSingleton<GameManager>.I().timeOfDayInTicks < 120;
    }

    void Start()
    {
        for (int i = 0; i < npcs.Length; i++)
        {
            StaticNPCData d = StaticNPCData.Get(npcs[i]);

            GameObject root = new GameObject("root");
            Animator rootAnim = root.AddComponent<Animator>();
            rootAnim.runtimeAnimatorController = rootCtrl;
            // Each root starts at normalized time i/npcs.Length so the copies move out of step;
            // with 4 NPCs they begin at 0, 0.25, 0.5 and 0.75.
            rootAnim.Play(rootAnim.GetNextAnimatorStateInfo(0).fullPathHash, 0, (float)i / (float)npcs.Length);
            root.transform.SetParent(zombiesParent, false);
            root.transform.localRotation = Quaternion.Euler(0, -90f, 0);

            GameObject zombie = GameObject.Instantiate(d.prefab);
            Transform t = zombie.transform;
            // The clone keeps only its visuals and Animator; its NPC behaviour, navigation and
            // face object are removed.
            Destroy(t.GetComponentInChildren<NPCController>());
            Destroy(t.GetComponentInChildren<UnityEngine.AI.NavMeshAgent>());
            Destroy(t.GetComponentInChildren<FaceAnimator>().gameObject);

            t.SetParent(root.transform);
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one * .8f;
            Animator animator = zombie.GetComponentInChildren<Animator>();
            animator.runtimeAnimatorController = npcCtrl;
            animator.applyRootMotion = false;
            Renderer[] r = t.GetComponentsInChildren<Renderer>();
            foreach (Renderer rend in r)
            {
                rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                rend.receiveShadows = false;
                // The materials array is a copy, so entries are replaced in it and then assigned
                // back.
                Material[] m = rend.materials;
                for (int j = 0; j < m.Length; j++)
                {
                    m[j] = darkMat;
                }
                rend.materials = m;
            }
        }
        isActive = IsNight();
        zombiesParent.gameObject.SetActive(isActive);
    }

    void Update()
    {
        if(IsNight() != isActive)
        {
            isActive = !isActive;
            zombiesParent.gameObject.SetActive(isActive);
            for(int i = 0; i < zombiesParent.childCount; i++)
            {
                Animator a = zombiesParent.GetChild(i).GetComponent<Animator>();
                // The same per-index offset is applied again after each show or hide.
                a.Play(a.GetNextAnimatorStateInfo(0).fullPathHash, 0, (float)i / (float)npcs.Length);
            }
           
        }
    }
}
