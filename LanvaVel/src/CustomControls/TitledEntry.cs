/*
 * Supplies an Entry as the content of the titled grid. Its text is tied to Text by a TwoWay
 * binding whose source is the control itself, so typing updates Text and setting Text updates the
 * Entry. MaxLength is pushed into the Entry by its change callback.
 */
using System;
using Microsoft.Maui.Controls;

namespace LanvaVel.CustomControls
{
    public class TitledEntry : TitledBaseControl
    {
        #region attributes

        #region TextProperty

        public static BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(TitledEntry),
                default(string), BindingMode.TwoWay);

        #endregion TextProperty

        #region MaxLengthProperty

        public static BindableProperty MaxLengthProperty =
            BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(TitledEntry),
                40, BindingMode.TwoWay, null, MaxLengthChanged);

        private static void MaxLengthChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as TitledEntry;
            // This runs only when the value changes, so while MaxLength stays at its default of 40
            // the Entry keeps its own MaxLength. txt already exists here because CreateView ran in
            // the base constructor.
            control.txt.MaxLength = (int)newValue;
        }

        #endregion MaxLengthProperty

        #endregion attributes

        #region properties

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set
            {
                if (String.Equals(Text, value, StringComparison.Ordinal))
                    return;
                SetValue(TextProperty, value);
                OnPropertyChanged();
            }
        }

        public int MaxLength
        {
            get => (int)GetValue(MaxLengthProperty);
            set
            {
                if (MaxLength == value)
                    return;
                SetValue(MaxLengthProperty, value);
                OnPropertyChanged();
            }
        }

        #endregion properties

        #region methods

        /// <summary>
        /// The null initializer runs before the base constructor, so the value assigned in
        /// CreateView is not overwritten afterwards.
        /// </summary>
        Entry txt = null;

        protected override View CreateView()
        {
            txt = new Entry();
            txt.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            return txt;
        }

        #endregion methods
    }
}
