// Stand-in for Rewired's enums and small value types (AxisRange, Pole, ControllerType …), written from how src/ calls them.
using System;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard = 0,
        Mouse = 1,
        Joystick = 2,
        Custom = 20
    }

    public enum AxisRange
    {
        Full = 0,
        Positive = 1,
        Negative = 2
    }

    public enum Pole
    {
        Positive = 0,
        Negative = 1
    }

    public enum AxisType
    {
        None = 0,
        Normal = 1,
        Split = 2
    }

    public enum ControllerElementType
    {
        Axis = 0,
        Button = 1,
        CompoundElement = 2
    }

    public enum InputActionType
    {
        Axis = 0,
        Button = 1
    }

    [Flags]
    public enum ModifierKeyFlags
    {
        None = 0,
        Control = 1,
        Alt = 2,
        Shift = 4,
        Command = 8
    }
}
