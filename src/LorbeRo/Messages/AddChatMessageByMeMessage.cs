/*
 * Message type that carries one ChatMessage object alongside the inherited Message text.
 */
using TaltaRex.Models.TaskModels;
using LorbeRo.Models.ChatModels;

namespace LorbeRo.Messages
{
    public class AddChatMessageByMeMessage : BaseMessage
    {
        public ChatMessage ChatMessage { get; set; }
    }
}
