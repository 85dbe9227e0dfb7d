/*
 * Draws a balloon string as a sagging line. OnEnable rebuilds the first line of the
 * TransformLineRenderers with stringPieces transforms between its two original ends. Update places
 * the inner points along the straight line between those ends, dropped by offsetCurve times
 * offsetMultiplier.
 */
using UnityEngine;

public class HandHeldBalloon : MonoBehaviour
{
    public TransformLineRenderers lr;

    public AnimationCurve offsetCurve;
    public float offsetMultiplier;

    public int stringPieces = 20;

    private void OnEnable()
    {
        // The existing first and last transforms are kept as anchors; every point between them is
        // a fresh empty GameObject.
        var upperTransform = lr.lines[0].transforms[0];
        var lowerTransform = lr.lines[0].transforms[lr.lines[0].transforms.Length - 1];

        lr.lines[0].transforms = new Transform[stringPieces];

        for (int i = 0; i < stringPieces; i++)
        {
            Transform thisTransform = null;
            if(i == 0)
            {
                thisTransform = upperTransform;
            }
            if(i == stringPieces-1)
            {
                thisTransform = lowerTransform;
            }

            if(thisTransform == null)
            {
                thisTransform = new GameObject().transform;
            }

            lr.lines[0].transforms[i] = thisTransform;
        }
    }

    private void Update()
    {
        for(int i = 0; i < stringPieces; i++)
        {

            if(i != 0 && i != stringPieces - 1)
            {
                // Each inner point's fraction along the string; with 20 pieces, index 10 gives
                // 0.5, which serves as both the lerp fraction and the curve input.
                float shapeLerp = (1f / stringPieces) * i;

                lr.lines[0].transforms[i].position = Vector3.Lerp(lr.lines[0].transforms[0].position, lr.lines[0].transforms[stringPieces - 1].position, shapeLerp);

                float curveVal = offsetCurve.Evaluate(shapeLerp);
                lr.lines[0].transforms[i].position += Vector3.down * curveVal * offsetMultiplier;
            }
        }
    }
}
