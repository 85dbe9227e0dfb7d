// Stand-in for Prime31 ZestKit's tween interfaces and tween classes (ITweenable, ITween<T>, Tween<T>); compiled into the game assembly because src declares ITweenControl, ITweenTarget<T> and LoopType.
using System;
using System.Collections;
using UnityEngine;

namespace Prime31.ZestKit
{
    public interface ITweenable
    {
        /// <summary>Advances the tween one frame; true when it has finished.</summary>
        bool tick();
        void start();
        bool isRunning();
        void stop(bool bringToCompletion = false, bool bringToCompletionImmediately = false);
    }

    public interface ITween<T> : ITweenControl where T : struct
    {
        ITween<T> setEaseType(EaseType easeType);
        ITween<T> setDelay(float delay);
        ITween<T> setIsTimeScaleIndependent();
        ITween<T> setLoops(LoopType loopType, int loops = 1, float delayBetweenLoops = 0f);
        ITween<T> setAnimationCurve(AnimationCurve animationCurve);
        new ITween<T> start();
    }

    /// <summary>
    /// A tween from the target's value at start() to a goal over a duration, advanced each frame by
    /// the ZestKit runner with Time.deltaTime (or Time.unscaledDeltaTime when time-scale
    /// independent), after an optional delay, with optional loops.
    /// </summary>
    public abstract class Tween<T> : ITween<T> where T : struct
    {
        enum State { Idle, Running, Paused, Complete }

        protected ITweenTarget<T> _target;
        protected T _fromValue;
        protected T _toValue;
        protected float _duration;
        protected EaseType _easeType = ZestKit.defaultEaseType;
        protected AnimationCurve _animationCurve;
        protected bool _isTimeScaleIndependent;
        protected float _delay;
        protected LoopType _loopType = LoopType.None;
        protected int _loops;
        protected float _delayBetweenLoops;

        State _state = State.Idle;
        float _elapsedTime;
        float _delayRemaining;
        bool _isRunningInReverse;

        protected Tween(ITweenTarget<T> target, T to, float duration)
        {
            _target = target;
            _toValue = to;
            _duration = duration;
        }

        /// <summary>
        /// Never set in this stub, so it stays null; in ZestKit it returns what setContext was
        /// given.
        /// </summary>
        public object context { get; private set; }

        protected abstract T lerp(T from, T to, float t);

        public ITween<T> setEaseType(EaseType easeType) { _easeType = easeType; return this; }
        public ITween<T> setDelay(float delay) { _delay = delay; _delayRemaining = delay; return this; }
        public ITween<T> setIsTimeScaleIndependent() { _isTimeScaleIndependent = true; return this; }
        public ITween<T> setAnimationCurve(AnimationCurve animationCurve) { _animationCurve = animationCurve; return this; }

        public ITween<T> setLoops(LoopType loopType, int loops = 1, float delayBetweenLoops = 0f)
        {
            _loopType = loopType;
            _loops = loops < 0 ? int.MaxValue : loops;
            _delayBetweenLoops = delayBetweenLoops;
            return this;
        }

        public object getTargetObject() => _target?.getTargetObject();

        void ITweenable.start() => start();

        public ITween<T> start()
        {
            if (_state == State.Running || _state == State.Paused) return this;
            _fromValue = _target.getTweenedValue();
            _elapsedTime = 0f;
            _delayRemaining = _delay;
            _isRunningInReverse = false;
            _state = State.Running;
            ZestKit.instance.addTween(this);
            return this;
        }

        public bool isRunning() => _state == State.Running;

        public void stop(bool bringToCompletion = false, bool bringToCompletionImmediately = false)
        {
            if (_state != State.Running && _state != State.Paused) return;
            _state = State.Complete;
            ZestKit.removeTween(this);
            // bringToCompletionImmediately is ignored here, and bringToCompletion writes the goal
            // value at once; in ZestKit bringToCompletion lets the tween finish on its next tick,
            // and only the second flag finishes it at once.
            if (bringToCompletion && !TargetDestroyed())
            {
                _target.setTweenedValue(_toValue);
            }
        }

        public void jumpToElapsedTime(float elapsedTime)
        {
            _elapsedTime = Mathf.Clamp(elapsedTime, 0f, _duration);
            _delayRemaining = 0f;
            Apply();
        }

        public IEnumerator waitForCompletion()
        {
            while (_state == State.Running || _state == State.Paused) yield return null;
        }

        bool TargetDestroyed()
        {
            object o = getTargetObject();
            return o is UnityEngine.Object uo && uo == null;
        }

        void Apply()
        {
            float t;
            if (_duration <= 0f) t = 1f;
            else if (_animationCurve != null) t = _animationCurve.Evaluate(_elapsedTime / _duration);
            else t = EaseHelper.ease(_easeType, _elapsedTime, _duration);
            _target.setTweenedValue(lerp(_fromValue, _toValue, t));
        }

        public bool tick()
        {
            if (_state == State.Paused) return false;
            if (_state != State.Running) return true;

            // A destroyed target ends its tweens quietly.
            if (TargetDestroyed())
            {
                // This check runs whatever ZestKit.enableBabysitter says; in ZestKit only the
                // babysitter, when enabled, ends tweens whose target was destroyed.
                _state = State.Complete;
                return true;
            }

            float deltaTime = _isTimeScaleIndependent ? Time.unscaledDeltaTime : Time.deltaTime;

            if (_delayRemaining > 0f)
            {
                _delayRemaining -= deltaTime;
                if (_delayRemaining > 0f) return false;
                deltaTime = -_delayRemaining;
                _delayRemaining = 0f;
            }

            _elapsedTime += _isRunningInReverse ? -deltaTime : deltaTime;
            _elapsedTime = Mathf.Clamp(_elapsedTime, 0f, _duration);
            Apply();

            bool reachedEnd = _isRunningInReverse ? _elapsedTime <= 0f : _elapsedTime >= _duration;
            if (!reachedEnd) return false;

            if (_loopType == LoopType.None || _loops <= 0)
            {
                _state = State.Complete;
                return true;
            }

            _loops--;
            if (_loopType == LoopType.PingPong) _isRunningInReverse = !_isRunningInReverse;
            else _elapsedTime = 0f;
            _delayRemaining = _delayBetweenLoops;
            return false;
        }
    }

    /// <summary>A tween target made of a getter and a setter on some object.</summary>
    public sealed class ZKPropertyTarget<T> : ITweenTarget<T> where T : struct
    {
        readonly object _target;
        readonly Func<T> _get;
        readonly Action<T> _set;

        public ZKPropertyTarget(object target, Func<T> get, Action<T> set)
        {
            _target = target;
            _get = get;
            _set = set;
        }

        public void setTweenedValue(T value) => _set(value);
        public T getTweenedValue() => _get();
        public object getTargetObject() => _target;
    }

    public sealed class FloatTween : Tween<float>
    {
        public FloatTween(ITweenTarget<float> target, float to, float duration) : base(target, to, duration) { }
        protected override float lerp(float from, float to, float t) => from + (to - from) * t;
    }

    public sealed class Vector2Tween : Tween<Vector2>
    {
        public Vector2Tween(ITweenTarget<Vector2> target, Vector2 to, float duration) : base(target, to, duration) { }
        protected override Vector2 lerp(Vector2 from, Vector2 to, float t) => new Vector2(from.x + (to.x - from.x) * t, from.y + (to.y - from.y) * t);
    }

    public sealed class Vector3Tween : Tween<Vector3>
    {
        public Vector3Tween(ITweenTarget<Vector3> target, Vector3 to, float duration) : base(target, to, duration) { }
        protected override Vector3 lerp(Vector3 from, Vector3 to, float t) =>
            new Vector3(from.x + (to.x - from.x) * t, from.y + (to.y - from.y) * t, from.z + (to.z - from.z) * t);
    }

    public sealed class QuaternionTween : Tween<Quaternion>
    {
        public QuaternionTween(ITweenTarget<Quaternion> target, Quaternion to, float duration) : base(target, to, duration) { }
        protected override Quaternion lerp(Quaternion from, Quaternion to, float t) => Quaternion.SlerpUnclamped(from, to, t);
    }

    public sealed class ColorTween : Tween<Color>
    {
        public ColorTween(ITweenTarget<Color> target, Color to, float duration) : base(target, to, duration) { }
        protected override Color lerp(Color from, Color to, float t) =>
            new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
    }
}
