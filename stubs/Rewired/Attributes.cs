// Stand-in for Rewired's generated-constants attributes (Rewired.Dev), written from how src/RewiredConsts uses them.
using System;

namespace Rewired.Dev
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ActionIdFieldInfoAttribute : Attribute
    {
        public string categoryName;
        public string friendlyName;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class PlayerIdFieldInfoAttribute : Attribute
    {
        public string friendlyName;
    }
}
