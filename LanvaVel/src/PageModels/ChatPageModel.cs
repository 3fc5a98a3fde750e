/*
 * Fetches the users and the messages from App.Model.Proxy and rebuilds the contact list and the
 * conversations, one per counterpart id. Across a reload, the selected conversation is restored by
 * that counterpart's id, because every reload builds new Conversation objects. ViewIsAppearing
 * subscribes to the notifications and ViewIsDisappearing unsubscribes, so the reload on a
 * NewMessage notice runs only while the page is shown. A sent message is added to the selected
 * conversation only when the server returns it.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using FreshMvvm.Maui;
using FenteTia.Models;
using FenteTia.Notifications;
using PrisaRix.Xaml.Controls.Chat;

namespace LanvaVel.PageModels
{
    /// <summary>
    /// Messages between the users: one conversation per person the user wrote to or heard from. A
    /// new message starts by picking a contact; a NewMessage notification reloads the conversations.
    /// Messages go to users only, so the station and department lists stay empty.
    /// </summary>
    internal class ChatPageModel : FreshBasePageModel
    {
        /// <summary>
        /// A whole new collection passed to the setter notifies bindings, but LoadMessagesAsync
        /// clears and refills this same instance instead.
        /// </summary>
        private ObservableCollection<Conversation> _conversations = new();
        public ObservableCollection<Conversation> Conversations
        {
            get => _conversations;
            set => SetProperty(ref _conversations, value);
        }

        /// <summary>
        /// Filled as a copy of Users on each load, and read by the contact picker.
        /// </summary>
        public ObservableCollection<MessageContact> Contacts { get; } = new();
        public ObservableCollection<MessageContact> Users { get; } = new();
        public ObservableCollection<MessageContact> Departments { get; } = new();
        public ObservableCollection<MessageContact> Stations { get; } = new();

        private Conversation _selectedConversation;
        public Conversation SelectedConversation
        {
            get => _selectedConversation;
            set => SetProperty(ref _selectedConversation, value);
        }

        private MessageContact _selectedContact;
        public MessageContact SelectedContact
        {
            get => _selectedContact;
            set => SetProperty(ref _selectedContact, value);
        }

        private bool _isContactSelectionVisible;
        public bool IsContactSelectionVisible
        {
            get => _isContactSelectionVisible;
            set => SetProperty(ref _isContactSelectionVisible, value);
        }

        public ICommand LoadMessagesCommand { get; }
        /// <summary>
        /// The message text arrives as the command parameter, and any parameter that is not a
        /// string reaches SendAsync as null and is dropped.
        /// </summary>
        public Command SendCommand { get; }
        public Command NewMessageCommand { get; }
        public ICommand ContactSelectionCommand { get; }

        public ChatPageModel()
        {
            LoadMessagesCommand = new Command(async () => await LoadMessagesAsync());
            SendCommand = new Command(async text => await SendAsync(text as string));
            NewMessageCommand = new Command(() => IsContactSelectionVisible = true);
            // The parameter is ignored and SelectedContact is read instead, so the picker's
            // binding must set SelectedContact before the command runs.
            ContactSelectionCommand = new Command(_ => OpenConversation(SelectedContact));
        }

        protected override async void ViewIsAppearing()
        {
            // Outgoing messages are the ones this user sent.
            Message.currentUserId = App.Model.LoggedInUser?.id.ToString();
            // Opening the page counts every message as read, so the unread count is reset before
            // the reload.
            App.Model.NumberOfUnreadMessages = 0;
            // A Notifications object that is still null here is not subscribed until the page
            // appears again.
            if (App.Model.Notifications != null)
                App.Model.Notifications.FenleViaNotificationReceived += Notifications_FenleViaNotificationReceived;
            await LoadMessagesAsync();
        }

        protected override void ViewIsDisappearing()
        {
            if (App.Model.Notifications != null)
                App.Model.Notifications.FenleViaNotificationReceived -= Notifications_FenleViaNotificationReceived;
        }

        private async void Notifications_FenleViaNotificationReceived(object sender, FenleViaNotifications.FenleViaNotificationReceivedEventArgs data)
        {
            // Only NewMessage notices trigger a reload, and it goes through DispatchAsync because
            // it clears and refills bound collections.
            if (data.NotificationType == NotifyTypes.NewMessage)
                await DispatchAsync(async () => await LoadMessagesAsync());
        }

        /// <summary>
        /// Reads the contacts (the other users) and the user's messages, and groups the messages by
        /// the other side.
        /// </summary>
        private async Task LoadMessagesAsync()
        {
            // Any failure, even partway through refilling, is swallowed without an alert, leaving
            // the lists as far as they got.
            try
            {
                // With no logged-in user, me is 0, and messages are grouped as if the user's id
                // were 0.
                var me = App.Model.LoggedInUser?.id ?? 0;
                // A null reply from the server is treated as an empty list.
                var users = await App.Model.Proxy.GetUsersAsync(UserType.ALL) ?? [];
                var messages = await App.Model.Proxy.GetMessagesAsync<Message>() ?? [];

                Users.Clear();
                foreach (var user in users.Where(u => u.id != me))
                    Users.Add(new MessageContact { Id = user.id, Name = user.FullName, Icon = "\uf007", Info = user });
                Contacts.Clear();
                foreach (var contact in Users)
                    Contacts.Add(contact);

                // The counterpart's id is kept because Conversations.Clear drops the old objects
                // that the selection points to.
                var selectedWith = SelectedConversation?.Users.FirstOrDefault()?.Id;
                Conversations.Clear();
                // The key is always the other side: with me = 5, messages 5→9 and 9→5 both get key
                // 9 and land in one conversation.
                foreach (var group in messages.GroupBy(m => m.SenderId == me ? m.ReceiverId : m.SenderId))
                {
                    var conversation = new Conversation();
                    // A counterpart missing from Users gets a new contact, named from the
                    // SenderName of the group's first message.
                    conversation.Users.Add(Users.FirstOrDefault(u => u.Id == group.Key)
                        ?? new MessageContact { Id = group.Key, Name = group.First(m => m.SenderId == group.Key || m.ReceiverId == group.Key).SenderName, Icon = "\uf007" });
                    foreach (var message in group.OrderBy(m => m.TimeAdded))
                        conversation.Messages.Add(message);
                    Conversations.Add(conversation);
                }
                // When the counterpart has no conversation after the reload, the previous object
                // stays selected.
                if (selectedWith != null)
                    SelectedConversation = Conversations.FirstOrDefault(c => c.Users.FirstOrDefault()?.Id == selectedWith) ?? SelectedConversation;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>The conversation with this contact, started when there is none yet.</summary>
        private void OpenConversation(MessageContact contact)
        {
            if (contact == null)
                return;
            // Matched by the first user's id, the same key the grouping uses.
            var conversation = Conversations.FirstOrDefault(c => c.Users.FirstOrDefault()?.Id == contact.Id);
            if (conversation == null)
            {
                conversation = new Conversation();
                conversation.Users.Add(contact);
                // A new conversation goes to the top and exists only locally until a message is
                // sent and a reload returns it from the server.
                Conversations.Insert(0, conversation);
            }
            IsContactSelectionVisible = false;
            // Clearing the selection lets the same contact be picked again later.
            SelectedContact = null;
            SelectedConversation = conversation;
        }

        private async Task SendAsync(string text)
        {
            var to = SelectedConversation?.Users.FirstOrDefault();
            if (to == null || string.IsNullOrWhiteSpace(text))
                return;
            try
            {
                var sent = await App.Model.Proxy.SendMessageAsync(new Message { ReceiverId = to.Id, Text = text });
                // Only the message the server returns is added, and a null reply means it was not
                // sent.
                if (sent != null)
                    SelectedConversation.Messages.Add(sent);
                else
                    await DisplayAlert("KALYPSO", L10n.Localize("MessageNotSent"), L10n.Localize("OK"));
            }
            catch (Exception)
            {
            }
        }
    }
}
