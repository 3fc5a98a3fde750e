using System.Windows.Input;

namespace LanvaVel.Behaviors;

/// <summary>
/// Runs Command when the button it is attached to is held down for Duration. Behaviors do not
/// inherit the binding context, so it follows the button's.
/// </summary>
public class LongTapBehavior : Behavior<Button>
{
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(LongTapBehavior));
    public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(LongTapBehavior));

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    /// <summary>
    /// How long a press must last to count as a long tap.
    /// </summary>
    public TimeSpan Duration { get; set; } = TimeSpan.FromMilliseconds(800);

    Button button;
    int pressId;

    protected override void OnAttachedTo(Button bindable)
    {
        base.OnAttachedTo(bindable);
        button = bindable;
        BindingContext = bindable.BindingContext;
        bindable.BindingContextChanged += Button_BindingContextChanged;
        bindable.Pressed += Button_Pressed;
        bindable.Released += Button_Released;
    }

    protected override void OnDetachingFrom(Button bindable)
    {
        bindable.BindingContextChanged -= Button_BindingContextChanged;
        bindable.Pressed -= Button_Pressed;
        bindable.Released -= Button_Released;
        button = null;
        BindingContext = null;
        base.OnDetachingFrom(bindable);
    }

    void Button_BindingContextChanged(object sender, EventArgs e)
    {
        BindingContext = ((BindableObject)sender).BindingContext;
    }

    void Button_Pressed(object sender, EventArgs e)
    {
        int id = ++pressId;
        button.Dispatcher.DispatchDelayed(Duration, () =>
        {
            // Still the same press, not yet released.
            if (id != pressId)
                return;
            pressId++;
            if (Command?.CanExecute(CommandParameter) == true)
                Command.Execute(CommandParameter);
        });
    }

    void Button_Released(object sender, EventArgs e)
    {
        pressId++;
    }
}
