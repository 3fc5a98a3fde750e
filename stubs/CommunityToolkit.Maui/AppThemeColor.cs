// Stand-in for CommunityToolkit.Maui.AppThemeColor: a colour per app theme, given as a binding that follows theme changes.
using System.ComponentModel;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui;

/// <summary>
/// Binds to a source that is re-read on each RequestedThemeChanged; an unset Light or Dark colour
/// falls back to Default.
/// </summary>
public class AppThemeColor
{
	public Color Light { get; set; }
	public Color Dark { get; set; }
	public Color Default { get; set; }

	public BindingBase GetBinding() => new Binding(nameof(ThemeValue.Value), source: new ThemeValue(this));

	sealed class ThemeValue : INotifyPropertyChanged
	{
		readonly AppThemeColor colors;

		public ThemeValue(AppThemeColor colors)
		{
			this.colors = colors;
			if (Application.Current != null)
				Application.Current.RequestedThemeChanged += (s, e) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public Color Value => Application.Current?.RequestedTheme switch
		{
			AppTheme.Dark => colors.Dark ?? colors.Default,
			AppTheme.Light => colors.Light ?? colors.Default,
			_ => colors.Default,
		};
	}
}
