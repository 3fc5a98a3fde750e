// Stand-in for CommunityToolkit.Maui.Alerts.Toast: a short message; here it is written to standard output.
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui.Alerts;

public class Toast : IToast
{
	public string Text { get; private init; }
	public ToastDuration Duration { get; private init; }
	public double TextSize { get; private init; }

	public static IToast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14)
		=> new Toast { Text = message, Duration = duration, TextSize = textSize };

	public Task Show(CancellationToken token = default)
	{
		token.ThrowIfCancellationRequested();
		Console.WriteLine($"Toast: {Text}");
		return Task.CompletedTask;
	}
}
