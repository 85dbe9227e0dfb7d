/*
 * Keeps at most one UI copy of each NPC in the static uiNPCs array, indexed by NPCName. Get
 * instantiates the NPC's prefab, sets its animator to unscaled time with a fallback idle clip, and
 * moves every renderer to layer 5. It then keeps the mouth and neck transforms and removes the
 * NPCController. Each frame the copy follows its hook's position, rotation and world scale, and
 * End clears the slot and destroys the object.
 */
using UnityEngine;

public class UINPC : MonoBehaviour
{
    public static UINPC[] uiNPCs;
    public Transform mouth;
    public Transform head;

    public NPCName who;

    public Transform hookTo;

    AnimatorOverrideController overrideController;

    void BeDrawn(Transform hk)
    {
        gameObject.SetActive(true);
        hookTo = hk;
    }

    public void End()
    {
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    void Update()
    {
        if (!hookTo)
            return;

        transform.position = hookTo.position;
        transform.rotation = hookTo.rotation;
        // Copies the hook's world scale into the local scale; zuffle gets 18 times that.
        transform.localScale = hookTo.lossyScale;

        if (who == NPCName.zuffle)
            transform.localScale = hookTo.lossyScale * 18;
    }

    public static void End(NPCName whom)
    {
        UINPC g = HelperMonkey.SafeFetch<UINPC>((int)whom, uiNPCs);
        if (g)
        {
            uiNPCs[(int)whom] = null;
            g.End();
        }
    }

    public static UINPC Gat(NPCName whome)
    {
        UINPC u = HelperMonkey.SafeFetch<UINPC>((int)whome, uiNPCs);
        u.OverrideAnimation(NPCLibrary.Get().fallbackAnimationClip2);
        return u;
    }

    public void OverrideAnimation(AnimationClip clip)
    {
        overrideController["stubClip_idle"] = clip;
    }

    public static UINPC Get(NPCName whom, Transform hook)
    {
        // Sized to the number of NPCName names, so each enum value is used directly as an index.
        if (uiNPCs == null || uiNPCs.Length == 0)
            uiNPCs = new UINPC[System.Enum.GetNames(typeof(NPCName)).Length];

        // An existing copy is returned as is; the hook passed in is not applied to it.
        if (uiNPCs[(int)whom] != null)
            return uiNPCs[(int)whom];

        GameObject pr = StaticNPCData.Get(whom).prefab;

        if (whom == NPCName.tinstle || whom == NPCName.gimble)
            pr = StaticNPCData.Get(whom).altPrefab;

        GameObject g = Instantiate(pr, hook.position, hook.rotation);
        UINPC u = g.AddComponent<UINPC>();
        u.who = whom;
        u.hookTo = hook;

        NPCController npc = g.GetComponent<NPCController>();

        npc.animator = npc.GetComponent<Animator>();

        npc.animator.updateMode = AnimatorUpdateMode.UnscaledTime;
        npc.OverrideIdleAnimation(NPCLibrary.Get().fallbackAnimationClip2);
        // The override controller is kept before NPCController is destroyed, so OverrideAnimation
        // and Gat can still swap the idle clip later.
        u.overrideController = npc.overrideController;
        npc.animator.SetBool("talking", false);
             
        u.mouth = npc.Mouth();
        u.head = npc.neck;

        foreach(Renderer r in npc.GetComponentsInChildren<Renderer>(true))
        {
            r.gameObject.layer = 5;
        }

        if (npc != null)
            Destroy(npc);

        uiNPCs[(int)whom] = u;
        return u;
    }

    public static void BeDrawn(NPCName npc, Transform npchk)
    {
        UINPC c = HelperMonkey.SafeFetch<UINPC>((int)npc, uiNPCs);
        if(c)
        c.BeDrawn(npchk);
    }
}
