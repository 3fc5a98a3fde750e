/*
 * Presents a catalogue category for binding by extending CategoryModel with a selection flag that
 * raises PropertyChanged. It derives display colours from ColorHex and the app theme, and serves
 * description, price and image through ICatalogueItem.
 */
using FenteTia.Models;
using FenteTia.Proxy;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LanvaVel.ViewModels;

public class CategoryVM:CategoryModel, ICatalogueItem, INotifyPropertyChanged
{
	private bool _isSelected;

	public bool IsSelected
	{
		get => _isSelected;
		set {
			if(_isSelected==value)return;

			_isSelected=value;

			NotifyPropertyChanged();
		}
	}

	/// <summary>
	/// An explicit ColorHex takes precedence; otherwise the fallback follows App.Model.Theme, with
	/// WhiteSmoke for any non-dark theme.
	/// </summary>
	public Color Backgroundcolor
	{
		get
		{
			if(!string.IsNullOrEmpty(ColorHex))
				return Color.FromArgb(ColorHex);

			if(App.Model.Theme != AppTheme.Dark)
				return Colors.WhiteSmoke;

			return Color.FromArgb("#292929");
		}
	}

	public Color TextColor
	{
		get
		{
			// Light text is chosen only when the background equals the dark fallback exactly, so a
			// ColorHex of that same value also gets light text and every other ColorHex gets dark
			// text.
			if(!Backgroundcolor.Equals(Color.FromArgb("#292929")))
				return Color.FromArgb("#333");
			else
				return Color.FromArgb("#d9d9d9");
		}
	}

	private ExtraViewModel[] _Extras;

	public ExtraViewModel[] Extras
	{
		get => _Extras;
		set {
			if(Object.Equals(_Extras,value))return;
			_Extras=value;
			NotifyPropertyChanged(); }
	}

	public string Description
	{
		get => perig;
	}

	/// <summary>
	/// A category has no price of its own.
	/// </summary>
	public decimal Price => 0;

	/// <summary>
	/// The interface member simply forwards to the public Price, so both read 0.
	/// </summary>
	decimal ICatalogueItem.Price
	{
		get => Price;
	}

	public string ImageUrl
	{
		get => ImageURL;
	}

	public int GetId()
	{
		return this.Id;
	}

	[field: NonSerialized]
	public event PropertyChangedEventHandler PropertyChanged;

	protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
