/*
 * Keeps a chat's participants and messages in observable collections and, whenever either
 * collection changes, raises PropertyChanged for the display properties derived from it, so bound
 * views re-read them.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace PrisaRix.Xaml.Controls.Chat;

public class Conversation : INotifyPropertyChanged
{
    public ObservableCollection<MessageContact> Users { get; }

    public Conversation()
    {
        Users = new ObservableCollection<MessageContact>();
        // The getter-only property keeps this handler on the only list Users will ever hold.
        Users.CollectionChanged += _users_CollectionChanged;

        Messages = new ObservableCollection<Message>();
        Messages.CollectionChanged     += Messages_CollectionChanged;
    }
    private void Messages_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        PropertyChanged?.Invoke(this, new ("LastMessage"));
        PropertyChanged?.Invoke(this, new ("LastMessageTime"));
    }

    private void _users_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        PropertyChanged?.Invoke(this, new ("UserString"));
        PropertyChanged?.Invoke(this, new ("UserIcon"));
    }

    /// <summary>
    /// Names joined with a spaced comma, e.g. "Ann" and "Bo" give "Ann , Bo".
    /// </summary>
    public string UserString
        => Users.Count > 0 ? string.Join(" , ", Users.Select(x => x.Name)) : "";

    public string UserIcon
        => Users.Count > 0 ? Users[0].Icon : "";

    public string LastMessage
        => Messages.Count > 0 ? Messages.Last().Text : "";

    /// <summary>
    /// With no messages this is the current time, so each read returns a new value.
    /// </summary>
    public DateTime LastMessageTime
         => Messages.Count > 0 ? Messages.Last().TimeAdded : DateTime.Now;



    public ObservableCollection<Message> Messages { get; }

    public event PropertyChangedEventHandler PropertyChanged;
}
