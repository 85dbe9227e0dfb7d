/*
 * Shows a modal for picking a clubhouse to join, with one slide per clubhouse holding its NPC, an
 * ooblet of its species, a name and a blurb. Start builds five list entries, hides the four
 * clubhouse slides instantly and slides Frunbuns in; entry 0 is the none entry and is deactivated.
 * Horizontal input moves between slides with wrapping. Each move slides the old slide out and the
 * new one in from the other side, and the new NPC speaks a pitch in a dialogue bubble. Chosen asks
 * for confirmation, and ConfirmChoose reports the pick and closes the panel.
 */
using UnityEngine;
using TMPro;



public class UI_ClubhouseChooser2 : UI_Panel, IRecordInstance
{
    public static UI_ClubhouseChooser2 instance;

    public Transform onScreen;
    public Transform offScreen_left;
    public Transform offScreen_right;

    public ListBehaviourHandler clubhouseDeets;

    public void RecordInstance()
    {
        instance = this;
    }

    private static TextObject frunbunsDialogue;
    private static TextObject mimpinsDialogue;
    private static TextObject mossproutsDialogue;
    private static TextObject peaksnubsDialogue;

    public static void LocalizeStrings()
	{
        frunbunsDialogue     = TextObject.Create(  "UI_ClubhouseChooser/frunbunsJoinDialogue",  "We'd love to have you join Frunbuns! We're delightful!" );
        mimpinsDialogue      = TextObject.Create(  "UI_ClubhouseChooser/mimpinsJoinDialogue",  "I don't really know what to say about Mimpins. Or what to do with my hands." );
        mossproutsDialogue   = TextObject.Create(  "UI_ClubhouseChooser/mossproutsJoinDialogue",  "If you like adventure, the outdoors, and nature, you should join me at Mossprouts!" );
        peaksnubsDialogue    = TextObject.Create(  "UI_ClubhouseChooser/peaksnubsJoinDialogue",  "Peaksnubs don't do pitches. You should be pitching to me." );
    }


	void Awake () 
	{
        // Opens a generic modal alongside this panel; OnPanelIsClosing closes it again.
        ManagerSingleton<UIManager>.I().GetPanel<UI_GenericModal>(null, 3, -1);

        
    }









    NPCStatus[] npcs;
    OobletStats[] ooblets;
    public void Start()
    {
        UI_DialogueBubble_WithinModal.screenP= Vector2.zero;
         // The delegate is registered before FillList(5). RenderClubHouseDetails also fills the
         // ooblets array that Update draws from.
         clubhouseDeets.renderDelegate+= RenderClubHouseDetails;

        ooblets = new OobletStats[5];
        // Indexed by the Clubhouse value; slot 0 belongs to the none entry and stays null.
        npcs    = new NPCStatus[5]{
            null,
            NPCStatus.Get(NPCName.outgrid),
            NPCStatus.Get(NPCName.melda),
            NPCStatus.Get(NPCName.bazil),
            NPCStatus.Get(NPCName.videon),
            };
        clubhouseDeets.FillList(5);
        

        //setup 'layouts'
        HideClubhouse(Clubhouse.frunbuns  , true,true);
        HideClubhouse(Clubhouse.mimpins   , true,true);
        HideClubhouse(Clubhouse.mossprouts, true,true);
        HideClubhouse(Clubhouse.peaksnubs , true,true);
        ShowClubhouse(Clubhouse.frunbuns  , true);
    }




    
        public override void OnPanelIsClosing()
        {
            UI_GenericModal.CloseIfInstanced();
		}







    #region  navigation, enter, exit
        public void ClubhouseUp()
        {
            // Wraps from mimpins to mossprouts and otherwise steps the enum value up by one;
            // ClubhouseDown wraps the other way.
            Clubhouse newClubhouse = currentClubhouse == Clubhouse.mimpins?Clubhouse.mossprouts: (currentClubhouse+1);
            
            HideClubhouse(currentClubhouse, true);
            ShowClubhouse(newClubhouse,     true);
        }
        public void ClubhouseDown()
        {
            Clubhouse newClubhouse = currentClubhouse == Clubhouse.mossprouts?Clubhouse.mimpins: (currentClubhouse-1);
           
            HideClubhouse(currentClubhouse, false);
            ShowClubhouse(newClubhouse,     false);
        }


    #endregion
    
    
    public void Update()
    {
        if(closing){return;}

        // Input handling and drawing run only while this panel is the top modal.
        if(ManagerSingleton<UIManager>.I().highestModal != this) {return;}

		#region  input
            InputController.GetInputObjects(out var inputController, out var p);
    

        	if (inputController.TabRightBtn(p) || inputController.UIHorizontalBtn(p)==1)
        	{
        	    ClubhouseUp(); 
				
        	}
        	if (inputController.TabLeftBtn(p) || inputController.UIHorizontalBtn(p)==-1)
        	{
        	    ClubhouseDown(); 
        	}
        #endregion
        
        //Keep ooblets drawn
        for (int i = 1; i < 5; i++)
		{
            var t = clubhouseDeets.uiList.items[i].transform.Find("oobletHook");;
            if(t.gameObject.activeInHierarchy)
            {
				ooblets[i].UIOoblet().BeDrawn(t);
            }
        }
    }















    void HideClubhouse(Clubhouse ch, bool fwd, bool instant = false)
    {
        var t = clubhouseDeets.uiList.items[(int)ch].transform;
        // The instant path always parks the slide at the left anchor. The animated path slides it
        // left when going forward and right when going back.
        if(instant)
        {
            ManagerSingleton<UIManager>.I().SlideSection_Instant(t,offScreen_left,false);
        }
        else
        {
            ManagerSingleton<UIManager>.I().SlideSection(t, onScreen, fwd ? offScreen_left : offScreen_right, false, 0.5f, false);
        }
        
        // Any open dialogue bubble is closed at once, so the outgoing NPC's line does not linger.
        var dialogueBubble = ManagerSingleton<UIManager>.I().GetPanel<UI_DialogueBubble_WithinModal>();
        if( dialogueBubble!= null)
        {
            dialogueBubble.BeginInstantClose();
        }
    }

    public void ShowClubhouse(Clubhouse ch, bool fwd)
    {
        var index    = (int)ch;
        var npc      = npcs[index].npc;
        currentClubhouse = ch;

        var clubhouseView = clubhouseDeets.uiList.items[index].transform;


        //Transition
        ManagerSingleton<UIManager>.I().SlideSection(clubhouseView, fwd ? offScreen_right : offScreen_left, onScreen, true, 0.75f, false);

        
        //Npe dialogue
        var texts        = new string[]{"", (string)mossproutsDialogue, (string)frunbunsDialogue, (string)peaksnubsDialogue, (string)mimpinsDialogue, };


        UINPC.BeDrawn(npc,clubhouseView.Find("npcHook"));
		
        // The texts array is indexed by the Clubhouse value, so its order must match the enum,
        // with slot 0 empty for none.
        ManagerSingleton<UIManager>.I().GetPanel<UI_DialogueBubble_WithinModal>().Write_NPC( texts[(int)ch], npc );
        // The bubble is anchored to the NPC's mouth and kept on screen only vertically.
        UI_DialogueBubble_WithinModal.instance.customHk = UINPC.Gat(npc).mouth;
        UI_DialogueBubble_WithinModal.instance.keepBubbleOnScreen = false;
        UI_DialogueBubble_WithinModal.instance.keepBubbleOnScreenVerticalOnly = true;
    }












	public override void OnPanelIsDestroyed ()
	{
		// Ends the UI NPCs for slots 1 to 4, leaving out the null slot 0.
		for (int i = 1; i < 5; i++)
		{
			UINPC.End(npcs[i].npc);
		}
        UI_DialogueBubble_WithinModal.instance.BeginClose();
	}







    public void Chosen()
    {
        var ch = DataLibrary.ClubhouseToClubhouseName(currentClubhouse);
        ch = GraphicsLibrary.Get().HighlightRichText(ch,"");
        var panel = ManagerSingleton<UIManager>.I().GetPanel<UI_ConfirmationDialog>(null, 1, -1);

        panel.Init(TextObject.Create("UI_ClubhouseChooser/joinConf","Join {0}?").ToString(ch));
        // ConfirmChoose is subscribed to the dialog's action, so the choice is applied only once
        // the player confirms.
        UI_ConfirmationDialog.instance.action+=ConfirmChoose;
    }
    public static string GetClubhouseDeets(Clubhouse ch)
    {
        switch (ch)
        {
            case Clubhouse.frunbuns:    return (string)TextObject.Create("UI_ClubhouseChooser/aboutFrunbuns", "The club for sweet cuties who love cute things.");
            case Clubhouse.mimpins:     return (string)TextObject.Create("UI_ClubhouseChooser/aboutMimpins", "The club for clever people who aren't very good at social interactions.");
            case Clubhouse.mossprouts:  return (string)TextObject.Create("UI_ClubhouseChooser/aboutMossprouts", "The club for woodsy outdoorsy types who love a good adventure.");
            case Clubhouse.peaksnubs:   return (string)TextObject.Create("UI_ClubhouseChooser/aboutPeaksnubs", "The club of born leaders, strong competitors, and just generally successful people.");
            // none and any other value give null.
            default: return null;
        }
    }
    public void ConfirmChoose()
    {
        EventChain_Cola_A.instance.ChoseClubhouse(currentClubhouse);
        BeginClose();
    }
    

    #region  Selector Button Rendering
    public static OobletSpecies ClubhouseOobletType(Clubhouse c)
	{
        // Maps each Clubhouse value to a species, with none at slot 0.
        return new OobletSpecies[] {OobletSpecies.none, OobletSpecies.shrumbo,   OobletSpecies.tud,   OobletSpecies.bittle,   OobletSpecies.sidekey}[(int)c];
	}

	public void RenderClubHouseDetails(int index, Transform root)
	{
        var clubhouse   = (Clubhouse)index;

        if(clubhouse == Clubhouse.none)
        {
            root.gameObject.SetActive(false);
            return;
        }


        var species        = ClubhouseOobletType(clubhouse);

        // A clone of the species' first default stats is stored at the same index that Update
        // draws.
        ooblets[index] = OobletSpeciesData.Get(species).defaultStats[0].Clone();
        
        UINPC.Get(npcs[index].npc, root.Find("npcHook"));

        foreach (var txt in root.Find("layout/clubhouseName").GetComponentsInChildren<TMP_Text>())
        {
            txt.text = DataLibrary.ClubhouseToClubhouseName(clubhouse);
        }
        root.Find("layout/oobletName").GetComponent<TMP_Text>().text = OobletSpeciesData.Get(species).visualName_obj;

        root.GetComponentInChildren<ContainedText>().SetText( GetClubhouseDeets(clubhouse));

        // The name's colour child is rendered as rainbow text.
        RainbowText.RenderRainbowText(GraphicsLibrary.Get().rainbowText,root.Find("layout/clubhouseName/colour").GetComponent<TMP_Text>());
    }
	#endregion







    Clubhouse currentClubhouse;
}
