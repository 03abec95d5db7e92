/*
 * Adds nothing to BaseMessage, so it carries only Message text.
 */
namespace LorbeRo.Messages.Dialog
{
    public class SuccessMessage : BaseMessage
    {
    }
}
