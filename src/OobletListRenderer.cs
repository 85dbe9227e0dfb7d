/*
 * Shows a list of ooblets in a UI list, filling each row with nickname, level, XP meter and
 * localized status, and passing list input to callbacks the caller supplies. Init must run first:
 * it builds the list's source item from the prefab, sets its tooltip texts, stores the data
 * (sorted by status if asked) and hooks the render, submit, right-click, X-button and select
 * handlers into the list. Refresh swaps in new data and refills the list at once, or on the next
 * OnEnable if the object is inactive. Every frame, Update draws each ooblet's model at its row's
 * hook unless the owning panel is opening or closing, and DrawOoblet skips hooks outside the
 * scroller's bounds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Linq;

public class OobletListRenderer : MonoBehaviour
{
    /// <summary>
    /// Not serialized, so it is only set from code; when true, RenderOoblet greys out rows whose
    /// ooblet reports AssignedToCoopOrProcessor.
    /// </summary>
    [NonSerialized]
    public bool greyOutBusyOoblets = false;
    public ListBehaviourHandler list;
    List<OobletStats> ooblets;
    /// <summary>
    /// Ooblets greyed out whatever their status; null means none. It only takes effect when rows
    /// are next rendered.
    /// </summary>
    List<OobletStats> oobletsToGreyOut;
    public GameObject prefab;
    public UI_Panel panelIBelongTo;
    Action<OobletStats> submitAction;
    Action<OobletStats> hoverAction;
    Action<OobletStats> altSubmitAction;
    public SimpleScroller2 scroller;
    bool useStencilShader = false;
    bool sortByStatus = false;
    /// <summary>
    /// Set by Refresh when the object is inactive, and consumed by OnEnable so that the deferred
    /// fill happens only once.
    /// </summary>
    bool pendingFill = false;
    /// <summary>
    /// Vertical paddings passed to the scroller's bounds check in DrawOoblet.
    /// </summary>
    public const float scrollMask_upperPadding = 50f;
    public const float scrollMask_lowerPadding = 0f;

    // Our localize thingies
    public static void LocalizeStrings() { 
        // Casts 0 to count-1 to Status, so it only covers every status if the enum values run
        // contiguously from zero; the returned strings are discarded, and only the
        // TextObject.Create call for each key is made.
        for (int i = 0; i < Enum.GetNames(typeof(OobletStats.Status)).Length; i++)  {
            OobletStatusString((OobletStats.Status)i);
        }
    }
    static string OobletStatusString(OobletStats.Status status) { 
        // The switch only picks the fallback English text. The key comes from the enum name, so
        // following gives "UI_Misc/OobletsStatus_following" with fallback "following"; statuses
        // not listed get an empty fallback.
        string earlyString = "";
        switch (status)
        {
            case OobletStats.Status.following:
                earlyString = "following";
            break;
            case OobletStats.Status.atHome:
                earlyString = "at home";
            break;
            case OobletStats.Status.oobcoop_new:
                earlyString = "coop";
            break;
            case OobletStats.Status.workingAtProcessor:
                earlyString = "busy";
            break;
            case OobletStats.Status.inWildlands:
                earlyString = "wildlands";
            break;
            default:
                earlyString = "";
            break;
        }

        return TextObject.Create( $"UI_Misc/OobletsStatus_{status}", earlyString, "" ).ToString();
    }

   

    /// <summary>
    /// Render callback the list calls with a row index and that row's root. The child paths must
    /// exist in the prefab, or Find returns null and the GetComponent call throws.
    /// </summary>
    public void RenderOoblet(int index, Transform root)
    {
        var oblet = ooblets[index];
        TMP_Text text = root.Find("btn/oobletName/GameObject/name").GetComponent<TMP_Text>();
        // A null entry shows the literal text "null" and leaves that row's level, meter, status
        // and grey state as they were.
        if (oblet == null)
        {
            text.text = "null";
        }
        else
        {
            text.text = UIManager.ElipsisTruncate(oblet.NickName, 11);

            root.Find("btn/oobletLevel/GameObject/n").GetComponent<TMP_Text>().text = TextObject.Create( "UI_Misc/lvl", "lvl {0}", "" ).ToString(oblet.level.ToString());
            var xp = oblet.XP;
            // The meter shows the current XP against the target for the next level, computed from
            // the ooblet's current level.
            var xpRequireToLevel = oblet.oobletType.XPTargetForNextMobletLevel(oblet.level);
            root.GetComponentInChildren<UI_LinearMeter>().SetValues(xp, xpRequireToLevel);

            TMP_Text status = root.Find("btn/status/n").GetComponent<TMP_Text>();
            var newStatus = OobletStatusString(oblet.status);
            status.text = newStatus;
            // A row is greyed if it is busy while greyOutBusyOoblets is on, or if it is in the
            // explicit grey-out list; either condition is enough.
            GraphicsLibrary.GreyOut(root.gameObject, ((oblet.AssignedToCoopOrProcessor() && greyOutBusyOoblets) || (oobletsToGreyOut != null && oobletsToGreyOut.Contains(oblet))), true);
        }
    }

    public void GreyOutOoblets(List<OobletStats> oobs)
    {
        // Keeps the caller's list by reference and triggers no redraw.
        oobletsToGreyOut = oobs;        
    }

    internal void SetHoverAction(Action<OobletStats> _hoverAction)
    {
        hoverAction = _hoverAction;
    }

    internal void SetSubmitAction(Action<OobletStats> _submitAction)
    {
        submitAction = _submitAction;
    }

    internal void SetAltSubmitAction(Action<OobletStats> _altSubmitAction)
    {
        altSubmitAction = _altSubmitAction;
    }

    /// <summary>
    /// Each delegate is removed before it is added, so a second Init keeps one of each handler.
    /// </summary>
    internal void Init(List<OobletStats> oobs, string tooltipA, string tooltipB, bool useStencilShader = false, bool sortByStatus = false)
    {
        this.useStencilShader = useStencilShader;
        this.sortByStatus = sortByStatus;
        //Create source item
        list.uiList.sourceItem = Instantiate(prefab, list.uiList.transform);
        // Tooltip submit texts are written into every ToolTipper under the newly created source
        // item.
        ToolTipper[] tips = list.uiList.sourceItem.GetComponentsInChildren<ToolTipper>();
        foreach (var tip in tips)
        {
            tip.submit0 = tooltipA;
            tip.submit1 = tooltipB;
        }

        //Setup delegates
        this.ooblets = oobs;
        if(sortByStatus)
        {
            // OrderBy is stable and ToList builds a new list, so the caller's list keeps its order
            // and ooblets with equal status keep their input order. Row indices from the list
            // refer to this sorted copy.
            ooblets = ooblets.OrderBy(x => x.status).ToList();
        }
        this.list.renderDelegate -= RenderOoblet;
        this.list.renderDelegate += RenderOoblet;
        this.list.submitDelegate -= SubmitOoblet;
        this.list.submitDelegate += SubmitOoblet;
        // Right-click and the X button both lead to AltSubmitOoblet.
        this.list.rightClickDelegate -= AltSubmitOoblet;
        this.list.rightClickDelegate += AltSubmitOoblet;
        this.list.xButtonDelegate -= AltSubmitOoblet;
        this.list.xButtonDelegate += AltSubmitOoblet;
        this.list.selectDelegate -= SelectOoblet_Index;
        // Init does not call FillList; rows appear only after Refresh.
        this.list.selectDelegate += SelectOoblet_Index;
    }

    internal void Refresh(List<OobletStats> oobs)
    {
        this.ooblets = oobs;
        // Uses the sortByStatus value saved by the last Init.
        if (sortByStatus)
        {
            ooblets = ooblets.OrderBy(x => x.status).ToList();
        }
        // Refilling is skipped while this object is inactive; the list keeps showing the old rows
        // until the object is enabled again.
        if (gameObject.activeSelf)
        {
            pendingFill = false;
            list.FillList(ooblets.Count);
        }
        else
            pendingFill = true;
    }

    void OnEnable()
    {
        // The null check covers an enable that happens before any data has been given.
        if (pendingFill && ooblets != null)
        {
            pendingFill = false;
            list.FillList(ooblets.Count);
        }
    }

    void SelectOoblet_Index(int index, Transform root) {
        
        // Maps the row index to the ooblet in the current, possibly sorted, list; nothing happens
        // if no hover callback was set.
        hoverAction?.Invoke(ooblets[index]);
    }

    public void AltSubmitOoblet(int index, Transform root) {
          
        altSubmitAction?.Invoke(ooblets[index]);
    }

    public void SubmitOoblet(int index, Transform root)
    {      
        submitAction?.Invoke(ooblets[index]);
    }

    internal void SelectFirstOoblet()
    {
        if (ooblets == null || ooblets.Count == 0)
            return;
        // Passes a null root, which is fine because only the hover callback runs.
        SelectOoblet_Index(0, null);
    }

    void Update()
    {
        // When we're opening or closing the panel, the UI Elements around us aren't necessarily settled yet into their final positions.
        // To avoid drawing the Oobs in incorrect places, we'll skip drawing this frame.
        if (panelIBelongTo.opening || panelIBelongTo.closing)
        {
            return;
        }

        if (gameObject.activeInHierarchy)
        {
            // Assumes uiList.items has at least as many entries as ooblets; a Refresh while
            // inactive is filled in when the object is enabled.
            for (int i = 0; i < (ooblets == null ? 0 : ooblets.Count); i++)
            {
                var oob = ooblets[i];
                // Each row's "btn/mobletHook" child is the anchor the model is drawn at.
                Transform t = list.uiList.items[i].transform.Find("btn/mobletHook");
                // The stencil flag selects draw index 3, which DrawOoblet treats as full-size;
                // otherwise index 1 is used.
                DrawOoblet(t, oob, useStencilShader ? 3 : 1);
            }
        }
    }

    public Transform TransformOfOoblet(OobletStats oob)
    {
        try
        {
            // IndexOf returns -1 for an ooblet not in the list and the items indexer then throws;
            // the catch turns that, or a null list, into a null result.
            return list.uiList.items[ooblets.IndexOf(oob)].transform;
        } catch
        {
            return null;
        }
    }

    public void DrawOoblet(Transform hook, OobletStats oobletStats, int index = 1)
    {
        // Index 3 gives upper padding 0 and lower padding -50; any other index gives upper 50 and
        // lower 0.
        bool isFullSize = index == 3;
        float upperPadding = isFullSize ? 0 : scrollMask_upperPadding;
        float lowerPadding = isFullSize ? -scrollMask_upperPadding : 0;

        // Draws only when IsOutsideBounds returns -1; any other result skips this ooblet for the
        // frame.
        if (scroller.IsOutsideBounds(hook as RectTransform, upperPadding, lowerPadding) == -1)
        {
            oobletStats.UIOoblet(index, false, isFullSize).BeDrawn(hook);
        }
    }
}
