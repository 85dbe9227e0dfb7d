// Stand-in for Rewired's controller maps (ControllerMap, ActionElementMap, ElementAssignment), kept in memory, written from how src/ calls them.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public struct ElementAssignment
    {
        public ControllerType type;
        public ControllerElementType elementType;
        public int elementIdentifierId;
        public AxisRange axisRange;
        public KeyCode keyboardKey;
        public ModifierKeyFlags modifierKeyFlags;
        public int actionId;
        public Pole axisContribution;
        public bool invert;
        public int elementMapId;

        public ElementAssignment(ControllerType type, ControllerElementType elementType, int elementIdentifierId, AxisRange axisRange,
            KeyCode keyboardKey, ModifierKeyFlags modifierKeyFlags, int actionId, Pole axisContribution, bool invert, int elementMapId)
        {
            this.type = type;
            this.elementType = elementType;
            this.elementIdentifierId = elementIdentifierId;
            this.axisRange = axisRange;
            this.keyboardKey = keyboardKey;
            this.modifierKeyFlags = modifierKeyFlags;
            this.actionId = actionId;
            this.axisContribution = axisContribution;
            this.invert = invert;
            this.elementMapId = elementMapId;
        }
    }

    public class ActionElementMap
    {
        static int nextId = 1;

        public int id { get; private set; }
        public int actionId { get; internal set; }
        public ControllerElementType elementType { get; internal set; }
        public int elementIdentifierId { get; internal set; }
        public int elementIndex { get; internal set; }
        public string elementIdentifierName { get; internal set; }
        public AxisRange axisRange { get; set; }
        public Pole axisContribution { get; set; }
        public AxisType axisType { get; internal set; }
        public KeyCode keyCode { get; set; }
        public ModifierKeyFlags modifierKeyFlags { get; set; }
        public bool invert { get; set; }
        public bool enabled { get; set; } = true;
        public ControllerMap controllerMap { get; internal set; }

        internal ActionElementMap() { id = nextId++; }

        internal ActionElementMap Clone(ControllerMap owner)
        {
            var c = (ActionElementMap)MemberwiseClone();
            c.controllerMap = owner;
            return c;
        }

        internal void Assign(ElementAssignment a, string name)
        {
            actionId = a.actionId;
            elementType = a.elementType;
            elementIdentifierId = a.elementIdentifierId;
            elementIndex = a.elementIdentifierId;
            elementIdentifierName = name;
            keyCode = a.keyboardKey;
            modifierKeyFlags = a.modifierKeyFlags;
            axisContribution = a.axisContribution;
            invert = a.invert;
            if (a.elementType == ControllerElementType.Axis)
            {
                axisRange = a.axisRange;
                axisType = a.axisRange == AxisRange.Full ? AxisType.Normal : AxisType.Split;
            }
            else
            {
                axisRange = AxisRange.Positive;
                axisType = AxisType.None;
            }
        }
    }

    /// <summary>The bindings of one controller in one map category, in memory.</summary>
    public class ControllerMap
    {
        static int nextId = 1;

        readonly List<ActionElementMap> elementMaps = new List<ActionElementMap>();

        public int id { get; private set; }
        public int categoryId { get; internal set; }
        public string categoryName { get; internal set; }
        public int layoutId { get; internal set; }
        public ControllerType controllerType { get; internal set; }
        public int controllerId { get; internal set; }
        public Controller controller { get; internal set; }
        public bool enabled { get; set; } = true;

        internal IList<ActionElementMap> AllMaps => elementMaps.AsReadOnly();

        internal ControllerMap(Controller controller, int categoryId, string categoryName)
        {
            id = nextId++;
            this.controller = controller;
            controllerType = controller.type;
            controllerId = controller.id;
            this.categoryId = categoryId;
            this.categoryName = categoryName;
        }

        internal List<ActionElementMap> Snapshot()
        {
            var copy = new List<ActionElementMap>();
            foreach (ActionElementMap m in elementMaps) copy.Add(m.Clone(this));
            return copy;
        }

        internal void Restore(List<ActionElementMap> maps)
        {
            elementMaps.Clear();
            foreach (ActionElementMap m in maps) elementMaps.Add(m.Clone(this));
        }

        public IEnumerable<ActionElementMap> ElementMapsWithAction(int actionId)
        {
            foreach (ActionElementMap m in elementMaps.ToArray())
                if (m.actionId == actionId) yield return m;
        }

        public ActionElementMap[] GetElementMapsWithAction(int actionId)
        {
            return elementMaps.FindAll(m => m.actionId == actionId).ToArray();
        }

        internal ActionElementMap GetFirstElementMapWithAction(int actionId)
        {
            return elementMaps.Find(m => m.actionId == actionId);
        }

        internal ActionElementMap GetElementMap(int elementMapId)
        {
            return elementMaps.Find(m => m.id == elementMapId);
        }

        public bool ReplaceOrCreateElementMap(ElementAssignment elementAssignment)
        {
            return ReplaceOrCreateElementMap(elementAssignment, out _);
        }

        /// <summary>
        /// Replaces the element map whose id is elementAssignment.elementMapId, or adds a new one
        /// when that id is not in this map (-1).
        /// </summary>
        public bool ReplaceOrCreateElementMap(ElementAssignment elementAssignment, out ActionElementMap result)
        {
            string name = null;
            // Element names come from the KeyCode name for a keyboard key, then the controller,
            // then "Element n" as a last resort, whereas Rewired names elements from its
            // controller definitions.
            if (elementAssignment.keyboardKey != KeyCode.None && controllerType == ControllerType.Keyboard)
                name = elementAssignment.keyboardKey.ToString();
            if (name == null && controller != null) name = controller.ElementName(elementAssignment.elementIdentifierId);
            if (name == null) name = "Element " + elementAssignment.elementIdentifierId;

            result = elementAssignment.elementMapId >= 0 ? GetElementMap(elementAssignment.elementMapId) : null;
            if (result == null)
            {
                result = new ActionElementMap { controllerMap = this };
                elementMaps.Add(result);
            }
            result.Assign(elementAssignment, name);
            return true;
        }

        public bool DeleteElementMap(int elementMapId)
        {
            return elementMaps.RemoveAll(m => m.id == elementMapId) > 0;
        }
    }
}
