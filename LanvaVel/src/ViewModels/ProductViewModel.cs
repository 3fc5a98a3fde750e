/*
 * Adds display state to a catalogue product: a stock status drives the background color, and the
 * text color is derived from that background.
 */
using FenteTia.Models;
using System.ComponentModel;
using LanvaVel.Models;
using Microsoft.Maui.Graphics;

namespace LanvaVel.ViewModels;

public class ProductViewModel : ProductModel, INotifyPropertyChanged, ICatalogueItem
{
	ProductStockStatuses _stockStatus;

	public ProductStockStatuses StockStatus
	{
		get { return _stockStatus; }
		set
		{
			if (_stockStatus == value) return;
			_stockStatus = value;
			// Both colors are computed from StockStatus, so their bindings are refreshed here.
			RaisePropertyChanged("Backgroundcolor");
			RaisePropertyChanged("TextColor");
			RaisePropertyChanged("StockStatus");
		}
	}

	/// <summary>
	/// Priority order: NearEnd gives yellow, OutOfStock gives red, then a non-empty ColorHex, and
	/// otherwise a theme default (WhiteSmoke for light, #292929 for dark).
	/// </summary>
	public Color Backgroundcolor // definition of Backgroundcolor, based on StockStatus
	{
		get
		{
			if (StockStatus == ProductStockStatuses.NearEnd)
			{
				return Colors.Yellow;
			}
			else if (StockStatus == ProductStockStatuses.OutOfStock)
			{
				return Colors.Red;
			}
			else if (!string.IsNullOrEmpty(ColorHex))
			{
				return Color.FromArgb(ColorHex);
			}
			else
			{
				if (App.Model.Theme != Microsoft.Maui.ApplicationModel.AppTheme.Dark)                  //colors for light
				{
					return Colors.WhiteSmoke;
				}                //colors for dark
				else return Color.FromArgb("#292929");
			}
		}
	}
	/// <summary>
	/// Only the dark default background gets light text (#d9d9d9); every other background,
	/// including a ColorHex of #292929, gets the light text only by matching that value.
	/// </summary>
	public Color TextColor // definition of text color, based on Backgroundcolor
	{
		get
		{
			return (Backgroundcolor.Equals(Color.FromArgb("#292929")) ? Color.FromArgb("#d9d9d9") : Color.FromArgb("#333"));
		}
	}
	public void RaisePropertyChanged(string propertyName)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	public int GetId() => id;

	ExtraViewModel[] _extras;

	public ExtraViewModel[] Extras
	{
		get { return _extras; }
		set
		{
			if (Equals(_extras, value))
				return;
			_extras = value;
			RaisePropertyChanged("Extras");
		}
	}

	public string Description => perig;
	/// <summary>
	/// Converts the inherited price field to decimal for display.
	/// </summary>
	public decimal Price => (decimal)price;
	string ICatalogueItem.ImageUrl => ImageUrl;

	public new event PropertyChangedEventHandler PropertyChanged;
}
