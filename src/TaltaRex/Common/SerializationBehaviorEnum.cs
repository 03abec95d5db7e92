namespace TaltaRex.Common
{
    /// <summary>
    /// How a member marked with SerializationBehaviorAttribute is treated on serialization.
    /// </summary>
    public enum SerializationBehaviorEnum
    {
        IgnoreSerializationAndRepair
    }
}
