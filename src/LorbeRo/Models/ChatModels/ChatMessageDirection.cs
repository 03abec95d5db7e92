/*
 * Message direction codes start at 1, so 0 matches no defined value.
 */
namespace LorbeRo.Models.ChatModels
{
    //Направления сообщений
    public enum ChatMessageDirection
    {
        Incoming=1,
        Outgoing=2
    }
}
