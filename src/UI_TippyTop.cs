/*
 * Fades a frost overlay each frame by the coldness from EventChain_TippyTop, which sets the
 * material's _Erosion value and, through alphaFade, the image's alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_TippyTop : UI_Panel, IRecordInstance
{
    public static UI_TippyTop instance;

    public Image imgScreenFrost;
    Material mRuntimeMat;
    int mPropHash = Shader.PropertyToID("_Erosion");

    public AnimationCurve alphaFade;
    public void RecordInstance()
    {
        instance = this;
    }
    private void Awake()
    {
        // The material is copied so these per-frame changes do not alter the shared material
        // asset.
        mRuntimeMat = new Material(imgScreenFrost.material);
        imgScreenFrost.material = mRuntimeMat;
    }

    private void Update()
    {
        if (EventChain_TippyTop.instance == null) return;
        float a = EventChain_TippyTop.GetColdness();
        mRuntimeMat.SetFloat(mPropHash, a);

        var tmpColor = imgScreenFrost.color;
        tmpColor.a = alphaFade.Evaluate(a);
        imgScreenFrost.color = tmpColor;


    }
}
