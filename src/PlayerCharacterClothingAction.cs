/*
 * Does two jobs. As a component on a worn item, Update positions the item each frame: binoculars
 * sit midway between the hands plus offset, and the flipper bones turn to face the item's
 * horizontal forward direction. As static helpers, it poses the character's skeleton for worn
 * items and timed effects. RefreshJointModifiers first clears joint offsets, arm wiggles and baby
 * scaling on both the UI character and the world character, then gathers behaviour tags, sorts
 * them and applies each tag to both characters. The sort order matters because each bone keeps a
 * single OffsetCharacterJoint, so a tag applied later overwrites an earlier tag's offset on any
 * joint they share.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class PlayerCharacterClothingAction : MonoBehaviour
{
    /// <summary>
    /// lantern and none have no per-frame placement in Update.
    /// </summary>
    public enum WearableType
    {
        none,
        binoccular,
        lantern,
        flippers,
    }
    public WearableType wearableType;
    public Vector3 offset;
    Transform _transform;
    private void Awake()
    {
        _transform = transform;
    }
    void Start()
    {
        OnWear();
    }
    void OnWear()
    {
    }
    public void OnRemove()
    {
    }
    /// <summary>
    /// Gets or adds the bone's NewNewTest and turns on unscaled time, late update and no
    /// randomizing. An axis flag is set only when its multiplier is not exactly 1. Example: the
    /// sillyArms call with x=1, y=1 and z=50 leaves x and y off and z on, with zMultiplier 50 and
    /// ySpeed 10.
    /// </summary>
    public static NewNewTest ApplyJointWiggly(string joint, float speed, float x, float y, float z, float offset, PlayerCreator pc, bool freeze = true)
    {
        Transform f = pc.GetBone(joint);
        NewNewTest g = f.GetComponent<NewNewTest>();
        if (g == null)
        {
            g = f.gameObject.AddComponent<NewNewTest>();
        }
        if (g.enabled == false)
        {
            g.enabled = true;

        }
        g.useUnscaledTime = true;
        g.lateUpdate = true;
        g.doRandomize = false;

        g.offset2 = offset;
        g.x = !(x == 1);
        g.y = !(y == 1);
        g.z = !(z == 1);


        g.ySpeed = speed;
        g.xMultiplier = x;
        g.yMultiplier = y;
        g.zMultiplier = z;
        g.amplitude = 1f;

        return g;
    }
    /// <summary>
    /// Reuses the bone's OffsetCharacterJoint if there is one, so repeated calls on the same bone
    /// replace its rotOffset and lockToRotation rather than stacking them.
    /// </summary>
    public static OffsetCharacterJoint ApplyJointModifier(string joint, float x, float y, float z, PlayerCreator pc, bool freeze = true)
    {
        Transform f = pc.GetBone(joint);
        OffsetCharacterJoint n = f.GetComponent<OffsetCharacterJoint>();
        if (n == null)
        {
            n = f.gameObject.AddComponent<OffsetCharacterJoint>();
        }
        if (n.enabled == false)
        {
            n.enabled = true;
        }

        n.lockToRotation = freeze;
        n.rotOffset = new Vector3(x, y, z);
        return n;
    }
    void Update()
    {
        switch (wearableType)
        {
            case WearableType.binoccular:
                BetweenTwoJoints("LeftHand", "RightHand");
                break;
            case WearableType.flippers:
                // Flattens forward onto the horizontal plane, so the flipper pieces look along the
                // ground at the item's own height.
                Vector3 pos = _transform.forward;
                pos.y = 0;
                _transform.Find("flipper_floppyA/flipper_floppyB").LookAt(_transform.position + pos);
                _transform.Find("flipper_floppyA/flipper_floppyB/flipper_floppyC").LookAt(_transform.position + pos);
                break;
        }
    }
    /// <summary>
    /// Places the item at the midpoint of the two bones in world space, then shifts it by offset in
    /// its parent's local space.
    /// </summary>
    void BetweenTwoJoints(string a, string b)
    {
        Transform left = PC().GetBone(a);
        Transform right = PC().GetBone(b);
        _transform.position = Vector3.Lerp(left.position, right.position, 0.5f);

        _transform.localPosition += offset;
    }
    PlayerCreator PC()
    {
        // Layer 5 is Unity's built-in UI layer, so items on it follow the UI character and all
        // others follow the world character.
        if (gameObject.layer == 5)
        {
            return UIPlayer.playerCreator;
        }
        return PlayerCreator.worldInstance;
    }

    /// <summary>
    /// Disables every offset joint, including those on inactive children, and the arm wiggles, and
    /// puts back what babbify scaled. One joint failure is logged without stopping the rest.
    /// </summary>
    public static void RemoveAllJointOffsets(PlayerCreator playerCreator)
    {
        if(playerCreator == null) return;
        foreach(var child in playerCreator.GetComponentsInChildren<OffsetCharacterJoint>(true))
        {
            try
            {
                child.enabled = false;
            }
            catch(Exception e)
            {
                Debug.LogError(e);
            }
        }
        // The arm wiggles are the ones sillyArms adds through ApplyJointWiggly.
        foreach(var joint in new string[] { "RightForeArm", "LeftForeArm", "RightArm", "LeftArm" })
        {
            try
            {
                Transform bone = playerCreator.GetBone(joint);
                // A missing bone is skipped rather than failing.
                NewNewTest wiggle = bone == null ? null : bone.GetComponent<NewNewTest>();
                if (wiggle != null)
                    wiggle.enabled = false;
            }
            catch(Exception e)
            {
                Debug.LogError(e);
            }
        }
        // The four stored values follow the order babbify saves them in: parent scale, face
        // position, face scale, neck scale. Clearing the array afterwards lets the next babbify
        // capture fresh originals.
        if (playerCreator.unbabbified != null)
        {
            // The parent scale is restored directly, without the unparenting that babbify does.
            playerCreator.transform.parent.localScale = playerCreator.unbabbified[0];
            var fa = playerCreator.GetComponentInChildren<FaceAnimator>();
            fa.transform.localPosition = playerCreator.unbabbified[1];
            fa.transform.localScale = playerCreator.unbabbified[2];
            playerCreator.GetBone("Neck").localScale = playerCreator.unbabbified[3];
            fa.eyeScaleOffset = 0f;
            playerCreator.unbabbified = null;
        }
    }

    public static void RefreshJointModifiers()
    {
        RemoveAllJointOffsets(UIPlayer.playerCreator);
        RemoveAllJointOffsets(PlayerCreator.worldInstance);
        // With no worn items it returns here, before the timed babbify and sillyArms effects are
        // checked, so neither of them is applied in that case.
        if (ManagerSingleton<InventoryManager>.I().wornItems == null || ManagerSingleton<InventoryManager>.I().wornItems.Count == 0) return;
        List<CollectableItem.WearableProperties.CustomWearableBehaviourTag> customBehaviorsInPlay = new List<CollectableItem.WearableProperties.CustomWearableBehaviourTag>();
        for (int i = 0; i < ManagerSingleton<InventoryManager>.I().wornItems.Count; i++)
        {
            try
            {
                customBehaviorsInPlay.Add(ManagerSingleton<InventoryManager>.I().wornItems[i].wearableProperties.behaviourTag);
            }
            catch
            {
                // If reading an item's tag throws, that item counts as none and the rest are still
                // collected.
                customBehaviorsInPlay.Add(CollectableItem.WearableProperties.CustomWearableBehaviourTag.none);
            }
        }
        if(ManagerSingleton<InventoryManager>.I().babbify)
        {
            // An effect that is still running is added as a tag; an expired one has its flag
            // cleared, so later refreshes skip its timer check.
            if(ManagerSingleton<InventoryManager>.I().babbifyUntil.HasPassed() == false)
            {
                customBehaviorsInPlay.Add(CollectableItem.WearableProperties.CustomWearableBehaviourTag.babbify);
            }
            else
            {
                ManagerSingleton<InventoryManager>.I().babbify = false;
            }
        }
        if(ManagerSingleton<InventoryManager>.I().sillyArms)
        {
            if(ManagerSingleton<InventoryManager>.I().sillyArmsUntil.HasPassed() == false)
            {
                customBehaviorsInPlay.Add(CollectableItem.WearableProperties.CustomWearableBehaviourTag.sillyArms);
            }
            else
            {
                ManagerSingleton<InventoryManager>.I().sillyArms = false;
            }
        }
        customBehaviorsInPlay.Sort(PrioritizeTags);
        foreach (var tag in customBehaviorsInPlay)
        {
            RefreshJointModifier(UIPlayer.playerCreator, tag);
            RefreshJointModifier(PlayerCreator.worldInstance, tag);
        }
    }
    /// <summary>
    /// Orders tags by their position in correctOrder. Tags not in the list, such as babbify, get an
    /// index of -1 and sort ahead of every listed tag. Example: babbify (-1) comes before sillyArms
    /// (0), and sillyArms before binocculars (5). On a shared joint the later tag wins, so lantern
    /// (4) replaces coldWeatherCoat's (3) RightArm offset of (-20,0,0) with (-5.9,-12.38,42.4), and
    /// also switches that joint's lockToRotation to true.
    /// </summary>
    static int PrioritizeTags(CollectableItem.WearableProperties.CustomWearableBehaviourTag x, CollectableItem.WearableProperties.CustomWearableBehaviourTag y)
    {
        var correctOrder = new CollectableItem.WearableProperties.CustomWearableBehaviourTag[]{
            CollectableItem.WearableProperties.CustomWearableBehaviourTag.sillyArms,
            CollectableItem.WearableProperties.CustomWearableBehaviourTag.pantsabearCostume,
            CollectableItem.WearableProperties.CustomWearableBehaviourTag.gloopyLongLegs,
            CollectableItem.WearableProperties.CustomWearableBehaviourTag.coldWeatherCoat,
            CollectableItem.WearableProperties.CustomWearableBehaviourTag.lantern,
            CollectableItem.WearableProperties.CustomWearableBehaviourTag.binocculars,
            CollectableItem.WearableProperties.CustomWearableBehaviourTag.none,
        };
        return Array.IndexOf(correctOrder, x).CompareTo(Array.IndexOf(correctOrder, y));
    }

    public static void RefreshJointModifier(PlayerCreator playerCreator, CollectableItem.WearableProperties.CustomWearableBehaviourTag behaviourTag)
    {
        if(playerCreator == null) return;
        // The farm and the house count as idle scenes, and the binocular and lantern arm poses are
        // skipped in them.
        bool inIdleScene = ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerFarm || ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() == SceneTag.playerHouse;
        switch (behaviourTag)
        {
            // Tags without a case change nothing.
            default: break;

            case CollectableItem.WearableProperties.CustomWearableBehaviourTag.binocculars:
                if (!inIdleScene)
                {
                    // freeze is left at its default of true here, so these joints lock to
                    // rotation. The left and right values mirror each other by flipping the signs
                    // of y and z.
                    ApplyJointModifier("LeftArm", -5.9f, 12.38f, -42.4f, playerCreator);
                    ApplyJointModifier("RightArm", -5.9f, -12.38f, 42.4f, playerCreator);
                    ApplyJointModifier("LeftForeArm", 63.11f, 0f, -116.27f, playerCreator);
                    ApplyJointModifier("RightForeArm", 63.11f, -0f, 116.27f, playerCreator);
                    ApplyJointModifier("LeftShoulder", 116.439f, -89.94f, 0f, playerCreator);
                    ApplyJointModifier("RightShoulder", 116.439f, 89.94f, -0f, playerCreator);
                }
                break;

            case CollectableItem.WearableProperties.CustomWearableBehaviourTag.lantern:
                if (!inIdleScene)
                {
                    // Poses only the right arm, using the same values as the right side of the
                    // binocular pose.
                    ApplyJointModifier("RightArm", -5.9f, -12.38f, 42.4f, playerCreator);
                    ApplyJointModifier("RightForeArm", 63.11f, -0f, 116.27f, playerCreator);
                    ApplyJointModifier("RightShoulder", 116.439f, 89.94f, -0f, playerCreator);
                }
                break;
            //chicken wing arms for pantsabear suit
            case CollectableItem.WearableProperties.CustomWearableBehaviourTag.pantsabearCostume:
                // freeze false turns lockToRotation off for these offsets.
                ApplyJointModifier("RightShoulder", -10, 0, 0, playerCreator, false);
                ApplyJointModifier("LeftShoulder", -10, 0, 0, playerCreator, false);
                ApplyJointModifier("RightArm", -10, 0, 0, playerCreator, false);
                ApplyJointModifier("LeftArm", -10, 0, 0, playerCreator, false);
                break;

            case CollectableItem.WearableProperties.CustomWearableBehaviourTag.coldWeatherCoat:
                ApplyJointModifier("RightShoulder", -10, 0, 0, playerCreator, false);
			    ApplyJointModifier("LeftShoulder", -10, 0, 0, playerCreator, false);
			    ApplyJointModifier("RightArm", -20, 0, 0, playerCreator, false);
			    ApplyJointModifier("LeftArm", -20, 0, 0, playerCreator, false);
			    ApplyJointModifier("RightForeArm", 0, 0, 30, playerCreator, false);
			    ApplyJointModifier("LeftForeArm", 0, 0, -30, playerCreator, false);
                break;

            case CollectableItem.WearableProperties.CustomWearableBehaviourTag.sillyArms:
                // The forearms wiggle with an offset of 0.5 and the upper arms with 0. These are
                // the same four bones that RemoveAllJointOffsets disables.
                ApplyJointWiggly("RightForeArm", 10, 1, 1, 50, 0.5f, playerCreator, false);
                ApplyJointWiggly("LeftForeArm", 10, 1, 1, 50, 0.5f, playerCreator, false);
                ApplyJointWiggly("RightArm", 10, 1, 1, 50, 0.0f, playerCreator, false);
                ApplyJointWiggly("LeftArm", 10, 1, 1, 50, 0.0f, playerCreator, false);
                break;

            case CollectableItem.WearableProperties.CustomWearableBehaviourTag.babbify:
                // Scales the character's parent. It is unparented while being scaled and then
                // reattached to the same parent, so the new localScale is set with no parent
                // present. What it changes is kept first, for RemoveAllJointOffsets to put back.
                var pc = playerCreator.transform.parent;
                // Assumes a FaceAnimator exists under the character.
                var fa = playerCreator.GetComponentInChildren<FaceAnimator>();
                // Originals are only captured when none are stored, so applying babbify twice
                // without a restore in between keeps the unscaled values.
                if (playerCreator.unbabbified == null)
                {
                    playerCreator.unbabbified = new Vector3[] { pc.localScale, fa.transform.localPosition, fa.transform.localScale, playerCreator.GetBone("Neck").localScale };
                }
                var p = pc.parent;
                if(p != null)
                {
                    pc.parent = null;
                    pc.localScale = Vector3.one * 0.672945f;
                    pc.parent = p;
                }
                else
                {
                    // With no grandparent there is nothing to detach, so the scale is set
                    // directly.
                    pc.localScale =  Vector3.one * 0.672945f;
                }
                fa.transform.localPosition = new Vector3(0, 0.022f, -0.078f);
                fa.transform.localScale = new Vector3(0.849968f, 0.744375f, 1.282992f);
                playerCreator.GetBone("Neck").localScale = Vector3.one * 1.4f;
                
                // RemoveAllJointOffsets sets this back to 0.
                fa.eyeScaleOffset = 0.5f;
                break;

            case CollectableItem.WearableProperties.CustomWearableBehaviourTag.gloopyLongLegs:
                ApplyJointModifier("RightShoulder", -20, 0, 0, playerCreator, false);
                ApplyJointModifier("LeftShoulder", -20, 0, 0, playerCreator, false);
                ApplyJointModifier("RightArm", -20, 0, 0, playerCreator, false);
                ApplyJointModifier("LeftArm", -20, 0, 0, playerCreator, false);
                break;
        }
    }
}
