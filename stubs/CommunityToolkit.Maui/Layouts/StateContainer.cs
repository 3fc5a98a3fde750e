// Stand-in for CommunityToolkit.Maui.Layouts StateContainer/StateView: a layout shows the state view whose StateKey is its CurrentState.
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Layouts;

public static class StateContainer
{
	public static readonly BindableProperty StateViewsProperty = BindableProperty.CreateAttached(
		"StateViews", typeof(IList<View>), typeof(StateContainer), null, defaultValueCreator: _ => new List<View>());

	public static readonly BindableProperty CurrentStateProperty = BindableProperty.CreateAttached(
		"CurrentState", typeof(string), typeof(StateContainer), null, propertyChanged: OnCurrentStateChanged);

	public static readonly BindableProperty CanStateChangeProperty = BindableProperty.CreateAttached(
		"CanStateChange", typeof(bool), typeof(StateContainer), true);

	// The layout's own children, shown again when the state is null or empty.
	static readonly BindableProperty DefaultChildrenProperty = BindableProperty.CreateAttached(
		"DefaultChildren", typeof(List<IView>), typeof(StateContainer), null);

	public static IList<View> GetStateViews(BindableObject b) => (IList<View>)b.GetValue(StateViewsProperty);
	public static void SetStateViews(BindableObject b, IList<View> value) => b.SetValue(StateViewsProperty, value);
	public static string GetCurrentState(BindableObject b) => (string)b.GetValue(CurrentStateProperty);
	public static void SetCurrentState(BindableObject b, string value) => b.SetValue(CurrentStateProperty, value);
	public static bool GetCanStateChange(BindableObject b) => (bool)b.GetValue(CanStateChangeProperty);
	public static void SetCanStateChange(BindableObject b, bool value) => b.SetValue(CanStateChangeProperty, value);

	static void OnCurrentStateChanged(BindableObject bindable, object oldValue, object newValue)
	{
		var layout = (Layout)bindable;
		// This stub silently ignores the new state while CanStateChange is false; the toolkit
		// throws a StateContainerException then.
		if (!GetCanStateChange(layout))
			return;

		var defaults = (List<IView>)layout.GetValue(DefaultChildrenProperty);
		if (defaults == null)
			layout.SetValue(DefaultChildrenProperty, defaults = layout.Children.ToList());

		var state = (string)newValue;
		var shown = string.IsNullOrEmpty(state)
			? defaults
			: [GetStateViews(layout).FirstOrDefault(v => StateView.GetStateKey(v) == state)
				?? throw new InvalidOperationException($"No state view has StateKey '{state}'.")];

		layout.Children.Clear();
		foreach (var view in shown)
			layout.Children.Add(view);
	}
}

public static class StateView
{
	public static readonly BindableProperty StateKeyProperty = BindableProperty.CreateAttached(
		"StateKey", typeof(string), typeof(StateView), null);

	public static string GetStateKey(BindableObject b) => (string)b.GetValue(StateKeyProperty);
	public static void SetStateKey(BindableObject b, string value) => b.SetValue(StateKeyProperty, value);
}
