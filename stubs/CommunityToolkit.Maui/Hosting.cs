// Stand-in for CommunityToolkit.Maui: UseMauiCommunityToolkit() and AddTransientPopup<TPopup, TViewModel>().
using System.ComponentModel;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
	/// <summary>Registers the popup service.</summary>
	public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder)
	{
		builder.Services.AddSingleton<IPopupService, PopupService>();
		return builder;
	}
}

public static class ServiceCollectionExtensions
{
	/// <summary>Registers a popup and its view model as transient, and tells the popup service which popup shows that view model.</summary>
	public static IServiceCollection AddTransientPopup<TPopupView, TPopupViewModel>(this IServiceCollection services)
		where TPopupView : Popup
		where TPopupViewModel : class, INotifyPropertyChanged
	{
		services.AddTransient<TPopupView>();
		services.AddTransient<TPopupViewModel>();
		services.AddSingleton(new PopupRegistration(typeof(TPopupView), typeof(TPopupViewModel)));
		return services;
	}
}

sealed record PopupRegistration(Type Popup, Type ViewModel);

/// <summary>Creates the popup registered for a view model from DI, lets the caller prepare the view model, shows it and returns its result.</summary>
sealed class PopupService : IPopupService
{
	readonly IServiceProvider services;

	public PopupService(IServiceProvider services)
	{
		this.services = services;
	}

	public async Task<object> ShowPopupAsync<TViewModel>(Action<TViewModel> onPresenting, CancellationToken token = default)
		where TViewModel : INotifyPropertyChanged
	{
		var registration = services.GetServices<PopupRegistration>().LastOrDefault(r => r.ViewModel == typeof(TViewModel))
			?? throw new InvalidOperationException($"No popup registered for {typeof(TViewModel).Name}; call AddTransientPopup.");
		var popup = (Popup)services.GetRequiredService(registration.Popup);
		if (popup.BindingContext is not TViewModel viewModel)
			throw new InvalidOperationException($"{registration.Popup.Name}.BindingContext is not a {typeof(TViewModel).Name}.");

		onPresenting(viewModel);
		return await popup.ShowAsync(token);
	}
}
