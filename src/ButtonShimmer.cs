/*
 * Cycles an Image's colour between two colours in a ping-pong loop, and fades it to transparent
 * when stopped. Update starts or stops this whenever the public go flag differs from its last seen
 * value.
 */
using Prime31.ZestKit;
using UnityEngine;
using UnityEngine.UI;

public class ButtonShimmer : MonoBehaviour {
	public Color colorA;
	public Color colorB;
	public float speed = 1.3f;
	public Image img;
	ITween<Color> loopTween;
	
	public void BeginShimmer () {
		img.color = colorA;
		// The tween ignores time scale, so the shimmer keeps running while the game is paused or
		// slowed.
		loopTween = img.ZKcolorTo(colorB, speed).setEaseType(EaseType.Linear).setIsTimeScaleIndependent().setLoops(LoopType.PingPong, 10000, 0);
		loopTween.start();
	}
	public void StopShimmer () {
		if (loopTween != null) {
			loopTween.stop(false);
		}
		// The fade-out is skipped when the image is already fully transparent.
		if (img.color.a != 0) {
			img.ZKcolorTo(new Color(0,0,0,0), 0.3f).setEaseType(EaseType.Linear).setIsTimeScaleIndependent().start();
		}
	}

	public bool go;
	bool going;

	public void Update () {
		if (go != going) {
			going = go;
			if (go) {
				BeginShimmer();
			} else {
				StopShimmer();
			}
		}
	}
}
