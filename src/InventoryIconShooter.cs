/*
 * Flies an icon across the UI. One of the Go methods fixes the start and end points, clamps the
 * sprite size and derives a speed. It then starts a coroutine that destroys the object once
 * progress reaches 1. Update advances progress with unscaled time, samples the scale and position
 * curves and spins the root. Go_New uses the stored points, so SetPositions must come first.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class InventoryIconShooter : MonoBehaviour 
{
	/// <summary>
	/// value is flight progress starting at 0; speed is progress per second.
	/// </summary>
	float value, speed;
	public AnimationCurve scaleCurve;
	public AnimationCurve positionCurve;

	RectTransform root;
	Vector3 startPosition, endPosition;

	public float globalVel = 1.7f;

	bool go;

	// rotation counter
	float euler;
	public float rotSpeed;

    public Canvas cvs;

    public void Go(Image icn, Vector3 toPos)
    {
        go = true;
        // Go animates the icon's parent, while Go_New and GoWorldPosition animate a child named
        // "root".
        root = (RectTransform)icn.transform.parent;

        startPosition = icn.transform.position;
        endPosition = toPos;

        HelperMonkey.I().SpriteSizeClamped(icn, 80);

        // The flight lasts distance / globalVel seconds: with a distance of 3.4 and globalVel 1.7,
        // speed is 0.5 and the flight takes 2 seconds.
        speed = globalVel / Vector3.Distance(startPosition, endPosition);

        StartCoroutine(DestroyWhenDone());
    }
	void Update()
	{
		if(!go) return;

		value += speed * UnityEngine.Time.unscaledDeltaTime;

		AnimateScale(value);
		AnimatePosition(value);

		// rotate
		euler += UnityEngine.Time.unscaledDeltaTime * rotSpeed;
		root.transform.localEulerAngles = new Vector3(0f,0f,euler);
	}
	public void SetSpeed(float vel, float rot)
	{
		globalVel = vel;
		rotSpeed = rot;
	}
	public void SetPositions(Vector3 from, bool from_world, Vector3 to, bool to_world)
	{
		startPosition = from;
		endPosition = to;

		if(to_world)
			endPosition = ManagerSingleton<UIManager>.I().ScreenPosition(endPosition, false, cvs);
		if(from_world)
			startPosition = ManagerSingleton<UIManager>.I().ScreenPosition(startPosition, false, cvs);
	}
    public void Go_New(Sprite image, bool reverse)
    {
        go = true;
        root = (RectTransform)transform.Find("root");
        Image root_image = root.GetComponentInChildren<Image>();
        root_image.sprite = image;
        HelperMonkey.I().SpriteSizeClamped(root_image, 80);

        // Reverse swaps the endpoints, so the icon flies from the target back to the source.
        if(reverse)
        {
            var temp = startPosition;
            startPosition = endPosition;
            endPosition = temp;
        }

        speed = globalVel / Vector3.Distance(startPosition, endPosition);

        StartCoroutine(DestroyWhenDone());
    }
    public void GoWorldPosition(Sprite image, Vector3 from_world, bool override_to, Vector3 to_screen, bool reverse)
    {
        go = true;
        root = (RectTransform)transform.Find("root");
        Image root_image = root.GetComponentInChildren<Image>();
        root_image.sprite = image;
        HelperMonkey.I().SpriteSizeClamped(root_image, 80);

        startPosition = ManagerSingleton<UIManager>.I().ScreenPosition(from_world, false, cvs);

        // Without an override, the icon heads for the bottom center of the screen, 3% of the
        // height up.
        endPosition = override_to ? to_screen : new Vector3(Screen.width * 0.5f, Screen.height * 0.03f, 0f);

        if(reverse)
        {
            var temp = startPosition;
            startPosition = endPosition;
            endPosition = temp;
        }
        
        speed = globalVel / Vector3.Distance(startPosition, endPosition);

        StartCoroutine(DestroyWhenDone());
    }
    IEnumerator DestroyWhenDone()
    {
        // This loop only ends once go is set and Update has pushed value to 1.
        while (value < 1f)
            yield return null;

        Destroy(gameObject);
    }
	public bool Finished()
	{
		if(value >= 1f)
			return true;

		return false;
	}
	void AnimateScale(float v)
	{
		float scale = scaleCurve.Evaluate(v);
		root.localScale = UnityEngine.Vector3.one * scale;
	}
	void AnimatePosition(float v)
	{
		float t = positionCurve.Evaluate(v);
		// LerpUnclamped lets curve values outside 0–1 overshoot past either endpoint.
		root.anchoredPosition = Vector3.LerpUnclamped(startPosition, endPosition, t);
	}
}
