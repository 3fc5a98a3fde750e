/*
 * Defines a Button subclass that carries a bindable long-press command and command parameter, both
 * two-way by default, and gives the button a grey background and dark text when it is constructed.
 * Each property's change callback writes the new value back through its CLR setter, and that
 * setter's equality check ends the round trip.
 */
using System.Windows.Input;

namespace LanvaVel.CustomControls;

public class LongTapButton : Button
{
  public static readonly BindableProperty LongPressCommandProperty = BindableProperty.Create(propertyName: "LongPressCommand", returnType: typeof(ICommand), declaringType: typeof(LongTapButton), defaultValue:null, defaultBindingMode:BindingMode.TwoWay, propertyChanged:CommandChanged);
  public static readonly BindableProperty LongPressCommandParameterProperty = BindableProperty.Create(propertyName: "LongPressCommandParameter", returnType: typeof(object), declaringType: typeof(LongTapButton), defaultValue:null, defaultBindingMode:BindingMode.TwoWay, propertyChanged:CommandParameterChanged);

  public LongTapButton()
  {
    // These colors are set in the constructor, so any value given later in XAML, a style or code
    // replaces them.
    base.BackgroundColor = Color.FromArgb("#d9d9d9");
    base.TextColor = Color.FromArgb("#333");
  }

  protected override void OnHandlerChanging(HandlerChangingEventArgs args)
  {
    base.OnHandlerChanging(args);
  }

  //This is the Command that we will bind to.
  public ICommand LongPressCommand
  {
    get => (ICommand)GetValue(LongPressCommandProperty);
    set
    {
      // Skips storing and notifying when the same command is assigned again. This also makes the
      // write coming from CommandChanged return at once, because it carries the value that is
      // already stored, so the callback cannot recurse.
      if (Equals(LongPressCommand, value))
        return;
      SetValue(LongPressCommandProperty, value);
      OnPropertyChanged(nameof(LongPressCommand));
    }
  }

  /// <summary>
  /// The cast relies on the property being attached to a LongTapButton, which its declaringType
  /// guarantees.
  /// </summary>
  private static void CommandChanged(BindableObject bindable, object oldValue, object newValue)
  {
    (bindable as LongTapButton).LongPressCommand =(ICommand)newValue;
  }

  public object LongPressCommandParameter 
  {
    get => GetValue(LongPressCommandParameterProperty);
    set
    {
      if (Equals(LongPressCommandParameter, value))
        return;
      SetValue(LongPressCommandParameterProperty, value);
      OnPropertyChanged(nameof(LongPressCommandParameter));
    }
  }

  private static void CommandParameterChanged(BindableObject bindable, object oldValue, object newValue)
  {
    (bindable as LongTapButton).LongPressCommandParameter = newValue;
  }
}
