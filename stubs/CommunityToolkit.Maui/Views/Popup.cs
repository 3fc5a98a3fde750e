// Stand-in for CommunityToolkit.Maui.Views.Popup: a view shown as a modal page until CloseAsync gives its result.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;

namespace CommunityToolkit.Maui.Views;

public class Popup : ContentView
{
	readonly TaskCompletionSource<object> result = new(TaskCreationOptions.RunContinuationsAsynchronously);
	ContentPage host;
	volatile bool closeRequested;

	public Popup()
	{
		HorizontalOptions = LayoutOptions.Center;
		VerticalOptions = LayoutOptions.Center;
	}

	/// <summary>Whether the back button closes the popup with no result.</summary>
	public bool CanBeDismissedByTappingOutsideOfPopup { get; set; } = true;

	/// <summary>Removes the popup from the screen and completes the call that showed it with <paramref name="result"/>.</summary>
	public async Task CloseAsync(object result = null, CancellationToken token = default)
	{
		closeRequested = true;
		await OnMainThread(async () =>
		{
			if (host != null && host.Navigation.ModalStack.Contains(host))
				await host.Navigation.PopModalAsync(false);
		}).WaitAsync(token);
		this.result.TrySetResult(result);
	}

	internal async Task<object> ShowAsync(CancellationToken token)
	{
		await OnMainThread(async () =>
		{
			if (closeRequested)
				return;
			var app = Application.Current;
			var page = app?.Windows.FirstOrDefault()?.Page ?? app?.MainPage
				?? throw new InvalidOperationException("A popup needs a window with a page to show on.");
			host = new PopupHost(this);
			await page.Navigation.PushModalAsync(host, false);
		});
		return await result.Task.WaitAsync(token);
	}

	Task OnMainThread(Func<Task> action)
	{
		var dispatcher = Application.Current?.Dispatcher ?? Dispatcher;
		return dispatcher != null && dispatcher.IsDispatchRequired ? dispatcher.DispatchAsync(action) : action();
	}

	sealed class PopupHost : ContentPage
	{
		readonly Popup popup;

		public PopupHost(Popup popup)
		{
			this.popup = popup;
			Content = popup;
		}

		protected override bool OnBackButtonPressed()
		{
			if (popup.CanBeDismissedByTappingOutsideOfPopup)
				_ = popup.CloseAsync();
			return true;
		}
	}
}
