// Stand-in for Rewired's ReInput (players, controllers, mapping, user data store, time, connect/disconnect events), written from how src/ calls it.
using System;
using System.Collections.Generic;
using Rewired.Interfaces;
using UnityEngine;

namespace Rewired
{
    /// <summary>
    /// Players 0 and System exist; the keyboard and mouse are connected and assigned to player 0.
    /// Joysticks come and go through ReInput.controllers.ConnectJoystick / DisconnectJoystick
    /// (stand-in only), which fire ControllerConnectedEvent / ControllerDisconnectedEvent.
    /// </summary>
    public static partial class ReInput
    {
        static PlayerHelper s_players;
        static ControllerHelper s_controllers;
        static MappingHelper s_mapping;
        static IUserDataStore s_userDataStore;
        static readonly TimeHelper s_time = new TimeHelper();

        public static PlayerHelper players { get { Boot(); return s_players; } }
        public static ControllerHelper controllers { get { Boot(); return s_controllers; } }
        public static MappingHelper mapping { get { Boot(); if (s_mapping == null) s_mapping = new MappingHelper(); return s_mapping; } }
        public static IUserDataStore userDataStore { get { Boot(); return s_userDataStore; } }
        public static TimeHelper time => s_time;

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        static int s_lastFrameSeen;

        /// <summary>
        /// The players, controllers and user data store are built here on the first read of any
        /// ReInput property except time, whereas Rewired builds them when its InputManager in the
        /// scene initializes.
        /// </summary>
        static void Boot()
        {
            // The engine clock going back (UnityEngine.Host.Reset) starts input over as well.
            if (Time.frameCount < s_lastFrameSeen) Reset();
            s_lastFrameSeen = Time.frameCount;
            if (s_players != null) return;
            s_controllers = new ControllerHelper();
            s_players = new PlayerHelper();
            s_userDataStore = new PlayerPrefsUserDataStore();
            Player p0 = s_players.GetPlayer(0);
            p0.controllers.AddController(s_controllers.Keyboard, false);
            p0.controllers.AddController(s_controllers.Mouse, false);
        }

        /// <summary>Stand-in only: back to the starting state (no joysticks, fresh players and maps, no listeners).</summary>
        public static void Reset()
        {
            s_lastFrameSeen = 0;
            s_players = null;
            s_controllers = null;
            s_userDataStore = null;
            s_mapping = null;
            ControllerConnectedEvent = null;
            ControllerDisconnectedEvent = null;
        }

        public sealed class TimeHelper
        {
            public float unscaledTime => Time.unscaledTime;
            public float unscaledDeltaTime => Time.unscaledDeltaTime;
        }

        public sealed class PlayerHelper
        {
            readonly List<Player> all = new List<Player>();
            readonly Player system = new Player(9999999, "System");

            internal PlayerHelper()
            {
                all.Add(new Player(0, "Player0"));
            }

            internal IEnumerable<Player> AllPlayersInternal
            {
                get
                {
                    foreach (Player p in all) yield return p;
                    yield return system;
                }
            }

            public Player GetPlayer(int playerId)
            {
                if (playerId == system.id) return system;
                return all.Find(p => p.id == playerId);
            }
        }

        public sealed class ControllerHelper
        {
            readonly Keyboard keyboard = new Keyboard();
            readonly Mouse mouse = new Mouse();
            readonly List<Joystick> joysticks = new List<Joystick>();
            int nextJoystickId;

            public Keyboard Keyboard => keyboard;
            public Mouse Mouse => mouse;
            public IList<Joystick> Joysticks => joysticks.AsReadOnly();
            public int joystickCount => joysticks.Count;

            IList<Controller> Controllers
            {
                get
                {
                    var l = new List<Controller> { keyboard, mouse };
                    l.AddRange(joysticks);
                    return l.AsReadOnly();
                }
            }

            public Controller GetController(ControllerType controllerType, int controllerId)
            {
                switch (controllerType)
                {
                    case ControllerType.Keyboard: return controllerId == keyboard.id ? keyboard : null;
                    case ControllerType.Mouse: return controllerId == mouse.id ? mouse : null;
                    case ControllerType.Joystick: return joysticks.Find(j => j.id == controllerId);
                    default: return null;
                }
            }

            public Controller GetController(ControllerIdentifier controllerIdentifier)
            {
                return GetController(controllerIdentifier.controllerType, controllerIdentifier.controllerId);
            }

            public T GetController<T>(int controllerId) where T : Controller
            {
                foreach (Controller c in Controllers) if (c is T t && c.id == controllerId) return t;
                return null;
            }

            /// <summary>
            /// Stand-in only: a joystick is plugged in. It gets the next id, is assigned to player 0
            /// and ControllerConnectedEvent fires.
            /// </summary>
            public Joystick ConnectJoystick(string name, Guid hardwareTypeGuid = default(Guid), bool dualShock4 = false)
            {
                var j = new Joystick(nextJoystickId++, name ?? "Joystick", hardwareTypeGuid);
                if (dualShock4) j.AddExtension(new ControllerExtensions.DualShock4Extension());
                joysticks.Add(j);
                players.GetPlayer(0).controllers.AddController(j, true);
                ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(j));
                return j;
            }

            /// <summary>
            /// Stand-in only: a joystick is unplugged. It leaves every player, then
            /// ControllerDisconnectedEvent fires.
            /// </summary>
            public void DisconnectJoystick(int joystickId)
            {
                Joystick j = joysticks.Find(x => x.id == joystickId);
                if (j == null) return;
                var args = new ControllerStatusChangedEventArgs(j);
                joysticks.Remove(j);
                foreach (Player p in players.AllPlayersInternal) p.controllers.RemoveController(j);
                ControllerDisconnectedEvent?.Invoke(args);
            }
        }
    }

    /// <summary>Rewired's scene component; the stand-in needs no instance of it.</summary>
    public class InputManager : MonoBehaviour
    {
    }
}

namespace Rewired.Interfaces
{
    public interface IUserDataStore
    {
        void Save();
        void Load();
        void SaveControllerData(ControllerType controllerType, int controllerId);
        void SaveControllerData(int playerId, ControllerType controllerType, int controllerId);
        void LoadControllerData(ControllerType controllerType, int controllerId);
        void LoadControllerData(int playerId, ControllerType controllerType, int controllerId);
    }
}

namespace Rewired
{
    /// <summary>
    /// Keeps saved controller maps in PlayerPrefs (one JSON string): Save copies the maps there,
    /// Load puts the saved copies back into the maps.
    /// </summary>
    internal sealed class PlayerPrefsUserDataStore : Interfaces.IUserDataStore
    {
        const string PrefsKey = "RewiredUserData";

        sealed class SavedElementMap
        {
            public int actionId;
            public ControllerElementType elementType;
            public int elementIdentifierId;
            public string elementIdentifierName;
            public AxisRange axisRange;
            public Pole axisContribution;
            public AxisType axisType;
            public KeyCode keyCode;
            public ModifierKeyFlags modifierKeyFlags;
            public bool invert;
            public bool enabled;
        }

        static string Key(Player p, ControllerMap m) => p.id + "/" + (int)m.controllerType + "/" + m.controllerId + "/" + m.categoryId;

        static Dictionary<string, List<SavedElementMap>> Read()
        {
            string json = PlayerPrefs.GetString(PrefsKey, "");
            if (string.IsNullOrEmpty(json)) return new Dictionary<string, List<SavedElementMap>>();
            try { return Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, List<SavedElementMap>>>(json) ?? new Dictionary<string, List<SavedElementMap>>(); }
            catch (Newtonsoft.Json.JsonException) { return new Dictionary<string, List<SavedElementMap>>(); }
        }

        static void Each(int? playerId, ControllerType? type, int? controllerId, Action<Player, ControllerMap> act)
        {
            foreach (Player p in ReInput.players.AllPlayersInternal)
            {
                if (playerId.HasValue && p.id != playerId.Value) continue;
                if (type.HasValue && controllerId.HasValue) p.controllers.maps.EnsureMaps(ReInput.controllers.GetController(type.Value, controllerId.Value));
                foreach (ControllerMap m in new List<ControllerMap>(p.controllers.maps.AllMaps))
                {
                    if (type.HasValue && m.controllerType != type.Value) continue;
                    if (controllerId.HasValue && m.controllerId != controllerId.Value) continue;
                    act(p, m);
                }
            }
        }

        static void SaveWhere(int? playerId, ControllerType? type, int? controllerId)
        {
            var saved = Read();
            Each(playerId, type, controllerId, (p, m) =>
            {
                var list = new List<SavedElementMap>();
                foreach (ActionElementMap a in m.AllMaps)
                {
                    list.Add(new SavedElementMap
                    {
                        actionId = a.actionId, elementType = a.elementType, elementIdentifierId = a.elementIdentifierId,
                        elementIdentifierName = a.elementIdentifierName, axisRange = a.axisRange, axisContribution = a.axisContribution,
                        axisType = a.axisType, keyCode = a.keyCode, modifierKeyFlags = a.modifierKeyFlags, invert = a.invert, enabled = a.enabled
                    });
                }
                saved[Key(p, m)] = list;
            });
            PlayerPrefs.SetString(PrefsKey, Newtonsoft.Json.JsonConvert.SerializeObject(saved));
            PlayerPrefs.Save();
        }

        static void LoadWhere(int? playerId, ControllerType? type, int? controllerId)
        {
            var saved = Read();
            Each(playerId, type, controllerId, (p, m) =>
            {
                if (!saved.TryGetValue(Key(p, m), out var list) || list == null) return;
                var maps = new List<ActionElementMap>();
                foreach (SavedElementMap e in list)
                {
                    var a = new ActionElementMap
                    {
                        actionId = e.actionId, elementType = e.elementType, elementIdentifierId = e.elementIdentifierId,
                        elementIndex = e.elementIdentifierId, elementIdentifierName = e.elementIdentifierName, axisRange = e.axisRange,
                        axisContribution = e.axisContribution, axisType = e.axisType, keyCode = e.keyCode,
                        modifierKeyFlags = e.modifierKeyFlags, invert = e.invert, enabled = e.enabled
                    };
                    maps.Add(a);
                }
                m.Restore(maps);
            });
        }

        public void Save() => SaveWhere(null, null, null);
        public void Load() => LoadWhere(null, null, null);
        public void SaveControllerData(ControllerType controllerType, int controllerId) => SaveWhere(null, controllerType, controllerId);
        public void SaveControllerData(int playerId, ControllerType controllerType, int controllerId) => SaveWhere(playerId, controllerType, controllerId);
        public void LoadControllerData(ControllerType controllerType, int controllerId) => LoadWhere(null, controllerType, controllerId);
        public void LoadControllerData(int playerId, ControllerType controllerType, int controllerId) => LoadWhere(playerId, controllerType, controllerId);
    }
}
