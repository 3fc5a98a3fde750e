/*
 * Wraps ExtraCategory with a notifying selection flag whose value picks the colours: white
 * background and black text when selected, gray background and white text otherwise.
 */
using FenteTia.Models;
using System.ComponentModel;


namespace LanvaVel.ViewModels;

public class ExtraCategoryVM:ExtraCategory, INotifyPropertyChanged
{
	#region Special properties
	public Color Background
	{
		get
		{
			return this.IsSelected? Colors.White:Colors.Gray;
		}
	}

	public Color TextColor
	{
		get
		{
			return IsSelected? Colors.Black:Colors.White;
		}
	}

	private bool _isSelected;
	public bool IsSelected { get => _isSelected;
		set {
			if(_isSelected==value)return;

			_isSelected=value;
			// Background and TextColor are computed from IsSelected, so bindings to them refresh
			// only because this setter raises their names too.
			NotifyPropertyChanged(nameof(Background));
			NotifyPropertyChanged(nameof(TextColor));
			NotifyPropertyChanged(nameof(IsSelected));
		}
	}


	public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
	#endregion

	protected void NotifyPropertyChanged(string propertyName)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
