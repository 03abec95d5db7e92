/*
 * Carries one ChatMessage object together with the inherited Message text.
 */
using TaltaRex.Models.TaskModels;
using LorbeRo.Models.ChatModels;

namespace LorbeRo.Messages
{
    public class OnGetNewChatMessageMessage : BaseMessage
    {
        public ChatMessage ChatMessage { get; set; }
    }
}
