// Stand-in for CommunityToolkit.Maui.Behaviors.TouchBehavior: colours the view's background while it is pressed.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui.Behaviors;

public class TouchBehavior : Behavior<View>
{
	readonly PointerGestureRecognizer pointer = new();
	View view;

	public TouchBehavior()
	{
		pointer.PointerPressed += (s, e) => Paint(PressedBackgroundColor);
		pointer.PointerReleased += (s, e) => Paint(DefaultBackgroundColor);
		pointer.PointerExited += (s, e) => Paint(DefaultBackgroundColor);
	}

	/// <summary>
	/// A plain property in this stub, so bindings cannot set it; the toolkit makes both background
	/// colours bindable properties.
	/// </summary>
	public Color DefaultBackgroundColor { get; set; }

	public Color PressedBackgroundColor { get; set; }

	protected override void OnAttachedTo(View bindable)
	{
		base.OnAttachedTo(bindable);
		view = bindable;
		view.GestureRecognizers.Add(pointer);
		Paint(DefaultBackgroundColor);
	}

	protected override void OnDetachingFrom(View bindable)
	{
		bindable.GestureRecognizers.Remove(pointer);
		view = null;
		base.OnDetachingFrom(bindable);
	}

	void Paint(Color color)
	{
		if (view != null && color != null)
			view.BackgroundColor = color;
	}
}
