/*
 * Defines an order line item that raises property-change notifications, can be cloned, and carries
 * quantity, unit price, discount, description, extras and sub-items; the interface fixes no
 * calculation, so implementations supply read-only values such as VirtualPrice and QntWithDescr.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using LanvaVel.ViewModels;

namespace LanvaVel
{
    public interface IExtraItemViewModel : INotifyPropertyChanged, ICloneable
    {
        FullyObservableCollection<ExtraViewModel> Extras { get; set; }

        decimal Qnt { get; set; }

        string guid { get; set; }

        decimal UPrice { get; set; }

        int idAPOTH { get; set; }

        string Description { get; set; }

        string ExtrasInlineString { get; }

        string QntWithDescr { get; }

        byte Parea { get; set; }

        byte PIATO { get; set; }

        decimal VirtualPrice { get; }

        int CategoryId { get; }

        decimal DiscountAmount { get; set; }

        bool IsMenu { get; set; }

        /// <summary>
        /// Sub-items use this same interface, so an item can hold items that hold further items.
        /// </summary>
        IList<IExtraItemViewModel> SubItems { get; set; }

        void RaisePropertyChanged( string propertyName );
    }
}
