using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J37 and J40: a villager's daily story and friendship from talking; a cutscene from its data file.</summary>
[Collection("engine")]
public class QuestTestsTalk
{
	/// <summary>Registers panel T's prefab with an empty open/close tween, as a panel prefab carries one.</summary>
	static void Panel<T>(Action<GameObject, T> build = null) where T : UI_Panel
	{
		World.RegisterPanel<T>((root, panel) =>
		{
			panel.tweenTemplates = ScriptableObject.CreateInstance<UIPanelTween>();
			panel.tweenTemplates.tweens = new UIPanelTween.Tween[0];
			build?.Invoke(root, panel);
		});
	}

	static UI_LinearMeter Meter(GameObject parent, string name)
	{
		UI_LinearMeter meter = World.Child<UI_LinearMeter>(parent, name);
		meter.meterImg = World.Child<Image>(meter.gameObject, "fill");
		return meter;
	}

	/// <summary>The friendship meter a raise opens: portrait, the two meters, names, tooltip, poof.</summary>
	static void FriendshipHUD()
	{
		Panel<UI_FriendshipHUD>((root, hud) =>
		{
			GameObject panel = root.transform.Find("panel").gameObject;
			hud.portrait = World.Child<Image>(panel, "portrait");
			hud.fastMeter = Meter(panel, "fastMeter");
			hud.slowMeter = Meter(panel, "slowMeter");
			hud.npcName = new TMP_Text[] { World.Child<TextMeshProUGUI>(panel, "npcName0"), World.Child<TextMeshProUGUI>(panel, "npcName1") };
			hud.npcName_container = World.Contained(panel, "npcName_container");
			hud.tooltip = World.Child<CanvasGroup>(panel, "tooltip");
			ContainedText tip = hud.tooltip.gameObject.AddComponent<ContainedText>();
			tip.textComponent = World.Child<TextMeshProUGUI>(hud.tooltip.gameObject, "t");
			tip.container = (RectTransform)hud.tooltip.transform;
			hud.poof = World.Child<ParticleSystem>(panel, "poof");
			World.Child<NewNewTest>(panel, "wobble");
		});
	}

	/// <summary>A speech bubble of kind T (the plain one, or the cutscene's zoomed one).</summary>
	static void NPCBubble<T>(Action<GameObject, T> more = null) where T : UI_NewDialogueBubble
	{
		Panel<T>((root, bubble) =>
		{
			GameObject panel = root.transform.Find("panel").gameObject;
			bubble.bubbleRoot = World.Child<RectTransform>(panel, "bubble");
			bubble.scrollingText = World.Child<TextMeshProUGUI>(bubble.bubbleRoot.gameObject, "text").gameObject.AddComponent<NewScrollingText>();
			bubble.nameContainer = World.Contained(bubble.bubbleRoot.gameObject, "name");
			bubble.characterName = new TMP_Text[] { World.Child<TextMeshProUGUI>(panel, "name0"), World.Child<TextMeshProUGUI>(panel, "name1") };
			bubble.responsesList = World.Child<UI_List>(panel, "responses");
			GameObject row = new GameObject("response", typeof(RectTransform));
			row.transform.SetParent(bubble.responsesList.transform, false);
			World.Contained(row, "label");
			World.Child<AltButtonJuice2>(row, "button");
			bubble.responsesList.sourceItem = row;
			StayOnScreenElement sos = root.AddComponent<StayOnScreenElement>();
			sos.moveableRectTr = sos.sizeRectTr = bubble.bubbleRoot;
			more?.Invoke(root, bubble);
		});
	}

	/// <summary>
	/// A scene to talk in: the speech bubbles, the player (from its prefab), the camera rig, the
	/// lighting, and npc's prefab with the daily-talk indicator it carries.
	/// </summary>
	static void TalkScene(NPCName npc)
	{
		NPCBubble<UI_DialogueBubble_NPC>();
		NPCBubble<UI_DialogueBubble_NPC_Zoom>((root, zoom) => zoom.dialogueBubble = zoom.bubbleRoot);
		World.RegisterPlayer();
		Player.instance = UnityEngine.Object.Instantiate(DataLibrary.Get().playerPrefab2).GetComponent<Player>();
		GameObject rig = new GameObject("CameraRig");
		CameraLerp lerp = rig.AddComponent<CameraLerp>();
		lerp.pitchController = lerp.twistController = World.Child<Transform>(rig, "pitch");
		GameObject cam = new GameObject("Main Camera", typeof(Camera));
		cam.tag = "MainCamera";
		cam.transform.SetParent(lerp.pitchController, false);
		lerp.cameraTransform = cam.transform;
		new GameObject("LightingSystem").AddComponent<LightingSystem>().manualControl = true;

		string prefab = "Assets/Prefabs/NPCs/" + npc + ".prefab";
		AssetRegistry.RegisterPrefab(prefab, delegate(GameObject root)
		{
			root.AddComponent<UnityEngine.AI.NavMeshAgent>();
			root.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { name = "npc" };
			NPCController controller = root.AddComponent<NPCController>();
			controller.neck = World.Child<Transform>(root, "neck");
			controller.head = World.Child<Transform>(controller.neck.gameObject, "head");
			World.Child<Transform>(root, "rightHand");
		});
		AssetRegistry.RegisterPrefab("Assets/Prefabs/DailyoIndicator.prefab", root =>
		{
			DailyoIndicator indicator = root.AddComponent<DailyoIndicator>();
			indicator.sprite = World.Child<SpriteRenderer>(root, "sprite").gameObject;
			indicator.sprite.AddComponent<SinScaleAnimate>();
		});
		StaticNPCData.Get(npc).prefab = AssetRegistry.Load<GameObject>(prefab);
	}

	static void Confirm()
	{
		Rewired.Player pad = InputController.I().Controller();
		pad.SetButton(RewiredConsts.Action.Select, true);
		Host.Frame();
		pad.SetButton(RewiredConsts.Action.Select, false);
		Host.Frame();
	}

	/// <summary>Talks to npc as the player's press does, reads its line to the end and closes the talk; gives the line.</summary>
	static string Talk(NPCController npc)
	{
		PlayerInteraction talk = new PlayerInteraction(npc.GetComponent<Interactable>(), null, 0);
		talk.DetermineAction();
		talk.TryToTriggerActionMethod();
		Assert.True(Host.RunUntil(() => UI_DialogueBubble_NPC.instance != null, 600));
		UI_DialogueBubble_NPC bubble = UI_DialogueBubble_NPC.instance;
		Confirm();
		string line = bubble.scrollingText.GetComponent<TMP_Text>().text;
		Confirm();
		Assert.True(Host.RunUntil(() => GameManager.I().InNormalState() && UI_DialogueBubble_NPC.instance == null, 600));
		// She can't be talked to again for a second after a talk.
		Host.RunFrames(90);
		return line;
	}

	// J40: the first talk of a day tells the villager's story of the day and raises friendship;
	// a second talk that day only has her small talk and raises nothing; the next day brings her
	// next story and the raise again.
	[Fact]
	public void TalkingRaisesFriendshipOnceADayWithTheDaysStory()
	{
		World.NewGame();
		TalkScene(NPCName.arah);
		FriendshipHUD();
		// A save where the printy press is done: friendship is switched on.
		TownProjectState.Get(TownProjects.TownProjectTag.printyPress).status = TownProjects.TownProjectStatus.done;
		GameObject hook = new GameObject("arahHook");
		hook.transform.position = new Vector3(0, 0, 4);
		Host.Frame();
		NPCController arah = WorldManager.I().InstanceNPC(NPCName.arah, hook.transform, false, false);
		NPCStatus status = NPCStatus.Get(NPCName.arah);
		Assert.True(status.NPCHasDaily());

		Assert.Equal("I planted a row of turnips this morning.", Talk(arah));
		Assert.Equal(10, status.friendshipPoints);
		Assert.False(status.NPCHasDaily());
		Assert.Equal("...", Talk(arah));
		Assert.Equal(10, status.friendshipPoints);

		GameManager.I().NewDay();
		Assert.True(status.NPCHasDaily());
		Assert.Equal("The turnips came up overnight!", Talk(arah));
		Assert.Equal(20, status.friendshipPoints);
	}

	// J37: starting a town task plays the cutscene its data file describes: the actor stands on
	// the template's hook, every line runs in the zoomed bubble in order, and the end hands the
	// game back and clears the actor.
	[Fact]
	public void StartingATaskPlaysItsCutsceneTemplateToTheEnd()
	{
		World.NewGame();
		TalkScene(NPCName.tinstle);
		World.RegisterFader();
		AssetRegistry.RegisterPrefab("Assets/Prefabs/Cutscenes/mossproutsHooks.prefab", root =>
		{
			World.Child<InteractionHook>(root, "tinstle").transform.position = new Vector3(2, 0, 3);
		});
		Host.Frame();
		TownProjectState mossprouts = TownProjectState.Get(TownProjects.TownProjectTag.mossprouts);
		mossprouts.Begin();
		Assert.Equal(TownProjects.TownProjectStatus.activeSeen, mossprouts.Status);

		foreach (string line in new[] { "Mossprouts is all overgrown.", "Let's fix it up together!" })
		{
			Assert.True(Host.RunUntil(() => UI_DialogueBubble_NPC_Zoom.instance != null && UI_DialogueBubble_NPC_Zoom.instance.scrollingText.GetComponent<TMP_Text>().text == line, 600));
			Assert.Equal(new Vector3(2, 0, 3), NPCController.Get(NPCName.tinstle).transform.position);
			Assert.NotNull(NewCutsceneSystem.instance);
			Confirm();
			Confirm();
		}
		Assert.True(Host.RunUntil(() => GameManager.I().InNormalState() && NewCutsceneSystem.instance == null, 600));
		Assert.True(Host.RunUntil(() => NPCController.Get(NPCName.tinstle) == null, 60));
	}
}
