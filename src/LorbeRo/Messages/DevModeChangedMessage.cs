/*
 * Empty BaseMessage subclass that carries only the inherited Message string.
 */
namespace LorbeRo.Messages
{
    public class DevModeChangedMessage : BaseMessage
    {
    }
}
