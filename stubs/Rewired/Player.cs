// Stand-in for Rewired's Player (action state by id, its controllers and their maps), written from how src/ calls it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public delegate void PlayerActiveControllerChangedDelegate(Player player, Controller controller);

    /// <summary>
    /// A player's actions are values the host sets (SetButton / SetAxis, stand-in only) and the
    /// game reads by action id. A value set during frame n is seen from frame n+1 on, so
    /// GetButtonDown / GetButtonUp are true for exactly one frame.
    /// </summary>
    public class Player
    {
        sealed class ActionState
        {
            readonly List<KeyValuePair<int, float>> history = new List<KeyValuePair<int, float>>();

            public float ValueAt(int frame)
            {
                float v = 0f;
                foreach (var e in history)
                {
                    if (e.Key <= frame) v = e.Value;
                    else break;
                }
                return v;
            }

            public void Set(float value)
            {
                int from = InputClock.NextFrame;
                history.RemoveAll(e => e.Key >= from);
                history.Add(new KeyValuePair<int, float>(from, value));
                // Keep only what frames from now-1 on can still ask about.
                int keepFrom = 0;
                for (int i = 0; i < history.Count; i++)
                    if (history[i].Key <= InputClock.Now - 1) keepFrom = i;
                if (keepFrom > 0) history.RemoveRange(0, keepFrom);
            }
        }

        /// <summary>
        /// Action values live only here and change only through SetButton, SetAxis and ReleaseAll;
        /// the controller maps kept by MapHelper never feed them, whereas Rewired works out each
        /// action from the controller elements bound to it.
        /// </summary>
        readonly Dictionary<int, ActionState> actions = new Dictionary<int, ActionState>();

        public int id { get; }
        public string name { get; }
        public string descriptiveName { get; }
        public readonly ControllerHelper controllers;

        internal Player(int id, string name)
        {
            this.id = id;
            this.name = name;
            descriptiveName = name;
            controllers = new ControllerHelper(this);
        }

        ActionState State(int actionId, bool create)
        {
            if (!actions.TryGetValue(actionId, out ActionState s) && create)
            {
                s = new ActionState();
                actions[actionId] = s;
            }
            return s;
        }

        float Value(int actionId, int frame)
        {
            ActionState s = State(actionId, false);
            return s == null ? 0f : s.ValueAt(frame);
        }

        static int ActionId(string actionName)
        {
            InputAction a = ReInput.mapping.GetAction(actionName);
            return a == null ? int.MinValue : a.id;
        }

        // ---- host-facing (stand-in only) ----

        /// <summary>Stand-in only: presses or releases a button action; from the next frame on.</summary>
        public void SetButton(int actionId, bool pressed, Controller source = null)
        {
            SetAxis(actionId, pressed ? 1f : 0f, source);
        }

        /// <summary>Stand-in only: sets an axis action's value (-1..1); from the next frame on.</summary>
        public void SetAxis(int actionId, float value, Controller source = null)
        {
            State(actionId, true).Set(value);
            if (source != null) controllers.NoteActive(source);
        }

        /// <summary>Stand-in only: releases every action.</summary>
        public void ReleaseAll()
        {
            foreach (ActionState s in actions.Values) s.Set(0f);
        }

        // ---- read by the game ----

        public bool GetButton(int actionId) => Value(actionId, InputClock.Now) != 0f;
        public bool GetButtonDown(int actionId) => Value(actionId, InputClock.Now) != 0f && Value(actionId, InputClock.Now - 1) == 0f;
        public bool GetButtonUp(int actionId) => Value(actionId, InputClock.Now) == 0f && Value(actionId, InputClock.Now - 1) != 0f;
        public float GetAxis(int actionId) => Value(actionId, InputClock.Now);
        public float GetAxisPrev(int actionId) => Value(actionId, InputClock.Now - 1);
        /// <summary>
        /// The raw getters give the same value as GetAxis in this stub, whereas Rewired's raw value
        /// skips the sensitivity and other axis processing its GetAxis applies.
        /// </summary>
        public float GetAxisRaw(int actionId) => Value(actionId, InputClock.Now);
        public float GetAxisRawPrev(int actionId) => Value(actionId, InputClock.Now - 1);

        public bool GetButton(string actionName) => GetButton(ActionId(actionName));
        public bool GetButtonDown(string actionName) => GetButtonDown(ActionId(actionName));

        public bool GetAnyButton()
        {
            foreach (ActionState s in actions.Values) if (s.ValueAt(InputClock.Now) > 0f) return true;
            return false;
        }

        public bool GetAnyButtonDown()
        {
            foreach (ActionState s in actions.Values)
                if (s.ValueAt(InputClock.Now) > 0f && s.ValueAt(InputClock.Now - 1) <= 0f) return true;
            return false;
        }

        public bool GetAnyNegativeButton()
        {
            foreach (ActionState s in actions.Values) if (s.ValueAt(InputClock.Now) < 0f) return true;
            return false;
        }

        /// <summary>The controllers assigned to a player, and their maps.</summary>
        public sealed class ControllerHelper
        {
            readonly Player player;
            readonly List<Controller> assigned = new List<Controller>();
            event PlayerActiveControllerChangedDelegate lastActiveChanged;
            Controller lastNoted;

            public readonly MapHelper maps;

            internal ControllerHelper(Player player)
            {
                this.player = player;
                maps = new MapHelper(player);
            }

            internal IList<Controller> All => assigned;

            internal void NoteActive(Controller c)
            {
                c.MarkActive();
                if (c != lastNoted)
                {
                    lastNoted = c;
                    lastActiveChanged?.Invoke(player, c);
                }
            }

            public bool hasKeyboard => assigned.Exists(c => c.type == ControllerType.Keyboard);
            public bool hasMouse => assigned.Exists(c => c.type == ControllerType.Mouse);
            public Keyboard Keyboard => (Keyboard)assigned.Find(c => c.type == ControllerType.Keyboard);
            public IList<Joystick> Joysticks => assigned.FindAll(c => c is Joystick).ConvertAll(c => (Joystick)c).AsReadOnly();
            public int joystickCount => assigned.FindAll(c => c is Joystick).Count;

            public Controller GetController(ControllerType controllerType, int controllerId)
            {
                return assigned.Find(c => c.type == controllerType && c.id == controllerId);
            }

            /// <summary>
            /// A controller only counts as active once the host passes it as the source of
            /// SetButton or SetAxis, whereas Rewired tracks activity from real input on the
            /// controller.
            /// </summary>
            public Controller GetLastActiveController()
            {
                Controller best = null;
                foreach (Controller c in assigned)
                    if (c.ActiveFrame >= 0 && c.ActiveFrame <= InputClock.Now && (best == null || c.ActiveFrame > best.ActiveFrame)) best = c;
                return best;
            }

            public Controller GetLastActiveController(ControllerType controllerType)
            {
                Controller best = null;
                foreach (Controller c in assigned)
                    if (c.type == controllerType && c.ActiveFrame >= 0 && c.ActiveFrame <= InputClock.Now && (best == null || c.ActiveFrame > best.ActiveFrame)) best = c;
                return best;
            }

            public void AddController(Controller controller, bool removeFromOtherPlayers)
            {
                if (controller == null) return;
                if (removeFromOtherPlayers)
                    foreach (Player p in ReInput.players.AllPlayersInternal)
                        if (p != player) p.controllers.assigned.Remove(controller);
                if (!assigned.Contains(controller)) assigned.Add(controller);
            }

            public void AddController<T>(int controllerId, bool removeFromOtherPlayers) where T : Controller
            {
                AddController(ReInput.controllers.GetController<T>(controllerId), removeFromOtherPlayers);
            }

            public void RemoveController(Controller controller)
            {
                assigned.Remove(controller);
            }

            public void ClearAllControllers()
            {
                assigned.Clear();
            }

            public void AddLastActiveControllerChangedDelegate(PlayerActiveControllerChangedDelegate callback)
            {
                lastActiveChanged += callback;
            }

            public void ClearLastActiveControllerChangedDelegates()
            {
                lastActiveChanged = null;
            }

            /// <summary>
            /// In-memory controller maps: one ControllerMap per controller and action category,
            /// made when first asked for. Defaults are what a map held when it was made.
            /// </summary>
            public sealed class MapHelper
            {
                readonly Player player;
                readonly List<ControllerMap> all = new List<ControllerMap>();
                readonly Dictionary<int, List<ActionElementMap>> defaults = new Dictionary<int, List<ActionElementMap>>();

                internal MapHelper(Player player) { this.player = player; }

                internal IEnumerable<ControllerMap> AllMaps => all;

                ControllerMap Find(ControllerType type, int controllerId, int categoryId)
                {
                    return all.Find(m => m.controllerType == type && m.controllerId == controllerId && m.categoryId == categoryId);
                }

                internal ControllerMap GetOrCreate(Controller controller, InputCategory category)
                {
                    ControllerMap m = Find(controller.type, controller.id, category.id);
                    if (m == null)
                    {
                        m = new ControllerMap(controller, category.id, category.name);
                        all.Add(m);
                        defaults[m.id] = m.Snapshot();
                    }
                    return m;
                }

                internal void EnsureMaps(Controller controller)
                {
                    if (controller == null) return;
                    foreach (InputCategory cat in ReInput.mapping.ActionCategories) GetOrCreate(controller, cat);
                }

                Controller Resolve(ControllerType type, int controllerId)
                {
                    return player.controllers.GetController(type, controllerId) ?? ReInput.controllers.GetController(type, controllerId);
                }

                /// <summary>
                /// For a known category with no map yet, this stub makes an empty map, whereas
                /// Rewired returns null when the player has no map in that category.
                /// </summary>
                public ControllerMap GetFirstMapInCategory(Controller controller, string categoryName)
                {
                    if (controller == null) return null;
                    InputCategory cat = ReInput.mapping.GetActionCategory(categoryName);
                    return cat == null ? null : GetOrCreate(controller, cat);
                }

                public ControllerMap GetFirstMapInCategory(ControllerType controllerType, int controllerId, string categoryName)
                {
                    return GetFirstMapInCategory(Resolve(controllerType, controllerId), categoryName);
                }

                public ActionElementMap GetFirstElementMapWithAction(Controller controller, int actionId, bool skipDisabledMaps)
                {
                    if (controller == null) return null;
                    EnsureMaps(controller);
                    foreach (ControllerMap m in all)
                    {
                        if (m.controllerType != controller.type || m.controllerId != controller.id) continue;
                        if (skipDisabledMaps && !m.enabled) continue;
                        ActionElementMap aem = m.GetFirstElementMapWithAction(actionId);
                        if (aem != null) return aem;
                    }
                    return null;
                }

                public int GetElementMapsWithAction(Controller controller, int actionId, bool skipDisabledMaps, List<ActionElementMap> results)
                {
                    if (results == null) return 0;
                    results.Clear();
                    if (controller == null) return 0;
                    EnsureMaps(controller);
                    foreach (ControllerMap m in all)
                    {
                        if (m.controllerType != controller.type || m.controllerId != controller.id) continue;
                        if (skipDisabledMaps && !m.enabled) continue;
                        results.AddRange(m.ElementMapsWithAction(actionId));
                    }
                    return results.Count;
                }

                /// <summary>
                /// Each default snapshot is taken of a map just made, so it is empty, and restoring
                /// it removes every binding of the matching maps, whereas Rewired reloads the
                /// default maps defined in its input data.
                /// </summary>
                public void LoadDefaultMaps(ControllerType controllerType)
                {
                    foreach (ControllerMap m in all)
                        if (m.controllerType == controllerType && defaults.TryGetValue(m.id, out var d)) m.Restore(d);
                }
            }
        }
    }
}
