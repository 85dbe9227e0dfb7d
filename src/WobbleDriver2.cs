/*
 * Eases a UI element's size toward a target rect's size, or toward a size set through
 * OverrideDims. Each frame it also adds an offset scaled by one spawned driver's x scale, and
 * tilts the element by how far a second driver's x scale is from 1.
 */
using UnityEngine;

public class WobbleDriver2 : MonoBehaviour
{
    private GameObject wobbleDriver;
    private GameObject wobbleDriver2;

    public RectTransform rt;
    public RectTransform target;
    private Vector2 currentDims;

    public Vector2 offsetDims;
    private Vector2 targetDims;
    private bool dimsOverridden;

    public float rot = 1;

    public float max;
    void Start()
    {
        currentDims = rt.sizeDelta;
        InstWobbleDrivers();
    }

    void InstWobbleDrivers()
    {
        // Only drivers that are missing get created, so calling this from Update recreates a
        // destroyed driver without duplicating the other.
        wobbleDriver = wobbleDriver == null ? Instantiate(GraphicsLibrary.Get().wobbleDriverPrefab) : wobbleDriver;
        wobbleDriver2 = wobbleDriver2 == null ? Instantiate(GraphicsLibrary.Get().wobbleDriverPrefab2) : wobbleDriver2;
    }

    // Update is called once per frame
    void Update()
    {
        if(wobbleDriver == null || wobbleDriver2 == null)
        {
            InstWobbleDrivers();
        }
        if (!dimsOverridden)
            targetDims = target.rect.size;
        // The step is 10 times the frame time, so it does not depend on frame rate. Gaps over 50
        // units snap straight to the target: from (0,0) to (100,0) it returns (100,0) at once.
        currentDims = SnapLerp(currentDims, targetDims, Time.unscaledDeltaTime * 10f, 50);


        rt.sizeDelta = currentDims + offsetDims * wobbleDriver.transform.localScale.x;

        // A driver scale of 1 gives no tilt; a scale of 0.9 with rot 1 gives 0.1 degrees.
        rt.localEulerAngles = new Vector3(0, 0, (1 - wobbleDriver2.transform.localScale.x) * rot);

    }

    /// <summary>
    /// From now on the size eases toward dims instead of following the target's rect.
    /// </summary>
    public void OverrideDims(Vector2 dims)
    {
        targetDims = dims;
        dimsOverridden = true;
    }

    public Vector2 SnapLerp(Vector2 a, Vector2 b, float t, float max)
    {
        if((a - b).magnitude > max)
        {
            return b;
        }

        return Vector2.Lerp(a, b, t);
    }
}
