// Stand-in for CommunityToolkit.Maui.Behaviors.UserStoppedTypingBehavior: runs Command once typing has paused.
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;

namespace CommunityToolkit.Maui.Behaviors;

public class UserStoppedTypingBehavior : Behavior<InputView>
{
	public static readonly BindableProperty CommandProperty = BindableProperty.Create(
		nameof(Command), typeof(ICommand), typeof(UserStoppedTypingBehavior));

	/// <summary>Run with the view's text after the pause.</summary>
	public ICommand Command
	{
		get => (ICommand)GetValue(CommandProperty);
		set => SetValue(CommandProperty, value);
	}

	/// <summary>Milliseconds without a keystroke that count as stopped typing.</summary>
	public int StoppedTypingTimeThreshold { get; set; } = 1000;

	/// <summary>Shorter text does not run the command.</summary>
	public int MinimumLengthThreshold { get; set; }

	/// <summary>
	/// A plain property here, like both thresholds, so bindings cannot set them; the toolkit makes
	/// all three bindable.
	/// </summary>
	public bool ShouldDismissKeyboardAutomatically { get; set; }

	CancellationTokenSource pause;

	protected override void OnAttachedTo(InputView view)
	{
		base.OnAttachedTo(view);
		// The command is bound against the view's binding context.
		BindingContext = view.BindingContext;
		view.BindingContextChanged += OnViewBindingContextChanged;
		view.TextChanged += OnTextChanged;
	}

	protected override void OnDetachingFrom(InputView view)
	{
		view.TextChanged -= OnTextChanged;
		view.BindingContextChanged -= OnViewBindingContextChanged;
		pause?.Cancel();
		BindingContext = null;
		base.OnDetachingFrom(view);
	}

	void OnViewBindingContextChanged(object sender, EventArgs e) => BindingContext = ((BindableObject)sender).BindingContext;

	async void OnTextChanged(object sender, TextChangedEventArgs e)
	{
		var view = (InputView)sender;
		pause?.Cancel();
		var current = pause = new CancellationTokenSource();
		try
		{
			await Task.Delay(StoppedTypingTimeThreshold, current.Token);
		}
		catch (TaskCanceledException)
		{
			return;
		}

		var text = view.Text;
		if (text == null || text.Length < MinimumLengthThreshold)
			return;

		var dispatcher = view.Dispatcher;
		Func<Task> run = async () =>
		{
			if (ShouldDismissKeyboardAutomatically)
				await view.HideSoftInputAsync(CancellationToken.None);
			// The text is always the command's argument here; the toolkit passes its
			// CommandParameter instead when one is set.
			if (Command?.CanExecute(text) == true)
				Command.Execute(text);
		};
		await (dispatcher != null && dispatcher.IsDispatchRequired ? dispatcher.DispatchAsync(run) : run());
	}
}
