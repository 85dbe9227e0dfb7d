using Rewired;
using System;
using UnityEngine;

public class RepeatInput : MonoBehaviour
{
    [Serializable]
    public class Direction
    {
        public bool holding;
        public bool now;
        public float nextRepeat;
        public int instances;
        /// <summary>
        /// positiveDirection is the axis value this direction reacts to. The first press fires at
        /// once and schedules the next firing from interval 0, and each repeat moves one step
        /// further through the interval table. Releasing resets the count.
        /// </summary>
        public void Input(int positiveDirection, int direction)
        {
            // While the free camera runs outside the farm scene, all repeat state is cleared and
            // nothing fires.
            if(NewFreeCam.freeCamRunning && ServiceSingleton<GameManager>.I().WhatSceneAreWeIn() != SceneTag.playerFarm)
            {
                holding = false;
                now = false;
                instances = 0;
                return;
            }
            if (positiveDirection == direction)
            {
                if (!holding)
                {
                    holding = true;
                    now = true;
                    nextRepeat = Time.unscaledTime + TimeBetween(instances);
                    instances += 1;
                }
                else if (holding)
                {
                    now = Time.unscaledTime >= nextRepeat;
                    if (now)
                    {
                        nextRepeat = Time.unscaledTime + TimeBetween(instances);
                        instances += 1;
                    }
                }
            }
            else
            {
                now = false;
                holding = false;
                instances = 0;
            }
        }
        /// <summary>
        /// Clamps to the last interval: with a three-entry table, counts of 3 and above all use
        /// entry 2.
        /// </summary>
        float TimeBetween(int instances)
        {
            if(instances > NumberLibrary.Get().repeatInputIntervals.Length - 1)
            {
                return NumberLibrary.Get().repeatInputIntervals[NumberLibrary.Get().repeatInputIntervals.Length - 1];
            }
            return NumberLibrary.Get().repeatInputIntervals[instances];
        }
    }

    Transform _transform;
    public Direction left;
    public Direction right;
    public Direction up;
    public Direction down;
    public float horizfl;
    public float vertfl;
    public int horiz;
    public int vert;

    public static RepeatInput instance;
    private void Awake()
    {
        _transform = transform;
        left = new Direction();
        right = new Direction();
        up = new Direction();
        down = new Direction();
    }

    // Update is called once per frame
    void Update()
    {
        InputController.GetInputObjects(out InputController inputController, out Rewired.Player p);
        horizfl = inputController.HorizontalAxisRaw(p);
        if(horizfl == 0)
        {
            horizfl = inputController.UIHorizontalAxis(p);
        }
        vertfl = inputController.VerticalAxisRaw(p);
        if (vertfl == 0)
        {
            vertfl = inputController.UIVerticalAxis(p);
        }
        // Values beyond 0.8 either way count as pressed: 0.5 gives 0, 0.9 gives 1 and -0.85 gives
        // -1.
        horiz =     horizfl > 0.8f ? 1 : horizfl < -0.8f ? -1 : 0;
        vert = vertfl > 0.8f ? 1 : vertfl < -0.8f ? -1 : 0;
        left.Input(-1,horiz);
        right.Input(1,horiz);
        up.Input(1,vert);
        down.Input(-1,vert);
        if (left.now)
        {
            _transform.position += Vector3.left * 1f;
        }
        if (right.now)
        {
            _transform.position += Vector3.right * 1f;
        }
        if (up.now)
        {
            _transform.position += Vector3.up * 1f;
        }
        if (down.now)
        {
            _transform.position += Vector3.down * 1f;
        }
    }

    /// <summary>
    /// instance is assigned only here, so a RepeatInput placed in a scene is not returned unless
    /// this method created it.
    /// </summary>
    public static RepeatInput I()
    {
        if(instance == null)
        {
            instance = new GameObject().AddComponent<RepeatInput>();
        }
        return instance;
    }
}
