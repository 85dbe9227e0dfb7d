/*
 * Animates a logo built from pairs of UI images. Each root is a background image, and Init lifts
 * its first child out to become a foreground drawn above it, then colors both. FullR waits (one
 * second, two on console, none in the editor), scales the pairs in with staggered tweens, holds,
 * scales them out, and fades the canvas group. Init must run first because it fills fgs and bgs.
 */
using Prime31.ZestKit;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class QuariroLogo : MonoBehaviour
{
    public Transform[] roots;
    Transform[] fgs;
    Transform[] bgs;

    public Color bgColor;
    public Color[] fgColors;

    public const float timeTween = 0.05f;

    public const float fgTime = 0.2f;
    public const float bgTime = 1f;

    public bool onAwake = false;

    public CanvasGroup cg;

    private void Awake()
    {
        if (onAwake)
        {
            Init();
        }
    }

    public void Init()
    {
        fgs = new Transform[roots.Length];
        bgs = new Transform[roots.Length];

        for (int i = 0; i < roots.Length; i++) //roots is BG
        {
            fgs[i] = roots[i].GetChild(0);
            bgs[i] = roots[i];

            // Reparenting the foreground and moving it to last sibling draws it over every
            // background and lets it scale independently of its own background.
            fgs[i].parent = roots[i].parent;
            fgs[i].SetAsLastSibling();

            bgs[i].GetComponent<Image>().color = bgColor;
            // Colors cycle by index, so five roots with two colors get 0, 1, 0, 1, 0.
            fgs[i].GetComponent<Image>().color = fgColors[i % fgColors.Length];
        }

        StartCoroutine(FullR());
    }

    IEnumerator FullR()
    {
        float weit = 1;

        if (BuildProperties.console)
        {
            weit = 2f;
        }

        yield return new WaitForSeconds(Application.isEditor ? 0f : weit);

        yield return StartCoroutine(AnimateIn()); //dramtitally go in
        yield return new WaitForSeconds(Application.isEditor ? 0f : 2); //dramitally pause
        yield return StartCoroutine(AnimateOut()); //dramitallly go out
        // The fade begins once the last out tween has started and is not awaited.
        cg.ZKalphaTo(0, 0.5f).start();
    }

    void End()
    {
        StartCoroutine(AnimateOut());
    }

    void Go()
    {
        StartCoroutine(AnimateIn());
    }

    IEnumerator AnimateIn()
    {
        for (int i = 0; i < roots.Length; i++)
        {
            // Every pair is reset to zero scale before any tween starts, so none shows early.
            fgs[i].localScale = Vector3.zero;
            bgs[i].localScale = Vector3.zero;
        }

        for (int i = 0; i < roots.Length; i++)
        {
            fgs[i].ZKlocalScaleTo(Vector3.one, fgTime).setEaseType(EaseType.BackInOut).start(); //fg
            bgs[i].ZKlocalScaleTo(Vector3.one, bgTime).setEaseType(EaseType.ElasticOut).start(); //bg
            // Starts are staggered 0.05 s apart, so with four roots the last pair starts 0.15 s
            // after the first. The coroutine returns while the one-second background tweens are
            // still running.
            yield return new WaitForSeconds(timeTween);
        }
    }

    IEnumerator AnimateOut()
    {
        // Out animations always begin after an extra one-second pause.
        yield return new WaitForSeconds(1f);

        for (int i = 0; i < roots.Length; i++)
        {
            fgs[i].ZKlocalScaleTo(Vector3.zero, fgTime).setEaseType(EaseType.BounceInOut).start(); //fg
            bgs[i].ZKlocalScaleTo(Vector3.zero, bgTime).setEaseType(EaseType.BackInOut).start(); //bg
            yield return new WaitForSeconds(timeTween);
        }
    }
}
