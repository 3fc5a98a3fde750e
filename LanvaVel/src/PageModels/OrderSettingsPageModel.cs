/*
 * Binds the settings stored on App.Model, writing a new value back and notifying only when it
 * differs from the current one.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace LanvaVel.PageModels;

internal class OrderSettingsPageModel : ObservableObject
{
    public Settings Settings
    {
        get => App.Model!.AppSettings;
        set
        {
            if (Equals(Settings, value))
                return;

            App.Model!.AppSettings = value;
            OnPropertyChanged(nameof(Settings));
        }
    }
}
