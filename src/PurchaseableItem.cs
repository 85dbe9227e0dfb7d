/*
 * Offers a shop item for sale: a button-0 press queues OpenPurchaseUI on the interaction's
 * completion, which passes this component to the purchase panel. Headers and the discount sign
 * both read sellItem and the hook's currency.
 */
using UnityEngine;

public class PurchaseableItem : MonoBehaviour, IInteractable
{
	public ShopInventory.ShopItem sellItem;

	private Interactable interactable;

	public PurchaseHook hook;

	private void Start()
	{
		interactable = GetComponent<Interactable>();
	}

	public bool CanBeInteractedWith()
	{
		return !sellItem.IsEmpty();
	}

	private void Update()
	{
	}

	public void DetermineAction(PlayerInteraction i)
	{
		// Other buttons subscribe nothing, so they do nothing here.
		if (i.btnPress == 0)
		{
			i.completeAction += new PlayerInteraction.InteractionDelegate(OpenPurchaseUI);
		}
	}

	public string[] FetchHeaders()
	{
		// An empty array means no header text.
		if (sellItem == null || sellItem.IsEmpty())
		{
			return new string[0];
		}
		return new string[3]
		{
			hook.currency.ToString(),
			sellItem.item.DisplayName(),
			sellItem.item.BuyPrice(sellItem.onSale, hook.currency).ToString()
		};
	}

	public void OpenPurchaseUI(PlayerInteraction i)
	{
		ManagerSingleton<UIManager>.I().GetPanel<UI_Purchase_New2>()
			.Init(this);
	}

	public void RenderOnSale()
	{
		if (sellItem != null && !sellItem.IsEmpty() && sellItem.onSale)
		{
			// The sign faces opposite the item (180° about Y) and is parented so it moves with it;
			// a hook discountSignTransform overrides both pose values.
			GameObject sign = Object.Instantiate(GraphicsLibrary.Get().discountSign, base.transform.position, base.transform.rotation * Quaternion.Euler(0f, 180f, 0f));
			sign.transform.parent = base.transform;
			if (hook.discountSignTransform != null)
			{
				sign.transform.position = hook.discountSignTransform.position;
				sign.transform.rotation = hook.discountSignTransform.rotation;
			}
		}
	}
}
