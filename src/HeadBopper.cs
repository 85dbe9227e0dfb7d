/*
 * Makes an NPC's head bob while it talks, using an oscillator component added at runtime to the
 * first head child that has no Renderer. StartTalking picks a bob style and raises the target
 * strength. Update eases the actual strength toward that target with unscaled time, drops the
 * target to zero when the text finishes or the timed window runs out, and disables the oscillator
 * once the strength falls below 0.1.
 */
using UnityEngine;

public class HeadBopper : MonoBehaviour {
	public float targetBopVal;
	float bopVal;
	public NewNewTest bopper; 
	NewScrollingText scrollyText;
	float transitionSpeed = 1;
	public float testAmount = 0.1f;
	int rotMode;
	Transform _transform;
	public bool noTextVersion;
	public float noTextVersion_endTime; 

	/// <summary>
	/// Talks without scrolling text. The bob ends 1.5 seconds after the call.
	/// </summary>
	internal void StartTalking_Timed(int forceMode) {
		noTextVersion = true;
		noTextVersion_endTime = Time.time + 1.5f;
		StartTalking(null, NPCName.nobody, forceMode);
	}
	public void StartTalking (NewScrollingText t, NPCName n, int forceMode = -1) {
		if (forceMode == -1) {
			// The integer Random.Range excludes its upper bound, so only styles 0 to 2 are chosen
			// at random. Style 3 is reached only through forceMode.
			rotMode = Random.Range(0, 3);
		} else {
			rotMode = forceMode;
		}
		scrollyText = t;
		// A transition speed of 3 toward a target of 4 means the bob ramps up over roughly the
		// first second.
		transitionSpeed = 3;
		targetBopVal = 4;
		Bopper().useUnscaledTime = true;
		if (rotMode == 0) {
			StartTalking_Rot();
		}
		if (rotMode == 1) {
			StartTalking_PosY(n);
		}
		if (rotMode == 2) {
			StartTalking_PosX(n);
		}
		if (rotMode == 3) {
			StartTalking_RotB();
		}
	}
	
	public void StartTalking_Rot () {
		var b = Bopper();
		b.x = false;
		b.y = false;
		b.z = true;
		b.mode = NewNewTest.Mode.rotation;
		b.amplitude = 1;
		bopper.ySpeed = 14;
	}
	public void StartTalking_RotB() {
		var b = Bopper();
		b.x = true;
		b.y = false;
		b.z = false;
		b.mode = NewNewTest.Mode.rotation;
		b.amplitude = 1f;
		b.ySpeed = 30;
	}
	void StartTalking_PosY (NPCName n) {
		var b = Bopper();
		b.z = false;
		b.y = true;
		b.x = false;
		// Position modes use far smaller amplitudes than rotation modes, because the amplitude
		// here is a distance rather than an angle.
		b.mode = NewNewTest.Mode.position;
		b.amplitude = 0.005f;
		bopper.ySpeed = 14;
		if (n == NPCName.zuffle) {
			b.amplitude = 0.00023272418f;
		}
	}
	void StartTalking_PosX (NPCName n) {
		var b = Bopper();
		b.z = false;
		b.y = false;
		b.x = true;
		b.mode = NewNewTest.Mode.position;
		b.amplitude = 0.005f;
		bopper.ySpeed = 14;
		if (n == NPCName.zuffle) {
			b.amplitude = 0.00023272418f;
		}
	}
	void Awake () {
		_transform = transform;
	}
	void Update () {
		NewNewTest b = Bopper();
		if (noTextVersion) {
			if (Time.time > noTextVersion_endTime) {
				targetBopVal = 0;
				noTextVersion = false;
			}
		} else if (scrollyText == null || scrollyText.IsComplete()) {
			targetBopVal = 0;
		}
		bopVal = Mathf.Lerp(bopVal, targetBopVal, Time.unscaledDeltaTime * transitionSpeed);
		// Each style writes only the axis multiplier it enabled. Styles 2 and 3 both drive x, one
		// as a position and one as a rotation.
		switch (rotMode) {
			case 0:
				b.zMultiplier = bopVal;
				break;
			case 1:
				b.yMultiplier = bopVal;
				break;
			case 2:
				b.xMultiplier = bopVal;
				break;
			case 3:
				b.xMultiplier = bopVal;
				break;
		}
		b.enabled = Mathf.Abs(bopVal) >= 0.1f;
	}

	NewNewTest Bopper () {
		// Created on first use. The lateUpdate flag is set so the oscillator can apply on top of
		// animation.
		if (bopper == null) {
			bopper = GetHead().AddComponent<NewNewTest>();
			bopper.lateUpdate = true;
			bopper.z = true;
		}
		return bopper;
	}

	GameObject GetHead () {
		for (int i = 0; i < _transform.childCount; i++) {
			Transform t = _transform.GetChild(i);
			// Requiring no Renderer skips head mesh children and picks a bone-like transform.
			if (t.gameObject.name.ToLower().Contains("head") && t.gameObject.GetComponent<Renderer>() == null) { 
				return t.gameObject;
			}
		}
		return null;
	}
}
