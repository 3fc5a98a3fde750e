// Stand-in for CommunityToolkit.Maui.Core: IToast, ToastDuration, IPopupService.
using System.ComponentModel;

namespace CommunityToolkit.Maui.Core;

public interface IToast
{
	Task Show(CancellationToken token = default);
}

public enum ToastDuration
{
	Short,
}

public interface IPopupService
{
	/// <summary>Shows the popup registered for <typeparamref name="TViewModel"/> after <paramref name="onPresenting"/> has run on its view model; completes with the result the popup is closed with.</summary>
	Task<object> ShowPopupAsync<TViewModel>(Action<TViewModel> onPresenting, CancellationToken token = default)
		where TViewModel : INotifyPropertyChanged;
}
