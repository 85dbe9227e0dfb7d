/*
 * Keeps one hook transform per registered follower and moves the hooks around the NavMeshAgent on
 * this object or a parent, so followers implementing IFollower can chase their own hook.
 * FetchTarget registers a follower, passes the list through HelperMonkey's ClearNulls and
 * ClearDuplicates, grows or shrinks the hook list to match, and reassigns hooks by list position.
 * Each Update times how long the agent has been moving or standing still. In normal mode the hooks
 * trail in a chain while it moves and fan into a spiral after it stops. Tight mode always uses a
 * tighter spiral.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;

public class NewFollowbabyTest : MonoBehaviour {
    NavMeshAgent nma;
    public const float speed = 10f;
    public const float rotSpeed = 8f;

    List<Transform> hooks;
    List<MonoBehaviour> followBabies;
    

    /// <summary>
    /// Seconds the agent has been moving or standing still. Each resets the other, so at most one
    /// of them is non-zero.
    /// </summary>
    public float movingHelper;
    public float notMovingHelper;

    public const float spiralOffset_out = 0.15f;
    public const float spiralOffset_around = 55;

    public bool tightMode;

    void Awake()
    {
        hooks = new List<Transform>();
        nma = GetComponentInParent<NavMeshAgent>();
    }


    //static Hooks for class-less callback
    public static void S_FollowBabyWasDestroyed(FollowBaby f)
    {
        NewFollowbabyTest[] _tests = GameObject.FindObjectsOfType<NewFollowbabyTest>();
        for (int _i = 0; _i < _tests.Length; _i++)
        {
            _tests[_i].FollowBabyWasDestroyed(f);
        }
    }
    public void FollowBabyWasDestroyed(FollowBaby f)
    {
        if (followBabies != null)
            followBabies.Remove(f);
        FetchTarget(null);//devoid of another param, would call CorrectHookCount
    }

    //i need as many followBabies as i have actual baby hooks
    //the followbabies monobehaviors on things should have an index
    public void FetchTarget(MonoBehaviour follower)//null if not.-by monobehaviours
    {
        if (followBabies == null)
            followBabies = new List<MonoBehaviour>();

        followBabies.Add(follower);
        followBabies = HelperMonkey.ClearNulls(followBabies);
        followBabies = HelperMonkey.ClearDuplicates(followBabies);

        CorrectHookCount();

        // Follower i gets hooks[i], which is valid because CorrectHookCount has made both lists
        // the same length. After a removal, later followers shift down and receive new hooks.
        for (int _i = 0; _i < followBabies.Count; _i++)
        {
            IFollower fo = followBabies[_i] as IFollower;

            if (fo != null)
            {
                fo.i_followTarget = hooks[_i];//attach each follower
                fo.i_myIndex = _i;
            }
        }
    }

    void CorrectHookCount()
    {
        // HookCount adds or removes one hook per pass until the counts match.
        while (followBabies.Count != hooks.Count)
            HookCount();
    }
   
    void Update()
    {
        if (nma == null)
            return;

        float dTime = Time.deltaTime;

        // An agent slower than 1 unit per second counts as stopped.
        if (nma.velocity.magnitude >= 1)
        {
            movingHelper += dTime;
            notMovingHelper = 0;
        }
        else
        {
            notMovingHelper += dTime;
            movingHelper = 0;
        }


        if (tightMode)
            PositionHooks_TightMode(dTime);
        else
            PositionHooks_NormalMode(dTime);

    }

    void PositionHooks_NormalMode(float dTime)
    {
        for (int _i = 0; _i < hooks.Count; _i++)
        {
            bool _needToMove = false;

            Transform _look = null;
            Vector3 _target = Vector3.zero;

            //stopped a bit
            if (notMovingHelper > _i * 0.45f + 3)
            {
                float _dif = 0;

                if (hooks.Count != 1)
                    _dif = spiralOffset_around * _i;

                Quaternion _circle = Quaternion.Euler(new Vector3(0, _dif, 0));

                _look = nma.transform;

                Vector3 _partOne = Vector3.forward;
                _partOne.y = 0;
                _partOne = _partOne * (_i * spiralOffset_out + 1);

                _target = _circle * _partOne + nma.transform.position;

                _needToMove = true;
            }

            //moving
            if (movingHelper > _i * spiralOffset_out)
            {
                if (_i == 0)
                    _look = nma.transform;
                else _look = hooks[_i - 1];

                _target = _look.position - _look.forward * 0.7f;

                _needToMove = true;
            }


            float _moveFactor = 1f;
            // A hook with no target stays put but still turns toward the agent.
            if (!_needToMove)
                _moveFactor = 0;

            if (_look == null)
                _look = nma.transform;


            Vector3 _npos = hooks[_i].position;
            // At 60 fps the factor is about 0.167, so a hook covers a sixth of the remaining
            // distance each frame.
            _npos = Vector3.Lerp(_npos, _target, dTime * speed * _moveFactor);
            Vector3 _nrot = _look.position - _npos;

            hooks[_i].position = _npos;

            // LookRotation needs a non-zero direction, so a hook sitting exactly on its look point
            // keeps its rotation.
            if (_nrot != Vector3.zero)
                hooks[_i].rotation = Quaternion.Lerp(hooks[_i].rotation, Quaternion.LookRotation(_nrot), dTime * rotSpeed);
        }
    }

    /// <summary>
    /// Every hook moves every frame at 27.5·i degrees and radius 1 + 0.045·i around the agent. For
    /// example, hook 4 sits at 110° and 1.18 units.
    /// </summary>
    void PositionHooks_TightMode(float dTime)
    {
        // Tight mode switches itself off once the game state is back to normal, from the next frame on.
        if (ServiceSingleton<GameManager>.I().currentState == GameManager.GameState.normal)
            tightMode = false;

        for (int _i = 0; _i < hooks.Count; _i++)
        {
            Transform _look = null;
            Vector3 _target = Vector3.zero;

            float _dif = 0;

            if (hooks.Count != 1)
                _dif = 27.5f * _i;

            Quaternion _circle = Quaternion.Euler(new Vector3(0, _dif, 0));

            _look = nma.transform;

            Vector3 _partOne = Vector3.forward;
            _partOne.y = 0;
            _partOne = _partOne * (_i * 0.045f + 1f);

            _target = _circle * _partOne + nma.transform.position;



            if (_look == null)
                _look = nma.transform;


            Vector3 _npos = hooks[_i].position;
            _npos = Vector3.Lerp(_npos, _target, dTime * speed);
            Vector3 _nrot = _look.position - _npos;

            hooks[_i].position = _npos;

            if (_nrot != Vector3.zero)
                hooks[_i].rotation = Quaternion.Lerp(hooks[_i].rotation, Quaternion.LookRotation(_nrot), dTime * rotSpeed);
        }
    }

    void HookCount()
    {
        if (hooks.Count != followBabies.Count)
        {
            if (hooks.Count < followBabies.Count)
                AddHook();
            else
                RemoveHook();
        }
    }

    void AddHook()
    {
        // New hooks appear at this object's position with no parent, so they move independently of
        // it.
        Transform _new = (new GameObject()).transform;

        _new.transform.position = transform.position;

        hooks.Add(_new);
    }

    void RemoveHook()
    {
        // Removing from the end lets lower-indexed followers keep their hooks.
        Transform _destroy = hooks[hooks.Count - 1];
        hooks.Remove(_destroy);
        Destroy(_destroy.gameObject);
    }
}
