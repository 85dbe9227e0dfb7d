/*
 * Flies copies of a move card onto the screen during battle and later sweeps them away. Go clones
 * the template renderer, renders the move, and animates the copy from the off anchor to the on
 * anchor, stacking each new card by a growing offset. Reset sends every copy except the template
 * back off screen and then deactivates it. ResetIfRunning is the static entry point that holds the
 * cards during the opponent's turn states.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Prime31.ZestKit;

public class UI_BattleShowCard : UI_Panel, IRecordInstance
{
    public static UI_BattleShowCard instance;
    public UI_BattleMoveRenderer2 mrenderer;
    public RectTransform off;
	public RectTransform on;

    public void RecordInstance()
    {
        instance = this;
    }

    const float duration1 = 1f;
    const float duration2 = 0.5f;
    const float wait      = 4f;

    int num = 0;
    public Vector3 offset;

    public void Go(MoveInBattle move)
    {
        var inst = Instantiate(mrenderer.gameObject, mrenderer.transform.parent).transform;
        inst.GetComponent<UI_BattleMoveRenderer2>().Render3D(move.move,false,move, move.level);
        // Cards are scaled by 1.25 while the enlarged-UI preference is on.
        inst.transform.localScale = (MetaManager.I().UserPrefs().EnlargedUIToggled() ? (Vector3.one*1.25f) : (Vector3.one*1f));
        Animate(inst);
    }

    Vector3 eulOn  => new Vector3(5,5,5);
    Vector3 eulOff => new Vector3(10,540,20);

    void Animate(Transform inst)
    {   
        inst.position     = off.position;
        inst.eulerAngles  = eulOff;
        // num counts the cards shown since the last reset. The third card (num 2) lands at on plus
        // twice Vector3.back plus twice offset.
        inst.ZKpositionTo( on.position + Vector3.back*num+offset*num,duration1).setEaseType( EaseType.ExpoOut ).start();
        // The on RectTransform is passed as the bool, which Unity converts to true while it
        // exists, so flown-in cards stay active.
        EulerHelper(inst,eulOff,eulOn,duration1,EaseType.ExpoOut,on);
        num++;
    }

    void Reset()
    {
        var inst = GetComponentsInChildren<UI_BattleMoveRenderer2>();
        for (int i = 0; i < inst.Length; i++)
        {
            var t = inst[i];
            // The template renderer itself is never sent off or deactivated.
            if(t == mrenderer){continue;}
            t.transform.ZKpositionTo(off.position,duration2).setEaseType(EaseType.BackIn).start();
            EulerHelper(t.transform,eulOn,eulOff,duration2,EaseType.BackIn,false);
		}
        num =0;
    }


    void EulerHelper(Transform t, Vector3 from_eul, Vector3 to_eul, float dur,EaseType et, bool onOrOff)
    {
        StartCoroutine( EulerHelper_R(t,from_eul,to_eul,dur,et,onOrOff) );
    }
    IEnumerator EulerHelper_R(Transform t, Vector3 from_eul, Vector3 to_eul, float dur, EaseType et, bool onOrOff)
    {
        // A new transform starts at the origin and is tweened to Vector3.up, so its y runs from 0
        // to 1 under the ease. That y is used as the blend factor for the Euler angles.
        var tmp = new GameObject().transform;
        var tw=tmp.ZKpositionTo(Vector3.up,dur).setEaseType(et);
        tw.start();
        while (tw.isRunning())
        {
            var p= tmp.position.y;
            t.eulerAngles = Vector3.Lerp(from_eul, to_eul, p);
            yield return null;
        }
        t.eulerAngles  = to_eul;

        // Cards sent off wait a further duration2 after the rotation ends before they are
        // deactivated.
        yield return new WaitForSeconds(duration2);

        if(!onOrOff)
        {
            t.gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// Reset is skipped while the opponent begins its turn, performs or chooses a move, so cards stay on
    /// screen there.
    /// </summary>
    public static void ResetIfRunning()
    {
        var state = ManagerSingleton<BattleHandler>.I().battleState_new;
		switch (state)
		{
			case BattleHandler.BattleState.opponentBeginTurn:
            case BattleHandler.BattleState.opponentPerformMove:
            case BattleHandler.BattleState.opponentChooseMove:
				return;
			default:

			break;
		}
        // Nothing is reset when no instance has been recorded.
        if(instance!=null)
        {
            instance.Reset();
        }
        

    }
    
}
