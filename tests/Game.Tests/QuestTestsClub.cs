using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J39: joining a club in the COLA intro, and the joined club's quest desk.</summary>
[Collection("engine")]
public class QuestTestsClub
{
	/// <summary>
	/// A cutscene of the intro's EventTemplate, named as the chain looks it up. It opens with a fade
	/// out, and the tests do not play it on.
	/// </summary>
	static CutsceneTemplate IntroCutscene(string name)
	{
		CutsceneTemplate scene = ScriptableObject.CreateInstance<CutsceneTemplate>();
		scene.name = name;
		scene.fo_beginning = true;
		return scene;
	}

	/// <summary>
	/// The club picker (UI_ClubhouseChooser2) and what it opens: its backdrop modal, the leader's
	/// speech bubble, the join confirmation; a slide per club (the leader's and ooblet's hooks, the
	/// club and ooblet names, the blurb); and the four leaders' prefabs, each with a blinking face.
	/// </summary>
	static void ChooserPanels()
	{
		World.RegisterPanel<UI_GenericModal>((root, modal) => modal.randomizedColors = new[] { Color.white });
		World.RegisterPanel<UI_ConfirmationDialog>((root, dialog) =>
		{
			dialog.isModal = true;
			dialog.text = World.Child<TextMeshProUGUI>(root, "text");
			dialog.box = World.Child<RectTransform>(root, "box");
			dialog.yesBtn = World.Contained(root, "yes");
			dialog.noBtn = World.Contained(root, "no");
			World.Child<AltButtonJuice2>(dialog.noBtn.gameObject, "nuh");
		});
		World.RegisterPanel<UI_DialogueBubble_WithinModal>((root, bubble) =>
		{
			GameObject panel = root.transform.Find("panel").gameObject;
			bubble.bubbleRoot = World.Child<RectTransform>(panel, "bubble");
			bubble.scrollingText = World.Child<TextMeshProUGUI>(bubble.bubbleRoot.gameObject, "text").gameObject.AddComponent<NewScrollingText>();
			bubble.nameContainer = World.Contained(bubble.bubbleRoot.gameObject, "name");
			bubble.characterName = new TMP_Text[] { World.Child<TextMeshProUGUI>(panel, "name0"), World.Child<TextMeshProUGUI>(panel, "name1") };
			bubble.responsesList = World.Child<UI_List>(panel, "responses");
			StayOnScreenElement sos = root.AddComponent<StayOnScreenElement>();
			sos.moveableRectTr = sos.sizeRectTr = bubble.bubbleRoot;
		});
		World.RegisterPanel<UI_ClubhouseChooser2>((root, chooser) =>
		{
			GameObject panel = root.transform.Find("panel").gameObject;
			chooser.onScreen = World.Child<RectTransform>(panel, "onScreen");
			chooser.offScreen_left = World.Child<RectTransform>(panel, "offScreen_left");
			chooser.offScreen_right = World.Child<RectTransform>(panel, "offScreen_right");
			chooser.clubhouseDeets = World.Child<ListBehaviourHandler>(panel, "clubhouses");
			chooser.clubhouseDeets.uiList = chooser.clubhouseDeets.gameObject.AddComponent<UI_List>();
			chooser.clubhouseDeets.selectFirstItem = false;
			GameObject slide = new GameObject("clubhouse", typeof(RectTransform), typeof(ListBehaviourHandler_Element));
			slide.transform.SetParent(chooser.clubhouseDeets.transform, false);
			World.Child<RectTransform>(slide, "npcHook");
			// The ooblet stays undrawn: its hook is hidden.
			World.Child<RectTransform>(slide, "oobletHook").gameObject.SetActive(false);
			GameObject layout = World.Child<RectTransform>(slide, "layout").gameObject;
			World.Child<TextMeshProUGUI>(World.Child<TextMeshProUGUI>(layout, "clubhouseName").gameObject, "colour");
			World.Child<TextMeshProUGUI>(layout, "oobletName");
			World.Contained(slide, "about");
			chooser.clubhouseDeets.uiList.sourceItem = slide;
		});
		foreach (NPCName leader in new[] { NPCName.outgrid, NPCName.melda, NPCName.bazil, NPCName.videon })
		{
			StaticNPCData.Get(leader).prefab = AssetRegistry.RegisterPrefab("Assets/Prefabs/NPCs/" + leader + ".prefab", delegate(GameObject root)
			{
				root.AddComponent<UnityEngine.AI.NavMeshAgent>();
				root.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { name = "npc" };
				NPCController npc = root.AddComponent<NPCController>();
				npc.neck = World.Child<Transform>(root, "neck");
				npc.head = World.Child<Transform>(npc.neck.gameObject, "head");
				World.Child<Transform>(root, "rightHand");
				FaceAnimator face = World.Child<FaceAnimator>(npc.head.gameObject, "face");
				face.mouthMesh = World.Child<MeshFilter>(face.gameObject, "mouth");
				face.mouthMesh.gameObject.AddComponent<MeshRenderer>();
				face.leftEye_scaleGroup = World.Child<Transform>(face.gameObject, "leftEye");
				face.rightEye_scaleGroup = World.Child<Transform>(face.gameObject, "rightEye");
				face.faceData = ScriptableObject.CreateInstance<FaceData>();
				face.faceData.eyes = new FaceData.MeshTransform[0];
				face.justBlink = true;
			});
		}
	}

	// J39: in the intro, once the meet-the-townsfolk quest is done the chain shows the clubhouses;
	// in the club picker, declining the join confirmation leaves the player clubless; confirming
	// records the shown club as hers, and the chain moves on to meeting that club's ooblet.
	[Fact]
	public void JoiningAClubInTheIntroRecordsItAndMeetsItsOoblet()
	{
		World.NewGame();
		World.RegisterFader();
		ChooserPanels();
		World.RegisterAudioSources();
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
		EventChain_Cola_A.ET().cutscenes = new[] { IntroCutscene("cola_clubhouseJoiny_cs"), IntroCutscene("cola_clubhouseJoiny_ps_cs") };
		EventChainHelper.BeginEC(EventChainType.colaA);
		EventChain_Cola_A chain = EventChain_Cola_A.instance;
		Assert.Equal(EventChain_Cola_A.EventState.arrive, chain.GetES());

		chain.SetES(EventChain_Cola_A.EventState.meetPeeps);
		QuestStatus meet = QuestManager.I().GetQuestByData(EventLibrary.Get().cola_meetXPeople.questData);
		Host.Frame();
		Assert.Equal(EventChain_Cola_A.EventState.meetPeeps, chain.GetES());
		meet.SetManualNum(0, 1);
		Host.Frame();
		Assert.Equal(EventChain_Cola_A.EventState.clubhouseIntro, chain.GetES());
		Assert.DoesNotContain(meet, QuestManager.I().quests);
		Assert.NotNull(NewCutsceneSystem.instance);

		// The intro cutscene's end opens the picker; it starts on Frunbuns, and the next slide is Peaksnubs.
		UI_ClubhouseChooser2 chooser = UIManager.I().GetPanel<UI_ClubhouseChooser2>(null, 0);
		Host.RunFrames(2);
		chooser.ClubhouseUp();
		Assert.Contains("Peaksnubs don't do pitches", UI_DialogueBubble_WithinModal.instance.scrollingText.GetComponent<TMP_Text>().text);
		chooser.Chosen();
		Assert.Contains("Peaksnubs", UI_ConfirmationDialog.instance.text.text);
		UI_ConfirmationDialog.instance.No();
		Assert.True(Host.RunUntil(() => UI_ConfirmationDialog.instance == null, 300));
		Assert.Equal(Clubhouse.none, InventoryManager.I().playerClub);
		Assert.Equal(EventChain_Cola_A.EventState.clubhouseIntro, chain.GetES());

		chooser.Chosen();
		UI_ConfirmationDialog.instance.Yes();
		Assert.Equal(Clubhouse.peaksnubs, InventoryManager.I().playerClub);
		Assert.Equal(EventChain_Cola_A.EventState.meetOoblet, chain.GetES());
		Assert.True(Host.RunUntil(() => UI_ClubhouseChooser2.instance == null && UI_ConfirmationDialog.instance == null, 300));
	}

	/// <summary>
	/// The club quest desk panel (UI_ClubhouseQuest): the headers, the clipboard with its quest
	/// card (bg with its corners and text), the backdrop, the in-progress mark, the accept button,
	/// and one colour set per Clubhouse value.
	/// </summary>
	static void ClubhouseQuestPanel()
	{
		World.RegisterPanel<UI_ClubhouseQuest>((root, desk) =>
		{
			GameObject panel = root.transform.Find("panel").gameObject;
			desk.header1 = World.Contained(panel, "header1");
			desk.header1.container.gameObject.AddComponent<Image>();
			desk.header2 = World.Child<TextMeshProUGUI>(panel, "header2");
			World.Child<MeshFilter>(panel, "clipboard");
			desk.questRoot = World.Child<MyContentSizeFitter>(panel, "quest").transform;
			GameObject bg = World.Child<Image>(desk.questRoot.gameObject, "bg").gameObject;
			World.Child<Image>(bg, "corner1");
			World.Child<Image>(bg, "corner2");
			World.Contained(bg, "text");
			desk.modalbg = World.Child<Image>(panel, "modalbg");
			desk.active = World.Child<RectTransform>(panel, "active").gameObject;
			desk.acceptBtn = World.Child<AltButtonJuice2>(panel, "accept");
			desk.gfx = new UI_ClubhouseQuest.ClubhouseSpecificUI[Enum.GetNames(typeof(Clubhouse)).Length];
			for (int i = 0; i < desk.gfx.Length; i++)
			{
				desk.gfx[i] = new UI_ClubhouseQuest.ClubhouseSpecificUI();
			}
		});
	}

	// J39: a club's desk shows the club's next quest; accepting it records it as that club's
	// running quest, and back at the desk it shows as in progress and can't be accepted again.
	[Fact]
	public void TheClubDeskGivesItsQuestOnce()
	{
		World.NewGame();
		ClubhouseQuestPanel();
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
		World.RegisterAudioSources();
		World.RegisterPlayer();
		Player.instance = UnityEngine.Object.Instantiate(DataLibrary.Get().playerPrefab2).GetComponent<Player>();
		GameObject rig = new GameObject("CameraRig");
		CameraLerp lerp = rig.AddComponent<CameraLerp>();
		lerp.pitchController = lerp.twistController = World.Child<Transform>(rig, "pitch");
		lerp.cameraTransform = World.Child<Camera>(lerp.pitchController.gameObject, "Main Camera").transform;
		QuestData data = ScriptableObject.CreateInstance<QuestData>();
		data.questTags = new[] { QuestData.QuestTag.clubhouse };
		data.clubhouseIfClubhouseQuest = Clubhouse.frunbuns;
		data.shortDescription = "[useCurSubquest]";
		data.subQuests = new[] { new SubQuest { type = SubQuest.SubQuestType.manual, desiredNumber = 1, customDescription = "Hug a tree" } };
		QuestStatus hug = ScriptableObject.CreateInstance<QuestStatus>();
		hug.questData = data;
		QuestLibrary.Get().frunbuns_clubhouseQuests = new[] { hug };

		GameObject go = new GameObject("frunbunsDesk");
		Interactable interactable = go.AddComponent<Interactable>();
		ClubhouseQuestInteractor desk = go.AddComponent<ClubhouseQuestInteractor>();
		desk.clubhouse = Clubhouse.frunbuns;
		desk.cs = AssetRegistry.Load<CameraSetting>("Assets/Data/Cameras/default.asset");
		interactable.interactor = desk;
		Open(interactable);
		UI_ClubhouseQuest board = UI_ClubhouseQuest.instance;
		Assert.False(board.active.activeSelf);
		Assert.Equal("Hug a tree", board.questRoot.Find("bg/text").GetComponent<ContainedText>().textComponent.text);

		board.AcceptQuest();
		QuestStatus running = WorldManager.I().GetClubhouseQuest(Clubhouse.frunbuns);
		Assert.NotNull(running);
		Assert.Same(data, running.questData);
		Assert.Contains(running, QuestManager.I().quests);
		Assert.True(Host.RunUntil(() => UI_ClubhouseQuest.instance == null && GameManager.I().InNormalState(), 300));

		Open(interactable);
		Assert.True(UI_ClubhouseQuest.instance.active.activeSelf);
		UI_ClubhouseQuest.instance.AcceptQuest();
		Assert.Single(QuestManager.I().quests, q => q.questData == data);
	}

	/// <summary>The player presses the desk, and its quest panel opens after the camera move.</summary>
	static void Open(Interactable desk)
	{
		PlayerInteraction open = new PlayerInteraction(desk, null, 0);
		open.DetermineAction();
		open.TryToTriggerActionMethod();
		Assert.Equal(GameManager.GameState.cutscene, GameManager.I().currentState);
		Assert.True(Host.RunUntil(() => UI_ClubhouseQuest.instance != null, 300));
	}
}
