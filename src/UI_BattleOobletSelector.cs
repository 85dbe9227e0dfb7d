/*
 * Runs the battle prompt bar for the player's turn: back, skip, flee and confirm prompts, an
 * instruction message, two team info panels, a rounds-left notice and, in tournaments, a
 * battle-mode label. While the panel is not closing, Update calls Prompts each frame. Prompts
 * compares the battle handler's state with lastKnownState and calls StateChanged only on a change,
 * then polls inputs. StateChanged refreshes the message, works out which actions are allowed now,
 * and starts a fade coroutine for each prompt whose allowed state differs from its cached bool.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Prime31.ZestKit;
using TMPro;
using Rewired;

public class UI_BattleOobletSelector : UI_Panel, IRecordInstance
{
    public static UI_BattleOobletSelector instance;

    public string[] upperConfirmPrompts;
    public string[] btnConfirmPrompts;

    public RectTransform actionPointsGrp;
    public TMP_Text actionPointsText;
    public Image actionPointsBG;

    public ContainedText msg_text;

    public UI_BattleTeamInfo playerTeam_info;
    public UI_BattleTeamInfo opponentTeam_info;

    public static TextObject text_performQ;
    public static TextObject text_pick;
    public static TextObject danceBattleWillEnd;
    public static TextObject finalRound;
    public static TextObject fleeBattleQ;

    public CanvasGroup confirmCG;
    public CanvasGroup backCG;
    public CanvasGroup skipCG;
    public CanvasGroup fleeCG;
    public CanvasGroup confirmPromptCG;
    Button             skipBtn;

    /// <summary>
    /// Cached visibility of each prompt, so a ShowPrompt fade starts only when the computed value
    /// flips.
    /// </summary>
    bool confirmState;
    bool backState;
    bool skipState;
    bool fleeState;
    bool confirmPromptState;


    public string[] targetDesc;

    public void RecordInstance()
    {
        instance = this;
    }




    public static void LocalizeStrings()
    {
        string domain = "Battles";
        // Msg replaces the [movename] token with the chosen move's name, and RoundsRemaining fills
        // {0} in danceBattleWillEnd.
        text_performQ = TextObject.QuickObj( "perform dance move [movename]?", domain, 20);
        text_pick     = TextObject.QuickObj( "pick a dance move to perform!", domain, 20);
        danceBattleWillEnd = TextObject.QuickObj( "This dance battle will end in {0} rounds", domain, 20 );
        finalRound         = TextObject.Create  ( "Battles/finalRound",  "This is the <color=yellow><size=150%><voffset=-5>final</size></voffset></color> round!" );
        fleeBattleQ        = TextObject.Create   (domain+"/fleeBattleQ","Flee battle?");
    }
    public void Awake()
    {
        //make no ui element selected
        ManagerSingleton<InputController>.I().SelectThis(null);
        
        skipBtn = skipCG.GetComponentInChildren<Button>();

        // The battle-mode label is shown only in tournament battles. Its text is the play style
        // title, indexed by the plan's playStyle, highlighted and placed into battleModePrefix.
        battleMode.gameObject.SetActive(ManagerSingleton<BattleHandler>.I().BD().plan.battleType== BattlePlan.BattleType.tournament);
        if(ManagerSingleton<BattleHandler>.I().BD().plan.battleType== BattlePlan.BattleType.tournament)
        {
            string label = UI_TournamentLedger.playStyleTitles.ToStrings()[(int)ManagerSingleton<BattleHandler>.I().BD().plan.playStyle];
            label        = GraphicsLibrary.Get().HighlightRichText(label, "#FF6565");
             var text         = UI_TournamentLedger.battleModePrefix.ToString(label);
            battleMode.SetText(text);
        }
        // Fades the back prompt out and records it as hidden, so StateChanged's comparison starts
        // from false.
        StartCoroutine( ShowPrompt( backCG, false ));
        backState = false;
    }



    public static void PleaseHide()
    {
        if(instance==null){return;}
        // Only the Canvas component is toggled, so this panel's Update keeps running while it is
        // invisible.
        instance.GetComponent<Canvas>().enabled = false;
    }

    public static void PleaseShow()
    {
        if(instance==null){return;}
        instance.GetComponent<Canvas>().enabled = true;
    }





    void Start()
    {
        // The flee prompt likewise starts hidden; team 0 feeds the player panel and team 1 the
        // opponent panel.
        fleeState = false;
        StartCoroutine( ShowPrompt( fleeCG, fleeState ));
        playerTeam_info.Init(0);
        opponentTeam_info.Init(1);
    }



    public static void CloseIfOpen()
    {
        if(instance==null){return;}
        // Returns if a close has already begun, so BeginClose is not called twice.
        if(instance.closing){return;}
        instance.BeginClose();
	}




    /// <summary>
    /// True when skipping is allowed and the player team has no move left to perform; StateChanged
    /// uses it to make the skip button shimmer.
    /// </summary>
    bool ShouldSkip()
    {
        return CanSkip() && 
        !ManagerSingleton<BattleHandler>.I().playerTeam.HasMoveToPerform();
    }



    bool CanSkip()
    {
        // No skipping while tutorial text is open; otherwise skipping needs the playerChooseMove
        // state.
        if(Tutorializing()){return false;}

        return ManagerSingleton<BattleHandler>.I().battleState_new == BattleHandler.BattleState.playerChooseMove;
    }
    bool Tutorializing()
    {
        if(UI_TutorializedText.ClosedOrClosing())
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Fleeing needs the same playerChooseMove state as skipping, and is also ruled out in
    /// aggressiveWild battles.
    /// </summary>
    bool CanFlee()
    {
        if(Tutorializing()){return false;}

        if(ManagerSingleton<BattleHandler>.I().BD().plan.battleType== BattlePlan.BattleType.aggressiveWild)
        {
            return false;
        }
        
        return CanSkip();
    }


    
    /// <summary>
    /// Back is allowed in three states: choosing a target, confirming a target or confirming a
    /// move.
    /// </summary>
    bool CanBack()
    {
        return ManagerSingleton<BattleHandler>.I().battleState_new == BattleHandler.BattleState.playerConfirmTarget || 
        ManagerSingleton<BattleHandler>.I().battleState_new == BattleHandler.BattleState.playerConfirmMove ||
        ManagerSingleton<BattleHandler>.I().battleState_new == BattleHandler.BattleState.playerChooseTarget;
    }








    public void BackButton()
    {
        if(CanBack())
        {
            ManagerSingleton<BattleHandler>.I().BackState();
        }
    }
    public void Skip()
    {
        if(CanSkip())
        {
            ManagerSingleton<BattleHandler>.I().SkipMove(0);
        }
    }

    public void SkipAction()
    {
        InputController.GetInputObjects(out var inputController, out var p);
         //dont accept any confirm button presses as a skipmove, but allow keyboard/mouse button presses
         //since if we press space, we want to skip a turn
        if(inputController.ConfirmButton(p, false))
        {
            return;
        }
        Skip();
    }

    public void FleeButton()
    {
        if(CanFlee())
        {
            ManagerSingleton<BattleHandler>.I().TransitionState(BattleHandler.BattleState.playerAttemptingToFlee);
        }
    }

    void Inputs()
    {
        InputController.GetInputObjects(out var inputController, out var p);



        // The end-turn and flee keys go through the same permission checks as their on-screen
        // buttons.
        if(inputController.EndTurnBtn(p))
        {
            SkipAction();
        }
        if(inputController.FleeBattleBtn(p))
        {
            FleeButton();
        }
        
        // Each back path returns after BackState, so a frame where right-click and cancel both
        // fire steps back only once.
        if(CanBack())
        {
            //if using mouse specifically...
            if(inputController.UsingMouse() && ManagerSingleton<InputController>.I().RightClickDown())
            {
                ManagerSingleton<BattleHandler>.I().BackState();
                return;
            }
            if(inputController.CancelBtn(p))
            {
                ManagerSingleton<BattleHandler>.I().BackState();
                return;
            }
        }
    }
    

    public void Msg()
    {
  
        // The state is a single value, so at most one base message matches. Any state not listed
        // leaves the message empty, and the text object is hidden.
        var state = ManagerSingleton<BattleHandler>.I().battleState_new;
        string msg="";
        if (state == BattleHandler.BattleState.playerConfirmTarget )
        {
            msg = text_performQ.ToString();
        }
        
        if (state == BattleHandler.BattleState.playerConfirmMove)
        {
            msg = text_performQ.ToString();
        }
        
        if( state == BattleHandler.BattleState.playerChooseMove )
        {
            msg = text_pick.ToString();
        }
        // The substitution runs whenever a move is chosen; a message without the token is left as
        // it is.
        if(ManagerSingleton<BattleHandler>.I().chosenMove_new!=null)
        {
            msg = msg.Replace("[movename]",ManagerSingleton<BattleHandler>.I().chosenMove_new.move.RichTextMoveName());
        }
        
        if(msg=="")
        {
            msg_text.gameObject.SetActive(false);
            return;
        }
        else
        {
            msg_text.gameObject.SetActive(true);
        }
        msg_text.SetText(msg);
    }

    public void StateChanged()
    {
        Msg();

        var s0 = CanSkip();
        var s1 = false;
        var s2 = CanBack();
        var s3 = CanFlee();
        var s4 = ShouldSkip();

        

        if (s2 != backState)
        {
            StartCoroutine(ShowPrompt(backCG, s2));
            backState = s2;
        }

    


        if(s0!=skipState)
        {
            StartCoroutine( ShowPrompt( skipCG, s0 ));
            skipState = s0;

            // When skip becomes available and the player holds no performable move, the skip
            // button is made the selected UI element.
            if(s0  && !BattleTeam.Get(0).HasMoveToPerformInHand())
            {
                ManagerSingleton<InputController>.I().SelectThis(skipBtn.gameObject);
            }   
        }
        
        if(s1!=confirmState)
        {
            StartCoroutine( ShowPrompt( confirmCG, s1 ) );
            confirmState = s1;
        }
        
        if(s3!=fleeState)
        {
            StartCoroutine( ShowPrompt( fleeCG,s3 ) );
            fleeState = s3;
        }
        // Passing true finds the shimmer even while its object is inactive.
        var shimmer = GetComponentInChildren<ButtonShimmer>(true);
        if(shimmer!=null)
        {
            shimmer.go = s4;
        }




        // Prompts has just set lastKnownState, so this is the current state. The confirm prompt's
        // child named text gets the btnConfirmPrompts entry indexed by that state.
        if( lastKnownState == BattleHandler.BattleState.playerConfirmTarget)
        {
            var str = targetDesc[(int)ManagerSingleton<BattleHandler>.I().chosenMove_new.GetUsage()];
            str     = btnConfirmPrompts[(int)lastKnownState];
            SetText("text", confirmCG.transform, str);

        }

    }

    BattleHandler.BattleState lastKnownState;
    public void Prompts()
    {
        if( lastKnownState!= ManagerSingleton<BattleHandler>.I().battleState_new)
        {
            lastKnownState=     ManagerSingleton<BattleHandler>.I().battleState_new;
            StateChanged();
        }
        
        Inputs();

    }


    /// <summary>
    /// Sets interactable at once, then tweens alpha to 1 or 0 over 0.2 seconds. At the end the
    /// object is deactivated only if interactable is still false. If a later call turned the prompt
    /// back on during the fade, it stays active.
    /// </summary>
    IEnumerator ShowPrompt(CanvasGroup cg, bool on)
    {
        cg.interactable = on;

        if(on)
        {

            cg.gameObject.SetActive(true);
        }

        var tween = cg.ZKalphaTo(on ? 1 : 0, 0.2f);

        tween.start( );
        
        while (tween.isRunning())
        {
            yield return null;
        }
        if(!on && !cg.interactable)
        {

            cg.gameObject.SetActive(false);
        }
    }


    void Update()
    {
        if(closing){return;}

        Prompts();
    }



    /// <summary>
    /// A t of 0 selects the player panel; any other value selects the opponent's.
    /// </summary>
    public void RefreshEffects(int t)
    {
        var teamInfo = t == 0 ? playerTeam_info : opponentTeam_info;
        teamInfo.RefreshEffects();
    }

    public void ActionPointsDepleted(int t)
    {
        var teamInfo = t == 0 ? playerTeam_info : opponentTeam_info;
        teamInfo.ActionPointsDepleted();
    }

	public void ActionPointsAdded(int t)
	{
        var teamInfo = t == 0 ? playerTeam_info : opponentTeam_info;
        teamInfo.ActionPointsAdded();
	}
    public void RoundsRemaining(int v)
    {
        // The notice shows only with two rounds or fewer. A v of 2 reads as the will-end message
        // with a large yellow number. A v of 1 or less switches to the final-round text.
        var active = v <= 2;
        var final  = v <= 1;

        roundsRemainingMsg.gameObject.SetActive(active);
        if(!active){return;}

		var numStr   = v.ToString();
		numStr = "<color=yellow><size=150%><voffset=-5>"+numStr+"</size></voffset></color>";
        var str   = danceBattleWillEnd.ToString(numStr);
        if(final)
        {
            str = finalRound.ToString();
        }

        roundsRemainingMsg.SetText(str);
    }
    



	public ContainedText roundsRemainingMsg;

    public ContainedText battleMode;
}
