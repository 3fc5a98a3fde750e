/*
 * ChatView is a chat control that exposes bindable collections, commands and titles, and switches
 * between a recent-messages panel and a single conversation panel. Selecting a conversation runs
 * selectedConversationChanged, which, while IsBackButtonVisible is true, hides one panel and shows
 * the other. The back command reverses this and clears the selection after a short delay. Typed
 * text is kept in TextToSend and handed to the bound SendCommand through InternalSendCommand,
 * which then empties it. MessageTemplateSelector chooses the incoming or outgoing template for
 * each message by its Direction.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace PrisaRix.Xaml.Controls.Chat;

public partial class ChatView : ContentView
{
    /// <summary>
    /// Conversations and SelectedConversation are TwoWay, so changes made inside the control flow
    /// back to the binding source; the other properties are not TwoWay.
    /// </summary>
    public static BindableProperty ConversationsProperty = BindableProperty.Create(nameof(Conversations), typeof(ObservableCollection<Conversation>), typeof(ChatView), defaultBindingMode: BindingMode.TwoWay);

    public static BindableProperty MessagesProperty = BindableProperty.Create(nameof(Messages), typeof(ObservableCollection<Message>), typeof(ChatView), defaultBindingMode: BindingMode.OneWay);

    public static BindableProperty ContactsProperty = BindableProperty.Create(nameof(Contacts), typeof(ObservableCollection<MessageContact>), typeof(ChatView), defaultBindingMode: BindingMode.OneWay);

    public static BindableProperty SelectedConversationCommandProperty = BindableProperty.Create(nameof(SelectedConversationCommand), typeof(Command), typeof(ChatView), defaultBindingMode: BindingMode.OneWay);

    /// <summary>
    /// The propertyChanged callback runs for every change to SelectedConversation, including
    /// changes made by bindings, which call SetValue directly and never go through the CLR setter
    /// below.
    /// </summary>
    public static BindableProperty SelectedConversationProperty = BindableProperty.Create(nameof(SelectedConversation), typeof(Conversation), typeof(ChatView), defaultBindingMode: BindingMode.TwoWay, propertyChanged: selectedConversationChanged);

    public static BindableProperty SendCommandProperty = BindableProperty.Create(nameof(SendCommand), typeof(Command), typeof(ChatView), defaultBindingMode: BindingMode.OneWay);

    public static BindableProperty NewMessageCommandProperty = BindableProperty.Create(nameof(NewMessageCommand), typeof(Command), typeof(ChatView), defaultBindingMode: BindingMode.OneWay);

    /// <summary>
    /// Changing UserId writes a static field on Message through currentUserChanged, so the value is
    /// shared by all messages rather than held per control.
    /// </summary>
    public static BindableProperty UserIdProperty = BindableProperty.Create(nameof(UserId), typeof(string), typeof(ChatView), defaultBindingMode: BindingMode.OneWay, propertyChanged: currentUserChanged);

    /// <summary>
    /// The three titles are OneTime, so they are read once when the binding is applied and later
    /// changes to the source are not picked up.
    /// </summary>
    public static BindableProperty NewMessageTitleProperty = BindableProperty.Create(nameof(NewMessageTitle), typeof(string), typeof(ChatView), defaultBindingMode: BindingMode.OneTime);

    public static BindableProperty RecentMessagesTitleProperty = BindableProperty.Create(nameof(RecentMessagesTitle), typeof(string), typeof(ChatView), defaultBindingMode: BindingMode.OneTime);

    public static BindableProperty BackButtonTitleProperty = BindableProperty.Create(nameof(BackButtonTitle), typeof(string), typeof(ChatView), defaultBindingMode: BindingMode.OneTime);

    public static BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ChatView));
    public static BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ChatView));

    public ObservableCollection<Conversation> Conversations
    {
        get => (ObservableCollection<Conversation>)GetValue(ConversationsProperty);
        // The Equals guard skips SetValue and the notification when the same instance is assigned
        // again; this setter runs only for assignments made in code, not for binding updates.
        set
        {
            if (Equals(Conversations, value)) return;
            SetValue(ConversationsProperty, value);
            OnPropertyChanged();
        }
    }

    public ObservableCollection<Message> Messages
    {
        get => (ObservableCollection<Message>)GetValue(MessagesProperty);
        set
        {
            if (Equals(Messages, value)) return;
            SetValue(MessagesProperty, value);
            OnPropertyChanged();
        }
    }

    public ObservableCollection<MessageContact> Contacts
    {
        get => (ObservableCollection<MessageContact>)GetValue(ContactsProperty);
        set
        {
            if (Equals(Contacts, value)) return;
            SetValue(ContactsProperty, value);
            OnPropertyChanged();
        }
    }

    public Command SelectedConversationCommand
    {
        get => (Command)GetValue(SelectedConversationCommandProperty);
        set
        {
            if (Equals(SelectedConversationCommand, value)) return;
            SetValue(SelectedConversationCommandProperty, value);
            OnPropertyChanged();
        }
    }

    public Conversation SelectedConversation
    {
        get => (Conversation)GetValue(SelectedConversationProperty);
        set
        {
            if (Equals(SelectedConversation, value)) return;
            SetValue(SelectedConversationProperty, value);
            // HasSelectedConversation is computed from SelectedConversation and has no stored
            // value, so it is notified here and again in selectedConversationChanged.
            OnPropertyChanged(nameof(HasSelectedConversation));
            OnPropertyChanged();
        }
    }

    public Command SendCommand
    {
        get => (Command)GetValue(SendCommandProperty);
        set
        {
            if (Equals(SendCommand, value)) return;
            SetValue(SendCommandProperty, value);
            // Raising InternalSendCommand makes bindings re-read its getter, which builds a new
            // Command.
            OnPropertyChanged(nameof(InternalSendCommand));
            OnPropertyChanged();
        }
    }

    public Command NewMessageCommand
    {
        get => (Command)GetValue(NewMessageCommandProperty);
        set
        {
            if (Equals(NewMessageCommand, value)) return;
            SetValue(NewMessageCommandProperty, value);
            OnPropertyChanged(nameof(InternalAddNewMessageCommand));
            OnPropertyChanged();
        }
    }

    public string UserId
    {
        get => (string)GetValue(UserIdProperty);
        set
        {
            if (string.Equals(UserId, value, StringComparison.Ordinal)) return;
            SetValue(UserIdProperty, value);
            OnPropertyChanged();
        }
    }

    public string NewMessageTitle
    {
        get => (string)GetValue(NewMessageTitleProperty);
        set
        {
            if (string.Equals(NewMessageTitle, value, StringComparison.Ordinal)) return;
            SetValue(NewMessageTitleProperty, value);
            OnPropertyChanged();
        }
    }

    public string RecentMessagesTitle
    {
        get => (string)GetValue(RecentMessagesTitleProperty);
        set
        {
            if (string.Equals(RecentMessagesTitle, value, StringComparison.Ordinal)) return;
            SetValue(RecentMessagesTitleProperty, value);
            OnPropertyChanged();
        }
    }

    public string BackButtonTitle
    {
        get => (string)GetValue(BackButtonTitleProperty);
        set
        {
            if (string.Equals(BackButtonTitle, value, StringComparison.Ordinal)) return;
            SetValue(BackButtonTitleProperty, value);
            OnPropertyChanged();
        }
    }

    public bool IsRefreshing
    {
        get => (bool)GetValue(IsRefreshingProperty);
        set
        {
            if (IsRefreshing == value)
                return;
            SetValue(IsRefreshingProperty, value);
            OnPropertyChanged();
        }
    }
    public ICommand RefreshCommand
    {
        get => (ICommand)GetValue(RefreshCommandProperty);
        set
        {
            if (Equals(RefreshCommand, value)) return;
            SetValue(RefreshCommandProperty, value);
            OnPropertyChanged();
        }
    }

    private bool isBackButtonVisible;
    public bool IsBackButtonVisible
    {
        get => isBackButtonVisible;
        set
        {
            if (isBackButtonVisible == value) return;
            isBackButtonVisible = value;
            OnPropertyChanged();
        }
    }

    private string textToSend;
    public string TextToSend
    {
        get => textToSend;
        set
        {
            if (string.Equals(textToSend, value, StringComparison.Ordinal)) return;
            textToSend = value;
            // Every edit of the text also re-raises InternalSendCommand, so its bindings are
            // refreshed while the user types.
            OnPropertyChanged(nameof(InternalSendCommand));
            OnPropertyChanged();
        }
    }

    private double lastWidth;
    private double lastHeigth;


    public bool HasSelectedConversation
    {
        get
        {
            return SelectedConversation != null;
        }
    }

    /// <summary>
    /// Each read creates a new Command. Executing it passes the current TextToSend to SendCommand
    /// and then clears the text to an empty string; the text is cleared even when SendCommand is
    /// null.
    /// </summary>
    public ICommand InternalSendCommand => new Command(() =>
    {
        SendCommand?.Execute(TextToSend);
        TextToSend = "";
    });

    public ICommand InternalAddNewMessageCommand => new Command(() =>
    {
        NewMessageCommand?.Execute(null);
    });

    /// <summary>
    /// The back command acts only while the conversation panel is visible. It shows the list first,
    /// waits 200 ms, then clears the selection; the resulting null change in
    /// selectedConversationChanged finds the panels already in the list state.
    /// </summary>
    public ICommand InternalBackButtonCommand => new Command(async () =>
    {
        if (conversation.IsVisible)
        {
            conversation.IsVisible = false;
            recentMessages.IsVisible = true;
            await Task.Delay(200);
            SelectedConversation = null;
        }
    });

    public ChatView()
	{
		InitializeComponent();

        // Conversations and Messages start as empty collections; Contacts keeps its default of
        // null until a value is bound or set.
        Conversations = new();
        Messages = new();

        // selfBinding takes the control itself as BindingContext, so bindings inside it resolve
        // against ChatView's own properties and not against the page's context.
        selfBinding.BindingContext = this;

        IsBackButtonVisible = true;
        OnPropertyChanged(nameof(IsBackButtonVisible));
        // The control starts on the recent-messages list with the conversation panel hidden, the
        // same state that a null selection produces.
        recentMessages.IsVisible = true;
        conversation.IsVisible = false;
    }
    private static void selectedConversationChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // The callback is registered only on ChatView's property, so the cast matches the bindable
        // object it receives.
        var chatview = bindable as ChatView;
        chatview.OnPropertyChanged(nameof(HasSelectedConversation));
        // Panels are switched only while IsBackButtonVisible is true. For example, selecting a
        // conversation hides recentMessages and shows conversation, and setting null does the
        // reverse; when the flag is false, both panels keep their current visibility.
        if (chatview.IsBackButtonVisible)
        {
            if (newValue is null)
            {
                chatview.recentMessages.IsVisible = true;
                chatview.conversation.IsVisible = false;
            }
            else
            {
                chatview.recentMessages.IsVisible = false;
                chatview.conversation.IsVisible = true;
            }
        }
    }
    private void RefreshView_Refreshing(object sender, EventArgs e)
    {
        // The handler acts only when the sender is a RefreshView. It runs RefreshCommand and turns
        // the spinner off as soon as Execute returns. The IsRefreshing bindable property is not
        // changed here.
        var refreshControl = sender as RefreshView;
        if (refreshControl is not null)
        {
            RefreshCommand?.Execute(null);
            refreshControl.IsRefreshing = false;
        }
    }
    private static void currentUserChanged(BindableObject bindable, object oldValue, object newValue)
    {
        // A null UserId sets Message.currentUserId to null, because of the null-conditional
        // ToString.
        if (bindable is ChatView)
            Message.currentUserId = newValue?.ToString();
    }
}

public class MessageTemplateSelector : DataTemplateSelector
{
    public DataTemplate IncomingMessageTemplate { get; set; }
    public DataTemplate OutgoingMessageTemplate { get; set; }

    /// <summary>
    /// The template is chosen from Message.Direction. A null item, an item that is not a Message,
    /// or any direction other than Incoming or Outgoing falls through to the null return.
    /// </summary>
    protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
    {
        var message = item as Message;

        if (message is not null)
        {
            if(message.Direction == MessageDirection.Incoming)
                return IncomingMessageTemplate; 
            else if (message.Direction == MessageDirection.Outgoing)
                return OutgoingMessageTemplate;
        }

        return null;
    }
}
