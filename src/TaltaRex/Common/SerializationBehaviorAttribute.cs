using System;

namespace TaltaRex.Common
{
    /// <summary>
    /// Marks a field with its serialization behaviour.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SerializationBehaviorAttribute : Attribute
    {
        public SerializationBehaviorEnum Behavior { get; }

        public SerializationBehaviorAttribute(SerializationBehaviorEnum behavior)
        {
            Behavior = behavior;
        }
    }
}
