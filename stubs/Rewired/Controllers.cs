// Stand-in for Rewired's controller types (Controller, Keyboard, Mouse, Joystick, elements, polling, templates, extensions), written from how src/ calls them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    /// <summary>Frame bookkeeping shared by the stand-in: something set now shows from the next frame on.</summary>
    internal static class InputClock
    {
        internal static int Now => Time.frameCount;
        internal static int NextFrame => Time.frameCount + 1;
    }

    public struct ControllerIdentifier
    {
        public ControllerType controllerType;
        public int controllerId;

        public ControllerIdentifier(ControllerType controllerType, int controllerId)
        {
            this.controllerType = controllerType;
            this.controllerId = controllerId;
        }
    }

    public class ControllerElementIdentifier
    {
        public int id { get; }
        public string name { get; }
        public string positiveName { get; }
        public string negativeName { get; }
        public ControllerElementType elementType { get; }

        public ControllerElementIdentifier(int id, string name, string positiveName, string negativeName, ControllerElementType elementType)
        {
            this.id = id;
            this.name = name;
            this.positiveName = string.IsNullOrEmpty(positiveName) ? name + " +" : positiveName;
            this.negativeName = string.IsNullOrEmpty(negativeName) ? name + " -" : negativeName;
            this.elementType = elementType;
        }
    }

    /// <summary>
    /// What a poll found. success is false unless the host has put an element on a controller
    /// with Controller.SetElementDown (stand-in only).
    /// </summary>
    public struct ControllerPollingInfo
    {
        public bool success { get; }
        public ControllerType controllerType { get; }
        public ControllerElementType elementType { get; }
        public Pole axisPole { get; }
        public string elementIdentifierName { get; }
        public int elementIdentifierId { get; }
        public KeyCode keyboardKey { get; }
        public ControllerElementIdentifier elementIdentifier { get; }

        public ControllerPollingInfo(bool success, ControllerType controllerType, ControllerElementType elementType, Pole axisPole,
            string elementIdentifierName, int elementIdentifierId, KeyCode keyboardKey)
        {
            this.success = success;
            this.controllerType = controllerType;
            this.elementType = elementType;
            this.axisPole = axisPole;
            this.elementIdentifierName = elementIdentifierName;
            this.elementIdentifierId = elementIdentifierId;
            this.keyboardKey = keyboardKey;
            elementIdentifier = new ControllerElementIdentifier(elementIdentifierId, elementIdentifierName, null, null, elementType);
        }
    }

    public class ControllerStatusChangedEventArgs : EventArgs
    {
        public string name { get; }
        public int controllerId { get; }
        public ControllerType controllerType { get; }
        public ControllerStatusChangedEventArgs(Controller controller)
        {
            name = controller.name;
            controllerId = controller.id;
            controllerType = controller.type;
        }
    }

    public interface IControllerTemplateElement
    {
        int id { get; }
        string descriptiveName { get; }
    }

    public interface IControllerTemplateAxis : IControllerTemplateElement
    {
    }

    public interface IControllerTemplate
    {
        Guid typeGuid { get; }
        IList<IControllerTemplateElement> elements { get; }
        int GetElementTargets(ControllerElementTarget target, IList<ControllerTemplateElementTarget> results);
    }

    public struct ControllerTemplateElementTarget
    {
        public IControllerTemplateElement element { get; }
        public AxisRange axisRange { get; }

        public ControllerTemplateElementTarget(IControllerTemplateElement element, AxisRange axisRange)
        {
            this.element = element;
            this.axisRange = axisRange;
        }
    }

    /// <summary>An element of a controller, to look template targets up by.</summary>
    public class ControllerElementTarget
    {
        public int elementIdentifierId { get; }
        public AxisRange axisRange { get; }

        public ControllerElementTarget(int elementIdentifierId, AxisRange axisRange)
        {
            this.elementIdentifierId = elementIdentifierId;
            this.axisRange = axisRange;
        }

        public static implicit operator ControllerElementTarget(ActionElementMap map)
        {
            return map == null ? null : new ControllerElementTarget(map.elementIdentifierId, map.axisRange);
        }
    }

    public abstract class Controller
    {
        public abstract class Extension
        {
        }

        public class Element
        {
            public int id;
            public ControllerElementIdentifier elementIdentifier { get; }

            internal Element(ControllerElementIdentifier identifier)
            {
                id = identifier.id;
                elementIdentifier = identifier;
            }
        }

        public int id { get; }
        public string name { get; }
        public ControllerType type { get; }
        public Guid hardwareTypeGuid { get; }
        /// <summary>
        /// Only a flag here, since nothing in this stub reads it; in Rewired a disabled controller
        /// gives no input.
        /// </summary>
        public bool enabled { get; set; } = true;
        public ControllerIdentifier identifier => new ControllerIdentifier(type, id);

        readonly List<Element> elements = new List<Element>();
        readonly List<IControllerTemplate> templates = new List<IControllerTemplate>();
        readonly List<Extension> extensions = new List<Extension>();

        public IList<Element> Elements => elements.AsReadOnly();
        public IList<IControllerTemplate> Templates => templates.AsReadOnly();
        public int templateCount => templates.Count;

        int activeFrame = -1;
        float lastActiveTime = -1f;
        int changedFrame = -1;
        float lastChangedTime = -1f;
        ControllerPollingInfo pendingPoll;

        protected Controller(int id, string name, ControllerType type, Guid hardwareTypeGuid)
        {
            this.id = id;
            this.name = name;
            this.type = type;
            this.hardwareTypeGuid = hardwareTypeGuid;
        }

        /// <summary>
        /// Rewired attaches extensions for supported hardware by itself, but here the list holds
        /// only what AddExtension put in, so this gives null for any other type.
        /// </summary>
        public T GetExtension<T>() where T : Extension
        {
            foreach (Extension e in extensions) if (e is T t) return t;
            return null;
        }

        internal void AddExtension(Extension e)
        {
            extensions.Add(e);
        }

        internal string ElementName(int elementIdentifierId)
        {
            foreach (Element e in elements) if (e.id == elementIdentifierId) return e.elementIdentifier.name;
            return null;
        }

        internal void RememberElement(ControllerElementIdentifier identifier)
        {
            for (int i = 0; i < elements.Count; i++)
            {
                if (elements[i].id == identifier.id) { elements[i] = new Element(identifier); return; }
            }
            elements.Add(new Element(identifier));
        }

        /// <summary>Stand-in only: this controller was used; it counts as active from the next frame.</summary>
        public void MarkActive()
        {
            activeFrame = InputClock.NextFrame;
        }

        internal int ActiveFrame => activeFrame;

        /// <summary>
        /// Rewired updates this from real device input, but here it moves only after MarkActive or
        /// SetElementDown. It is read as Time.unscaledTime only if called on the frame activeFrame
        /// names; otherwise the older value, or -1, comes back.
        /// </summary>
        public float GetLastTimeActive()
        {
            if (activeFrame < 0) return -1f;
            if (activeFrame == InputClock.Now) return lastActiveTime = Time.unscaledTime;
            return lastActiveTime;
        }

        /// <summary>
        /// Stand-in only: an element of this controller goes down. From the next frame, for one
        /// frame, GetLastTimeAnyElementChanged equals ReInput.time.unscaledTime and
        /// PollForFirstElementDown answers this element.
        /// </summary>
        public void SetElementDown(int elementIdentifierId, string elementIdentifierName, ControllerElementType elementType = ControllerElementType.Button,
            Pole axisPole = Pole.Positive, KeyCode keyboardKey = KeyCode.None)
        {
            if (string.IsNullOrEmpty(elementIdentifierName))
                elementIdentifierName = type == ControllerType.Keyboard && keyboardKey != KeyCode.None ? keyboardKey.ToString() : "Element " + elementIdentifierId;
            pendingPoll = new ControllerPollingInfo(true, type, elementType, axisPole, elementIdentifierName, elementIdentifierId, keyboardKey);
            RememberElement(pendingPoll.elementIdentifier);
            changedFrame = InputClock.NextFrame;
            MarkActive();
        }

        /// <summary>
        /// Works like GetLastTimeActive, starting from the frame SetElementDown set, instead of
        /// from real element changes on the device.
        /// </summary>
        public float GetLastTimeAnyElementChanged()
        {
            if (changedFrame < 0) return -1f;
            if (changedFrame == InputClock.Now) return lastChangedTime = Time.unscaledTime;
            return lastChangedTime;
        }

        /// <summary>
        /// Rewired polls the hardware itself, but this answers only on the frame SetElementDown
        /// marked; on every other frame it gives a default value with success false.
        /// </summary>
        public ControllerPollingInfo PollForFirstElementDown()
        {
            if (changedFrame == InputClock.Now && pendingPoll.success) return pendingPoll;
            return default(ControllerPollingInfo);
        }
    }

    public sealed class Keyboard : Controller
    {
        internal Keyboard() : base(0, "Keyboard", ControllerType.Keyboard, Guid.Empty) { }
    }

    public sealed class Mouse : Controller
    {
        internal Mouse() : base(0, "Mouse", ControllerType.Mouse, Guid.Empty) { }
    }

    public sealed class Joystick : Controller
    {
        internal Joystick(int id, string name, Guid hardwareTypeGuid) : base(id, name, ControllerType.Joystick, hardwareTypeGuid) { }
    }

    public sealed class CustomController : Controller
    {
        internal CustomController(int id, string name) : base(id, name, ControllerType.Custom, Guid.Empty) { }
    }
}

namespace Rewired.ControllerExtensions
{
    /// <summary>The light bar of a DualShock 4, kept as state.</summary>
    public sealed class DualShock4Extension : Rewired.Controller.Extension
    {
        public UnityEngine.Color lightColor { get; private set; }
        public bool isLightFlashing { get; private set; }
        public float lightFlashOnTime { get; private set; }
        public float lightFlashOffTime { get; private set; }

        public void SetLightColor(UnityEngine.Color color) { lightColor = color; }

        public void SetLightFlash(float flashOnDuration, float flashOffDuration)
        {
            isLightFlashing = true;
            lightFlashOnTime = flashOnDuration;
            lightFlashOffTime = flashOffDuration;
        }

        public void StopLightFlash() { isLightFlashing = false; }
    }
}
