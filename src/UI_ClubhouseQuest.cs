using Rewired;
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Quest board panel that shows one clubhouse's quest in that club's colours and lets the player
/// accept a quest that has not started yet.
/// </summary>
public class UI_ClubhouseQuest : UI_Panel, IRecordInstance
{
	public static UI_ClubhouseQuest instance;
	public Transform questRoot;
	QuestStatus questToShow;
	public AltButtonJuice2 acceptBtn; //becomes inactive when the quest has been accepted
	bool questAlreadyInProgress; //decide whether the accept button will be disabled or not
	public ClubhouseSpecificUI[] gfx;
	[Serializable]public class ClubhouseSpecificUI
	{
		public Color c_header1BG;
		public Color c_header1Text;
		public Color c_header2Color;
		public Color c_questText;
		public Color c_questbg;
		public Color c_modal; 
		public Mesh clipboard;
	}
	public ContainedText header1;
	public TMPro.TMP_Text header2;

	public Image modalbg;
	public GameObject active;

	public void RecordInstance()
	{
		instance = this;
	}

	/// <summary>
	/// A null clubhouseQuest means nothing is in progress, so the quest is looked up by today's
	/// index and generated from the template if that lookup also fails.
	/// </summary>
	public void Init(QuestStatus clubhouseQuest, Clubhouse ch)
	{
		header1.SetText(TextObject.Create("UI_Quests/clubhouseQuestHeader", "{0} Todoozies", "").ToString(DataLibrary.ClubhouseToClubhouseName(ch)));
		// gfx must hold one entry per Clubhouse value in enum order, since the enum value is used
		// directly as the index.
		ApplyClubhouseGFx(gfx[(int)ch]);

		//determine if the quest already started, or we will need to generate. This is to decide if the Accept button will be offered or not
		questAlreadyInProgress = clubhouseQuest != null;
		// questAlreadyInProgress is captured before questToShow is replaced, so it still reflects
		// only what the caller passed in.
		active.SetActive(questAlreadyInProgress);

		questToShow = clubhouseQuest;

		if (questToShow == null)
		{
			//if the desk returned a null quest, it means we need to spit out Today's quest
			questToShow = GetUninitiatedQuest(clubhouseQuest, ch);
		}
		if (questToShow == null)
		{
			//if we STILL didn't generate an RNG quest, that's our 3rd case - Generate an EPIC NEW RNEG QUEST as a fallback.
			questToShow = ManagerSingleton<QuestManager>.I().ClubhouseGenerate(QuestLibrary.Get().clubhouseRngQuestTemplate, ch, 1);
		}

		//The quest's content to be rendered onto the clipboard. No buttons, just text
		QuestSection.Static_RenderQuest_NotRunning(questRoot, questToShow);

		//if the quest is already in progress, disable the accept button
		if (questAlreadyInProgress) {acceptBtn.Disable(true);}
	}
	public void ApplyClubhouseGFx(ClubhouseSpecificUI gfx)
	{
		//Replaces color/visuals with specific clubhouse data from the clubhouse look up
		header1.container.GetComponent<Image>().color = gfx.c_header1BG;
		header1.textComponent.color = gfx.c_header1Text;
		header2.color = gfx.c_header2Color;


		// Relies on questRoot having a child "bg" with corner1 and corner2 under it; a renamed
		// child makes Find return null and this throws.
		questRoot.transform.Find("bg").GetComponent<Image>().color = gfx.c_questbg;
		questRoot.GetComponentInChildren<ContainedText>().textComponent.color = gfx.c_questText;

		//board background
		GetComponentInChildren<MeshFilter>().sharedMesh  = gfx.clipboard;
		
		//corners
		questRoot.transform.Find("bg/corner1").GetComponent<Image>().color = gfx.c_questbg;
		questRoot.transform.Find("bg/corner2").GetComponent<Image>().color = gfx.c_questbg;

		modalbg.color = gfx.c_modal;
	}

	QuestStatus GetUninitiatedQuest(QuestStatus clubhouseQuest, Clubhouse ch)
	{
		//Obtain the CHQ indice from world manager based on the clubhouse
		ManagerSingleton<WorldManager>.I().currentClubhouseQuestIndices = HelperMonkey.ResizeArray(ManagerSingleton<WorldManager>.I().currentClubhouseQuestIndices, Enum.GetNames(typeof(Clubhouse)).Length); //catch for old saves
		int index = ManagerSingleton<WorldManager>.I().currentClubhouseQuestIndices[(int)ch];

		//check the quest's status and QuestLibrary array to get the quest with that index.
		QuestStatus[] arrayToSearch = null; //To tell the safe fetch where to look
		// Clubhouse values without a case leave arrayToSearch null, and the result then depends on
		// SafeFetch handling a null array.
		switch (ch)
		{
			case Clubhouse.frunbuns: arrayToSearch = QuestLibrary.Get().frunbuns_clubhouseQuests; break;
			case Clubhouse.mossprouts: arrayToSearch = QuestLibrary.Get().mossprouts_clubhouseQuests; break;
			case Clubhouse.mimpins: arrayToSearch = QuestLibrary.Get().mimpins_clubhouseQuests; break;
			case Clubhouse.peaksnubs: arrayToSearch = QuestLibrary.Get().peaksnubs_clubhouseQuests; break;
		}
		return HelperMonkey.SafeFetch(index, arrayToSearch);
	}
	

	public void AcceptQuest()
	{
		// Guards against a hidden or disabled button so a quest already in progress cannot be
		// initiated a second time.
		if (!acceptBtn.gameObject.activeInHierarchy || acceptBtn.IsDisabled()) {return;}
		ManagerSingleton<QuestManager>.I().InitiateQuest(NPCName.nobody, questToShow, true);
		acceptBtn.Disable(true);
		
		// Assumes a ClubhouseQuestInteractor exists in the scene; FindObjectOfType returns null
		// otherwise and this throws.
		FindObjectOfType<ClubhouseQuestInteractor>().RefreshWorld(true);
		BeginClose();
	}
	public override void OnPanelIsDestroyed()
	{
		FindObjectOfType<ClubhouseQuestInteractor>().Return();
	}
	

	void Update()
	{
		// closing is checked first so Cancel cannot restart the close while the panel is already
		// leaving.
		if (closing) { return; } //no input while leaving

		InputController ic;
		Rewired.Player p;	
		InputController.GetInputObjects(out ic, out p);

		if (ic.CancelBtn(p)) { BeginClose(); } //press Cancel to leave
	}
}
