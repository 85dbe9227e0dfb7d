using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The shared boot for the tests: the game boots as the start boots it, and the few prefabs a job
/// looks up are built here (prefabs are not part of the repository).
/// </summary>
public static class World
{
	/// <summary>Registers the prefab of panel T (see GameHost.RegisterPanel).</summary>
	public static GameObject RegisterPanel<T>(Action<GameObject, T> build = null) where T : UI_Panel
	{
		return GameHost.RegisterPanel(build);
	}

	/// <summary>A child under parent carrying component C, as a prefab's inner object would.</summary>
	public static C Child<C>(GameObject parent, string name) where C : Component
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent.transform, false);
		C found = go.GetComponent<C>();
		return found != null ? found : go.AddComponent<C>();
	}

	/// <summary>A ContainedText as a prefab lays it out: its own rect as the container, a text inside.</summary>
	public static ContainedText Contained(GameObject parent, string name)
	{
		ContainedText text = Child<ContainedText>(parent, name);
		text.container = text.GetComponent<RectTransform>();
		text.textComponent = Child<TMPro.TextMeshProUGUI>(text.gameObject, "tmp");
		return text;
	}

	/// <summary>
	/// The reward popup (UI_JunkGet_Simple) that hands out items: the circle, name box, quantity,
	/// four headers, the item's name and description, and the list its meshes are drawn in (each
	/// with its spin).
	/// </summary>
	public static void RegisterRewardPanel()
	{
		RegisterPanel<UI_JunkGet_Simple>(delegate(GameObject root, UI_JunkGet_Simple junk)
		{
			GameObject panel = root.transform.Find("panel").gameObject;
			junk.circle = Child<RectTransform>(panel, "circle");
			junk.creatureNameBox = Child<RectTransform>(panel, "creatureNameBox");
			junk.quantity_text = Child<TMPro.TextMeshProUGUI>(Child<RectTransform>(panel, "quantity").gameObject, "quantity_text");
			junk.headerTexts = new TMPro.TMP_Text[4];
			for (int i = 0; i < 4; i++)
			{
				junk.headerTexts[i] = Child<TMPro.TextMeshProUGUI>(panel, "header" + i);
			}
			junk.descriptionOfItem = Contained(panel, "descriptionOfItem");
			junk.itemName_text = Contained(panel, "itemName_text");
			junk.uiMeshes = Child<UI_List>(panel, "uiMeshes");
			junk.uiMeshes.sourceItem = Child<RenderUIMesh>(junk.uiMeshes.gameObject, "mesh").gameObject;
			junk.uiMeshes.sourceItem.AddComponent<NewNewTest>();
		});
	}

	/// <summary>
	/// Waits up to openFrames for the reward popup to open, then takes each reward it shows, as its
	/// confirm button does, until it closes.
	/// </summary>
	public static void TakeRewards(int openFrames = 300)
	{
		Assert.True(Host.RunUntil(() => UI_JunkGet_Simple.instance != null && !UI_JunkGet_Simple.instance.opening, openFrames));
		Assert.True(Host.RunUntil(() =>
		{
			if (UI_JunkGet_Simple.ClosedOrClosing())
			{
				return true;
			}
			UI_JunkGet_Simple.instance.GetItems();
			return false;
		}, 600));
	}

	/// <summary>The 2D and 3D audio source prefabs (AudioLibrary.source2D/source3D) sounds play through.</summary>
	public static void RegisterAudioSources()
	{
		AssetRegistry.RegisterPrefab("Assets/Audio/Source2D.prefab", go => go.AddComponent<AudioSource>());
		AssetRegistry.RegisterPrefab("Assets/Audio/Source3D.prefab", go => go.AddComponent<AudioSource>());
	}

	/// <summary>The icon prefab (DataLibrary.inventoryIconForShooting) that flies an item or its price between the player and the world: its canvas and flight curves, the icon under its root.</summary>
	public static void RegisterIconShooter()
	{
		AssetRegistry.RegisterPrefab("Assets/UI/InventoryIconForShooting.prefab", delegate(GameObject go)
		{
			InventoryIconShooter shooter = go.AddComponent<InventoryIconShooter>();
			shooter.cvs = go.AddComponent<Canvas>();
			shooter.scaleCurve = shooter.positionCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
			Child<UnityEngine.UI.Image>(Child<RectTransform>(go, "root").gameObject, "icon");
		});
	}

	/// <summary>The player's button press on an interactable, as Player.SetInteractionTarget hands it on.</summary>
	public static void Press(Component target, int btn = 0)
	{
		var i = new PlayerInteraction(target.GetComponent<Interactable>(), null, btn);
		i.DetermineAction();
		i.TryToTriggerActionMethod();
	}

	/// <summary>A press and release of a pad button, one frame each, as InputController reads it.</summary>
	public static void Press(int action)
	{
		Rewired.Player pad = InputController.I().Controller();
		pad.SetButton(action, true);
		Host.Frame();
		pad.SetButton(action, false);
		Host.Frame();
	}

	/// <summary>The creature prefab the species data names: agent, animated rig, mesh root, controller.</summary>
	public static void RegisterShrumbo()
	{
		RegisterCreature("Shrumbo");
	}

	/// <summary>The prefab of creature `name` (Assets/Prefabs/Ooblets/name.prefab), built as RegisterShrumbo's.</summary>
	public static void RegisterCreature(string name)
	{
		AssetRegistry.RegisterPrefab("Assets/Prefabs/Ooblets/" + name + ".prefab", delegate(GameObject go)
		{
			go.AddComponent<UnityEngine.AI.NavMeshAgent>();
			Child<Animator>(go, "rig").runtimeAnimatorController = new RuntimeAnimatorController { name = "ooblet" };
			Child<MeshFilter>(go, "root");
			go.AddComponent<OobletController>();
		});
	}

	/// <summary>The creature prefab of every species the creature library lists (its variations' prefab), each built as RegisterCreature's.</summary>
	public static void RegisterCreatures()
	{
		foreach (OobletSpeciesData species in OobletLibrary.Get().allCreatures)
		{
			if (species != null)
			{
				RegisterCreature(species.variations[0].prefab.name);
			}
		}
	}

	/// <summary>
	/// A creature page's info panel (UI_OobletInfoNew) as its prefab lays it out under root: hooks,
	/// XP, level and names, its buttons, the worn-accessory slots and the accessories in the bag;
	/// list is the page's roster.
	/// </summary>
	public static UI_OobletInfoNew CreatureInfo(GameObject root, UI_GenericOobletListModule list)
	{
		UI_OobletInfoNew info = Child<UI_OobletInfoNew>(root, "info");
		GameObject infoGo = info.gameObject;
		AltButtonJuice2 Button(string name)
		{
			AltButtonJuice2 b = Child<AltButtonJuice2>(infoGo, name);
			Child<TMPro.TextMeshProUGUI>(b.gameObject, "label");
			return b;
		}
		info.oobletList = list;
		info.oobletHook = Child<Transform>(infoGo, "oobletHook");
		info.menu = Child<Transform>(infoGo, "menu");
		info.offscreen_right = Child<Transform>(infoGo, "offscreen_right");
		info.onScreen = Child<Transform>(infoGo, "onScreen");
		info.xpText = Child<TMPro.TextMeshProUGUI>(infoGo, "xp");
		info.xpMeter = Child<UI_LinearMeter>(infoGo, "xpMeter");
		info.xpMeter.meterImg = Child<UnityEngine.UI.Image>(info.xpMeter.gameObject, "fill");
		info.oobletLevel = Contained(infoGo, "level");
		info.oobletNickname = Contained(infoGo, "nickname");
		info.oobletSpecies = Contained(infoGo, "species");
		info.sendHomeBtn = Button("sendHome");
		info.accessoriesBtn = Button("accessories");
		info.petBtn = Button("pet");
		info.renameBtn = Button("rename");
		info.retrieveBtn = Button("retrieve");
		info.increasingIcon = Child<RectTransform>(infoGo, "increasing").gameObject;
		info.accessories = Child<Accessories_Worn>(infoGo, "worn");
		info.accessories.gameObject.AddComponent<CanvasGroup>();
		info.accessories.oobletInfo = info;
		info.accessories.wornLbh = List(info.accessories.gameObject, "slots", delegate(GameObject row)
		{
			row.AddComponent<ListBehaviourHandler_Element>();
			Contained(row, "type");
			Child<UnityEngine.UI.Image>(Child<ToolTipper>(row, "btn").gameObject, "img");
			Child<RectTransform>(row, "empty");
		});
		info.accessoriesInInventory = Child<OobletInfo_AccessoriesInInventory>(infoGo, "inBag");
		info.accessoriesInInventory.oobletInfo = info;
		info.accessoriesInInventory.lbh = List(info.accessoriesInInventory.gameObject, "items", delegate(GameObject row)
		{
			row.AddComponent<ListBehaviourHandler_Element>();
			Child<UnityEngine.UI.Image>(Child<ToolTipper>(row, "btn").gameObject, "sprite");
		});
		return info;
	}

	/// <summary>The grumboire's creature page: the roster (followers' and home buddies' sections) and its info panel (CreatureInfo).</summary>
	public static void RegisterCreaturePage()
	{
		RegisterPanel<UI_GrumboireNewOoblets>(delegate(GameObject root, UI_GrumboireNewOoblets page)
		{
			page.oobletList = Child<UI_GenericOobletListModule>(root, "roster");
			page.oobletList.gameObject.AddComponent<MyContentSizeFitter>();
			page.oobletList.followBabyList2 = CreatureList(page.oobletList.gameObject, "followBabies", page);
			page.oobletList.homebuddyList2 = CreatureList(page.oobletList.gameObject, "homeBuddies", page);
			page.oobletInfo = CreatureInfo(root, page.oobletList);
		});
	}

	/// <summary>A creature list section (rows of name, level, XP meter, status, portrait hook), as the panels' prefabs lay it out.</summary>
	public static OobletListRenderer CreatureList(GameObject parent, string name, UI_Panel panel)
	{
		OobletListRenderer r = Child<OobletListRenderer>(parent, name);
		r.panelIBelongTo = panel;
		r.list = Child<ListBehaviourHandler>(r.gameObject, "list");
		r.list.selectFirstItem = false;
		r.list.uiList = r.list.gameObject.AddComponent<UI_List>();
		r.scroller = Child<SimpleScroller2>(r.gameObject, "mask");
		r.scroller.scrollRect = (RectTransform)r.list.transform;
		GameObject row = Child<ListBehaviourHandler_Element>(r.gameObject, "row").gameObject;
		GameObject btn = Child<ToolTipper>(row, "btn").gameObject;
		Child<TMPro.TextMeshProUGUI>(Child<RectTransform>(Child<RectTransform>(btn, "oobletName").gameObject, "GameObject").gameObject, "name");
		Child<TMPro.TextMeshProUGUI>(Child<RectTransform>(Child<RectTransform>(btn, "oobletLevel").gameObject, "GameObject").gameObject, "n");
		UI_LinearMeter xp = Child<UI_LinearMeter>(btn, "xp");
		xp.meterImg = Child<UnityEngine.UI.Image>(xp.gameObject, "fill");
		Child<TMPro.TextMeshProUGUI>(Child<RectTransform>(btn, "status").gameObject, "n");
		Child<RectTransform>(btn, "mobletHook");
		row.SetActive(false);
		r.prefab = row;
		return r;
	}

	/// <summary>
	/// The prefab of NPC `npc` (Assets/Prefabs/NPCs/npc.prefab), made the prefab of its data: agent,
	/// animator, controller with neck and head, right hand; with face, a blinking face on the head
	/// (mouth, eyes, eyebrows) showing the shipped NPC face data.
	/// </summary>
	public static void RegisterNPC(NPCName npc, bool face = false)
	{
		StaticNPCData.Get(npc).prefab = AssetRegistry.RegisterPrefab("Assets/Prefabs/NPCs/" + npc + ".prefab", delegate(GameObject root)
		{
			root.AddComponent<UnityEngine.AI.NavMeshAgent>();
			root.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { name = "npc" };
			NPCController controller = root.AddComponent<NPCController>();
			controller.neck = Child<Transform>(root, "neck");
			controller.head = Child<Transform>(controller.neck.gameObject, "head");
			Child<Transform>(root, "rightHand");
			if (face)
			{
				FaceAnimator blink = Child<FaceAnimator>(controller.head.gameObject, "face");
				blink.mouthMesh = FacePart(blink.gameObject, "mouth");
				blink.leftEye_scaleGroup = Child<Transform>(blink.gameObject, "leftEye");
				blink.rightEye_scaleGroup = Child<Transform>(blink.gameObject, "rightEye");
				blink.leftEyeMesh = FacePart(blink.leftEye_scaleGroup.gameObject, "eye");
				blink.rightEyeMesh = FacePart(blink.rightEye_scaleGroup.gameObject, "eye");
				blink.leftEyebrowMesh = FacePart(blink.gameObject, "leftEyebrow");
				blink.rightEyebrowMesh = FacePart(blink.gameObject, "rightEyebrow");
				blink.faceData = AssetRegistry.Load<FaceData>("Assets/Data/Faces/NPCFace.asset");
				blink.justBlink = true;
			}
		});
	}

	/// <summary>
	/// A speech bubble of kind T (the NPC's plain one, or the cutscene's zoomed one) as its prefab
	/// lays it out: bubble root, scrolling text, name labels, the reply list with its row template.
	/// </summary>
	public static void RegisterNPCBubble<T>(Action<GameObject, T> more = null) where T : UI_NewDialogueBubble
	{
		RegisterPanel<T>((root, bubble) =>
		{
			GameObject panel = root.transform.Find("panel").gameObject;
			bubble.bubbleRoot = Child<RectTransform>(panel, "bubble");
			bubble.scrollingText = Child<TMPro.TextMeshProUGUI>(bubble.bubbleRoot.gameObject, "text").gameObject.AddComponent<NewScrollingText>();
			bubble.nameContainer = Contained(bubble.bubbleRoot.gameObject, "name");
			bubble.characterName = new TMPro.TMP_Text[] { Child<TMPro.TextMeshProUGUI>(panel, "name0"), Child<TMPro.TextMeshProUGUI>(panel, "name1") };
			bubble.responsesList = Child<UI_List>(panel, "responses");
			GameObject row = new GameObject("response", typeof(RectTransform));
			row.transform.SetParent(bubble.responsesList.transform, false);
			Contained(row, "label");
			Child<AltButtonJuice2>(row, "button");
			bubble.responsesList.sourceItem = row;
			StayOnScreenElement sos = root.AddComponent<StayOnScreenElement>();
			sos.moveableRectTr = sos.sizeRectTr = bubble.bubbleRoot;
			more?.Invoke(root, bubble);
		});
	}

	/// <summary>
	/// The player's thought bubble (UI_DialogueBubble_Player) as its prefab lays it out: the bubble
	/// root that follows the head, the scrolling text, the name labels.
	/// </summary>
	public static void RegisterThoughtBubble()
	{
		RegisterPanel<UI_DialogueBubble_Player>((root, bubble) =>
		{
			GameObject panel = root.transform.Find("panel").gameObject;
			bubble.bubbleRoot = Child<RectTransform>(panel, "bubble");
			bubble.scrollingText = Child<TMPro.TextMeshProUGUI>(bubble.bubbleRoot.gameObject, "text").gameObject.AddComponent<NewScrollingText>();
			bubble.nameContainer = Contained(bubble.bubbleRoot.gameObject, "name");
			bubble.characterName = new TMPro.TMP_Text[0];
			StayOnScreenElement sos = root.AddComponent<StayOnScreenElement>();
			sos.moveableRectTr = sos.sizeRectTr = bubble.bubbleRoot;
		});
	}

	/// <summary>
	/// The little item alert (UI_BetterLittleAlert) an added item shows: its five colours (the game's alerts pick 0-4) and
	/// the list whose row (box with count and sprite) it copies; and the bouncer (OobletLibrary.rootBouncer, an Animation)
	/// that bounces a got item's mesh over the player's head.
	/// </summary>
	public static void RegisterItemAlert()
	{
		AssetRegistry.RegisterPrefab("Assets/Prefabs/RootBouncer.prefab", go => go.AddComponent<Animation>());
		RegisterPanel<UI_BetterLittleAlert>((root, alert) =>
		{
			alert.colors = Array.ConvertAll(new int[5], i => new NumberLibrary.ColourPairing());
			alert.listy = Child<UI_ListTypeB>(root, "list");
			GameObject row = new GameObject("alert", typeof(RectTransform), typeof(CanvasGroup));
			row.transform.SetParent(alert.listy.transform, false);
			GameObject box = Child<UnityEngine.UI.Image>(row, "box").gameObject;
			Child<TMPro.TextMeshProUGUI>(box, "n");
			Child<UnityEngine.UI.Image>(box, "sprite");
			Child<UnityEngine.UI.Image>(row, "box_bg");
			alert.listy.prefab = row;
		});
	}

	/// <summary>
	/// The item picker (UI_FilteredInventoryList) as its prefab lays it out: the cells (button with
	/// image, amount), the quantity step (chosen item, count, meter, plus and minus) and the cost group.
	/// </summary>
	public static void RegisterItemPicker()
	{
		RegisterPanel<UI_FilteredInventoryList>((root, picker) =>
		{
			picker.cellsGrp = Child<RectTransform>(root, "cellsGrp");
			GameObject list = Child<RectTransform>(picker.cellsGrp.gameObject, "cells").gameObject;
			picker.renderedItems = list.AddComponent<ListBehaviourHandler>();
			picker.renderedItems.uiList = list.AddComponent<UI_List>();
			GameObject cell = Child<RectTransform>(list, "cell").gameObject;
			GameObject btn = Child<UnityEngine.UI.Button>(cell, "btn").gameObject;
			btn.AddComponent<AltButtonJuice2>();
			btn.AddComponent<ToolTipper>();
			Child<UnityEngine.UI.Image>(btn, "img");
			Child<TMPro.TextMeshProUGUI>(Child<RectTransform>(cell, "quant").gameObject, "txt");
			picker.renderedItems.uiList.sourceItem = cell;
			picker.quantityGrp = Child<RectTransform>(root, "quantityGrp");
			picker.chosenItemSprite = Child<UnityEngine.UI.Image>(picker.quantityGrp.gameObject, "sprite");
			picker.chosenItemText = Child<TMPro.TextMeshProUGUI>(picker.quantityGrp.gameObject, "name");
			picker.quantityText = Child<TMPro.TextMeshProUGUI>(picker.quantityGrp.gameObject, "quantity");
			picker.quantityMeter = Child<UI_LinearMeter>(picker.quantityGrp.gameObject, "meter");
			picker.quantityMeter.meterImg = Child<UnityEngine.UI.Image>(picker.quantityMeter.gameObject, "fill");
			picker.plusButton = Child<UnityEngine.UI.Button>(picker.quantityGrp.gameObject, "plus").gameObject.AddComponent<AltButtonJuice2>();
			picker.minusButton = Child<UnityEngine.UI.Button>(picker.quantityGrp.gameObject, "minus").gameObject.AddComponent<AltButtonJuice2>();
			picker.onScreen_cells = Child<RectTransform>(root, "onScreen_cells");
			picker.onScreen_quantity = Child<RectTransform>(root, "onScreen_quantity");
			picker.offScreen = Child<RectTransform>(root, "offScreen");
			picker.listRoot = Child<RectTransform>(root, "listRoot");
			picker.costGrp = Child<RectTransform>(root, "cost");
			picker.offScreen_cost = Child<RectTransform>(root, "offScreen_cost");
			picker.commitBtnText2 = Contained(root, "commit");
			picker.instructions = Contained(root, "instructions");
			picker.costWarning = Child<RectTransform>(root, "costWarning").gameObject;
		});
	}

	/// <summary>The button hints a selected cell's ToolTipper shows (UI_Tooltipper): a row per button, each with its text.</summary>
	public static void RegisterTooltipper()
	{
		RegisterPanel<UI_Tooltipper>((root, tip) =>
		{
			tip.main = Child<RectTransform>(root, "main");
			tip.btn0 = Contained(tip.main.gameObject, "btn0").gameObject;
			tip.btn1 = Contained(tip.main.gameObject, "btn1").gameObject;
			tip.btn2 = Contained(tip.main.gameObject, "btn2").gameObject;
			tip.btn3 = Contained(tip.main.gameObject, "btn3").gameObject;
			tip.click0 = Contained(tip.main.gameObject, "click0").gameObject;
			tip.click1 = Contained(tip.main.gameObject, "click1").gameObject;
			tip.stackModifier = Contained(tip.main.gameObject, "stackModifier").gameObject;
		});
	}

	/// <summary>The on-screen keyboard (UI_NewOnScreenKeyboard) as its prefab lays it out: keys, text field, output, done button.</summary>
	public static void RegisterKeyboard()
	{
		RegisterPanel<UI_NewOnScreenKeyboard>((root, p) =>
		{
			p.controllerGrps = new GameObject[0];
			p.keyboardGrp = Child<RectTransform>(root, "keyboard").gameObject;
			p.inputField = Child<TMPro.TMP_InputField>(root, "field");
			p.keyboardField = p.inputField.gameObject;
			p.outputText = Child<TMPro.TextMeshProUGUI>(root, "output");
			p.doneBtnGrp = Child<RectTransform>(root, "done").gameObject;
		});
	}

	/// <summary>
	/// The screen fader prefab (UILibrary.fadeInFadeOut) every scene change fades through: a
	/// canvas with the cover, circle and loading parts the fader tweens.
	/// </summary>
	public static void RegisterFader()
	{
		AssetRegistry.RegisterPrefab("Assets/UI/FadeInFadeOut.prefab", delegate(GameObject root)
		{
			root.AddComponent<RectTransform>();
			root.AddComponent<Canvas>();
			FadeInFadeOut fader = root.AddComponent<FadeInFadeOut>();
			fader.tweenHelper = Child<CanvasGroup>(root, "tweenHelper");
			fader.canvasGroup = Child<CanvasGroup>(root, "cover");
			fader.circle = Child<RectTransform>(root, "circle");
			fader.loadingAnimation = Child<CanvasGroup>(root, "loading");
			fader.recolour = new UnityEngine.UI.Image[0];
		});
	}

	/// <summary>
	/// The player prefab (DataLibrary.playerPrefab2) that a scene load makes: the Player on a
	/// NavMeshAgent, and the model with its Animator, PlayerAnimator (spine, head, zzz particles,
	/// sleepy-pose curves, the speech-bubble hook), hands, tool joint and the vertical lerper with the hips it
	/// smooths; the followers' hooker (NewFollowbabyTest).
	/// </summary>
	public static void RegisterPlayer()
	{
		AssetRegistry.RegisterPrefab("Assets/Prefabs/Player.prefab", delegate(GameObject root)
		{
			Player player = root.AddComponent<Player>();
			player.navMeshAgent = root.AddComponent<UnityEngine.AI.NavMeshAgent>();
			GameObject model = new GameObject("model", typeof(Animator));
			model.transform.SetParent(root.transform, false);
			Animator animator = model.GetComponent<Animator>();
			animator.runtimeAnimatorController = new RuntimeAnimatorController { name = "player" };
			player.animator = animator;
			PlayerAnimator pa = model.AddComponent<PlayerAnimator>();
			pa.animator = animator;
			pa.player = player;
			pa.spine = Child<Transform>(model, "spine");
			pa.head = player.head = Child<Transform>(pa.spine.gameObject, "head");
			player.headHookForDialogue = Child<Transform>(pa.head.gameObject, "dialogueHook");
			pa.zzzParticles = Child<ParticleSystem>(pa.head.gameObject, "zzz");
			pa.leanCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
			pa.armSlackCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
			pa.sleepyArms = pa.sleepyForearms = pa.sleepySpines = new Transform[0];
			player.hand = Child<Transform>(model, "hand");
			player.rightHand = Child<Transform>(model, "rightHand");
			Child<ToolJoint>(model, "toolJoint");
			model.AddComponent<NewVerticalLerper>().hips = Child<Transform>(model, "hips");
			Child<NewFollowbabyTest>(root, "followBabyHooker");
		});
	}

	/// <summary>
	/// The player's skinned meshes prefab (ItemLibrary.playerSkinnedMeshes) that PlayerCreator copies
	/// its body skins from: a child per skin, its SkinnedMeshRenderer holding the mesh of that name.
	/// </summary>
	public static void RegisterPlayerSkins()
	{
		AssetRegistry.RegisterPrefab("Assets/Prefabs/Player/PlayerSkins.prefab", delegate(GameObject root)
		{
			foreach (string skin in new[] { "underShirt", "underShorts" })
			{
				Child<SkinnedMeshRenderer>(root, skin).sharedMesh = new Mesh { name = skin };
			}
		});
	}

	/// <summary>
	/// The player model's face under its head as the player prefab lays it out: the FaceAnimator
	/// (the player's face data) with its eyes, eyebrows (each in its group) and mouth. On a live
	/// player the face wakes once its parts are set.
	/// </summary>
	public static FaceAnimator PlayerFace(Transform head)
	{
		GameObject face = Child<Transform>(head.gameObject, "face").gameObject;
		face.SetActive(false);
		FaceAnimator fa = face.AddComponent<FaceAnimator>();
		fa.faceData = ItemLibrary.Get().faceDatas[0];
		fa.leftEyebrowMesh = FacePart(Child<Transform>(face, "leftEyebrow_grp").gameObject, "leftEyebrow");
		fa.rightEyebrowMesh = FacePart(Child<Transform>(face, "rightEyebrow_grp").gameObject, "rightEyebrow");
		fa.leftEyeMesh = FacePart(face, "leftEye");
		fa.rightEyeMesh = FacePart(face, "rightEye");
		fa.mouthMesh = FacePart(face, "mouth");
		fa.leftEye_scaleGroup = fa.leftEyeMesh.transform;
		fa.rightEye_scaleGroup = fa.rightEyeMesh.transform;
		face.SetActive(true);
		return fa;
	}

	/// <summary>A face part: its mesh and the renderer that draws it.</summary>
	static MeshFilter FacePart(GameObject parent, string name)
	{
		MeshFilter f = Child<MeshFilter>(parent, name);
		f.gameObject.AddComponent<MeshRenderer>();
		return f;
	}

	/// <summary>The player as a scene load's MakePlayer makes it from its prefab (RegisterPlayer), standing at the origin.</summary>
	public static Player MakePlayer()
	{
		RegisterPlayer();
		Player.instance = UnityEngine.Object.Instantiate(DataLibrary.Get().playerPrefab2).GetComponent<Player>();
		return Player.instance;
	}

	/// <summary>The error tip (UI_ErrorTip) as its prefab lays it out: the message label, which its shaker moves.</summary>
	public static void RegisterErrorTip()
	{
		RegisterPanel<UI_ErrorTip>((root, tip) =>
		{
			tip.textContainer = Contained(root, "text");
			tip.textContainer.gameObject.AddComponent<NewNewTest>();
		});
	}

	/// <summary>
	/// A herd's challenge popups as their prefabs lay them out: the one the player's button opens
	/// (UI_OobletChallengePopup2) and the challenger's passive one (UI_OobletChallengePopup3), each
	/// with its favourite-food list (a row template with the food's icon and its check).
	/// </summary>
	public static void RegisterChallengePopups()
	{
		void FoodRow(GameObject row)
		{
			Child<UnityEngine.UI.Image>(row, "icon");
			Child<RectTransform>(row, "check");
		}
		RegisterPanel<UI_OobletChallengePopup2>((root, popup) =>
		{
			popup.msg = Child<TMPro.TextMeshProUGUI>(root, "msg").gameObject.AddComponent<NewScrollingText>();
			popup.itemList = List(root, "items", FoodRow);
			popup.uiRoot = Child<RectTransform>(root, "uiRoot");
			popup.itemNeedDesc = Child<TMPro.TextMeshProUGUI>(root, "need");
			popup.itemHaveDesc = Child<TMPro.TextMeshProUGUI>(root, "have");
			popup.danceDmandsHeader = Child<TMPro.TextMeshProUGUI>(root, "header");
			popup.canvas = root.GetComponent<Canvas>();
		});
		RegisterPanel<UI_OobletChallengePopup3>((root, popup) =>
		{
			popup.itemList = List(root, "items", FoodRow);
			popup.uiRoot = Child<RectTransform>(root, "uiRoot");
			popup.canvas = root.GetComponent<Canvas>();
		});
	}

	/// <summary>The modal yes/no dialog (UI_ConfirmationDialog): its text, box and the two buttons, the no one's juice named "nuh" as the dialog finds it.</summary>
	public static void RegisterConfirmationDialog()
	{
		RegisterPanel<UI_ConfirmationDialog>((root, dialog) =>
		{
			dialog.isModal = true;
			dialog.text = Child<TMPro.TextMeshProUGUI>(root, "text");
			dialog.box = Child<RectTransform>(root, "box");
			dialog.yesBtn = Contained(root, "yes");
			dialog.noBtn = Contained(root, "no");
			Child<AltButtonJuice2>(dialog.noBtn.gameObject, "nuh");
		});
	}

	/// <summary>
	/// The platform storage mounted in folder (a fresh one if none) as the menu's storage step does,
	/// and the save index read; with settings, the user's settings read there too. Gives the folder.
	/// </summary>
	public static string MountStorage(string folder = null, bool settings = false)
	{
		folder ??= System.IO.Path.Combine(System.IO.Path.GetTempPath(), "gametests-" + Guid.NewGuid().ToString("N"));
		System.IO.Directory.CreateDirectory(folder);
		Application.persistentDataPath = folder;
		bool mounted = false;
		Services.ServiceManager.CreateStorage(ok =>
		{
			if (settings)
			{
				MetaManager.I().LoadUserSettings();
			}
			OobSave.OobletsTOC.LoadIfNull(() => mounted = ok);
		});
		Assert.True(Host.RunUntil(() => mounted && (!settings || MetaManager.UserPrefsAreLoaded()), 10));
		return folder;
	}

	/// <summary>
	/// Runs body with a fresh Documents folder (XDG_DOCUMENTS_DIR: the user's Documents on Linux) for
	/// the game's developer token file (DebugGUI.TokenFile: "stelboo.txt" after a backslash in it).
	/// </summary>
	public static void InDocuments(Action<string> body)
	{
		string documents = System.IO.Directory.CreateTempSubdirectory("documents").FullName;
		string before = Environment.GetEnvironmentVariable("XDG_DOCUMENTS_DIR");
		Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", documents);
		try
		{
			body(documents);
		}
		finally
		{
			Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", before);
			System.IO.File.Delete(documents + "\\stelboo.txt");
			System.IO.Directory.Delete(documents);
		}
	}

	/// <summary>A private [SerializeField] of a prefab's component, filled as the prefab file would (the game offers no other way in).</summary>
	public static void Fill(object target, string field, object value)
	{
		target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
	}

	/// <summary>The wishies store (UI_SparkleSpend): level meter, zowies count, and the reward list whose rows carry the parts a row draws.</summary>
	public static void RegisterWishiesStore()
	{
		RegisterPanel<UI_SparkleSpend>((root, shop) =>
		{
			GameObject panel = root.transform.Find("panel").gameObject;
			shop.meter = Child<UI_LinearMeter>(panel, "meter");
			shop.meter.meterImg = Child<UnityEngine.UI.Image>(shop.meter.gameObject, "fill");
			shop.xpText_total = Child<TMPro.TextMeshProUGUI>(panel, "xp");
			shop.levelText = Child<TMPro.TextMeshProUGUI>(panel, "level");
			shop.zowiesText = Child<TMPro.TextMeshProUGUI>(panel, "zowies");
			shop.zowiesIcon = Child<RenderUIMesh>(panel, "zowiesIcon");
			shop.scroller = Child<SimpleScroller2>(panel, "scroller");
			shop.rewardlbh = Child<ListBehaviourHandler>(shop.scroller.gameObject, "rewards");
			shop.scroller.scrollRect = (RectTransform)shop.rewardlbh.transform;
			shop.rewardlbh.uiList = shop.rewardlbh.gameObject.AddComponent<UI_List>();
			shop.rewardlbh.selectFirstItem = false;
			GameObject row = new GameObject("reward", typeof(RectTransform), typeof(ListBehaviourHandler_Element), typeof(ToolTipper));
			row.transform.SetParent(shop.rewardlbh.transform, false);
			GameObject btn = Child<UnityEngine.UI.Button>(row, "btn").gameObject;
			Child<RectTransform>(btn, "unlock_sprite");
			Child<TMPro.TextMeshProUGUI>(Child<RectTransform>(btn, "locked").gameObject, "text");
			Child<TMPro.TextMeshProUGUI>(Child<RectTransform>(btn, "item").gameObject, "amtTxt");
			Child<TMPro.TextMeshProUGUI>(btn, "itemName1");
			Child<TMPro.TextMeshProUGUI>(btn, "itemName2");
			GameObject cost = Child<UnityEngine.UI.Image>(btn, "cost").gameObject;
			ButtonShimmer shimmer = Child<UnityEngine.UI.Image>(cost, "shimmer").gameObject.AddComponent<ButtonShimmer>();
			shimmer.img = shimmer.GetComponent<UnityEngine.UI.Image>();
			Child<TMPro.TextMeshProUGUI>(cost, "price");
			Child<RenderUIMesh>(btn, "mesh");
			shop.rewardlbh.uiList.sourceItem = row;
		});
		RegisterConfirmationDialog();
		RegisterErrorTip();
	}

	/// <summary>
	/// The scene's lighting system (LightingSystem) with its camera (and colour ramp), sun and
	/// player light, held at its time (manualControl) as the tests' scenes want it.
	/// </summary>
	public static LightingSystem SceneLighting()
	{
		GameObject lighting = new GameObject("LightingSystem");
		lighting.SetActive(false);
		LightingSystem ls = lighting.AddComponent<LightingSystem>();
		ls.manualControl = true;
		ls.templateRamp = new Texture2D(256, 1);
		ls.cam = Child<Camera>(lighting, "cam");
		ls.cam.gameObject.AddComponent<UnityStandardAssets.ImageEffects.ColorCorrectionRamp>();
		ls.primaryLight = Child<Light>(lighting, "sun");
		ls.playerLight = Child<Light>(lighting, "playerLight");
		RenderSettings.skybox = ls.skybox = new Material((Shader)null);
		lighting.SetActive(true);
		return ls;
	}

	/// <summary>A level's camera rig: CameraLerp on the rig, its pitch (and twist) controller, the main camera under it.</summary>
	public static CameraLerp CameraRig()
	{
		GameObject rig = new GameObject("CameraRig");
		Transform pitch = Child<Transform>(rig, "pitch");
		GameObject cam = new GameObject("Main Camera", typeof(Camera));
		cam.tag = "MainCamera";
		cam.transform.SetParent(pitch, false);
		CameraLerp lerp = rig.AddComponent<CameraLerp>();
		lerp.pitchController = lerp.twistController = pitch;
		lerp.cameraTransform = cam.transform;
		return lerp;
	}

	/// <summary>
	/// Registers the level scene `name` laid out as a level is: a camera rig (CameraRig), SceneData
	/// whose sceneEntrances hold one SceneEntrance per (connected scene, spot) with its "player"
	/// stand point (the farm also its house hook, a ground tile and the house's prefabs:
	/// RegisterPlayerHouse), then whatever build adds, and the UI's EventSystem (unless build made it).
	/// </summary>
	public static void RegisterLevel(string name, Action<Scene> build, params (SceneTag from, Vector3 at)[] entrances)
	{
		if (name == SceneTag.playerFarm.ToString())
		{
			RegisterPlayerHouse();
		}
		AssetRegistry.RegisterScene(name, delegate(Scene scene)
		{
			CameraRig();
			GameObject data = new GameObject("SceneData");
			SceneData sceneData = data.AddComponent<SceneData>();
			sceneData.sceneEntrances = Child<Transform>(data, "sceneEntrances");
			foreach (var (from, at) in entrances)
			{
				SceneEntrance entrance = Child<SceneEntrance>(sceneData.sceneEntrances.gameObject, "sceneEntrance_" + from);
				entrance.connectedScene = from;
				entrance.transform.position = at;
				Child<Transform>(entrance.gameObject, "player");
				Child<Transform>(entrance.gameObject, "npc");
			}
			if (name == SceneTag.playerFarm.ToString())
			{
				new GameObject("playerHouseHook"); // where the farm draws the player's house
				new GameObject("tile").AddComponent<TileInteractor>(); // the ground, where home buddies stand
			}
			build?.Invoke(scene);
			if (!Array.Exists(scene.GetRootGameObjects(), go => go.GetComponent<UnityEngine.EventSystems.EventSystem>() != null))
			{
				new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
			}
		});
	}

	/// <summary>
	/// The player's house prefabs PlayerBuildingLibrary lists, which the farm draws on its house
	/// hook: the building of each size (its "walls" mesh, which a paint retextures) and the door.
	/// </summary>
	public static void RegisterPlayerHouse()
	{
		for (int size = 0; size < 3; size++)
		{
			AssetRegistry.RegisterPrefab("Assets/Prefabs/PlayerHouse/house_" + size + ".prefab", go => Child<MeshRenderer>(go, "walls"));
		}
		AssetRegistry.RegisterPrefab("Assets/Prefabs/PlayerHouse/door.prefab", null);
	}

	/// <summary>
	/// The panels a night's sleep opens: the day summary (two stat rows: gummies earned at 1 xp,
	/// battles won at 10 xp; the XP meter; the done hint), the dark modal behind it, the level-up
	/// panel (with the task board prefab it reads its task list from) and the creature summary.
	/// </summary>
	public static void RegisterDaySummaryPanels()
	{
		RegisterPanel<UI_GenericModal>();
		// The town's mystery-can group (WorldLibrary) that the day end regrows: its cans.
		AssetRegistry.RegisterPrefab("Assets/Prefabs/MysteryCans_town.prefab", go => Child<Transform>(Child<Transform>(go, "cans").gameObject, "can"));
		RegisterPanel<UI_DaySummary>((root, panel) =>
		{
			panel.actionsToCheck = new[] { Stats.ActionType.moneyEarned, Stats.ActionType.winBattle };
			panel.specifyActions = new[] { false, false };
			panel.colors = new[] { Color.white, Color.white };
			panel.xpPerStat = new[] { 1f, 10f };
			panel.list = List(root, "list", delegate(GameObject row)
			{
				Child<RectTransform>(row, "stat_details");
				GameObject stat = Child<RectTransform>(row, "stat").gameObject;
				Child<TMPro.TextMeshProUGUI>(stat, "xp");
				ContainedText label = Child<ContainedText>(stat, "label");
				label.container = label.GetComponent<RectTransform>();
				label.gameObject.AddComponent<UnityEngine.UI.Image>();
				label.textComponent = Child<TMPro.TextMeshProUGUI>(label.gameObject, "tmp");
			});
			panel.xpText_total = Child<TMPro.TextMeshProUGUI>(Child<RectTransform>(root, "xp").gameObject, "total");
			panel.meter = Child<UI_LinearMeter>(root, "meter");
			panel.meter.meterImg = Child<UnityEngine.UI.Image>(panel.meter.gameObject, "fill");
			panel.levelText = Child<TMPro.TextMeshProUGUI>(root, "level");
			panel.scroller = Child<SimpleScroller2>(root, "mask");
			panel.scroller.scrollRect = (RectTransform)panel.list.transform;
			panel.scroller.enabled = false;
			panel.doneTooltip = Child<RectTransform>(root, "doneTooltip").gameObject;
			panel.doneTooltip.SetActive(false);
		});
		RegisterPanel<UI_TinstleTasks_New>((root, panel) => panel.showThese = new System.Collections.Generic.List<TownProjects.TownProjectTag>());
		RegisterPanel<UI_PlayerLevelUp>((root, panel) =>
		{
			panel.fanfareText = new TMPro.TMP_Text[] { Child<TMPro.TextMeshProUGUI>(root, "fanfare") };
			panel.msg = Child<TMPro.TextMeshProUGUI>(root, "msg");
			panel.lbh = List(root, "tasks", null);
		});
		RegisterPanel<UI_OobletSummary>((root, panel) =>
		{
			panel.msg = Child<TMPro.TextMeshProUGUI>(root, "msg");
			panel.lbh = List(root, "ooblets", null);
		});
	}

	/// <summary>A night in bed: the day summary's done button, then the creature summary's, back to play.</summary>
	public static void Night()
	{
		GameManager gm = GameManager.I();
		gm.FastTickUntil(22 * 60);
		SleeperBed.doDaySummary = true;
		SleeperBed.resultingEnergy = NumberLibrary.PlayerCharacterProperties.EnergyCap();
		gm.BeginSleepTil(6 * 60);
		Assert.True(Host.RunUntil(() => UI_DaySummary.instance != null && UI_DaySummary.instance.doneTooltip.activeSelf, 1200));
		UI_DaySummary.instance.DoneBtn();
		Assert.True(Host.RunUntil(() => UI_OobletSummary.instance != null && !UI_OobletSummary.instance.opening, 120));
		UI_OobletSummary.instance.DoneBtn();
		Assert.True(Host.RunUntil(() => gm.InNormalState(), 600));
	}

	/// <summary>A panel's list: the handler, its UI_List and the row template the list copies.</summary>
	public static ListBehaviourHandler List(GameObject root, string name, System.Action<GameObject> row)
	{
		ListBehaviourHandler lbh = Child<ListBehaviourHandler>(root, name);
		lbh.selectFirstItem = false;
		lbh.uiList = lbh.gameObject.AddComponent<UI_List>();
		GameObject template = Child<RectTransform>(lbh.gameObject, "row").gameObject;
		row?.Invoke(template);
		lbh.uiList.sourceItem = template;
		return lbh;
	}

	/// <summary>
	/// Boots, then starts a new game through the game's own new-game seeding: the
	/// scenario the menu's "New game" launches (DataLibrary.cola) becomes MetaManager's current
	/// scenario and StartingScenario.Initialize seeds day one (clock, event chains, save name,
	/// FirstEverDay). No scene is loaded: the game stands in the scenario's default scene in its
	/// normal state, as the end of a scene load would leave it.
	/// </summary>
	public static void NewGame()
	{
		Assert.True(GameHost.Boot());
		MetaManager.I().currentScenario = DataLibrary.Get().cola;
		StartingScenario.Get().Initialize();
		GameManager.I().currentScene = StartingScenario.Get().defaultScene;
		GameManager.I().GoToNormalState();
	}

	/// <summary>
	/// The settings panel (UI_Settings) as its prefab lays it out: a group per section, the two tab
	/// strips, the value labels, and the one game-only setting row.
	/// </summary>
	public static void RegisterSettingsPanel()
	{
		RegisterPanel<UI_Settings>(delegate(GameObject root, UI_Settings panel)
		{
			panel.isModal = true;
			GameObject groups = Child<RectTransform>(root.transform.Find("panel").gameObject, "groups").gameObject;
			foreach (UI_Settings.SettingsSection section in panel.SectionsForThisPlatform())
				Child<MyContentSizeFitter>(groups, section.ToString());
			panel.tabs = Tabs(root, "tabs");
			panel.tabs_gp = Tabs(root, "tabs_gp");
			foreach (var f in typeof(UI_Settings).GetFields())
				if (f.FieldType == typeof(TMPro.TMP_Text)) f.SetValue(panel, Child<TMPro.TextMeshProUGUI>(root, f.Name));
			panel.resolutionCanvasGrp = Child<CanvasGroup>(root, "resolution");
			panel.runningGameSpecificSettings = new[] { Child<RectTransform>(root, "gameOnly").gameObject };
			panel.imStuckTooltipObject = Child<ToolTippableUI>(root, "imStuck");
			panel.fastRenderTooltip = Child<LittleTooltip_JustTxtNotGlyph>(root, "fastRender");
		});
	}

	/// <summary>A tab strip (gamepad style): a list of tab rows, each a button with its label and tint image.</summary>
	static UI_Tabs Tabs(GameObject root, string name)
	{
		GameObject strip = Child<RectTransform>(root, name).gameObject;
		UI_Tabs tabs = strip.AddComponent<UI_Tabs>();
		tabs.tabType = UI_Tabs.TabType.justgamepad;
		tabs.lbh = strip.AddComponent<ListBehaviourHandler>();
		tabs.lbh.uiList = strip.AddComponent<UI_List>();
		GameObject row = Child<UnityEngine.UI.Button>(strip, "tab").gameObject;
		Child<TMPro.TextMeshProUGUI>(row, "label");
		Child<UnityEngine.UI.Image>(Child<RectTransform>(row, "else").gameObject, "tint");
		tabs.lbh.uiList.sourceItem = row;
		return tabs;
	}

	/// <summary>The watering-can HUD (UI_FarmingIndicators): the no-water mark, the water level and its meter (with its fill).</summary>
	public static void RegisterFarmingIndicators()
	{
		RegisterPanel<UI_FarmingIndicators>(delegate(GameObject root, UI_FarmingIndicators panel)
		{
			panel.canvas = root.GetComponent<Canvas>();
			panel.noWater = Child<RectTransform>(root, "noWater");
			panel.noWater.gameObject.AddComponent<CanvasGroup>();
			panel.waterLevelMeter = Child<RectTransform>(root, "waterLevelMeter");
			panel.waterLevelMeter.gameObject.AddComponent<CanvasGroup>();
			panel.meter = Child<UI_LinearMeter>(root, "meter");
			panel.meter.meterImg = Child<UnityEngine.UI.Image>(panel.meter.gameObject, "fill");
		});
	}

	/// <summary>An energy meter as its prefab lays it out: backing, the energy bars and the max bar, the amount text, the stamina bar, the overtired mark.</summary>
	public static EnergyMeter EnergyMeter(GameObject parent, string name)
	{
		EnergyMeter meter = Child<EnergyMeter>(parent, name);
		meter.energyMeter_bg = Child<RectTransform>(meter.gameObject, "bg");
		meter.energyMeter = Child<UI_LinearMeter>(meter.gameObject, "meter");
		meter.energyMeter2 = Child<UI_LinearMeter>(meter.gameObject, "meter2");
		meter.energyMeter3 = Child<UI_LinearMeter>(meter.gameObject, "meter3");
		meter.energyMeter_max = Child<UI_LinearMeter>(meter.gameObject, "max");
		meter.energyText = Child<TMPro.TextMeshProUGUI>(Child<RectTransform>(meter.gameObject, "text").gameObject, "amount");
		meter.staminaMeter_bg = Child<RectTransform>(meter.gameObject, "staminaBg");
		meter.staminaMeter = Child<UI_LinearMeter>(meter.gameObject, "stamina");
		meter.overtiredIndicator = Child<Transform>(meter.gameObject, "overtired").gameObject;
		foreach (UI_LinearMeter m in meter.GetComponentsInChildren<UI_LinearMeter>())
			m.meterImg = Child<UnityEngine.UI.Image>(m.gameObject, "fill");
		return meter;
	}

	/// <summary>
	/// The book's prefab: its page tabs, the tabs' labels, and the spot the energy meter (its own prefab) slides in and out
	/// of view at.
	/// </summary>
	public static void RegisterBook()
	{
		GameObject meter = AssetRegistry.RegisterPrefab("Assets/UI/EnergyMeter.prefab", go => EnergyMeter(go, "meter"));
		RegisterPanel<UI_GrumboireModal>(delegate(GameObject root, UI_GrumboireModal book)
		{
			book.stuffLabel = Child<TMPro.TextMeshProUGUI>(root, "stuffLabel");
			book.frenzLabel = Child<TMPro.TextMeshProUGUI>(root, "frenzLabel");
			book.oobletsLabel = Child<TMPro.TextMeshProUGUI>(root, "oobletsLabel");
			book.badgesLabel = Child<TMPro.TextMeshProUGUI>(root, "badgesLabel");
			book.almanacLabel = Child<TMPro.TextMeshProUGUI>(root, "almanacLabel");
			GameObject forEnergy = Child<RectTransform>(root, "forEnergy").gameObject;
			Child<RectTransform>(forEnergy, "onScreen");
			Child<RectTransform>(forEnergy, "offScreen");
			book.energyMeterPrefab = meter;
			GrumboireTabs tabs = Child<GrumboireTabs>(root, "tabs");
			int pages = UILibrary.Get().grumboirePages.Length;
			tabs.tabs = new Transform[pages];
			tabs.texts = new TMPro.TMP_Text[pages];
			for (int i = 0; i < pages; i++)
			{
				tabs.texts[i] = Child<TMPro.TextMeshProUGUI>(root, "tab" + i);
				tabs.tabs[i] = tabs.texts[i].transform;
			}
			tabs.colors = new[] { Color.white, Color.gray };
			tabs.scale = new[] { 1f, 0.9f };
		});
	}

}
