namespace LanvaVel.CustomControls;

/// <summary>
/// Shows the ControlTemplate of its own Resources whose key is State, so a page changes its whole
/// view by changing one bound value. A state with no template keeps the current one.
/// </summary>
public class StateControlView : ContentView
{
    public static readonly BindableProperty StateProperty = BindableProperty.Create(nameof(State), typeof(string), typeof(StateControlView), null, propertyChanged: StateChanged);

    public string State
    {
        get => (string)GetValue(StateProperty);
        set => SetValue(StateProperty, value);
    }

    static void StateChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((StateControlView)bindable).ApplyState();
    }

    protected override void OnParentSet()
    {
        base.OnParentSet();
        ApplyState();
    }

    void ApplyState()
    {
        if (State != null && Resources.TryGetValue(State, out var template) && template is ControlTemplate controlTemplate)
            ControlTemplate = controlTemplate;
    }
}
