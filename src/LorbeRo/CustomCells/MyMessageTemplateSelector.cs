/*
 * Chooses the list cell layout for each chat message, giving incoming messages the incoming cell
 * and other chat messages the outgoing cell.
 */
using Xamarin.Forms;
using LorbeRo.Models.ChatModels;

namespace LorbeRo.CustomCells {
    internal class MyMessageTemplateSelector : DataTemplateSelector {
        
        private readonly DataTemplate incomingDataTemplate;
        private readonly DataTemplate outgoingDataTemplate;

        /// <summary>
        /// Both templates are built once here, and every selection call returns one of these same
        /// instances.
        /// </summary>
        public MyMessageTemplateSelector () {
            incomingDataTemplate = new DataTemplate(typeof(IncomingMessageViewCell));
            outgoingDataTemplate = new DataTemplate(typeof(OutgoingMessageViewCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container) {

            var messageModel = item as ChatMessage;
            // A null item or one that is not a ChatMessage gets no template.
            if (messageModel == null) {
                return null;
            }

            if (messageModel.IsIncoming) {
                return incomingDataTemplate;
            }
            return outgoingDataTemplate;
        }
    }
}
