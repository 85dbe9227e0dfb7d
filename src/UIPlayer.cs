using System.Linq;
using UnityEngine;

public class UIPlayer : MonoBehaviour
{
    static public UIPlayer instance;
    public static PlayerCreator playerCreator;
    int lastCall = 0;
    Transform hookTo;

    public static UIPlayer I()                                                  // returns instance of the small version of the player to be used for drawing them in UI
    {
        if (instance == null)
        {
            instance = CreateUIPlayer();
        }
        return instance;
    }

    public static UIPlayer CreateUIPlayer()                                     // creates ui player from hook
    {
        // Makes a second player instance and strips the gameplay components. It is kept across
        // scene loads and reused through I().
        GameObject ep = Instantiate(DataLibrary.Get().playerPrefab2, Vector3.zero, Quaternion.identity) as GameObject;

        UIPlayer newUi = ep.AddComponent<UIPlayer>();
        playerCreator = ep.GetComponentInChildren<PlayerCreator>();
        playerCreator.inUI = true;

        // remove components that we don't need, to save CPU power
        Destroy( ep.GetComponent<Player>() );
        Destroy( ep.GetComponentInChildren<NewFollowbabyTest>() );
        Destroy( ep.GetComponentInChildren<PlayerAnimator>() );
        Destroy( ep.GetComponentInChildren<PlayerLayerController>() );
        Destroy( ep.GetComponent<UnityEngine.AI.NavMeshAgent>() );

        newUi.ConfigureRenderers();

        // adjust animators on this instance of the player
        Animator animator = ep.GetComponentInChildren<Animator>();
        // Unscaled time keeps the menu copy animating while the game is paused or slowed.
        animator.speed *= 2f;                                               // twice as fast and constant update
        animator.updateMode = AnimatorUpdateMode.UnscaledTime;
        animator.runtimeAnimatorController = DataLibrary.Get().uiPlayerAnimator;               // change it out for one without ToolUseStarted/ToolUseEnded

        foreach( FloppySpine fp in newUi.gameObject.GetComponentsInChildren<FloppySpine>() )
            Destroy( fp );
        Destroy( newUi.gameObject.GetComponentInChildren<NewVerticalLerper>() );

        DontDestroyOnLoad(ep);


        return newUi;
    }

    void Start() {
        ConfigureRenderers();
    }
    public void ConfigureRenderers() {
        Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
        for (int i = 0; i < renderers.Length; i++) {
            // Layer 5 is Unity's built-in UI layer. Off-screen updates keep skinned meshes from
            // being culled at odd camera setups.
            renderers[i].gameObject.layer = 5;
            if (renderers[i].GetType() == typeof(SkinnedMeshRenderer))
                ((SkinnedMeshRenderer)renderers[i]).updateWhenOffscreen = true;
        }
    }

    void Update()
    {
        // hide automatically if we aren't being drawn that frame
        if (hookTo == null)
        {
            BeHidden();
            return;
        }
        // Hides the copy once a frame passes without a BeDrawn call. A caller must call BeDrawn
        // every frame to keep it visible.
        if (Time.frameCount > lastCall + 1)
        {
            BeHidden();
            return;
        }

        // otherwise, show 
        BeShown();
    }

    public void ParticleEffect(GameObject effect)
    {
        GameObject ep = Instantiate(effect, playerCreator.spine2Hook.position, playerCreator.transform.rotation) as GameObject;
        var transforms = ep.GetComponentsInChildren<Transform>();
        // The effect root and its children are set to layer 5.
        ep.layer = 5;
        for (int i = 0; i < transforms.Length; i++)
        {
            transforms[i].gameObject.layer = 5;
        }
    }


    public void BeHidden()                                                                      // "we don't need you"
    {
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }

        LightingSystem.instance.manualControl = false;
    }
    void BeShown()                                                                              // yeah you can stay
    {
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        // hook into the supplied transform (parent)
        if (!hookTo) { return; }
        transform.position = hookTo.position;
        transform.rotation = hookTo.rotation;
        transform.localScale = hookTo.lossyScale;

        float headSwell;
        if (!mCachedHeadExists) {
            string headName = Player.instance.head.name;
            Transform[] children = GetComponentsInChildren<Transform>();
            // The head is found by matching the real player's head name, then cached; First throws
            // if no child has that name.
            mCachedHead = children.First(k => k.name == headName);
            mCachedHeadExists = true;
        }
        headSwell = ManagerSingleton<InventoryManager>.I().headSwellFactor;
        // At a swell of 1 or more, the BigEyes child is destroyed for good. A swell of 0 is
        // treated as normal size.
        if (headSwell >= 1f) {

            Transform f = mCachedHead.Find("BigEyes");
            if (f != null) {
                Destroy(f.gameObject);
            }
        }
        mCachedHead.localScale = Vector3.one * ((headSwell == 0) ? 1 : headSwell);
    }

    public void BeDrawn(Transform h)                                                             // wanna draw us? OK we can be drawn
    {
        // mark that we were called that frame
        lastCall = Time.frameCount;
        // BeDrawn records the frame and hook that Update checks against; without a hook, Update
        // hides the copy.
        this.hookTo = h;
		BeShown();
    }
    
    //cacheing
    private bool mCachedHeadExists = false;
    private Transform mCachedHead;
}
