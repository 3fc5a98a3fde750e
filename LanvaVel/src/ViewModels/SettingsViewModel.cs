/*
 * Binds a settings page to the shared application settings object and exposes a busy flag that the
 * view can observe.
 */
using System.ComponentModel;
using FenteTia.Models;
using LanvaVel.Models;
using Microsoft.Maui;
using SkiaSharp;
using System.Xml.Serialization;
using Microsoft.Maui.Storage;

namespace LanvaVel.ViewModels
{
	class SettingsViewModel : INotifyPropertyChanged
	{
		bool isWorking;

		/// <summary>
		/// Not a copy: this returns the object held by App.Model, so edits through it affect the
		/// shared settings.
		/// </summary>
		public Settings Settings => App.Model.AppSettings;

		public bool IsWorking
		{
			get { return isWorking; }
			set
			{
				if (isWorking == value) return;
				isWorking = value;
				RaisePropertyChanged(nameof(IsWorking));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
