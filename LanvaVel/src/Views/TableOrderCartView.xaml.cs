/*
 * Shows a list of TransItemViewModel entries: each new Items value, whether set in code or by
 * binding, is passed through itemsChanged into the collection element's ItemsSource.
 */
using LanvaVel.ViewModels;
using System.Collections;

namespace LanvaVel.Views
{
    public partial class TableOrderCartView : ContentView
    {
        public static readonly BindableProperty ItemsProperty =
            BindableProperty.Create(nameof(Items), typeof(List<TransItemViewModel>), typeof(TableOrderCartView), null, BindingMode.OneWay, null, itemsChanged);

        /// <summary>
        /// A null value clears the displayed list.
        /// </summary>
        private static void itemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as TableOrderCartView).collection.ItemsSource = newValue as IEnumerable;
        }

        public List<TransItemViewModel> Items
        {
            get => (List<TransItemViewModel>)GetValue(ItemsProperty);
            set
            {
                // List equality is by reference, so changing the same list in place never
                // refreshes the view.
                if (Equals(Items, value)) return;
                SetValue(ItemsProperty, value);
                OnPropertyChanged();
            }
        }



        public TableOrderCartView()
        {
            // This creates the collection element that itemsChanged writes to.
            InitializeComponent();
        }
    }
}
