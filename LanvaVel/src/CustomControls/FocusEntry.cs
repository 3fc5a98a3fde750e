/*
 * An Entry that takes keyboard focus when its bindable Is_FocusedProperty becomes true; a change
 * to false leaves focus as it is. The Is_Focused CLR property keeps its own backing field and does
 * not read or write that bindable property.
 */
namespace LanvaVel.CustomControls
{
    public class FocusEntry : Entry
    {

        public static readonly BindableProperty Is_FocusedProperty =
            BindableProperty.Create(nameof(Is_Focused),
                                    typeof(bool),
                                    typeof(FocusEntry),
                                    false,
                                    BindingMode.TwoWay, null, HandleButtonPropertyChanged);

        static void HandleButtonPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var btn = (FocusEntry)bindable;

            if ((bool)newValue == true)
            {
                btn.Focus();
            }
        }

        bool _is_Focused;
        public bool Is_Focused
        {
            get => _is_Focused;
            set
            {
                if (_is_Focused == value)
                    return;
                _is_Focused = value;
                OnPropertyChanged();
            }
        }
    }
}
