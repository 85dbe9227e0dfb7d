/*
 * Sets up a trunk whose renderers all share one runtime material, and keeps its heater objects
 * hidden until a thaw cutscene runs as a coroutine. Awake must run before StartTrunkThawCutscene,
 * because the coroutine uses the cached child Animator and the shared material. The cutscene snaps
 * the camera to a set target, shows the heaters, waits one second, then plays the open sound and
 * the animator trigger. After that it fades the rim color's alpha to zero over an eight-second
 * timer, one step per frame.
 */
using UnityEngine;

public class TippyTopRhimyTrunk : MonoBehaviour
{
    //Serialized Variables
    [SerializeField]
    private Renderer[]      mTrunkRenderers     = null;
    [SerializeField]
    private GameObject[]    heaterObjs          = null;
    [SerializeField]
    private Transform       cutsceneCameraTarget= null;
    [SerializeField]
    private CameraSetting   cutsceneCameraSetting = null;
    [SerializeField]
    private AudioSequence   openSound           = null;

    //Member Variables
    private int         mRimPropID              = Shader.PropertyToID("_RimColor");
    private int         mAnimStartPropID        = Animator.StringToHash("start");

    private Material    mRuntimeTrunkMat        = null;
    private Animator    mAnim                   = null;
    private Timer       mThawTimer              = new Timer();
    private WaitForEndOfFrame mWait             = new WaitForEndOfFrame();

    //Functions
    private void Awake()
    {
        mAnim = GetComponentInChildren<Animator>();

        for ( int i = 0; i < mTrunkRenderers.Length; ++i )
        {
            if ( mRuntimeTrunkMat == null )
            {
                // The copy is made once, from the first renderer's material, and then given to
                // every renderer, so one SetColor call in the fade updates them all together.
                mRuntimeTrunkMat = new Material( mTrunkRenderers[i].material );
            }

            mTrunkRenderers[i].material = mRuntimeTrunkMat;
        }

        ToggleHeaters( false );
    }

    private void ToggleHeaters( bool active )
    {
        for ( int i = 0; i < heaterObjs.Length; ++i )
        {
            heaterObjs[i].SetActive( active );
        }
    }

    public System.Collections.IEnumerator StartTrunkThawCutscene()
    {
        CameraLerp.instance.ChangeTarget( cutsceneCameraTarget, false );
        CameraLerp.instance.SwitchState( cutsceneCameraSetting );
        CameraLerp.instance.InstantSnapToState();

        ToggleHeaters( true );
        yield return new WaitForSeconds( 1.0f );

        ServiceSingleton<AudioManager>.I().PlaySequence( openSound );
        mAnim.SetTrigger( mAnimStartPropID );

        mThawTimer.StartTimer( 8.0f );
        
        // This color is reused as the working value, so the material's RGB is kept and only alpha
        // changes. For example, a start alpha of 0.8 at 25% complete gives 0.6.
        Color startingRimColor = mRuntimeTrunkMat.GetColor( mRimPropID );
        float startAlpha = startingRimColor.a;

        while ( !mThawTimer.IsFinished( false ) )
        {
            // The timer is ticked by hand, once per loop pass, before its percent is read.
            mThawTimer.OnTick();

            float percent = mThawTimer.GetCompletePercent();
            float alpha = Mathf.Lerp( startAlpha, 0.0f, percent);

            startingRimColor.a = alpha;
            mRuntimeTrunkMat.SetColor( mRimPropID, startingRimColor );

            yield return mWait;
        }
    }
}
