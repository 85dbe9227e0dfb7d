/*
 * Draws a floating info bubble over one battle ooblet. Init must run first, because Update returns
 * until an ooblet is set. The species name and level pop in with staggered delays while that
 * ooblet is the one being looked at, and shrink away otherwise. Each frame, Update projects the
 * ooblet's head and feet into canvas space to place the bubble and its feet marker. It fades the
 * whole group out when the point is behind the camera, a cutscene hides the UI, or the ooblet is
 * dead. RefreshEffects_I shows the effect icon and its turn count.
 */
using System.Collections;
using System.Collections.Generic;
using Prime31.ZestKit;
using TMPro;
using UnityEngine;
using UnityEngine.UI;




public class UI_BattleOobletInfo : MonoBehaviour
{
    public RectTransform oobletName;
    public RectTransform oobletLevel;
    public RectTransform hpRoot;

    BattleOoblet oob;
    RectTransform rt;

    public Canvas canvas;

    public bool oobletIsFocused;

    /// <summary>
    /// Only delaya and delayb (which stagger Show) and delaye and delayf (which stagger Hide) are
    /// read here.
    /// </summary>
    public float delaya, delayb, delayc, delayd, delaye, delayf, delayg, delayh;

    public EaseType      easeTypeA;
    public EaseType      easeTypeB;

    public TMP_Text   oobletName_text;

    public TMP_Text   oobletLevel_text;


    public Image pointer;
    public Image hpBG;

    public Vector3 worldOffset;
    public Vector3 screenOffset;
    public RectTransform oobletFeetRoot;

    public CanvasGroup cg;


    public float dur=.3f;



    Camera cam;
    public void Init(BattleOoblet o)
    {
        // Hiding first tweens both name and level toward zero scale, so the bubble starts
        // collapsed until the ooblet is focused.
        Hide();

        rt  = transform as RectTransform;
        oob = o;

        oobletName_text.text  = o.Stats().oobletType.species.ToString();
        oobletLevel_text.text = "lvl "+o.Stats().level;
        // The ooblet's colour A tints the pointer, the name text and the level backing image
        // alike.
        pointer.color             = o.Color().A;
        oobletName_text.color     = pointer.color;
        oobletLevel.GetComponent<Image>().color = pointer.color;
        RefreshEffects_I();
    }





    public void Show()
    {
        oobletIsFocused = true;
        StartCoroutine(ShowRoutine(oobletName,delaya));
        StartCoroutine(ShowRoutine(oobletLevel,delayb));
    }








    public void UI_DrawPersistentEffect(Transform root, BattleEffect effect)
    {
        var sprite = BattleLibrary.Get().GetIconForEffectType((int)effect.type);
        root.Find("icon").GetComponent<Image>().sprite = sprite;
    }



    public static void RefreshEffects()
    {
        // Walks every instance in the scene, so one call updates the bubbles of all ooblets.
        foreach (var info in FindObjectsOfType<UI_BattleOobletInfo>())
        {
            info.RefreshEffects_I();
        }
    }



    /// <summary>
    /// Scales hpRoot to full when the ooblet has at least one effect and to zero when it has none.
    /// The icon follows the type of effects[0]. The tick label shows the largest display turn among
    /// effects of that same type only: effects A(2), B(5), A(3) show A's icon and 3.
    /// </summary>
    public void RefreshEffects_I()
    {
        var img = hpRoot.Find("effect").GetComponent<Image>();
        var effectCount = NumEffects();
        var exists = effectCount >= 1;
        hpRoot.ZKlocalScaleTo(Vector3.one*(exists?1:0),dur).setEaseType(easeTypeA).start();
        img.gameObject.SetActive(exists);
        if(exists)
        {
            var type   = oob.effects[0].type;
            var maxLen = 0;
            for (int i = 0; i < oob.effects.Length; i++)
            {
                if(oob.effects[i].type==type)
                {
                    var len = oob.effects[i].GetDisplayTurn(); ;
                    if(len>maxLen)
                    {
                        maxLen = len;
                    }
                }
            }

            img.sprite = BattleLibrary.Get().effectIcons[(int)type];
            hpRoot.Find("ticks_grp").Find("ticks").GetComponent<TMP_Text>().text = maxLen.ToString();
        }
    }

    private int NumEffects()
    {
        // A null effects array counts as zero effects.
        if(oob.effects!=null)
        {
            return oob.effects.Length;
        }
        else
        {
            return 0;
        }
    }

    string GetMiniDescription(int i)
    {
        return  BattleLibrary.Get().effectMiniDescriptions[i];
    }


    public void Hide()
    {
        oobletIsFocused = false;
        StartCoroutine(HideRoutine(oobletLevel ,delaye));
        StartCoroutine(HideRoutine(oobletName,delayf));
    }






    IEnumerator ShowRoutine(RectTransform root, float delay)
    {
        yield return new WaitForSeconds(delay);
        // Checked again after the delay, so a Hide that arrives during the wait stops a late
        // scale-up; HideRoutine has no such check.
        if(oobletIsFocused)
        {
            root.ZKlocalScaleTo(Vector3.one,dur).setEaseType(easeTypeA).start();
        }
    }










    #region  Update
        void Update()
        {
            if(!ManagerSingleton<BattleHandler>.HasInstance){return;}
            if(oob==null){return;}

            //show the infoBubble over th currently viewed ooblet
            //otherwise, hide it.
            var isFocused = UI_BattleOobletButtons.instance.lookingAt == oob;
            // Show or Hide runs only when focus changes, so their coroutines start once per change
            // rather than every frame.
            if(oobletIsFocused != isFocused)
            {
                if(isFocused)
                {
                    Show();
                }
                else
                {
                    Hide();
                }
                RefreshEffects_I();
            }


            var pos     = oob.transform.position;
            var headPos = pos + Vector3.up * oob.OC().GetHeight();
            var offset  = headPos + worldOffset;

            
            // Dividing by the canvas scale factor turns screen pixels into canvas units, which
            // anchoredPosition expects.
            Vector3 offsetScreenPos = ScreenPosition(offset) / canvas.scaleFactor;
            var     oobletScreenPos = ScreenPosition(pos+worldOffset) / canvas.scaleFactor;

            // The offset of the feet from the head point, in canvas units, is what positions the
            // feet marker.
            var oobletFeetOffset = oobletScreenPos-offsetScreenPos ;

            oobletFeetRoot.anchoredPosition  = oobletFeetOffset;

            rt.anchoredPosition              = (Vector2)(offsetScreenPos+screenOffset);
            
            
            
            // WorldToScreenPoint gives a negative z for points behind the camera.
            var behindCamera = offsetScreenPos.z<0;
            var inCutscene = UI_BattleOobletButtons.instance.hideAll_cuzCutscene;
            var dead = oob.Stats().dead;
            // Eases alpha toward its target by unscaledDeltaTime*10 of the gap each frame, about
            // 0.17 at 60 fps. Unscaled time keeps the fade going while the time scale is zero.
            cg.alpha = Mathf.Lerp(cg.alpha,(behindCamera||inCutscene||dead)?0:1,Time.unscaledDeltaTime*10);

        }
    #endregion  Update




    IEnumerator HideRoutine(RectTransform root, float delay)
    {
        yield return new WaitForSeconds(delay);
        root.ZKlocalScaleTo(Vector3.zero,dur).setEaseType(easeTypeB).start();

    }



    Vector3 ScreenPosition(Vector3 worldPosition)
    {
        // Camera.main is cached and fetched again only while the cache is missing or destroyed.
        if(!cam)
        {
            cam = Camera.main;
        }

        if(!cam)
        {
            // With no camera, the zero vector has a z of 0, so Update does not treat the bubble as
            // behind the camera.
            return new Vector3(0,0,0);
        }
        else
        {
            return cam.WorldToScreenPoint(worldPosition);
        }
    }
}
