/*
 * Shows a checkout progress bar that follows the shop register on screen while a timed checkout
 * sound plays. `Init` resets progress and starts the first clip of the sequence. `Update` advances
 * progress by frame time and fills the bar in proportion, so 0.5s into a 2s checkout reads 0.25.
 * When the time is reached, `Close` destroys the sound, opens the checkout panel for the same
 * customer and closes this tooltip.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ShoppingTooltip : UI_Panel, IRecordInstance
{
	public static UI_ShoppingTooltip instance;

	[Header("Tooltip Variables")]
	public RectTransform tooltipRect;

	public Image progressImage;

	public Vector3 tooltipOffset;

	public AudioSequence checkoutSequence;

	private float checkoutLength;

	private float checkoutProgress;

	private CustomerState customer;

	private AudioSource checkoutAudioSource;

	/// <summary>
	/// Set before `Close` is called, so `Update` stops and `Close` runs only once per checkout.
	/// </summary>
	private bool checkoutDone;

	public void RecordInstance()
	{
		instance = this;
	}

	public void Init(float checkoutTime, CustomerState gottenCustomer)
	{
		progressImage.fillAmount = 0f;
		customer = gottenCustomer;
		checkoutLength = checkoutTime;
		checkoutProgress = 0f;
		checkoutDone = false;
		checkoutAudioSource = ServiceSingleton<AudioManager>.I().Play2D(checkoutSequence.chain[0], 1f, 1f);
	}

	public void Close()
	{
		if (checkoutAudioSource != null)
		{
			Object.Destroy(checkoutAudioSource.gameObject);
		}
		ManagerSingleton<UIManager>.I().GetPanel<UI_ShopCheckout>().Init(customer);
		BeginClose();
	}

	public void Update()
	{
		if (!checkoutDone)
		{
			_ = ManagerSingleton<InputController>.I().lookingAt;
			Vector3 worldPosition = Object.FindObjectOfType<ShopRegisterInteractor>().gameObject.transform.position + new Vector3(0.2f, 0.1f, 0f);
			// Screen pixels are divided by the canvas scale factor to get canvas units for the
			// anchored position.
			tooltipRect.anchoredPosition = ScreenPosition(worldPosition) / GetComponent<Canvas>().scaleFactor;
			checkoutProgress += Time.deltaTime;
			progressImage.fillAmount = checkoutProgress / checkoutLength;
			if (checkoutProgress >= checkoutLength)
			{
				checkoutDone = true;
				Close();
			}
		}
	}

	private Vector3 ScreenPosition(Vector3 worldPosition)
	{
		return Camera.main.WorldToScreenPoint(worldPosition);
	}
}
