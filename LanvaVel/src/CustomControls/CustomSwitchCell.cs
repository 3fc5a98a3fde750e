/*
 * Shows a label and a switch side by side in a list cell. The label's text comes from Text through
 * a binding whose source is the cell itself. IsToggled is tied to the switch two ways: a two-way
 * binding, and the OnToggleChanged callback that also sets the switch directly. Changes flow from
 * the cell's properties to its child views and, through the switch binding, back from the switch
 * to IsToggled.
 */
using System;
namespace LanvaVel.CustomControls
{
    internal class CustomSwitchCell : ViewCell
    {
        Switch ToggleSwitch = new Switch();
        Label NameLabel = new Label();

        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(CustomSwitchCell), "", BindingMode.TwoWay);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set
            {
                if (string.Equals(this.Text, value, StringComparison.Ordinal))
                    return;
                SetValue(TextProperty, value);
                OnPropertyChanged();
            }
        }
        static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CustomSwitchCell)bindable).NameLabel.Text = (string)newValue;
        }
        public static readonly BindableProperty IsToggledProperty =
            BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(CustomSwitchCell), false, BindingMode.TwoWay,null, propertyChanged: OnToggleChanged);

        public bool IsToggled
        {
            get => (bool)GetValue(IsToggledProperty);
            set
            {
                if (IsToggled == value)
                    return;
                SetValue(IsToggledProperty, value);
                OnPropertyChanged();
            }
        }

        static void OnToggleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                ((CustomSwitchCell)bindable).ToggleSwitch.IsToggled = (bool)newValue;
            }
            catch (Exception)
            {
            }
        }

        public CustomSwitchCell()
        {
            var stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            stackLayout.Padding = new Thickness(10, 5, 10, 5);
            stackLayout.Spacing = 0;

            // The label binding names no source, so it resolves Text against this cell through its
            // BindingContext.
            NameLabel.BindingContext = this;
            NameLabel.HorizontalOptions = LayoutOptions.Fill;
            NameLabel.VerticalTextAlignment = TextAlignment.Center;
            NameLabel.LineBreakMode = LineBreakMode.NoWrap;
            NameLabel.TextColor = Colors.Black;

            NameLabel.SetBinding(Label.TextProperty, new Binding(nameof(this.Text), BindingMode.TwoWay));
            stackLayout.Children.Add(NameLabel);

            // This binding uses an explicit source, so the switch follows the cell's IsToggled
            // whatever BindingContext the cell is given.
            ToggleSwitch.SetBinding(Switch.IsToggledProperty, new Binding(nameof(IsToggled), BindingMode.TwoWay, source: this));
            ToggleSwitch.HorizontalOptions = LayoutOptions.End;

            stackLayout.Children.Add(ToggleSwitch);

            View = stackLayout;
        }
        /// <summary>
        /// Copies the switch's new state into IsToggled, whose setter returns early when the value
        /// is already the same.
        /// </summary>
        private void ToggleSwitch_Toggled(object sender, ToggledEventArgs e) =>
            this.IsToggled = e.Value;
    }
}
