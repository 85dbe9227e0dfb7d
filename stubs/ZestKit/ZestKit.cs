// Stand-in for Prime31 ZestKit's ZestKit runner (a hidden DontDestroyOnLoad MonoBehaviour that ticks every running tween each frame); compiled into the game assembly.
using System.Collections.Generic;
using UnityEngine;

namespace Prime31.ZestKit
{
    public class ZestKit : MonoBehaviour
    {
        internal static EaseType defaultEaseType = EaseType.QuartIn;
        /// <summary>
        /// Neither this flag nor enableBabysitter is read in these stubs; in ZestKit the first
        /// clears all tweens when a scene loads and the second stops tweens whose target was
        /// destroyed.
        /// </summary>
        public static bool removeAllTweensOnLevelLoad = false;
        public static bool enableBabysitter = false;

        static ZestKit _instance;
        readonly List<ITweenable> _activeTweens = new List<ITweenable>();

        public static ZestKit instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<ZestKit>();
                    if (_instance == null)
                    {
                        var go = new GameObject("ZestKit");
                        _instance = go.AddComponent<ZestKit>();
                        DontDestroyOnLoad(go);
                    }
                }
                return _instance;
            }
        }

        internal void addTween(ITweenable tween)
        {
            if (!_activeTweens.Contains(tween)) _activeTweens.Add(tween);
        }

        /// <summary>Drops a tween from the runner, if a runner is alive.</summary>
        internal static void removeTween(ITweenable tween)
        {
            if (_instance != null) _instance._activeTweens.Remove(tween);
        }

        void Update()
        {
            foreach (ITweenable tween in _activeTweens.ToArray())
            {
                if (!_activeTweens.Contains(tween)) continue;
                if (tween.tick()) _activeTweens.Remove(tween);
            }
        }

        void OnDestroy()
        {
            _activeTweens.Clear();
            if (_instance == this) _instance = null;
        }

        public List<ITweenable> allTweensWithTarget(object target)
        {
            var found = new List<ITweenable>();
            foreach (ITweenable tween in _activeTweens)
                if (tween is ITweenControl control && Equals(control.getTargetObject(), target)) found.Add(tween);
            return found;
        }

        /// <summary>Stops every running tween whose target is the given object.</summary>
        public static void StopOn(object target, bool bringToCompletion)
        {
            if (_instance == null) return;
            foreach (ITweenable tween in _instance.allTweensWithTarget(target)) tween.stop(bringToCompletion);
        }
    }
}
