/*
 * Makes an object react to the player looking at it and pressing confirm, by swapping its
 * renderers' shared materials between a default set, a hover set and a click set. On Init, each
 * instance registers with the input controller. It also goes into a shared store: the static quad
 * tree, or the static list when its interactor implements IDynamicInteractable. OnDestroy removes
 * it from that same store. UpdateInteractable turns raycast and button input into a state and
 * hands it to SwitchState, which repaints only when the state changes. The hover and click
 * materials are looked up from each default material, and every material array shares indices with
 * _renderers.
 */
using UnityEngine;
using System.Collections.Generic;
using Rewired;

public class Interactable : MonoBehaviour
{
	#region Static Methods

    // used for optimized QuadTree interactable objects
    public static QuadTree<Interactable> interactablesQuadTree = new QuadTree<Interactable>();
    // objects that are too dynamic to be included in QuadTree will be placed here (e.g. target Octo-sign to move NPCs)
    public static List<Interactable> dynamicInteractables = new List<Interactable>();

    /// <summary>
    /// Initialises every Interactable in the scene; Init returns early once ready is set, so
    /// objects already initialised are left alone.
    /// </summary>
    public static void InitAll() {
        for (int i = 0; i < FindObjectsOfType<Interactable>().Length;i++) {
            FindObjectsOfType<Interactable>()[i].Init();
        }
    }

    /// <summary>
    /// Puts the rendered object back on layer 0 so it shows again; when GetRenderedForRevealOrHide
    /// returns null nothing happens.
    /// </summary>
    public void PropAnimation_Reveal()
    {
        var r = GetRenderedForRevealOrHide();
        if (r != null)
        {
            r.layer = 0;
        }
    }

    /// <summary>
    /// Spawns the library's poof effect at the rendered object, then moves the object to layer 12,
    /// the layer used here for hiding.
    /// </summary>
    public void PropAnimation_Hide()
    {
        var r = GetRenderedForRevealOrHide();
        if (r != null)
        {
            GameObject.Instantiate(GraphicsLibrary.Get().getPoof, r.transform.position, Quaternion.identity);
            r.layer = 12;
        }
    }

    /// <summary>
    /// The switch compares the runtime type name, so only an exact TileInteractor takes the first
    /// branch: it yields the furniture's rendered object on its tile, or null when the tile or
    /// furniture data is missing. Every other interactor yields its own GameObject.
    /// </summary>
    public GameObject GetRenderedForRevealOrHide()
    {
        switch (interactor.GetType().ToString())
        {
            case ("TileInteractor"):
                {
                    var ti = interactor as TileInteractor;
                    if (ti != null)
                        if (ti.GetTile() != null)
                            if (ti.GetTile().FurnitureData() != null)
                                return ti.GetTile().FurnitureData().renderedObject;

                    return null;
                }
            default:
                {
                    if (interactor != null)
                        return interactor.gameObject;
                    else
                        return null;
                }
        }
    }

	#endregion

	#region Fields

    /// <summary>
    /// Set when Init finishes and cleared in OnDestroy; UpdateInteractable ignores input while it
    /// is false.
    /// </summary>
    private bool ready = false;

    // parent object that controls this interactable response
    public MonoBehaviour interactor;

    // materials from the renderers at start
    // assignable
    public Material[] defaultMaterials;
    // materials for hover state
    public Material[] hoverMaterials;
    // materials for click state
    public Material[] clickMaterials;

    /// <summary>
    /// Indexed in parallel with defaultMaterials, hoverMaterials and clickMaterials; entries can be
    /// null after GetDefaultMaterials drops renderers that must not be repainted.
    /// </summary>
    public Renderer[] _renderers;
    /// <summary>
    /// Read only in Init to seed currentStateEnum; any value other than Hover or Click maps to
    /// Default.
    /// </summary>
    public string currentState;
    private InteractableState currentStateEnum;
    /// <summary>
    /// True only for the SwitchState call in which the state actually changed, false after a call
    /// that found the same state.
    /// </summary>
    public bool stateJustChanged;

    public bool disabled;

    /// <summary>
    /// When set, a default material with no library collection gets a generated highlight material
    /// instead of none.
    /// </summary>
    public bool generateMissingMaterials;

    /// <summary>
    /// With largeItem set, proximity is measured to the nearest point of a largeItemSize box in X
    /// and Z instead of to the centre.
    /// </summary>
    public bool largeItem;
    public Vector3 largeItemSize;

    /// <summary>
    /// Tooltip anchor; for NPC interactors it is created on demand and moved each time
    /// GetPositionForTooltip runs.
    /// </summary>
    public Transform tooltipHook;

    // where in the tree is this item stored?
    LinkedListNode<Interactable> quadTreeNode;

    public const bool allowClick = false;

    private DeveloperSettings developerSettings;

    private Transform _transform;

    /// <summary>
    /// Lazy caches: the interactor cast to IInteractable, and whether it is dynamic. The dynamic
    /// flag is computed once, so registration and removal in OnDestroy always agree on the store.
    /// </summary>
    IInteractable mCachedIInteractor = null;
    bool mHasCachedDynamicInteractable = false;
    bool mIsDynamicInteractable = false;

    #endregion

    #region Monobehaviours

	void Awake()
    {
        // Cached before Init can run from Start, since proximity checks and highlighting read
        // these fields.
        _transform = transform;

		developerSettings = DeveloperSettings.Get();
    }

	public void Start()
    {
        // isn't this same check done in Init()?
		if (!ready) {
            Init();
        }
	}

    public enum InteractableState { Default, Hover, Click };

    public void Init()
    {
        // need to run checks here because start can get called twice in same frame
        if (ready)
            return;

        // set current state enum properly
        switch (currentState)
        {
            case ("Default"): currentStateEnum = InteractableState.Default; break;
            case ("Hover"): currentStateEnum = InteractableState.Hover; break;
            case ("Click"): currentStateEnum = InteractableState.Click; break;
            default: currentStateEnum = InteractableState.Default; break;
        }

        // register interactable with input controller
        ManagerSingleton<InputController>.I().RegisterInteractable(this);

        // Runs after the input controller registration and before ready is set; later Init calls
        // return early, so the object is not inserted twice.
        RegisterInteractable();

        ready = true;
    }

    /// <summary>
    /// Dynamic interactables are appended to the list with no duplicate check. Static ones are
    /// inserted into the quad tree and the returned node is kept so ClearQuadTree can remove
    /// exactly that node. A second call logs an error instead of inserting again.
    /// </summary>
    public void RegisterInteractable() {
        if (IsDynamicInteractable()) {
            dynamicInteractables.Add(this);
            return;
        }
        if (quadTreeNode != null) {
            Debug.LogError("Obj already registered " + gameObject.name, gameObject);
            return;
        }

        quadTreeNode = interactablesQuadTree.Insert(this);
    }

    /// <summary>
    /// Removes from the same store that RegisterInteractable chose; clearing ready makes later
    /// UpdateInteractable calls do nothing.
    /// </summary>
    void OnDestroy() {
        if (IsDynamicInteractable()) {
            dynamicInteractables.Remove(this);
        } else {
            ClearQuadTree();
        }

        ready = false;
    }

    void ClearQuadTree() {
        if (quadTreeNode != null) {
            interactablesQuadTree.Remove(quadTreeNode);
            quadTreeNode = null;
        }
    }

    public float GetProximityToPosition(Vector3 to)
    {
        // Example for a large item: position x=10 and largeItemSize.x=4 give a span of 8 to 12, so
        // to.x=15 clamps p.x to 12 and the X gap becomes 3 instead of 5. Y stays at the object's
        // own height.
        var p = _transform.position;
        if (largeItem)
        {
            p = new Vector3(Mathf.Clamp(to.x, _transform.position.x - (largeItemSize.x * 0.5f), _transform.position.x + (largeItemSize.x * 0.5f)), _transform.position.y, Mathf.Clamp(to.z, _transform.position.z - (largeItemSize.z * 0.5f), _transform.position.z + (largeItemSize.z* 0.5f)));
        }

        return HelperMonkey.FlattenedDistance(p, to);
    }

    // clear all interactables on scene unload
    public static void DefaultAll()
    {
        // Each object is sent to Default; an object that has no renderers fetches them there
        // instead of repainting.
        for (int i = 0; i < FindObjectsOfType<Interactable>().Length; i++)
        {
            FindObjectsOfType<Interactable>()[i].Default();
        }
    }


    public Vector3 GetPositionForTooltip()
    {
        // For an NPC interactor, the hook is created on first use and placed at the head hook. It
        // is then turned toward the main camera and shifted half a unit along its own -right.
        // Other interactors use an assigned hook or, failing that, the object's own position.
        var t = interactor.GetType();
        if (t == typeof(NPCController))
        {
            var npc = interactor as NPCController;

            if (tooltipHook == null)
                tooltipHook = new GameObject().transform;

            tooltipHook.transform.position = npc.GetHeadHookForDialogue().position;
            tooltipHook.LookAt(Camera.main.transform);
            tooltipHook.position -= 0.5f * tooltipHook.right;
        }
        if (tooltipHook != null)
            return tooltipHook.position;

        return _transform.position;
    }

    public void ObjectChanged()
    {
        // The HUD flag is set first. SendMessage with DontRequireReceiver runs any
        // RefreshInteractor method on the interactor's GameObject and raises no error if there is
        // none.
        UI_TooltipHUD.interactableChangedRecently = true;

        if (interactor != null)
            interactor.gameObject.SendMessage("RefreshInteractor", SendMessageOptions.DontRequireReceiver);
    }

    public void UpdateInteractable(InputController input, Rewired.Player controller)
    {
        if (!ready)
            return;

        // The state is Default unless the input controller reports this object under the look ray
        // (Hover), and Click when confirm is also pressed. This is sent to SwitchState on every
        // call, which skips repainting when nothing changed.
        var state = InteractableState.Default;

        // does this object have the raycast hit?
        if (input.LookingAtInteractable(this))
        {
            state = InteractableState.Hover;

            if (input.ConfirmButton(controller, false))
            {
                state = InteractableState.Click;
            }
        }
        SwitchState(state);
    }

    public void HaveRenderers(Renderer[] r)
    {
        // The old renderers are reverted to defaults before being replaced, so none keeps a
        // highlight material; then the new array's material sets are rebuilt.
        SwitchState(InteractableState.Default);
        _renderers = r;
        FindMaterialsBasedOnRenderers();
    }

    IInteractable cachedIInteractor {
        get {
            if (mCachedIInteractor == null) {
                // A hard cast, so a non-null interactor that does not implement IInteractable
                // throws InvalidCastException. A null interactor leaves the cache null, and the
                // cast is retried on the next read.
                mCachedIInteractor = (IInteractable)interactor;
            }
            return mCachedIInteractor;
        }
    }

    public bool IsDynamicInteractable() {
        if (!mHasCachedDynamicInteractable) {
            mHasCachedDynamicInteractable = true;
            mIsDynamicInteractable = (cachedIInteractor is IDynamicInteractable);
        }
        return mIsDynamicInteractable;
    }
    public bool CanBeInteractedWith() {
        // With no interactor, the object counts as not interactable.
        if (interactor == null) {
            return false;
        }
        return cachedIInteractor.CanBeInteractedWith();
    }
    public string[] FetchHeaders() {
        return cachedIInteractor.FetchHeaders();
    }

    public void FindMaterialsBasedOnRenderers()
    {
        GetDefaultMaterials();
        RefreshClickAndHoverMaterials();
    }

    // Call this to change materials AND make sure the hover/click states respect the new material
    public void ForceRendererChange(Material mat, Renderer r)
    {
        // An unknown renderer is appended to _renderers and mat to defaultMaterials, which keeps
        // the indices aligned; a known one has its slot replaced. Nothing here assigns mat to r;
        // it shows when Default next repaints.
        int i = -1;
        List<Renderer> l = HelperMonkey.ArrayToList<Renderer>(_renderers);
        i = l.IndexOf(r);
        if (i == -1)
        {
            l.Add(r);
            _renderers = l.ToArray();
            defaultMaterials = HelperMonkey.NewPushToArray<Material>(defaultMaterials, mat);
        }
        else
        {
            defaultMaterials[i] = mat;
        }

        RefreshClickAndHoverMaterials();
    }

    void RefreshClickAndHoverMaterials()
    {
        // Both arrays are sized by _renderers but filled by looping over defaultMaterials. A slot
        // stays null when its default is null, or when no collection exists and generation is off;
        // Hover and Click skip null slots.
        clickMaterials = new Material[_renderers.Length];
        hoverMaterials = new Material[_renderers.Length];


        // foreach material, find additional materials stored in material library based on the key
        for (int i = 0; i < defaultMaterials.Length; i++)
        {
            if (defaultMaterials[i] == null)
                continue;
            var collection = GraphicsLibrary.Get().GetCollection(defaultMaterials[i]);
            if (collection != null)
            {
                clickMaterials[i] = collection.alt1;
                hoverMaterials[i] = collection.alt2;
            }
            else
            {
                if (generateMissingMaterials)
                {
                    // The generated material is a copy of the first collection's alt1, given the
                    // default material's texture, offset and scale. Hover and click share this one
                    // instance.
                    clickMaterials[i] = Instantiate<Material>(GraphicsLibrary.Get().materialCollections[0].alt1);
                    clickMaterials[i].mainTexture = defaultMaterials[i].mainTexture;
                    clickMaterials[i].mainTextureOffset = defaultMaterials[i].mainTextureOffset;
                    clickMaterials[i].mainTextureScale = defaultMaterials[i].mainTextureScale;
                    hoverMaterials[i] = clickMaterials[i];
                }
            }
        }
    }

    void GetDefaultMaterials()
    {
        defaultMaterials = new Material[_renderers.Length];

        for (int i = 0; i < _renderers.Length; i++)
        {
            // Particle renderers and those tagged interactable_ignoreRenderer are set to null, so
            // they are never repainted, and their default slot stays null.
            if (_renderers[i].GetType() == typeof(ParticleSystemRenderer) || _renderers[i].gameObject.tag == "interactable_ignoreRenderer") {

                _renderers[i] = null;
            } else
                defaultMaterials[i] = _renderers[i].sharedMaterial;
        }
    }


    // get the material for the interactor's renderer
	public void GetRenderers() {
        // Current renderers are reverted before the array is replaced, so none keeps showing a
        // highlight.
        if (_renderers != null && _renderers.Length > 0) {
            SwitchState(InteractableState.Default);
        }

        // If collecting renderers throws, the error is logged, the previous _renderers are kept,
        // and the materials are rebuilt from them.
        try
        {
            _renderers = GetRenderersOfThisAndInteractor();
        }
        catch {
            Debug.LogError("couldn't get renderers");
        }

        FindMaterialsBasedOnRenderers();
    }

    Renderer[] GetRenderersOfThisAndInteractor()
    {
        // Renderers under this object come first, then those under the interactor, each added
        // once; this order fixes the indices of every material array.
        var list = new List<Renderer>();

        // this
        var renderers = GetComponentsInChildren<Renderer>();
        for (int i = 0; i < renderers.Length; i++)
        {
            if (!list.Contains(renderers[i]))
                list.Add(renderers[i]);
        }

        // and interactor
        if (interactor != null && interactor.gameObject != null)
        {
            renderers = interactor.gameObject.GetComponentsInChildren<Renderer>();
        }
        else
            renderers = new Renderer[0];

        for (int i = 0; i < renderers?.Length; i++)
            if (!list.Contains(renderers[i]))
                list.Add(renderers[i]);

        return list.ToArray();
    }

    void Hover()
    {
        // Does nothing when there are no renderers or developer settings disable highlighting.
        if (_renderers == null ||_renderers.Length == 0)
            return;
        if (developerSettings.disableInteractableHighlighting)
            return;

        for (int i = 0; i < _renderers.Length; i++)
        {
            if(_renderers[i] != null)
                if (hoverMaterials[i] == null)
                    continue;
                else
                    _renderers[i].sharedMaterial = hoverMaterials[i];
        }
    }

    void SwitchState(InteractableState state)
    {
		// Outside the normal game state, default materials are forced without touching
		// currentStateEnum, so it can still read Hover while defaults are shown. While a modal is
		// open nothing changes at all.
		if (!ServiceSingleton<GameManager>.I().InNormalState ())
        {
			Default ();

		}
		else if (ManagerSingleton<UIManager>.I().modalOpen)
		{
			return;
		}
		else {

			if (currentStateEnum == state) {
				stateJustChanged = false;
				return;
			}
			currentStateEnum = state;
			stateJustChanged = true;

			switch (currentStateEnum) {
			case(InteractableState.Hover):
				{
					Hover ();
					break;
				}
			case(InteractableState.Click):
				{
					Click ();
					break;
				}
			case(InteractableState.Default):
				{
					Default ();
					break;
				}
			default:
				{
					Default ();
					break;
				}

			}
		}
    }

    void Click()
    {
        // With no renderers, they are fetched and the method returns without painting, so the
        // click highlight first shows on a later state change.
        if (_renderers == null || _renderers.Length == 0)
        {
            GetRenderers();
            return;
        }

        if (developerSettings.disableInteractableHighlighting)
            return;

        for (int i = 0; i < _renderers.Length; i++)
        {
            if (_renderers[i] != null)
                if (clickMaterials[i] == null)
                    continue;
                else
                    _renderers[i].sharedMaterial = clickMaterials[i];
        }
    }

    void Default()
    {
        // Same lazy fetch as Click. Unlike Hover and Click, Default ignores the developer
        // highlighting setting, so defaults are always restored.
        if (_renderers == null || _renderers.Length == 0)
        {
            GetRenderers();

            // to avoid broken renderer problem
            return;
        }

        for (int i = 0; i < _renderers.Length; i++)
        {
            if(_renderers[i] != null)
                _renderers[i].sharedMaterial = HelperMonkey.SafeFetch<Material>(i, defaultMaterials);
        }
    }
    #endregion
}
