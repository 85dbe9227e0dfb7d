/*
 * Holds the items a quest or town project asks the player to hand in, and shows them as a pile of
 * meshes. Init or Init_JustQuest passes a QuestStatus to Init_Generic. Init_Generic takes the item
 * list from the first fetch subquest, binds depositedItems to the project's or the quest's deposit
 * container, sizes that container to one cell per required item and rebuilds the pile. Interacting
 * opens a standalone deposit panel or hands control to the town project's event handler.
 * PullAllFromPlayerInventory moves items or money from the player into the matching cells, and
 * RequirementsHaveBeenDeposited checks whether the deposit is complete.
 */
using System.Collections.Generic;
using UnityEngine;
using TownProjects;
using System.Collections;
using Prime31.ZestKit;
using Stats;
using System;

public class DepositTest : MonoBehaviour, IInteractable, IStandHelper
{
    #region REFRESH

    public string depositName;
    public string depositMessage;
    public ItemLibrary.ItemAndAmountGroup depositRequirements;
    public InventoryContainer depositedItems;
    /// <summary>
    /// Set only by Init. When it is non-null, GetDespositedItems reads the deposit from the project
    /// instead of the inventory manager, and CanBeInteractedWith and OpenDeposit go through the
    /// project's event handler.
    /// </summary>
    [System.NonSerialized]
    public TownProjectState tp;
    /// <summary>
    /// When true, RefreshStack clears the pile and draws nothing, even though depositedItems still
    /// holds items.
    /// </summary>
    [System.NonSerialized]
    public bool renderAsEmpty;
    /// <summary>
    /// Makes OpenDeposit use the standalone deposit panel and lets CanBeInteractedWith return
    /// before it touches tp, which would otherwise have to be set.
    /// </summary>
    public bool isNotTownProjectDeposit;
    [System.NonSerialized]
    public QuestStatus associatedQuest;

    /// <summary>
    /// The children of this transform are the fixed slots for stacked meshes, so their count caps
    /// how many meshes RefreshStack can place.
    /// </summary>
    public Transform stackRoot;

    #endregion
    /// <summary>
    /// Meshes spawned by the last RefreshStack, kept so the next refresh can destroy them before
    /// building a new pile.
    /// </summary>
    private List<GameObject> stack;

    /// <summary>
    /// Set at the start of PoofDestroy_R and never cleared, because the object is destroyed
    /// afterwards. It blocks DetermineAction and CanBeInteractedWith during the shrink.
    /// </summary>
    private bool destroying;

    /// <summary>
    /// tp must be assigned before Init_Generic so that GetDespositedItems picks the project's own
    /// deposit. The header and message from the project data overwrite any values set earlier.
    /// </summary>
    public void Init(TownProjectState project)
    {
        QuestStatus q = TownProject.Get(project.id).questTemplate;
        tp = project;
        Init_Generic(q);
        depositName = project.Data().depositHeader_obj;
        depositMessage = project.Data().depositMessage_obj;
    }

    public void Init_Generic(QuestStatus quest)
    {
        associatedQuest = quest;

        // fetchNew is tried first and fetchRandomItem is the fallback. If neither exists,
        // depositRequirements keeps its previous value, and the exception is only reported, not
        // thrown.
        SubQuest subQuest = quest.GetSubQuestOfType(SubQuest.SubQuestType.fetchNew);


        if (subQuest != null)
        {
            depositRequirements = subQuest.itemGroup;
        }
        else
        {
            subQuest = quest.GetSubQuestOfType(SubQuest.SubQuestType.fetchRandomItem);

            if (subQuest != null)
            {
                depositRequirements = subQuest.itemGroup;
            }
        }

        if (subQuest == null)
        {
            DebugGUI.OobletsException("", new Exception(string.Format("Failed to find fetch subquest for: {0} on obj: {1}", quest.questData.questType.ToString(), gameObject.name)));
        }

        GetDespositedItems(quest);

        if (depositedItems == null)
        {
            UnityEngine.Debug.LogError("deposit missing");
            return;
        }

        // An empty container gets one cell per requirement, and a container with a different cell
        // count is resized as well. This keeps cell i lined up with requirement i, which
        // PullAllFromPlayerInventory depends on.
        if (depositedItems.itms == null || depositedItems.itms.Count == 0)
        {
            depositedItems.SetSizeTo(depositRequirements.items.Length);
        }

        if (depositedItems.itms.Count != depositRequirements.items.Length)
        {
            depositedItems.SetSizeTo(depositRequirements.items.Length);
        }

        RefreshStack();
    }

    /// <summary>
    /// Sets up from the quest alone and leaves tp as it is. The message becomes the description of
    /// the quest's first subquest.
    /// </summary>
    public void Init_JustQuest(QuestStatus quest, string header = "test")
    {
        Init_Generic(quest);

        depositName = header;
        depositMessage = quest.DescriptionOfFirstSubQuest();
    }


    /// <summary>
    /// A project deposit takes priority over the quest's deposit ID. The result may be null, which
    /// Init_Generic checks before using it.
    /// </summary>
    public void GetDespositedItems(QuestStatus quest)
    {
        if (tp != null)
        {
            depositedItems = tp.Deposit();
            return;
        }

        depositedItems = InventoryManager.I().GetDeposit(quest.GetDepositID());
    }


    public void PoofDestroy()
    {
        StartCoroutine(PoofDestroy_R());
    }

    public void PoofInit()
    {
        StartCoroutine(PoofInit_R());
    }

    /// <summary>
    /// Drops the scale to zero at once, waits one second, then grows back to the scale saved on
    /// entry over 0.5 s with a BackOut overshoot. The ground puff spawns as the growth starts and
    /// the poof spawns once it ends.
    /// </summary>
    IEnumerator PoofInit_R()
    {
        Vector3 scale = transform.localScale;

        transform.localScale = Vector3.zero;

        yield return new WaitForSeconds(1f);

        ITween<Vector3> t = transform.ZKlocalScaleTo(scale, 0.5f).setEaseType(EaseType.BackOut);
        t.start();

        Instantiate(GraphicsLibrary.Get().groundPuff, transform.position + (Vector3.up * 0.5f), Quaternion.identity);

        while (t.isRunning())
        {
            yield return null;
        }

        Instantiate(GraphicsLibrary.Get().getPoof, transform.position, Quaternion.identity);
    }

    /// <summary>
    /// Mirrors PoofInit_R: it waits one second, shrinks to zero with CircIn, then spawns the
    /// effects and destroys the GameObject once the tween has finished.
    /// </summary>
    IEnumerator PoofDestroy_R()
    {
        destroying = true;
        yield return new WaitForSeconds(1f);

        ITween<Vector3> t = transform.ZKlocalScaleTo(Vector3.zero, 0.5f).setEaseType(EaseType.CircIn);
        t.start();

        Instantiate(GraphicsLibrary.Get().getPoof, transform.position, Quaternion.identity);

        while (t.isRunning())
        {
            yield return null;
        }

        Instantiate(GraphicsLibrary.Get().groundPuff, transform.position + (Vector3.up * 0.5f), Quaternion.identity);

        Destroy(gameObject);
    }

    /// <summary>
    /// Min and max are both 2, so the player stands exactly 2 units away.
    /// </summary>
    public NumberLibrary.MinMax GetStandDistance()
    {
        return new NumberLibrary.MinMax(2, 2);
    }

    public PlayerInteraction.StandRequirement GetStandRequirement()
    {
        return PlayerInteraction.StandRequirement.none;
    }


    /// <summary>
    /// Destroys the old pile, then places one mesh for each deposited unit, up to 6 per cell, each
    /// in the next slot child of stackRoot. For example, cells holding 8 and 3 with 10 slots give 6
    /// + 3 = 9 meshes. With only 5 slots, j reaches 5 and the remaining units are skipped.
    /// </summary>
    public void RefreshStack()
    {
        if (stack == null)
        {
            stack = new List<GameObject>();
        }
        else
        {
            for (int i = 0; i < stack.Count; i++)
            {
                Destroy(stack[i]);
            }

            stack = new List<GameObject>();
        }

        if (renderAsEmpty)
        {
            return;
        }

        // j is the running slot index across all cells, not just the current one.
        int j = 0;

        for (int i = 0; i < depositedItems.itms.Count; i++)
        {
            CollectableItem item = depositedItems.itms[i].template;
            int amt = depositedItems.itms[i].amt;

            if (amt > 6)
            {
                amt = 6;
            }

            for (int k = 0; k < amt; k++)
            {
                if (HelperMonkey.OutOfRange(j, stackRoot.childCount))
                {
                    continue;
                }

                GameObject mesh = HelperMonkey.MakeMesh(item.mesh, null);
                stack.Add(mesh);

                // Bounds are measured before the mesh is scaled. The scale is the reciprocal of
                // the larger horizontal extent times 1.5, so the longer side of the footprint
                // becomes 1.5. For example, x 0.5 and z 2 give 2 and 0.5, the smaller 0.5 is kept,
                // and the scale is 0.75.
                Vector3 descriptor = mesh.GetComponent<MeshRenderer>().bounds.size;

                float tinyside = 1 / descriptor.x;

                float thinside = 1 / descriptor.z;

                float lil = tinyside > thinside ? thinside : tinyside;
                mesh.transform.localScale = Vector3.one * lil * 1.5f;

                mesh.transform.SetParent(stackRoot.GetChild(j), false);
                // The integer Range excludes its upper bound, which gives a quarter turn of 0, 90,
                // 180 or 270 degrees.
                mesh.transform.localEulerAngles = new Vector3(0, UnityEngine.Random.Range(0, 4) * 90, 0);

                j++;
            }
        }


    }

    #region IInteractable

    /// <summary>
    /// Only the primary button (btnPress 0) queues OpenDeposit, which runs when the player's
    /// interaction completes.
    /// </summary>
    public void DetermineAction(PlayerInteraction i)
    {
        if (destroying) { return; }

        if (i.btnPress == 0)
        {
            i.completeAction += OpenDeposit;
        }
    }


    #endregion IInteractable

    public string[] FetchHeaders()
    {
        return new string[0];
    }

    public bool CanBeInteractedWith()
    {
        if (destroying) { return false; }


        if (isNotTownProjectDeposit) return true;


        return tp.EV().CanInteractWithWorldUnlock();
    }

    private void OpenDeposit(PlayerInteraction i)
    {
        if (isNotTownProjectDeposit)
        {
            UIManager.I().GetPanel<UI_DepositTest>().Init(this);
            return;
        }

        tp.EV().OpenedIngredientUI(this);
    }

    /// <summary>
    /// Looks up the gummies item by name in the full library and checks whether the requirement
    /// group includes it.
    /// </summary>
    public bool RequiresGummies()
    {
        return depositRequirements.IncludesThis(FullItemLibrary.Get().GetItem("GummiesItem"));
    }

    /// <summary>
    /// True only when every requirement is met by the deposit. An empty requirement list returns
    /// true.
    /// </summary>
    public bool RequirementsHaveBeenDeposited()
    {
        for (int i = 0; i < depositRequirements.items.Length; i++)
        {
            if (!depositedItems.HasItem(depositRequirements.items[i].itm, depositRequirements.items[i].amount))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// For each requirement i, moves up to the still-needed amount from the player into cell i, one
    /// unit at a time. For example, if 5 are needed, 2 are deposited and the player has 10,
    /// stillNeeded is 3 and three units move. Gummies are drawn from the money count instead of the
    /// inventory, and the displayed gummy cell is decremented alongside when it exists.
    /// </summary>
    public void PullAllFromPlayerInventory()
    {

        for (int i = 0; i < depositRequirements.items.Length; i++)
        {
            ItemLibrary.ItemAndAmount itemNeeded = depositRequirements.items[i];
            int amountInDepo = depositedItems.NumberOfThisItem(itemNeeded.itm);

            int stillNeeded = itemNeeded.amount - amountInDepo;
            if (stillNeeded < 0)
            {
                Debug.LogError("uh oh - somehow more items than were needed were deposited");
            }

            int inPlayerInventory = InventoryManager.PlayerInv().NumberOfThisItem(itemNeeded.itm);
            bool isMoney = false;
            if (itemNeeded.itm.name == "GummiesItem")
            {
                isMoney = true;
                inPlayerInventory = InventoryManager.I().money;
            }

            if (inPlayerInventory > stillNeeded)
            {
                inPlayerInventory = stillNeeded;
            }

            for (int j = 0; j < inPlayerInventory; j++)
            {
                if (!isMoney)
                {
                    InventoryManager.PlayerInv().GetCellContainingItem(itemNeeded.itm).amt--;
                }
                else
                {
                    InventoryManager.I().money--;
                    if (NewInventoryRenderer.gummyCell != null)
                    {
                        NewInventoryRenderer.gummyCell.amt--;
                    }
                }

                depositedItems.itms[i].amt++;
                // The template is set on every move, so a freshly sized empty cell takes on the
                // required item.
                depositedItems.itms[i].template = itemNeeded.itm;
            }
        }
    }
}
