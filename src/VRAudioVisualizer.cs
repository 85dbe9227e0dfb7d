/*
 * Pulses an object's scale in time with the audio listener's lowest spectrum bin. Each frame
 * Update multiplies the first sample by 100. It calls OnBeat when that value crosses bias in
 * either direction and more than timeStep seconds have passed since the last beat. OnBeat restarts
 * the MoveToScale coroutine toward beatScale, and mIsBeat stops Update from easing back toward
 * restScale until that coroutine ends. When useGradientColor is set, a per-object material copy is
 * tinted from the gradient while the object is at rest.
 */
using System.Collections;
using UnityEngine;

public class VRAudioVisualizer : MonoBehaviour
{
    public float            bias;
    public float            timeStep        = 0.15f;
    public float            restSmoothTime;
    public float            timeToBeat      = 1.0f;
    public Vector3          beatScale;
    public Vector3          restScale;
    public bool             useGradientColor= false;
    public Gradient         beatScaleGradient = new Gradient()
                                                {
                                                    colorKeys = new GradientColorKey[1]
                                                                {
                                                                    new GradientColorKey(Color.white, 0.0f)
                                                                }
                                                };

    private float           mPreviousAudioValue;
    private float           mAudioValue;
    private float           mTimer          = 0;
    private float[]         samples         = new float[128];
    protected bool          mIsBeat         = false;

    private Material        mMat            = null;

    IEnumerator             mIEAnimate      = null;

    void Awake()
    {
        if ( useGradientColor )
        {
            var r = GetComponent<Renderer>();
            
            // The copy is made only when gradient coloring is on. Otherwise mMat stays null, and
            // Update reads it only under the same flag.
            mMat = new Material( r.material );
            r.material = mMat;
        }
    }

    void Update()
    {
        mPreviousAudioValue = mAudioValue;
        AudioListener.GetSpectrumData( samples, 0, FFTWindow.Blackman );
        if ( samples != null && samples.Length > 0 )
        {
            mAudioValue = samples[0] * 100.0f;
        }

        // This check catches a falling crossing (with bias 5, a change from 6 to 4), and the next
        // one catches a rising crossing (4 to 6). The two cannot both fire in one frame.
        if ( mPreviousAudioValue > bias && mAudioValue <= bias && mTimer > timeStep )
        {
            OnBeat();
        }

        if ( mPreviousAudioValue <= bias && mAudioValue > bias && mTimer > timeStep )
        {
            OnBeat();
        }

        mTimer += Time.deltaTime;

        if ( mIsBeat )
        {
            return;
        }

        // Lerp with a per-frame factor eases the scale toward rest exponentially. If
        // restSmoothTime times deltaTime reaches 1, Lerp clamps and the scale snaps straight to
        // rest.
        transform.localScale = Vector3.Lerp( transform.localScale, restScale, restSmoothTime * Time.deltaTime );

        if ( useGradientColor )
        {
            // The ratio is 1 at rest height and 0.5 when the object is twice as tall, so the tint
            // follows how far the scale is from rest.
            float t = restScale.y / transform.localScale.y;
            
            Color clr = beatScaleGradient.Evaluate( t );

            if ( mMat.HasProperty( "_MainColor" ) )
            {
                mMat.SetColor( "_MainColor", clr );
            }
            else if ( mMat.HasProperty( "_Color" ) )
            {
                mMat.SetColor( "_Color", clr );
            }
        }
    }

    public virtual void OnBeat()
    {
        mTimer = 0.0f;
        mIsBeat = true;
        
        // The previous pulse is stopped so that only one coroutine writes localScale at a time.
        if ( mIEAnimate != null )
        {
            StopCoroutine( mIEAnimate );
        }

        mIEAnimate = MoveToScale( beatScale );
        StartCoroutine( mIEAnimate );
    }

    IEnumerator MoveToScale( Vector3 _target )
    {
        Vector3 _curr = transform.localScale;
        Vector3 _initial = _curr;
        float _timer = 0.0f;

        // Once _timer reaches timeToBeat, Lerp clamps to exactly _target, so the loop ends after
        // about timeToBeat seconds.
        while ( _curr != _target )
        {
            _curr = Vector3.Lerp( _initial, _target, _timer / timeToBeat );
            _timer += Time.deltaTime;

            transform.localScale = _curr;

            yield return null;
        }

        // This is the only place mIsBeat is cleared. A pulse stopped by OnBeat never gets here,
        // and the new pulse clears it instead.
        mIsBeat = false;
    }
}
