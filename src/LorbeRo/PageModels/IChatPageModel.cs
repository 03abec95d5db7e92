/*
 * Contract for a chat view model: a bindable message collection and outgoing text, a send command,
 * the initial load, a subscription to new messages and a handler for each one.
 */
using System;
using System.Threading.Tasks;
using LorbeRo.Models.ChatModels;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace LorbeRo.PageModels
{
    public interface IChatPageModel
    {
        ObservableCollection<ChatMessage> Messages { get; set; }
        String OutGoingText { get; set; }

        Command SendMessageCommand { get; }

        Task InitChat();
        void SubscribeToNewMessage();
        Task OnGetNewMessage(ChatMessage message);

    }
}
