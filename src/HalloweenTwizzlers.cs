/*
 * Drives a held prop that acts like a dowsing rod toward Halloween bone pickups. OnEnable clones
 * the first child as a second, mirrored prop, and bends both player arms through joint modifiers.
 * Each frame, Update finds the nearest bone by squared distance and picks a distance band from it.
 * The band sets the wiggle strength and which looping sound plays. The angle between the player's
 * facing and the bone decides whether the props turn toward it. Instances placed under a UIPlayer
 * do none of this, and OnDisable undoes the clone and the arm modifiers.
 */
using UnityEngine;

public class HalloweenTwizzlers : MonoBehaviour {
	public Transform twizzler;
	public Transform root;
	public Transform joint;
	public Vector3 rotOffset;
	public float rotSpeed = 10;
	public float jointRotSpeed = 10;
	public float wiggleSpeed = 5;
	public float wiggleAmp = 15;
	public float armWiggleTarget = -10;
	public float armWiggleSpd = 20;
	public float armWiggleAmp = 0.1f;
	public AudioProperties soundClose;
	public AudioProperties soundMid;
	public AudioProperties soundFar;
	/// <summary>
	/// Scales every wiggle: 1, 0.75, 0.5 or 0.1 by distance band, and 0 when no bone is found.
	/// </summary>
	private float wiggleDistFactor;
	State state;
	Transform otherProp;
	Transform otherJoint;
	Transform otherRoot;
	NewNewTest[] wiggleComps;
	OffsetCharacterJoint[] offsetJoints;
	/// <summary>
	/// In degrees. A bone counts as ahead only when it lies within this angle of the player's
	/// forward.
	/// </summary>
	const float REQUIRED_ANGLE = 90;
	enum State {
		None,
		VeryFar,
		Far,
		Close,
		OnTopOfIt
	}

	void OnEnable () {
		// Walks up the ancestors. One UIPlayer anywhere above marks this as a UI copy, and all
		// later callbacks return early.
		for (Transform parent = transform; parent.parent != null; parent = parent.parent) {
			if (parent.parent.TryGetComponent(out UIPlayer p)) {
				isUI = true;
				break;
			}
		}
			
		if (isUI) return;
		otherProp = Instantiate(transform.GetChild(0).gameObject).transform;
		otherProp.transform.SetParent(transform);
		otherProp.transform.localScale = Vector3.one;
		// The copy is built from the same child, so its root and joint are found by the original
		// transforms' names.
		otherRoot = otherProp.Find(root.name);
		otherJoint = otherRoot.Find(joint.name);
		var joints = otherProp.GetComponentsInChildren<HingeJoint>();
		for (int i = 0; i < joints.Length; i++) {
			var v = joints[i].connectedAnchor;
			v.x += 0.0001f;
			joints[i].connectedAnchor = v;
		}

		PlayerCreator pc = PlayerCreator.worldInstance;
		// Both arms get the same x offset target. Update then eases each offset's rotOffset.x
		// around this value.
		var rj = PlayerCharacterClothingAction.ApplyJointModifier("RightArm", armWiggleTarget, 0, 0, pc, true);
		var lj = PlayerCharacterClothingAction.ApplyJointModifier("LeftArm", armWiggleTarget, 0, 0, pc, true);
		offsetJoints = new OffsetCharacterJoint[] { rj, lj };
	}
	void OnDisable () {
		if (isUI) return;
		StopSound();
		Destroy(otherProp.gameObject);
		// Removes the arm offsets added in OnEnable.
		PlayerCharacterClothingAction.RefreshJointModifiers();
	}
	AudioSource soundSrc;

	void StopSound () {
		// The source belongs to its own GameObject, so the object is destroyed along with the
		// reference.
		if (soundSrc) {
			soundSrc.Stop();
			Destroy(soundSrc.gameObject);
			soundSrc = null;
		}
	}

	bool isUI;

	void Update () {
		if (isUI) return;
		// While a battle is running, the props are left alone and any rod sound is silenced.
		if (ManagerSingleton<BattleHandler>.HasInstance) {
			StopSound();
			return;
		}
		Transform rt = root;
		Transform player = Player.instance.transform;
		Transform phand = PlayerCreator.worldInstance.GetHook(WearableHook.rightHand);
		// The copy is pinned each frame to a fixed offset from the player's right-hand hook.
		otherProp.position = phand.position + new Vector3(-0.03f, 0.15f, -0.05f);
		int nearestBoneInd = -1; float minDist = Mathf.Infinity; StaticPickup[] spuppies = null;
		var prevState = state;
		var scene = ServiceSingleton<GameManager>.I().WhatSceneAreWeIn();
		// Bones are searched only in these two scenes. Elsewhere nearestBoneInd stays -1 and the
		// wiggle drops to zero.
		if (scene == SceneTag.newBadgetown_whitebox || scene == SceneTag.nullwhereTrail) {
			spuppies = FindObjectsOfType<StaticPickup>();
			for (int i = 0; i < spuppies.Length; i++) {
				StaticPickup pickup = spuppies[i];
				if (pickup.Data.pickupType != RegionLog.StaticPickupData.PickupType.halloweenBone) continue;
				float d = (pickup.transform.position - rt.position).sqrMagnitude;
				if (d < minDist) {
					minDist = d;
					nearestBoneInd = i;
				}
			}
		}
		var firstLookRot = player.rotation;
		Quaternion targetRot = Quaternion.identity;
		// Holds the angle in degrees, not a dot product. It stays 180 when there is no bone, so
		// sawIt below is true.
		float dot = 180;
		if (nearestBoneInd > -1) {
			var targetDir = spuppies[nearestBoneInd].transform.position - player.position;
			targetDir = targetDir.normalized;
			// Acos of the dot of two unit vectors gives the angle. For example, a bone straight
			// ahead gives 0 and one directly to the side gives 90.
			dot = Mathf.Acos( Vector3.Dot(targetDir, player.forward)) * Mathf.Rad2Deg;
			if (dot < REQUIRED_ANGLE) {
				Vector3 euler = Quaternion.LookRotation(targetDir).eulerAngles;
				// Only the yaw of the look rotation is kept, so the props never tilt up or down.
				euler.x = 0; euler.z = 0;
				firstLookRot = Quaternion.Euler(euler);
			}
			// minDist is squared, so the bands end at distances of 10, about 14.1 and 20 units.
			if (minDist < 100) {
				state = State.OnTopOfIt;
				wiggleDistFactor = 1;
				// A sound restarts only when the band changes or the previous source is gone, so
				// the loop is not retriggered every frame.
				if (prevState != state || soundSrc == null) {
					StopSound();
					soundSrc = ServiceSingleton<AudioManager>.I().Play2D(soundClose);
				}
			} else if (minDist < 200) {
				state = State.Close;
				wiggleDistFactor = 0.75f;
				if (prevState != state || soundSrc == null) {
					StopSound();
					soundSrc = ServiceSingleton<AudioManager>.I().Play2D(soundClose);
				}
			} else if (minDist < 400) {
				state = State.Far;
				wiggleDistFactor = 0.5f;
				if (prevState != state || soundSrc == null) {
					StopSound();
					soundSrc = ServiceSingleton<AudioManager>.I().Play2D(soundMid);
				}
			} else {
				state = State.VeryFar;
				wiggleDistFactor = 0.1f;
				if (prevState != state || soundSrc == null) {
					StopSound();
					soundSrc = ServiceSingleton<AudioManager>.I().Play2D(soundFar);
				}
			}
		} else {
			wiggleDistFactor = 0;
			StopSound();
		}
		// With factor 0 the sine term is 0 and the joint settles at rest. A larger factor raises
		// both the frequency and the amplitude.
		targetRot = Quaternion.Euler(joint.forward * Mathf.Sin(Time.time * wiggleSpeed * wiggleDistFactor) * wiggleDistFactor * wiggleAmp);
		targetRot.x = 0;
		targetRot.y = 0;
		// True when the bone lies more than 90 degrees away, behind the player. The joint then
		// eases back to identity.
		bool sawIt = dot > REQUIRED_ANGLE;
		if (sawIt) {
			targetRot = Quaternion.Euler(0,0,0);
		}
		joint.localRotation = Quaternion.Slerp(joint.localRotation, targetRot, jointRotSpeed * Time.deltaTime);
		otherJoint.localRotation = joint.localRotation;
		// s stays between 0 and armWiggleAmp times the factor. With the defaults and factor 1, s
		// reaches 0.1, so armTarget = Lerp(-25, 5, 0.1) = -22.
		float s = Mathf.Abs(Mathf.Sin(Time.time * armWiggleSpd) * armWiggleAmp) * wiggleDistFactor;
		float armTarget = Mathf.Lerp(armWiggleTarget - 15, armWiggleTarget + 15, s);
		for (int i = 0; i < offsetJoints.Length; i++) {
			offsetJoints[i].rotOffset.x = Mathf.Lerp(offsetJoints[i].rotOffset.x, armTarget, 10 * Time.deltaTime);
		}
		
		// Right on top of a bone that is ahead, the two props splay apart. At 0 degrees they sit
		// at +45 and -45; at 45 degrees they sit at +22.5 and -22.5.
		if (state == State.OnTopOfIt && !sawIt) {
			var rot = firstLookRot * Quaternion.Euler(Vector3.up * Mathf.Lerp(45, 0, dot / REQUIRED_ANGLE));
			rt.rotation = Quaternion.Slerp(rt.rotation, rot * Quaternion.Euler(rotOffset), rotSpeed * Time.deltaTime);
			rot = firstLookRot * Quaternion.Euler(Vector3.up * Mathf.Lerp(-45, 0, dot / REQUIRED_ANGLE));
			otherRoot.rotation = Quaternion.Slerp(otherRoot.rotation, rot * Quaternion.Euler(rotOffset), rotSpeed * Time.deltaTime);
		} else {
			// Otherwise both roots follow the player's facing, and the copy matches the original
			// exactly.
			rt.rotation = Quaternion.Slerp(rt.rotation, firstLookRot * Quaternion.Euler(rt.InverseTransformDirection(rotOffset)), rotSpeed * Time.deltaTime);
			otherRoot.rotation = rt.rotation;
		}
	}

}
