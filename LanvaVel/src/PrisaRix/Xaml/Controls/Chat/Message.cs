/*
 * Chat message data; Direction compares the sender id, as text, with one id shared by all messages
 * to tell outgoing from incoming.
 */
using System;

namespace PrisaRix.Xaml.Controls.Chat
{
    public class Message
    {
        public int Id { get; set; }
        public string SenderName { get; set; }
        public int SenderId { get; set; }
        public int ReceiverId { get; set; }
        public string Text { get; set; }
        public DateTime TimeAdded { get; set; }
        public bool Readed { get; set; }
        public bool Sent { get; set; }
        /// <summary>
        /// Read here and by MessageTemplateSelector; while null, every message counts as incoming,
        /// since SenderId.ToString() never equals null.
        /// </summary>
        internal static string currentUserId;

        /// <summary>
        /// Outgoing when the current user sent it, otherwise incoming.
        /// </summary>
        public MessageDirection Direction => SenderId.ToString() != currentUserId ? MessageDirection.Incoming : MessageDirection.Outgoing;
    }

    public enum MessageDirection { Incoming, Outgoing }
}
