/*
 * Exposes App.Model.AppSettings as a bindable Settings property. Writes go straight to App.Model,
 * and a change is raised only when a different object is assigned.
 */
using System;
using FreshMvvm.Maui;

namespace LanvaVel.PageModels
{
    class TablesSettingsPageModel : FreshBasePageModel
    {
        public Settings Settings
        {
            get => App.Model.AppSettings;
            set { if (object.Equals(this.Settings, value)) return; App.Model.AppSettings = value;  RaisePropertyChanged(nameof(this.Settings)); }
        }

    }
}
