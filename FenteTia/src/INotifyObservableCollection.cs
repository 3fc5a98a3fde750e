/*
 * Contract for collections that raise an event when a property of one of their items changes.
 */
using System.ComponentModel;

namespace FenteTia
{
    public interface INotifyObservableCollection
    {
        event ItemPropertyChangedEventHandler ItemPropertyChanged;
    }

    public delegate void ItemPropertyChangedEventHandler(object item, PropertyChangedEventArgs e);
}
