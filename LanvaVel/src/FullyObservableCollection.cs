using System.Collections.ObjectModel;
using System.ComponentModel;

namespace LanvaVel
{
    /// <summary>
    /// An ObservableCollection that also tells when a property of one of its items changes
    /// (ItemPropertyChanged), so a total can follow an edit inside a line.
    /// </summary>
    public class FullyObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        public event EventHandler<ItemPropertyChangedEventArgs> ItemPropertyChanged;

        public FullyObservableCollection()
        {
        }

        /// <summary>
        /// A null source gives an empty collection.
        /// </summary>
        public FullyObservableCollection(IEnumerable<T> items) : base(items ?? Enumerable.Empty<T>())
        {
            foreach (var item in Items)
                Subscribe(item);
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            Subscribe(item);
        }

        protected override void RemoveItem(int index)
        {
            Unsubscribe(Items[index]);
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, T item)
        {
            Unsubscribe(Items[index]);
            base.SetItem(index, item);
            Subscribe(item);
        }

        protected override void ClearItems()
        {
            foreach (var item in Items)
                Unsubscribe(item);
            base.ClearItems();
        }

        protected virtual void RaiseItemPropertyChanged(ItemPropertyChangedEventArgs e)
        {
            ItemPropertyChanged?.Invoke(this, e);
        }

        void Subscribe(T item)
        {
            if (item != null)
                item.PropertyChanged += Item_PropertyChanged;
        }

        void Unsubscribe(T item)
        {
            if (item != null)
                item.PropertyChanged -= Item_PropertyChanged;
        }

        void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaiseItemPropertyChanged(new ItemPropertyChangedEventArgs(IndexOf((T)sender), e.PropertyName));
        }
    }

    /// <summary>
    /// Which item of a FullyObservableCollection changed (CollectionIndex) and which of its properties.
    /// </summary>
    public class ItemPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public int CollectionIndex { get; }

        public ItemPropertyChangedEventArgs(int index, string name) : base(name)
        {
            CollectionIndex = index;
        }
    }
}
