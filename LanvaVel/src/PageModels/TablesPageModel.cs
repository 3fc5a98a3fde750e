/*
 * Drives the tables screen through one of two ITablesView implementations, chosen once in the
 * constructor from ShowTablesOnKeyboardSetting. Init passes a table command and a starting flat id
 * to the view. ViewIsAppearing reloads the flats and the view. When tables are the main page and
 * the graphics view is in use, it switches to the starting flat and shows its description on the
 * flat button. ChangeFlatCommand toggles between two flats, or shows an action sheet when there
 * are three or more.
 */
using System;
using System.Linq;
using FreshMvvm.Maui;
using FenteTia;
using FenteTia.Models;
using Microsoft.Extensions.DependencyInjection;

namespace LanvaVel.PageModels
{
    class TablesPageModel : FreshBasePageModel
    {
        public Views.ITablesView tablesView;
        private string _btnFlatText;
        private bool _btnFlatIsEnabled;
        private int flat;
        public string BtnFlatText
        {
            get => _btnFlatText;
            set
            {
                if (string.Equals(_btnFlatText, value, StringComparison.Ordinal))
                    return;

                _btnFlatText = value;
                RaisePropertyChanged(nameof(BtnFlatText));
            }
        }
        public bool BtnFlatIsEnabled
        {
            get => _btnFlatIsEnabled;
            set
            {
                if (_btnFlatIsEnabled == value) return;
                _btnFlatIsEnabled = value;
                RaisePropertyChanged(nameof(BtnFlatIsEnabled));
            }
        }
        /// <summary>
        /// Starts empty, so the Length checks in ChangeFlatCommand work before the first load.
        /// </summary>
        public FLATS[] Flats = [];
        readonly LanvaVel.Services.IDataStorageService dataStorageService;
        public TablesPageModel(LanvaVel.Services.IDataStorageService dataStorageService)
        {
            if (!App.Model.AppSettings.ShowTablesOnKeyboardSetting)
            {
                tablesView = new Views.TablesGraphicsView(dataStorageService);
            }
            else
            {
                tablesView = new Views.TablesOnKeyboardView();
            }
            this.dataStorageService = dataStorageService;
        }
        public override void Init(object initData)
        {
            base.Init(initData);
            if (initData != null)
            {
                // initData must be an object[] holding an ICommand at index 0 and a boxed int flat
                // id at index 1.
                object[] vals = initData as object[];
                this.tablesView.TableCommand = vals[0] as System.Windows.Input.ICommand;
                flat = (int)vals[1];
            }
        }

        public Microsoft.Maui.Graphics.Color BackgroundColor { get => App.Model.BackgroundColor; }

        protected override async void ViewIsAppearing()
        {
            // Flats is reloaded on every appearance, before the view loads.
            Flats = (await dataStorageService.GetFlatsAsync()).ToArray();
            await tablesView.Load();
            // The else branch is the exact complement of this condition. If flats exist, the
            // button is enabled only in this case. With no flats, BtnFlatIsEnabled keeps its
            // previous value.
            if (App.Model.AppSettings.TablesIsMainPageSetting && !App.Model.AppSettings.ShowTablesOnKeyboardSetting)
            {
                await tablesView.ChangeFlatAsync(flat);
                if (Flats?.Length > 0)
                {
                    // The text comes from the flat whose Id matches the view's current flat after
                    // the change. It is null when none matches.
                    BtnFlatText = Flats.Where(fl => fl.Id == tablesView.GetCurrentFlat())
                           .Select(fl => fl.perig)
                           .FirstOrDefault();
                    BtnFlatIsEnabled = true;
                }
            }
            else if (!App.Model.AppSettings.TablesIsMainPageSetting || App.Model.AppSettings.ShowTablesOnKeyboardSetting)
            {
                BtnFlatIsEnabled = false;
            }

        }
        /// <summary>
        /// Every read of this property builds a new Command.
        /// </summary>
        public System.Windows.Input.ICommand ChangeFlatCommand
        {
            get
            {
                return new Microsoft.Maui.Controls.Command(async () =>
                {
                    // Fewer than two flats makes the command do nothing.
                    if (Flats.Length < 2) return;
                    if (Flats.Length == 2)
                    {
                        // Two flats toggle. If the current flat is Flats[0], index 1 is chosen;
                        // otherwise, including when neither matches, index 0 is chosen.
                        int otherFlatIndex = Flats[0].Id == tablesView.GetCurrentFlat() ? 1 : 0;
                        BtnFlatText = Flats[otherFlatIndex].perig;

                        await tablesView.ChangeFlatAsync(Flats[otherFlatIndex].Id);
                    }
                    else
                    {
                        // options and ids are parallel arrays. IndexOf returns the first matching
                        // description, so duplicate descriptions resolve to the earlier flat. A
                        // cancelled or dismissed sheet gives -1 and changes nothing.
                        var options = Flats.Select(fl => fl.perig).ToArray();
                        var ids = Flats.Select(fl => fl.Id).ToArray();
                        var selection = await DisplayActionSheet(L10n.Localize("MainPage_Select"), L10n.Localize("Cancel"), null, options);
                        int index = Array.IndexOf(options, selection);
                        if (index < 0) return;
                        BtnFlatText = selection;
                        await tablesView.ChangeFlatAsync(ids[index]);
                    }
                });
            }
        }




    }
}
