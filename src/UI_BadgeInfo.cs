/*
 * Shows a pop-up for a single badge. Render fills the description, progress meter and reward list
 * for a tag and remembers the badge's on-screen transform, and Update keeps the box positioned
 * against that transform each frame. The reward list is drawn by ListBehaviourHandler calling back
 * into RenderReward per row, which reads currentBadge, so Render sets the badge before the list
 * fills. The static RenderReward styles any reward row from its named children and needs no
 * instance. The panel closes itself once the badges grimoire panel is closed or closing.
 */
using Badges;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_BadgeInfo : UI_Panel, IRecordInstance
{
    public static UI_BadgeInfo instance;

    public GameObject infoBox;
    /// <summary>
    /// Non-null while a badge is selected; when it is null, Update hides the info box.
    /// </summary>
    private Transform selectedBadgeRoot;

    public ContainedText infoBox_desc;


    public GameObject line;
    public UI_LinearMeter progressMeter;

    public MyContentSizeFitter[] fitters;

    private BadgeObject currentBadge;
    public GameObject zeroPercent;

    public ListBehaviourHandler rewardsList;

    StayOnScreenElement mSos;

    public void RecordInstance()
    {
        instance = this;
    }

    public void Render(BadgeTag tag, Transform root)
    {
        infoBox.SetActive(true);
        selectedBadgeRoot = root;

        currentBadge = BadgeObject.Get(tag);
        ManagerSingleton<BadgeManager>.I().BadgeIsAchieved(tag);
        ManagerSingleton<BadgeManager>.I().BadgeIsGot(tag);

        infoBox_desc.SetText(currentBadge.ProgressString(true));

        RenderRewards(currentBadge.Reward);

        int val = currentBadge.ValAchieved();
        // The zero-percent marker shows when ValAchieved is below 1, meaning zero or negative
        // progress.
        zeroPercent.SetActive(val < 1);
        progressMeter.HardSet(currentBadge.ValAchieved(), currentBadge.Target());


        RenderRewards(currentBadge.Reward);

        MyContentSizeFitter.RefitThese(fitters);
    }

    public void RenderRewards(Reward[] reward)
    {
        // The list is reset before the callback is attached, and the row count comes from the
        // reward array length; a null array would throw.
        rewardsList.Reset();
        rewardsList.renderDelegate += RenderReward;
        rewardsList.FillList(reward.Length);
    }

    private void Awake()
    {
        // Update uses this StayOnScreenElement whenever a badge is selected, so the component must
        // sit on the same object.
        mSos = GetComponent<StayOnScreenElement>();
    }

    void Update()
    {

        if (UI_GrumboireBadges.ClosedOrClosing())
        {
            BeginClose();
        }

        if (selectedBadgeRoot != null)
        {
            mSos.UpdatePositionUICam(selectedBadgeRoot.transform.position);

            // The connector line shows only when the moveable rect's x and y match the badge
            // root's within Approximately's tolerance, and is hidden once the box has moved away
            // from it.
            line.SetActive(Mathf.Approximately(selectedBadgeRoot.transform.position.x, mSos.moveableRectTr.position.x) && Mathf.Approximately(selectedBadgeRoot.transform.position.y, mSos.moveableRectTr.position.y));
        }
        else
        {
            infoBox.SetActive(false);
        }
    }

    public void RenderReward(int index, Transform root)
    {
        // The row index maps straight into currentBadge.Reward, in order.
        RenderReward(currentBadge.Reward[index], root);
    }

    public static void RenderReward(Reward reward, Transform root)
    {
        RectTransform rRectTransform = root as RectTransform;
        // Each row needs children named reward_simple, icon and reward_sentence; if one is
        // missing, Find returns null and GetComponent throws.
        TMP_Text reward_simple = root.Find("reward_simple").GetComponent<TMP_Text>();
        Image reward_photo = root.Find("icon").GetComponent<Image>();
        ContainedText reward_bigText = root.Find("reward_sentence").GetComponent<ContainedText>();

        // Default row colour; recipe rows switch to a second colour and blueprint recipes to a
        // third.
        Color color = HelperMonkey.HexToColor(0x5AEAADu);
        switch (reward.rewardType)
        {
            case Reward.RewardType.money:
                reward_simple.text = reward.quantity.ToString();
                reward_photo.sprite = UILibrary.Get().gummiesSprite;
                break;
            case Reward.RewardType.item:
                reward_simple.text = reward.item.DisplayName(false) + " x " + reward.quantity.ToString();
                reward_photo.sprite = reward.item.Sprite;
                break;
            case Reward.RewardType.customUnlock:
                reward_bigText.gameObject.SetActive(true);
                reward_simple.gameObject.SetActive(false);
                reward_photo.gameObject.SetActive(false);
                reward_bigText.SetText(reward.customUnlock_desc_obj);

                // Custom-unlock rows hide the icon and short text and take the sentence
                // container's size.
                rRectTransform.sizeDelta = reward_bigText.container.sizeDelta;
                break;
            case Reward.RewardType.recipe:
                color = HelperMonkey.HexToColor(0xFFCD2Bu);

                // A recipe reward whose item is not a CraftingRecipe shows err.
                CraftingRecipe rec = reward.item as CraftingRecipe;
                if (rec != null)
                {
                    reward_photo.sprite = rec.isBlueprint
                        ? UILibrary.Get().blueprintsSprite
                        : UILibrary.Get().recipesSprite;
                    reward_simple.text = rec.outItem.VisualName();
                    if (rec.isBlueprint)
                    {
                        color = HelperMonkey.HexToColor(0x8FD5FFu);
                    }
                }
                else reward_simple.text = "err";
                break;
            default:
                reward_simple.text = "err";
                break;
        }
        root.GetComponent<Image>().color = color;
    }
}
