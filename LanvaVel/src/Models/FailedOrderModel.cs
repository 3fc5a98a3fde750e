using CommunityToolkit.Maui.Views;
using LanvaVel.ViewModels;
using FenteTia.Models;
using Microsoft.Maui.Layouts;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace LanvaVel.Models
{
    public class FailedOrderModel : System.ComponentModel.INotifyPropertyChanged
    {
        #region Fields...
        private int _idUSER;
        private int _iStation;
        private int _idTRAP;
        private List<ParagItemModel> _itms;
        private ParagExtraField _extraInfos;
        private DateTime _time;

        private bool _isChecked;
        #endregion


        #region Properties...
        public int idUSER
        {
            get => _idUSER;
            set
            {
                if (_idUSER == value)
                    return;
                _idUSER = value;
                this.RaisePropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(idUSER)));
            }
        }
        public int iStation
        {
            get => _iStation;
            set
            {
                if (_iStation == value)
                    return;
                _iStation = value;
                this.RaisePropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(iStation)));
            }
        }
        public int idTRAP
        {
            get => _idTRAP;
            set
            {
                if (_idTRAP == value)
                    return;
                _idTRAP = value;
                this.RaisePropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(Title)));
                this.RaisePropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(idTRAP)));
            }
        }
        public List<ParagItemModel> itms
        {
            get => _itms;
            set
            {
                if (Equals(_itms, value))
                    return;
                _itms = value;
                this.RaisePropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(Title)));
                this.RaisePropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(itms)));
            }
        }
        public ParagExtraField extraInfos
        {
            get => _extraInfos;
            set
            {
                if (Equals(_extraInfos, value))
                    return;
                _extraInfos = value;
                this.RaisePropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(extraInfos)));
            }
        }
        public DateTime time
        {
            get => _time;
            set
            {
                if (Equals(_time, value))
                    return;
                _time = value;
                this.RaisePropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(Title)));
                this.RaisePropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(time)));
            }
        }
        public string Title
        {
            get
            {
                DateTime NowTime = DateTime.ParseExact(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                double minutes = Math.Round((NowTime - time).TotalMinutes, 0);
                string caption = "";
                if (App.Model.Tables.TryGetValue(idTRAP, out TableViewModel tableViewModel))
                {
                    caption = tableViewModel.Caption.Trim();
                }
                return string.Format(L10n.Localize("Order_FailedOrder_The_order_consistOf"), caption, itms.Count.ToString(), (itms.Count > 1) ? L10n.Localize("Order_FailedOrder_Items") : L10n.Localize("Order_FailedOrder_Item"), minutes, (minutes > 1) ? L10n.Localize("Order_FailedOrder_Minutes") : L10n.Localize("Order_FailedOrder_Minute"));
            }
        }
        public string SubTitle
        {
            get
            {
                return "";
            }
        }
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                    return;
                _isChecked = value;
                this.RaisePropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(ToggleCheckCommand)));
                this.RaisePropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(IsChecked)));
            }
        }
        public Microsoft.Maui.Controls.Command ToggleCheckCommand => new Microsoft.Maui.Controls.Command(() => { IsChecked = !IsChecked; });   
        #endregion

        #region Constructor...
        public FailedOrderModel()
        {

        }
        #endregion


        #region INotifyPropertyChanged implementation...
        [field: System.NonSerialized]
        [System.CodeDom.Compiler.GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PropertyChanged.Fody", "4.1.0.0")]
        protected void RaisePropertyChanged(System.ComponentModel.PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
        #endregion
    }
}
