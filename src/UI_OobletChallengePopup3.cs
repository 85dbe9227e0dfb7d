/*
 * Shows a passive, self-closing popup beside a challenger that lists the herd leader's favourite
 * foods, each row checked or greyed by the player's stock. Init anchors the popup at the target's
 * screen position right away and starts a five-second real-time close timer. Update closes it
 * early when any modal opens and otherwise eases it after the target. The static row renderer is
 * shared, and UI_OobletChallengePopup2 draws its rows through it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UI_OobletChallengePopup3 : UI_Panel, IRecordInstance
{
    public static UI_OobletChallengePopup3 instance;

    public HerdLog herd;
    bool init;
    public ListBehaviourHandler itemList;

    public RectTransform uiRoot;

    List<CollectableItem> favItems;

    SimpleHerder challenger;
    Transform target;

    public Canvas canvas;

    public const float speed = 2;

    public void RecordInstance()
    {
        instance = this;
    }

    public void Init( HerdLog _herd, SimpleHerder _challenger)
    {
        //ivars...
        herd = _herd;

        target = _challenger.OC().FindTop();

        challenger = _challenger;
        itemList.renderDelegate += RenderFavItem;
        ItemLibrary.ItemAndAmountGroup itemCost = _herd.ooblets[0].oobletType.FavouriteFoods();

        favItems = itemCost.AsFlatItemList();

        itemList.FillList(favItems.Count);
        
        Vector2 pos = (Vector2)ManagerSingleton<UIManager>.I().ScreenPosition(target.position, true, canvas);
        // Set directly rather than eased, so the popup does not glide in from an earlier position
        // on its first frame.
        uiRoot.anchoredPosition = pos;

        StartCoroutine(CloseInABit());
    }

    IEnumerator CloseInABit()
    {
        // Real-time wait, so the popup still closes after five seconds while timeScale is zero.
        yield return new WaitForSecondsRealtime(5);
        BeginClose();
    }

    public void RenderFavItem(int index, Transform root)
    {
        RenderFavItem_S(index, root, favItems);
    }

    public static void RenderFavItem_S(int index, Transform root, List<CollectableItem> items)
    {
        // Each row must have children named "icon" and "check".
        root.Find("icon").GetComponent<UnityEngine.UI.Image>().sprite = items[index].Sprite;
        // Entry i needs as many copies of its item as it occurs up to i, as the flat list repeats items per unit.
        int needed = 0;
        for (int i = 0; i <= index; i++) if (Equals(items[i], items[index])) needed++;
        // For items [apple, apple, pear] and index 1, needed is 2, so the second apple row shows
        // its check only when the player holds at least two apples.
        bool has = InventoryManager.PlayerInv().HasItem(items[index], needed);
        GraphicsLibrary.GreyOut(root.Find("icon").gameObject, !has);
        root.Find("check").gameObject.SetActive(has);
    }

    public static bool ClosingOrClosed()
    {
        return instance == null || instance.closing;
    }
    
    public void Update()
    {
        if (closing) return; //ivar

        // Any modal opening closes this popup, and it does not reappear afterwards.
        if (ManagerSingleton<UIManager>.I().modalOpen)
        {
            BeginClose();
        }

        Vector2 pos = (Vector2)ManagerSingleton<UIManager>.I().ScreenPosition(target.position, true, canvas);
        // A plain lerp with no snap distance, unlike UI_OobletChallengePopup2.SnapLerp.
        uiRoot.anchoredPosition = Vector2.Lerp(uiRoot.anchoredPosition, pos, Time.deltaTime * speed);
    }

}
