/*
 * A view model for one order line that wraps the base model's fields in properties that raise
 * change notifications, and computes display strings and a line total from quantity, unit price
 * and extras. Setters that feed a derived value also notify for that value, so bound views refresh
 * the totals and labels. A command sends the line, with a snapshot of its extras, to the server as
 * an item change and passes the reply to the print helper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using FenteTia.Models;
using LanvaVel.Helpers;
using LanvaVel.Models;
using Microsoft.Maui.Controls;

namespace LanvaVel.ViewModels
{
    /// <summary>
    /// Notifications go through the PropertyChanged event declared here, which hides the base
    /// type's event of the same name.
    /// </summary>
    public class TransItemViewModel : TranstrExtendedModel, INotifyPropertyChanged, ICloneable, IExtraItemViewModel
    {
        private int _categoryId;
        private bool _confirmDelete;
        private bool _isMenu;
        private IList<IExtraItemViewModel> _subItems;
        private FullyObservableCollection<ExtraViewModel> _extras;

        /// <summary>
        /// Joins each extra's DescrWithQnt with ", "; with no extras it yields an empty string.
        /// </summary>
        public string ExtrasAsString =>
            string.Join(", ",
                        Extras.Select(x => x.DescrWithQnt)
                                     .ToArray());
        public byte PIATO
        {
            get { return this.piato; }
            set
            {
                if (this.PIATO == value)
                {
                    return;
                }

                this.piato = value;
                this.RaisePropertyChanged("PIATO");
            }
        }

        /// <summary>
        /// Reads and writes the base field ypologar, which the command sends as bYPO.
        /// </summary>
        public byte Parea
        {
            get { return this.ypologar; }
            set
            {
                if (this.Parea == value)
                {
                    return;
                }

                this.ypologar = value;
                this.RaisePropertyChanged("Parea");
            }
        }
        /// <summary>
        /// True for any idSERVITCash of zero or more; -1 or below reads as false.
        /// </summary>
        public bool IsEKSOFLIMENO => this.idSERVITCash > -1;
        /// <summary>
        /// True only when IdPHEAD is positive, so zero and negative ids count as not receipted.
        /// </summary>
        public bool IsReceipted => this.IdPHEAD > 0;


        public int CategoryId
        {
            get { return this._categoryId; }
            set
            {
                if (this._categoryId == value)
                {
                    return;
                }

                this._categoryId = value;
                this.RaisePropertyChanged("CategoryId");
            }
        }

        public bool ConfirmDelete
        {
            get { return this._confirmDelete; }
            set
            {
                if (this._confirmDelete == value)
                {
                    return;
                }

                this._confirmDelete = value;
                this.RaisePropertyChanged("ConfirmDelete");
            }
        }

        public bool IsMenu
        {
            get { return this._isMenu; }
            set
            {
                if (this._isMenu == value)
                {
                    return;
                }

                this._isMenu = value;
                this.RaisePropertyChanged(nameof(IsMenu));
            }
        }

        public IList<IExtraItemViewModel> SubItems
        {
            get { return this._subItems; }
            set
            {
                if (Equals(this._subItems, value))
                {
                    return;
                }

                this._subItems = value;
                this.RaisePropertyChanged(nameof(SubItems));
            }
        }

        /// <summary>
        /// Each read of this property builds a new Command instance.
        /// </summary>
        public ICommand IdiotCommand =>
            new Command(async () =>
                        {
                            // Extras.ToArray() copies the current extras, so later edits to the
                            // collection do not change what is sent.
                            var paragItemModel = new ParagItemModel { idAPOTH = idAPOTH, sngPOSOT = posot, Extras = Extras.ToArray(), TIMHM = timhm, PERIG = perig, bYPO = ypologar, PIATO = piato, guid = guid, IdTRANS_TR = Id };
                            // TIMHM stays the line's own unit price; the server adds the extras, as
                            // VirtualPrice does: (5 + 0.5 + 1) × 2 = 13.
                            var reply = await App.Model.Proxy.ChangeItemAsync(new[] { paragItemModel }, ProgramType.PARAGELIA);
                            await CloudPrintHelper.HandleKReply(reply);
                        });

        public new event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A shallow copy: reference members such as Extras and SubItems are shared with the
        /// original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public FullyObservableCollection<ExtraViewModel> Extras
        {
            get { return this._extras; }
            // Only assigning a different collection raises these notifications; changes inside the
            // same collection do not pass through this setter.
            set
            {
                if (Equals(this._extras, value))
                {
                    return;
                }

                this._extras = value;
                // ExtrasAsString and VirtualPrice are derived from Extras, so they are announced
                // before Extras itself.
                this.RaisePropertyChanged("ExtrasAsString");
                this.RaisePropertyChanged("VirtualPrice");
                this.RaisePropertyChanged("Extras");
            }
        }

        public decimal Qnt
        {
            get { return this.posot; }
            // Quantity feeds both QntWithDescr and VirtualPrice, so both are raised along with
            // Qnt.
            set
            {
                if (Equals(this.Qnt, value))
                {
                    return;
                }

                this.posot = value;
                this.RaisePropertyChanged("QntWithDescr");
                this.RaisePropertyChanged("VirtualPrice");
                this.RaisePropertyChanged("Qnt");
            }
        }

        public decimal UPrice
        {
            get { return this.timhm; }
            set
            {
                if (Equals(this.UPrice, value))
                {
                    return;
                }

                this.timhm = value;
                this.RaisePropertyChanged("VirtualPrice");
                this.RaisePropertyChanged("UPrice");
            }
        }

        public string Description
        {
            get { return this.perig; }
            set
            {
                if (Equals(this.Description, value))
                {
                    return;
                }

                this.perig = value;
                this.RaisePropertyChanged("QntWithDescr");
                this.RaisePropertyChanged("Description");
            }
        }

        /// <summary>
        /// The N format uses the current culture with two decimals, so a quantity of 2 shows as
        /// "2.00 X " followed by the description in an en-US culture.
        /// </summary>
        public string QntWithDescr => $"{this.Qnt:N} X {this.Description}";

        /// <summary>
        /// Extras must be set before this is read, since Select throws on a null source. With a
        /// unit price of 3, no extras (sum 0) and quantity 4, the result is (3 + 0) × 4 = 12.
        /// </summary>
        public decimal VirtualPrice
        {
            get
            {
                var ver = Extras.Select(ex => ex.FPrice)
                                .Sum();
                return (this.UPrice + ver) * this.Qnt;
            }
        }

        public decimal DiscountAmount
        {
            get { return this.ekpt; }
            set
            {
                if (Equals(this.DiscountAmount, value))
                {
                    return;
                }

                this.ekpt = value;
                this.RaisePropertyChanged(nameof(DiscountAmount));
            }
        }

        /// <summary>
        /// The explicit interface members forward to the base fields, so the interface and the base
        /// model share one value.
        /// </summary>
        string IExtraItemViewModel.guid
        {
            get => this.guid;
            set => this.guid = value;
        }

        int IExtraItemViewModel.idAPOTH
        {
            get => this.idAPOTH;
            set => this.idAPOTH = value;
        }

        string IExtraItemViewModel.ExtrasInlineString => base.ExtrasInlineString;
    }
}
