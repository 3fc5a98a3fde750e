/*
 * Adds observable state to a table: its occupancy State selects a background color from the
 * application's TableColors list.
 */
using System.ComponentModel;
using FenteTia.Models;
using Microsoft.Maui.Graphics;

namespace LanvaVel.ViewModels;

public class TableViewModel : TableModel, INotifyPropertyChanged
{
	enumFREE _state;
	public enumFREE State
	{
		get => _state;
		set
		{
			if (_state == value) return;
			_state = value;
			// Background is computed from State, so its binding is refreshed here.
			RaisePropertyChanged(nameof(Background));
			RaisePropertyChanged(nameof(Exclemation));
			RaisePropertyChanged(nameof(State));
		}
	}

	public TableViewModel()
	{
		// Goes through the setter, so notifications fire only if FREE differs from the enum's
		// default value.
		State = enumFREE.FREE;
	}

	bool _exclemation;
	public bool Exclemation
	{
		get => _exclemation;
		set
		{
			if (_exclemation == value) return;
			_exclemation = value;
			RaisePropertyChanged(nameof(Exclemation));
		}
	}
	public Rect RenderRegion;
	public Color Background
	{
		get
		{
			// Indexes TableColors by the numeric enum value; a State whose value is outside the
			// list throws.
			return App.Model.TableColors[(int)State];
		}
		// Stores nothing: assigning only raises a notification, and the value shown still comes
		// from State.
		internal set
		{
			if (Equals(Background, value))
				return;
			RaisePropertyChanged(nameof(Background));
		}
	}

	public event PropertyChangedEventHandler PropertyChanged;

	protected void RaisePropertyChanged(string propertyName)
	{
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}
}
