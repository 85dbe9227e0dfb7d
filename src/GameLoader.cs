/*
 * Runs the startup loading screen. Awake picks a random background colour and dancing figure, then
 * starts Load, which pulls six service prefabs from Addressables into the service locator, adds
 * the runtime platform service and initializes them all. After that it either fades out and loads
 * the main menu scene or, in the editor with a quickstart scenario set, launches that scenario
 * directly. BeginFill, EndFill and Update share meterFill to animate the progress bar between load
 * steps.
 */
using System.Collections;
using Prime31.ZestKit;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using LaundryBear.PlatformServices.Steam;

public class GameLoader : MonoBehaviour
{
	public Image meter;

	public CanvasGroup fadeGroup;

	public TMP_Text loadingText;

	[SerializeField]
	private LaundryBear.ServiceLocator serviceLocator;

	public const bool help = false;

	public GameObject[] dancingOoblets;

	public Color[] colors;

	private string[] messages;

	public const bool debugSkipFade = true;

	private float meterFill;

	public StartingScenario quickstartScenario;

	public GameObject DebugGUIPrefab;

	public bool forceNoQuickstart;

	/// <summary>
	/// True only in the editor, and only when a scenario is assigned and forceNoQuickstart is off.
	/// </summary>
	public bool quickstart
	{
		get
		{
			if (!Application.isEditor || getQuickstartScenario == null)
			{
				return false;
			}
			return true;
		}
	}

	private void Awake()
	{
		if (!quickstart)
		{
			FindObjectOfType<QuariroLogo>().Init();
		}
		Application.backgroundLoadingPriority = ((!quickstart) ? ThreadPriority.Normal : ThreadPriority.High);
		Time.timeScale = 1f;
		// The seven messages are shuffled, then one more is appended so it always comes last.
		messages = new string[7] { "Brightening everyone’s day", "Practicing patience", "Instilling empathy", "Deleting negative reviews", "Finding inner beauty", "Preening gleamies", "Swooshling swooshlers" };
		HelperMonkey.RandomizeBuiltinArray(messages);
		messages = HelperMonkey.NewPushToArray(messages, "Making you wait");
		Camera.main.backgroundColor = colors[Random.Range(0, colors.Length)];
		dancingOoblets[Random.Range(0, dancingOoblets.Length)].SetActive(value: true);
		StartCoroutine(Load());
	}

	private IEnumerator Load()
	{
		// Waits two frames so the first screen can draw before loading starts.
		yield return null;
		yield return null;
		yield return StartCoroutine(LoadServices());
		Application.backgroundLoadingPriority = ThreadPriority.High;
		if (quickstart)
		{
			yield return StartCoroutine(LoadGame_Quickstart());
		}
		else
		{
			yield return StartCoroutine(LoadGame());
		}
	}

	private IEnumerator LoadServices()
	{
		yield return null;
		// Services load one after another in a fixed order; each prefab is added to the locator as
		// soon as it arrives, and Initialize runs only after all six plus the runtime services are
		// in.
		AsyncOperationHandle<GameObject> result = Addressables.LoadAssetAsync<GameObject>("service_DataManager");
		BeginFill(0.33f);
		yield return result;
		serviceLocator.AddServicesGameObject(result.Result);
		EndFill();
		result = Addressables.LoadAssetAsync<GameObject>("service_AudioManager");
		BeginFill(0.5f);
		yield return result;
		serviceLocator.AddServicesGameObject(result.Result);
		EndFill();
		result = Addressables.LoadAssetAsync<GameObject>("service_ServiceManager");
		BeginFill(0.75f);
		// ServiceManager and GameManager share the 0.75 meter segment, and Input and SceneService
		// share the final segment.
		yield return result;
		serviceLocator.AddServicesGameObject(result.Result);
		result = Addressables.LoadAssetAsync<GameObject>("service_GameManager");
		yield return result;
		serviceLocator.AddServicesGameObject(result.Result);
		EndFill();
		result = Addressables.LoadAssetAsync<GameObject>("service_Input");
		BeginFill(1f);
		yield return result;
		serviceLocator.AddServicesGameObject(result.Result);
		result = Addressables.LoadAssetAsync<GameObject>("service_SceneService");
		yield return result;
		serviceLocator.AddServicesGameObject(result.Result);
		EndFill();
		AddRuntimeServices(serviceLocator);
		yield return new WaitForSecondsRealtime(quickstart ? 0.01f : 0.25f);
		yield return serviceLocator.Initialize();
		// Quickstart starts storage, the table of contents and user settings with empty callbacks
		// and does not wait for them to finish.
		if (quickstart)
		{
			LaundryBear.ServiceLocator.GetService<ServiceManager>().CreateStorage(delegate(bool success)
			{
			});
			OobSave.OobletsTOC.LoadIfNull(delegate
			{
			});
			MetaManager.I().LoadUserSettings();
		}
		yield return new WaitForSecondsRealtime(quickstart ? 0.01f : 0.25f);
	}

	private void BeginFill(float target)
	{
		// Sets the target that Update eases the bar toward.
		meterFill = target;
	}

	private void EndFill()
	{
		// Snaps the bar to the target once a step finishes.
		meter.fillAmount = meterFill;
	}

	private void Update()
	{
		// Moves half the remaining gap per second of real time, independent of timeScale. Example:
		// from 0 toward 0.33 at 60 fps the first frame adds about 0.0027.
		meter.fillAmount = Mathf.Lerp(meter.fillAmount, meterFill, Time.unscaledDeltaTime * 0.5f);
	}

	public static void AddRuntimeServices(LaundryBear.ServiceLocator serviceLocator)
	{
		IEnumerator component;
		serviceLocator.AddService<SteamPlatform>(out component).SteamAppID = 0u;
	}

	private IEnumerator LoadGame()
	{
		yield return new WaitForSecondsRealtime(0.5f);
		yield return null;
		yield return StartCoroutine(FadeAlpha(1f, 1f));
		LaundryBear.ServiceLocator.TryGetService<SceneService>(out var service);
		// The scene service may return an Addressable wrapper, polled here until its handle is
		// done, or any other yieldable, which is yielded directly.
		object obj = service.LoadSceneAsync("NewMainMenu", LoadSceneMode.Single);
		if (obj is SceneService.AddressableYield<SceneInstance> addressableYield)
		{
			while (!addressableYield.Handle.IsDone)
			{
				yield return null;
			}
		}
		else
		{
			yield return obj;
		}
	}

	private StartingScenario getQuickstartScenario
	{
		get
		{
			// forceNoQuickstart overrides an assigned scenario.
			if (forceNoQuickstart)
			{
				return null;
			}
			if (quickstartScenario != null)
			{
				return quickstartScenario;
			}
			return null;
		}
	}

	private IEnumerator LoadGame_Quickstart()
	{
		Object.Instantiate(DebugGUIPrefab);
		// Tweens are kept across level loads here because the scenario launch changes scenes.
		ZestKit.removeAllTweensOnLevelLoad = false;
		ZestKit.enableBabysitter = true;
		UI_NewMainMenu.LaunchViaScenario(getQuickstartScenario);
		MetaManager.gameHasProgressedBeyondGameLoader = true;
		yield return new WaitForSecondsRealtime(0.1f);
	}

	private IEnumerator FadeAlpha(float time, float endAlpha)
	{
		float timer = 0f;
		float startAlpha = fadeGroup.alpha;
		while (timer < time)
		{
			// Clamping makes the last step land exactly on endAlpha; with time 0 the loop never
			// runs and alpha stays unchanged.
			timer = Mathf.Clamp(timer + Time.deltaTime, 0f, time);
			fadeGroup.alpha = Mathf.Lerp(startAlpha, endAlpha, timer / time);
			yield return null;
		}
	}
}
