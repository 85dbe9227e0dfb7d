/*
 * Holds a dialogue graph as an array of nodes linked by integer ids and walks that graph at
 * runtime. SetNextDialogueItem picks the node after the current one and records its id in the
 * shared currentDialogue status. PerformNode then acts on the node's type: it shows dialogue, runs
 * an action, broadcasts a message, or passes straight through condition, random, response and
 * quest-event nodes by calling SetNextDialogueItem again. The speaker and the current dialogue
 * status live on the DialogueHandler singleton, reached through static properties, so every group
 * shares them. Editor helpers place new nodes and hand out unused ids.
 */
using System;
using System.Collections.Generic;
using UnityEngine;




#region
#endregion

[CreateAssetMenu(menuName = "Dialogue Dealio", fileName = "new Dialogue Group")]
public class DialogueGroup : ReferenceableObject
{
	[Serializable]
	public class DialogueNode
	{
		public int id;
		public string helperLabel;
		[TextArea(1, 3)]
		public string text;
		public string msg_parameter;
		public bool msg_yieldDialogue;
		public bool msg_sendToEventChain;
		public bool isDeveloperOnly;

		public bool msg_performWhenDialogueOver = true;

		/// <summary>
		/// What each index means depends on the node type. For condition nodes, index 0 is the
		/// branch taken when the condition is met and index 1 when it is not. For dialogue nodes,
		/// the response index picks the entry. For randomConnection nodes, any entry may be picked.
		/// </summary>
		public Connection[] connections;
		public NodeType type;
		public int gesture;
		public DialogueFX fx;

		public DialogueEmote emote;
		public Condition condition;

		public DialogueAction action;


		/// <summary>
		/// Threshold compared against by PlayerHasLevelXOoblet and PlayerHasXLivingOoblets.
		/// </summary>
		public int x;

		public bool isBinary;

		/// <summary>
		/// 0 means a normal node. 1 and 2 get their own coloured markup in GetRichText, and any
		/// other value is shown as hidden. Any non-zero value makes IsPlayerFacing false.
		/// </summary>
		public int wipOrHiddenOrSomething;

		public Rect editorRect = new Rect(0, 0, 200, 50);
		public bool locked = true;
		public bool hideInEditor;

		/// <summary>
		/// Filled in by TeachNodesAboutParent. Because it is not serialized, it stays null after
		/// loading until that method runs.
		/// </summary>
		[NonSerialized]
		public DialogueGroup groupIBelongTo;
		public bool dialogueHasResponseTypeB;
		public NPCName secondaryNPC;

		public DialogueCutsceneCam cutsceneCam;
		[NonSerialized]
		private DialogueNode cachedConnection;
		public bool dontLocalize;

		/// <summary>
		/// Places the new node 75 units below the source node's rect, or below a default 300x100
		/// rect at the origin when from is null. For example, a source rect with y=100 and
		/// height=50 has yMax 150, so the new node starts at y=225. Width and height depend on the
		/// type. The connections array starts empty, not null, so length checks work.
		/// </summary>
		public DialogueNode(DialogueNode from, NodeType t, int useID)
		{
			Rect startingRectForNewNode = (from == null) ? new Rect(0, 0, 300, 100) : from.editorRect;

			type = t;

			text = "text";

			editorRect = new Rect(startingRectForNewNode.x, startingRectForNewNode.yMax + 75, 200, 50);
			if(type == NodeType.response || type == NodeType.dialogueAction || type == NodeType.legacyBroadcast)
			{
				if(type == NodeType.legacyBroadcast)
					text = "broadcastThis";
				else
					text = "ok";
				editorRect = new Rect(startingRectForNewNode.x, startingRectForNewNode.yMax + 75, 100, 40);
			}
			if(type == NodeType.condition)
				editorRect = new Rect(startingRectForNewNode.x, startingRectForNewNode.yMax + 75, 200, 40);

			id = useID;


			connections = new Connection[0];
		}

		/// <summary>
		/// Only nodes with status 0 are localized; every other status returns the raw text wrapped
		/// in coloured rich-text tags.
		/// </summary>
		public string GetRichText(DialogueGroup dialogueGroup = null)
		{
			if(wipOrHiddenOrSomething == 0)
			{
				if(LocalizedLibrary.localizationTurnedOn)
					return LocalizedLibrary.Dialogue(this);
				return text;
			}
			else if(wipOrHiddenOrSomething == 1)
				return "<color=orange>(~)[nnn]</color>".Replace("[nnn]", text);
			else if(wipOrHiddenOrSomething == 2)
				return "<color=green>/*[nnn]*/</color>".Replace("[nnn]", text);
			else
				return "<color=red>(hidden)[nnn]</color>".Replace("[nnn]", text);
		}

		/// <summary>
		/// Only response nodes can be pressed. With one connection the button always works. With
		/// two, the second connection's target is evaluated as a condition for the current speaker.
		/// Any other count returns false.
		/// </summary>
		public bool ButtonCanBePressed(DialogueGroup g)
		{
			if(type != NodeType.response) 
				return false;
			if(connections.Length == 1) 
				return true;
			if(connections.Length == 2) 
			{
				if(g.GetNode(connections[1].connectsTo).ConditionIsMet(whoIsCurrentlyTalking, g))
					return true;
			}
			return false;
		}
		/// <summary>
		/// Returns the single entry "null" unless the first connection leads to a response node.
		/// Developer-only nodes are skipped exactly as in GetResponsesPossible, so the two arrays
		/// stay index-aligned.
		/// </summary>
		public string[] GetResponses(DialogueGroup g)
		{
			Debug.Log("INDEX:" + g.GetNodeIndex(this.id).ToString());
			DialogueNode nextNode = GetNextNode(g, this.id);
			if(nextNode == null || nextNode.type != NodeType.response)
			{
				return new string[] { "null" };
			}
			List<string> list = new List<string>();
			for(int i = 0; i < connections.Length; i++)
			{
				DialogueNode node = g.GetNode(connections[i].connectsTo);
				if(!node.isDeveloperOnly || DeveloperSettings.Get().UglyDevTools())
					list.Add(node.GetRichText(null));
			}
			return list.ToArray();
		}

		/// <summary>
		/// Follows the first connection. A node with no connections logs an error and falls back to
		/// the group's first node; fromID appears only in that message.
		/// </summary>
		private DialogueNode GetNextNode(DialogueGroup g, int fromID = -11111)
		{
			if(connections == null || connections.Length == 0)
			{
				Debug.LogError("trying to go to next node but this node has no connections, falling back to default node (from id: [id], from DialogueGroup: [g])"
					.Replace("[id]", fromID.ToString())
					.Replace("[g]", g.name)
					);
				return g.nodes[0];
			}
			return g.GetNode(this.connections[0].connectsTo);
		}

		/// <summary>
		/// Returns {true} when the next node is not a response, so a single continue choice is
		/// always enabled.
		/// </summary>
		public bool[] GetResponsesPossible(DialogueGroup g)
		{
			DialogueNode nextNode = GetNextNode(g);
			if(nextNode == null || nextNode.type != NodeType.response)
			{
				return new bool[] { true };
			}
			List<bool> list = new List<bool>();
			for(int i = 0; i < connections.Length; i++)
			{
				DialogueNode node = g.GetNode(connections[i].connectsTo);
				if(!node.isDeveloperOnly || DeveloperSettings.Get().UglyDevTools())
					list.Add(node.ButtonCanBePressed(g));
			}
			return list.ToArray();

		}


		/// <summary>
		/// Node types other than condition and customCondition return true, as does any condition
		/// value the switch does not handle. whom is used only by NPCHasOoblet and
		/// PlayerHasEqualOrMoreOoblets.
		/// </summary>
		public bool ConditionIsMet(NPCName whom, DialogueGroup src)
		{
			if(type == NodeType.condition)
			{
				switch(this.condition)
				{
					case Condition.NPCHasOoblet:
						return WorldManager.I().NPCHasFollowBabies(whom);
					case Condition.PlayerHasLivingOoblet:
						return OobletManager.I().PlayerHasFollowBabies();
					case Condition.PlayerCancelledBattle:
						return OobletManager.I().playerCancelledBattle;
					case Condition.PlayerWonBattle:
						return OobletManager.I().playerWonLastBattle;
					case Condition.PlayerHasLevelXOoblet:
						return OobletManager.I().HighestLevelFollowBaby() >= this.x;
					case Condition.PlayerHasXLivingOoblets:
						return OobletManager.I().NumberOfFollowBabies() >= this.x;
					case Condition.DeveloperMode:
						return DeveloperSettings.Get().UglyDevTools();
					case Condition.PlayerHasEqualOrMoreOoblets:
						// Example: a player with 3 follow babies against an NPC whose data lists 2
						// ooblets gives true.
						return OobletManager.I().NumberOfFollowBabies() >= StaticNPCData.Get(whom).ooblets.Length;
					case Condition.PlayerHasOoblets:
						return OobletManager.I().PlayerHasFollowBabies(false);
					case Condition.QuestRequirementsFulfilled:
						QuestStatus q = null;
						// Without an associated quest, the speaker's most recent quest is checked
						// instead.
						if(src.associatedQuest == null)
						{
							Debug.LogError("you really should use a parameter here! fix it!");
							q = NPCStatus.Get(whoIsCurrentlyTalking).MostRecentQuest();
						}
						else
						{
							q = QuestManager.I().GetQuestByData(src.associatedQuest.questData);
						}
						if(q == null)
						{
							Debug.LogError("couldn't find quest!");
							return false;
						}
						return q.AllSubQuestsDone(true);

				}
			}
			if(type == NodeType.customCondition)
			{

				// For custom conditions, the node's text is the expression handed to the checker.
				return DialogueConditionChecker.CheckCustomCondition(this.text, src);

			}
			return true;
		}

		/// <summary>
		/// Fetches again only when the cached node's id differs from the requested connection's
		/// target, so alternating between two indices looks up the node on every call.
		/// </summary>
		public DialogueNode CachedConnection(int connectionIndex, DialogueGroup dg)
		{
			if(cachedConnection == null || cachedConnection.id != connections[connectionIndex].connectsTo)
				cachedConnection = dg.GetNode(connections[connectionIndex].connectsTo);
			return cachedConnection;
		}
		public void ClearCachedConnection()
		{
			cachedConnection = null;
		}
		/// <summary>
		/// The empty string and the constructor's placeholder "text" count as not player-facing.
		/// </summary>
		public bool IsPlayerFacing()
		{
			if(text == "")
				return false;
			if(text == "text")
				return false;
			if(wipOrHiddenOrSomething != 0)
				return false;

			return (type == NodeType.dialogue || type == NodeType.response || type == NodeType.playerDialogue);
		}
	}



	[Serializable]
	public class DialogueCutsceneCam
	{
		public bool isNotNull;
		public CameraSetting cs;
		public float rotOffset;
		public float zoomOffset;
		public bool slowSwitch;
		public string overrideHook = "";
	}

	public string locGroupName;
	public bool dontLocalizeThisGroup;
	public DialogueGroup connectedDealioA;

	/// <summary>
	/// These statics forward to the DialogueHandler singleton. Writing one from any group changes
	/// it for all groups.
	/// </summary>
	public static NPCName whoIsCurrentlyTalking
	{
		get { return DialogueHandler.I().whoIsCurrentlyTalking_inst_doNotSave; }
		set { DialogueHandler.I().whoIsCurrentlyTalking_inst_doNotSave = value; }
	}

	public static NPCName[] whoElseIsCurrentlyTalking
	{
		get { return DialogueHandler.I().whoElseIsCurrentlyTalking_inst_doNotSave; }
		set { DialogueHandler.I().whoElseIsCurrentlyTalking_inst_doNotSave = value; }
	}

	public static DialogueHandler.DialogueStatus currentDialogue
	{
		get { return DialogueHandler.I().currentDialogue_inst_doNotSave; }
		set { DialogueHandler.I().currentDialogue_inst_doNotSave = value; }
	}

	[Serializable]
	public class Connection
	{
		/// <summary>
		/// Id of the target node, resolved through GetNode.
		/// </summary>
		public int connectsTo;
		public int renderMode;
		public Connection(int c) { connectsTo = c; }
	}



	/// <summary>
	/// Unity serializes enum fields by their integer value, so inserting or reordering entries here
	/// or in the enums below changes what saved nodes mean.
	/// </summary>
	public enum NodeType
	{
		dialogue, response, condition, legacyBroadcast, dialogueAction, randomConnection, connectionToNew, customCondition, questEvent, playerDialogue, broadcast
	}

	public enum Condition
	{
		PlayerHasLivingOoblet,
		NPCHasOoblet,
		PlayerWonBattle,
		PlayerHasLevelXOoblet,
		PlayerHasXLivingOoblets,
		DeveloperMode,
		QuestRequirementsFulfilled,
		PlayerCancelledBattle,
		PlayerHasEqualOrMoreOoblets,
		PlayerHasOoblets
	}

	public enum DialogueFX
	{
		none, alarmed, gotADailyo, quest
	}

	public enum DialogueEmote
	{
		none, laugh, ohno, horror, goofy, crying, sad, woah, hmmm, eee, happy, unhappy, frustrated, chattyOne, chattyTwo, 
	}

	public enum DialogueAction
	{
		endDialogue, hideDialogue, endDialogueCutscene, shooPlayer, launchBattle, launchBattle_cutscene
	}

	public bool useAngle;
	public float angle;
	public bool forceZoom;

	public enum DialogueIdle
	{
		none, talking
	}

	public enum DialogueGesture
	{
		none, insult, waving, victory, whatever, exciteClap, bow, whee, sulk, hokeyPokeySpin,
		legYay, shrug_legacy, shrug2, wave, wave2, wave3, wave4, yay, hey, pleaseDont, pleaseNo, wave11, wave12, shucks, handsOnHips, handsOnHipsNo, handsOnHipYes, headScratchNo,
		lookRightLeft, palmUpRight, palmUpRightHigh, palmUpRightNo, pointSelfPalm, shock, shrug, shrugNo, shrugYes, scaryJazzyHands, talkToHand, thisOrThat, handFlap, itsLikeThat, everything,
		bigHrrmph, getOuttaHere, bigThink, angryGesture, beingCocky, defeat, disappointed, balance, disappointed2, veryExcitedYay, shakingFistKindOf, littleThink, rubbingHands, thoughtfulThink, lilHeadShake,
		noWayThatStinks, pointSelfPalmUpperBody, talkToHandUpperBody, givingSpeechLeft, givingSpeechRight, hark, skatingSpin, lookAtWatch,

		shopWaiting, chooseItem, placeExpose, showStamp, stampPaper, scribbleStamp, poltRun, poltActually,
		readingNewspaper,

		videonServer, videonServerWires,

		scaryjazzhandstreehiding
	}
	public enum ScheduleTag
	{
		main,
		specialOneOff,
		atWork,
		shopping,
		walking,
		quest,
		rerouter,
		daily,
		fallback,

		danceBarnBattle
	}

	[NonSerialized]
	private bool nodesKnowAboutMe = false;
	public void TeachNodesAboutParent()
	{
		if(nodesKnowAboutMe)
			return;
		nodesKnowAboutMe = true;
		// A null nodes array or a null entry throws; the catch logs it and leaves the flag false.
		try
		{
			for(int i = 0; i < nodes.Length; i++)
				nodes[i].groupIBelongTo = this;
		}
		catch(Exception e)
		{
			nodesKnowAboutMe = false;
			Debug.LogError(e);
		}
	}
	public bool isLocalized
	{
		get
		{
			return false;
		}
	}
	/// <summary>
	/// Keeps a three-state string: "unknown", "yes" or "no". force always recomputes; getIfUnknown
	/// computes only while it is still "unknown". Since isLocalized returns false, a computed value
	/// is "no".
	/// </summary>
	public string GetIsLocalizedCached(bool getIfUnknown = false, bool force = false)
	{
		if(force)
			localized_cached = isLocalized ? "yes" : "no";
		if(localized_cached == "unknown" && getIfUnknown)
			localized_cached = isLocalized ? "yes" : "no";
		return localized_cached;
	}
	[NonSerialized]
	private string localized_cached = "unknown";


	/// <summary>
	/// Marks the main speaker and each additional speaker as met.
	/// </summary>
	public static void NPCsMet()
	{
		NPCStatus.Get(whoIsCurrentlyTalking).Meet();
		for(int i = 0; i < whoElseIsCurrentlyTalking.Length; i++)
			NPCStatus.Get(whoElseIsCurrentlyTalking[i]).Meet();
	}

	public DialogueNode[] nodes;
	public QuestStatus associatedQuest;

	/// <summary>
	/// Linear scan for the first matching id. A missing id falls back to the node labelled "error",
	/// or null if there is none.
	/// </summary>
	public DialogueNode GetNode(int id)
	{

		for(int i = 0; i < nodes.Length; i++)
			if(nodes[i].id == id)
				return nodes[i];
		return GetNodeByHelperLabel("error");
	}
	public int GetNodeIndex(int id)
	{
		for(int i = 0; i < nodes.Length; i++)
			if(nodes[i].id == id)
				return i;
		return -1;
	}
	/// <summary>
	/// Distinct secondary NPCs in first-seen order, leaving out nobody.
	/// </summary>
	public List<NPCName> AllSecondaryNPCs()
	{
		var l = new List<NPCName>();
		for(int i = 0; i < nodes.Length; i++)
		{
			if(nodes[i].secondaryNPC != NPCName.nobody)
			{
				if(!l.Contains(nodes[i].secondaryNPC))
					l.Add(nodes[i].secondaryNPC);
			}
		}
		return l;
	}
	public DialogueGroup.DialogueNode GetNodeByHelperLabel(string label)
	{

		for(int i = 0; i < nodes.Length; i++)
			if(nodes[i].helperLabel == label)
				return nodes[i];
		return null;
	}
	/// <summary>
	/// An empty connection list logs an error and falls back to the first node. Otherwise
	/// responseIndex picks the connection.
	/// </summary>
	DialogueNode GetConnectedNode(DialogueNode n, int responseIndex)
	{
		if(n.connections == null || n.connections.Length == 0)
		{
			Debug.LogError("node doesn't have any connections");
			return nodes[0];
		}
		return GetNode(n.connections[responseIndex].connectsTo);
	}

	/// <summary>
	/// Dialogue and playerDialogue nodes follow the chosen response. Every other type uses the
	/// group-level GetNextNode, which handles condition branches, random picks and switching
	/// groups. Passing false only records the next id without performing it.
	/// </summary>
	public void SetNextDialogueItem(DialogueNode current, int responseIndex, bool useOrDontUse = true)
	{
		DialogueNode whatever = current;

		if(current.type == NodeType.dialogue || current.type == NodeType.playerDialogue)
			whatever = GetConnectedNode(whatever, responseIndex);
		else
		{
			whatever = GetNextNode(whatever);
			if(current.type == NodeType.connectionToNew)
				Debug.Log("CONNECTED: " + whatever.text);
		}



		// Written before PerformNode runs, so chained nodes overwrite it. The stored id ends up at
		// the node where the chain stopped.
		currentDialogue.node = whatever.id;
		if(useOrDontUse)
		{
			if(current.type != NodeType.connectionToNew)
				PerformNode(whatever);
			else
			{
				// A connectionToNew target belongs to the connected group, so that group performs
				// it.
				connectedDealioA.PerformNode(whatever);
			}
		}

	}
	/// <summary>
	/// Returns the id of the first node whose text matches exactly, or -1.
	/// </summary>
	public int FindNodeWithText(string str)
	{
		for(int i = 0; i < nodes.Length; i++)
		{
			if(nodes[i].text == str)
				return nodes[i].id;
		}
		return -1;
	}

	/// <summary>
	/// Condition nodes take connection 0 when met and 1 otherwise. The integer Random.Range
	/// excludes its upper bound, so any index from 0 to Length-1 can be chosen.
	/// </summary>
	public DialogueNode GetNextNode(DialogueNode n)
	{
		if(n.type == NodeType.condition || n.type == NodeType.customCondition)
		{
			if(n.ConditionIsMet(whoIsCurrentlyTalking, this))
				return GetNode(n.connections[0].connectsTo);
			return GetNode(n.connections[1].connectsTo);
		}
		else if(n.type == NodeType.randomConnection)
			return GetNode(n.connections[UnityEngine.Random.Range(0, n.connections.Length)].connectsTo);
		else if(n.type == NodeType.connectionToNew)
		{
			// The node's text is a helper label in the connected group. The handler is switched to
			// that group and the node's id is stored in the speaker's status for it.
			DialogueNode whatever = connectedDealioA.GetNodeByHelperLabel(n.text);
			DialogueHandler.I().SetDealio(connectedDealioA, whoIsCurrentlyTalking);
			NPCStatus.Get(whoIsCurrentlyTalking).GetDialogueStatus(connectedDealioA).node = whatever.id;
			return whatever;
		}
		return GetNode(n.connections[0].connectsTo);
	}
	/// <summary>
	/// Condition, response, random and quest-event nodes advance immediately and recurse. Dialogue
	/// and playerDialogue nodes show the dialogue and stop there.
	/// </summary>
	public void PerformNode(DialogueNode node)
	{
		if(node.type == NodeType.condition || node.type == NodeType.customCondition)
		{
			SetNextDialogueItem(node, 0, true);
		}
		else
		if(node.type == NodeType.response)
		{
			SetNextDialogueItem(node, 0, true);
		}
		else
		if(node.type == NodeType.randomConnection)
		{
			SetNextDialogueItem(node, 0, true);
		}
		else
		if(node.type == NodeType.dialogue)
		{
			DialogueHelper.I().ShowDialogue(whoIsCurrentlyTalking);
		}
		else
		if(node.type == NodeType.playerDialogue)
		{
			DialogueHelper.I().ShowDialogue(whoIsCurrentlyTalking);
		}
		else
		if(node.type == NodeType.dialogueAction)
		{
			if(node.action == DialogueAction.endDialogue || node.action == DialogueAction.endDialogueCutscene)
			{
				// talkyIndex walks through the talky order. Example: with an order of length 2,
				// the index moves from 1 to 2; if a late talky is queued, it becomes a one-element
				// order at index 0 and is shown next instead of ending.
				DialogueHandler.I().talkyIndex++;
				if(DialogueHandler.I().talkyIndex >= DialogueHelper.TalkyOrderLength() && DialogueHandler.I().lateTalky != null)
				{
					DialogueHandler.I().talkyOrder = new DialogueGroup[1] { DialogueHandler.I().lateTalky };
					DialogueHandler.I().talkyIndex = 0;
					DialogueHandler.I().lateTalky = null;
				}
				if(DialogueHandler.I().talkyIndex >= DialogueHelper.TalkyOrderLength())
				{
					DialogueHelper.CloseIfInstanced();
					// The state is normal for endDialogue, and for endDialogueCutscene when there
					// is no cutscene instance and no battle reward is in progress. Otherwise it is
					// cutscene.
					DialogueHandler.I().EndDialogue((node.action == DialogueAction.endDialogue || (NewCutsceneSystem.instance == null && !ManagerSingleton<BattleRewarder>.I().Going()))
						? GameManager.GameState.normal : GameManager.GameState.cutscene);
					DialogueHandler.I().talkyOrder = null;
					NewCutsceneSystem.TreeEnded(false);
				}
				else
				{
					DialogueHelper.I().ShowDialogue(whoIsCurrentlyTalking);
				}
			}
			if(node.action == DialogueAction.hideDialogue)
			{
				DialogueHelper.CloseIfInstanced();
			}
			if(node.action == DialogueAction.shooPlayer)
			{
				DialogueHandler.I().ShooPlayerAndExitDialogue();
				DialogueHandler.I().talkyOrder = null;
			}
			if(node.action == DialogueAction.launchBattle)
			{
				DialogueHelper.CloseIfInstanced();
				NPCController.Get(whoIsCurrentlyTalking).MakeBattle(node.helperLabel);
				NewCutsceneSystem.TreeEnded(true);
				DialogueHandler.I().EndDialogue(GameManager.GameState.battle);
			}
			if(node.action == DialogueAction.launchBattle_cutscene)
			{
				DialogueHelper.CloseIfInstanced();
				NewCutsceneSystem.ClearCamOffsets();
				NPCController.Get(whoIsCurrentlyTalking).MakeBattle(node.helperLabel);
				DialogueHandler.I().EndDialogue(GameManager.GameState.battle);
			}
			// Every action moves past its node, but only hideDialogue also performs the next node;
			// the other actions just record it.
			SetNextDialogueItem(node, 0, (node.action == DialogueAction.hideDialogue));
		}
		// These are separate checks after the chain above. Broadcast nodes send their message and
		// do not advance here.
		if(node.type == NodeType.legacyBroadcast)
		{
			LegacyBroadcastMessage(node.text);
		}
		if(node.type == NodeType.broadcast)
		{
			BroadcastMessage_New(node);
		}
		if(node.type == NodeType.questEvent)
		{
			QuestManager.I().LogCustomQuestEvent(node.text);
			SetNextDialogueItem(node, 0, true);
		}
		if(node.type == NodeType.connectionToNew)
		{
			DialogueNode whatever = connectedDealioA.GetNodeByHelperLabel(node.text);
			DialogueHandler.I().SetDealio(connectedDealioA, whoIsCurrentlyTalking);
			NPCStatus.Get(whoIsCurrentlyTalking).GetDialogueStatus(connectedDealioA).node = whatever.id;
			connectedDealioA.PerformNode(whatever);
		}
	}

	private void BroadcastMessage_New(DialogueNode node)
	{
		DialogueMessageReciever.I().Msg(node, this);
	}

	private void LegacyBroadcastMessage(string message)
	{
		// The text before the first '|' is the message and the text after it is the parameter;
		// further parts are ignored. "OpenDoor|left" sends OpenDoor with "left".
		string[] messages = message.Split("|"[0]);
		if(messages.Length == 1)
			LegacyBroadcastMessage(message, "");
		else
			LegacyBroadcastMessage(messages[0], messages[1]);
	}
	private void LegacyBroadcastMessage(string message, string parameter)
	{

		// Without a dot, the whole message goes to the EventChain_Default object. "Farm.Open"
		// instead looks for a WorldEventChain whose type name is EventChain_Farm, sends Open to
		// the first one found, and ignores any further dot parts.
		string[] msg = message.Split("."[0]);
		if(msg.Length == 1)
		{
			var whatever = GameObject.FindObjectOfType<EventChain_Default>();
			whatever.gameObject.SendMessage(message, parameter);
		}
		else
		{
			var whatevers = GameObject.FindObjectsOfType<WorldEventChain>();
			for(int i = 0; i < whatevers.Length; i++)
			{
				if((whatevers[i].GetType().ToString()) == ("EventChain_"+msg[0]))
				{
					whatevers[i].transform.SendMessage(msg[1], parameter, SendMessageOptions.DontRequireReceiver);
					return;
				}
			}
		}
	}

	bool AlreadyAssignedID(int id)
	{
		for(int i = 0; i < nodes.Length; i++)
			if(nodes[i] != null && nodes[i].id == id)
				return true;
		return false;
	}

	/// <summary>
	/// Returns the lowest non-negative id not in use, skipping null entries. For example, ids {0,
	/// 1, 3} give 2.
	/// </summary>
	public int GetUnusedID()
	{
		if(nodes == null || nodes.Length == 0)
			return 0;
		int whatever = 0;
		while(AlreadyAssignedID(whatever))
			whatever++;
		return whatever;
	}

}
