/*
 * Picks a template per chat item with the same sender-id test as Message.Direction.
 */
using Microsoft.Maui.Controls;
namespace PrisaRix.Xaml.Controls.Chat
{
    internal class MessageTemplateSelector : DataTemplateSelector
    {
        public DataTemplate IncomingMessageTemplate { get; set; }
        public DataTemplate OutgoingMessageTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var messageData = item as Message;
            if (messageData == null)
            {              
                // Items that are not a Message get no template.
                return null;
            }
            // Example: with currentUserId "7", SenderId 7 gives "7", which is equal, so the
            // outgoing template is used.
            return messageData.SenderId.ToString() != Message.currentUserId ? IncomingMessageTemplate : OutgoingMessageTemplate;
        }
    }
}
