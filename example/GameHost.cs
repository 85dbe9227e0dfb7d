using System;
using System.Collections.Generic;
using System.IO;
using LaundryBear;
using LaundryBear.PlatformServices.Steam;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The engine's part of the start, shared by the start and the tests: points the asset registry at
/// the data files, registers the service prefabs the loader asks for, builds the loader scene and
/// runs frames. The game does the rest.
/// </summary>
public static class GameHost
{
	public const string LoaderScene = "gameLoader";

	public const string MainMenuScene = "NewMainMenu";

	/// <summary>The six prefabs GameLoader.LoadServices loads, each carrying its real service.</summary>
	public static readonly (string address, Type service)[] ServicePrefabs = new (string, Type)[]
	{
		("service_DataManager", typeof(DataManager)),
		("service_AudioManager", typeof(AudioManager)),
		("service_ServiceManager", typeof(ServiceManager)),
		("service_GameManager", typeof(GameManager)),
		("service_Input", typeof(InputService)),
		("service_SceneService", typeof(SceneService))
	};

	/// <summary>Where a panel's prefab sits; the UI collections in src/Assets name these addresses.</summary>
	public const string PanelFolder = "Assets/UI/Panels/";

	public const string EmptyTween = "Assets/Data/UI/emptyTween.asset";

	public const string UICamera = "Assets/UI/UICamera.prefab";

	public const int Seed = 1;

	/// <summary>
	/// Registers the prefab of panel T as a panel prefab is laid out: a Canvas and CanvasScaler on
	/// the root, a "panel" child with a CanvasGroup, the plain open/close tween, and whatever
	/// build adds.
	/// </summary>
	public static GameObject RegisterPanel<T>(Action<GameObject, T> build = null) where T : UI_Panel
	{
		return AssetRegistry.RegisterPrefab(PanelFolder + typeof(T).Name + ".prefab", delegate(GameObject root)
		{
			root.AddComponent<RectTransform>();
			root.AddComponent<Canvas>();
			root.AddComponent<CanvasScaler>();
			GameObject panel = new GameObject("panel", typeof(RectTransform), typeof(CanvasGroup));
			panel.transform.SetParent(root.transform, false);
			T component = root.AddComponent<T>();
			component.tweenTemplates = AssetRegistry.Load<UIPanelTween>(EmptyTween);
			build?.Invoke(root, component);
		});
	}

	/// <summary>The folder that holds Assets/ (src/ of the checkout).</summary>
	public static string FindDataRoot()
	{
		string dir = AppContext.BaseDirectory;
		while (dir != null)
		{
			string candidate = Path.Combine(dir, "src", "Assets");
			if (Directory.Exists(candidate))
			{
				return Path.Combine(dir, "src");
			}
			dir = Path.GetDirectoryName(dir);
		}
		throw new DirectoryNotFoundException("src/Assets not found above " + AppContext.BaseDirectory);
	}

	/// <summary>
	/// Resets the engine and lays out what the first scene needs; the loader scene is loaded as
	/// Unity loads the first scene of the build (its objects wake once it is built).
	/// </summary>
	public static void Prepare(string persistentPath = null)
	{
		Host.Reset();
		Host.ReloadStatics(typeof(GameLoader).Assembly);
		// One seed for every run, so a run repeats exactly.
		UnityEngine.Random.InitState(Seed);
		AssetRegistry.DataRoot = FindDataRoot();
		Application.persistentDataPath = persistentPath ?? Path.Combine(Path.GetTempPath(), "game-persistent");
		Directory.CreateDirectory(Application.persistentDataPath);
		foreach (var (address, service) in ServicePrefabs)
		{
			AssetRegistry.RegisterPrefab(address, delegate(GameObject prefab)
			{
				Component component = prefab.AddComponent(service);
				if (component is AudioManager audioManager)
				{
					audioManager.audioMixer = new UnityEngine.Audio.AudioMixer();
				}
			});
		}
		// The camera the UI draws with, made by UIManager on its first panel.
		AssetRegistry.RegisterPrefab(UICamera, prefab => prefab.AddComponent<Camera>());
		// The version label the game opens on every scene load.
		RegisterPanel<UI_Version>(delegate(GameObject root, UI_Version version)
		{
			GameObject container = new GameObject("version", typeof(RectTransform));
			container.transform.SetParent(root.transform.Find("panel"), false);
			version.vText = new GameObject("vText", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
			version.vText.transform.SetParent(container.transform, false);
			version.vTextContainer = container.AddComponent<ContainedText>();
			version.vTextContainer.textComponent = version.vText;
			version.vTextContainer.container = (RectTransform)container.transform;
			version.fps = new GameObject("fps", typeof(RectTransform), typeof(TextMeshProUGUI));
			version.fps.transform.SetParent(root.transform, false);
			version.fpsText = version.fps.GetComponent<TextMeshProUGUI>();
			version.fpsCounter = version.fps.AddComponent<FPS>();
		});
		AssetRegistry.RegisterScene(LoaderScene, BuildLoaderScene);
		SceneManager.LoadScene(LoaderScene);
	}

	/// <summary>The loader scene's objects, with the fields the scene file would give them.</summary>
	static void BuildLoaderScene(Scene scene)
	{
		GameObject cam = new GameObject("Main Camera", typeof(Camera));
		cam.tag = "MainCamera";

		GameObject services = new GameObject("Services");
		services.AddComponent<Services>();

		GameObject logo = new GameObject("QuariroLogo");
		QuariroLogo quariroLogo = logo.AddComponent<QuariroLogo>();
		GameObject root = new GameObject("bg", typeof(RectTransform), typeof(Image));
		root.transform.SetParent(logo.transform, false);
		GameObject fg = new GameObject("fg", typeof(RectTransform), typeof(Image));
		fg.transform.SetParent(root.transform, false);
		quariroLogo.roots = new Transform[] { root.transform };
		quariroLogo.fgColors = new Color[] { Color.white };
		quariroLogo.cg = logo.AddComponent<CanvasGroup>();

		GameObject loader = new GameObject("GameLoader");
		GameLoader gameLoader = loader.AddComponent<GameLoader>();
		gameLoader.meter = new GameObject("meter", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
		gameLoader.fadeGroup = new GameObject("fade", typeof(RectTransform), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
		gameLoader.loadingText = new GameObject("loadingText", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
		GameObject dancer = new GameObject("dancingOoblet");
		dancer.SetActive(false);
		gameLoader.dancingOoblets = new GameObject[] { dancer };
		gameLoader.colors = new Color[] { Color.black };
		SetSerializedField(gameLoader, "serviceLocator", services.GetComponent<Services>());
	}

	/// <summary>
	/// Registers the main menu scene with its objects: the menu controller, with the scene's
	/// fields (menu visuals on, no backdrop camera spot), and the event system. Its Start then sets up storage, the save
	/// index and the menu panels, and asks for the screen fader (UILibrary.fadeInFadeOut) and
	/// the panel prefabs, which must be registered too.
	/// </summary>
	public static void RegisterMainMenu()
	{
		AssetRegistry.RegisterScene(MainMenuScene, delegate(Scene scene)
		{
			NewMMController controller = new GameObject("NewMMController").AddComponent<NewMMController>();
			controller.onAwake = true;
			controller.mmVisuals = NewMMController.MMVisuals.none;
			controller.cameraSettings = new CameraSetting[0];
			new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
		});
	}

	/// <summary>Fills a private [SerializeField] the way the scene file would.</summary>
	static void SetSerializedField(object target, string field, object value)
	{
		target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
	}

	/// <summary>True once the game has booted and made the main menu the active scene.</summary>
	public static bool Booted()
	{
		return ServiceLocator.IsInitialized == ServiceLocator.ServiceInitializationStatus.INITIALIZED
			&& Services.GameManager != null
			&& Services.GameManager.InitializationStatus == ServiceLocator.ServiceInitializationStatus.INITIALIZED
			&& SceneManager.GetActiveScene().name == MainMenuScene;
	}

	/// <summary>Runs frames until the game reaches its main menu, reporting each step it sees.</summary>
	public static bool Boot(Action<string> report = null, int maxFrames = 3000)
	{
		report ??= delegate { };
		Prepare();
		var seen = new Dictionary<string, string>();
		void See(string key, string value)
		{
			if (!seen.TryGetValue(key, out string old) || old != value)
			{
				seen[key] = value;
				report(key + ": " + value);
			}
		}
		See("scene", SceneManager.GetActiveScene().name);
		bool booted = Host.RunUntil(delegate
		{
			foreach (var (_, type) in ServicePrefabs)
			{
				if (TryGetService(type, out IService s))
				{
					See("service " + s.Name, s.InitializationStatus.ToString());
				}
			}
			if (ServiceLocator.TryGetService(out SteamPlatform steam))
			{
				See("service Steam platform", "added");
			}
			See("locator", ServiceLocator.IsInitialized.ToString());
			if (Services.DataManager != null)
			{
				See("Services statics", "set");
			}
			See("scene", SceneManager.GetActiveScene().name);
			return Booted();
		}, maxFrames);
		report(booted ? "booted to the main menu" : "boot did not reach the main menu");
		return booted;
	}

	static bool TryGetService(Type type, out IService service)
	{
		var method = typeof(ServiceLocator).GetMethod("TryGetService").MakeGenericMethod(type);
		object[] args = new object[] { null };
		bool found = (bool)method.Invoke(null, args);
		service = args[0] as IService;
		return found;
	}
}
