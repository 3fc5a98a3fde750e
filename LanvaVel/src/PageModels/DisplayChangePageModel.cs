/*
 * Works out the change due on a cash payment. Init receives the total as a decimal and shows it as
 * currency. NumberCommand appends digits to the GivenAmount string, and BackspaceCommand removes
 * the last one. Changes, HasGivenAmount and ShowChanges are computed from GivenAmount and Total
 * each time they are read, so the setters raise their names to make the view read them again.
 * OKCommand closes the page without a result.
 */
using FreshMvvm.Maui;
using LanvaVel.PageModels;
using FenteTia.Models;
using System.Windows.Input;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using LanvaVel.Services;
using System;
using System.Collections.Generic;

namespace LanvaVel.PageModels
{
    internal class DisplayChangePageModel : FreshBasePageModel
    {
        string totalAmount;
        public string TotalAmount
        {
            get => totalAmount;
            set
            {
                if(string.Equals(totalAmount, value))
                    return;

                totalAmount = value;
                RaisePropertyChanged("TotalAmount");
            }
        }

        decimal total;
        public decimal Total 
        {
            get
            {
                return total;
            }
            set
            {
                if(decimal.Equals(total, value))
                    return;

                total = value;
                // Changes and ShowChanges depend on Total, so they are raised along with it.
                RaisePropertyChanged("Changes");
                RaisePropertyChanged("ShowChanges");
                RaisePropertyChanged("Total");
            }
        }
        
        /// <summary>
        /// Formatted with C2 in the current culture. The value is negative when the amount given is
        /// below the total.
        /// </summary>
        public string Changes 
        {
            get
            {
                var changesAmount = this.CalculateChanges ();
                return changesAmount.ToString("C2");
            }
        }


        string givenAmount;
        public string GivenAmount
        {
            get
            {
                return givenAmount;
            }
            set
            {
                if(string.Equals(givenAmount, value))
                    return;

                givenAmount = value;
                RaisePropertyChanged("Changes");
                RaisePropertyChanged("HasGivenAmount");
                RaisePropertyChanged("ShowChanges");
                // The command names are raised too, so bindings read NumberCommand and
                // BackspaceCommand again; each read builds a new Command.
                RaisePropertyChanged("NumberCommand");
                RaisePropertyChanged("BackspaceCommand");
                RaisePropertyChanged("GivenAmount");
            }
        }

        public bool HasGivenAmount
        {
            get 
            {
                return !string.IsNullOrEmpty(GivenAmount);
            } 
        }

        /// <summary>
        /// True only when something was typed and it exceeds the total. With a total of 12.50,
        /// giving 20 shows change of 7.50, while giving 10 gives -2.50 and hides it.
        /// </summary>
        public bool ShowChanges
        {
            get
            {
                return HasGivenAmount && CalculateChanges() > 0m;
            }
        }
        

        public override void Init(object initData)
        {
            base.Init(initData);

            if (initData is not null)
            {
                // initData must be a boxed decimal; the cast throws for any other type.
                Total = (decimal)initData;
                TotalAmount = Total.ToString("C2");
            }
        }
        

        public ICommand NumberCommand
        {
            get
            {
                return new Command((num) =>
                {
                    // Digits are appended as text. Appending to a null string gives just the
                    // digit, so pressing 2 then 0 turns null into "20".
                    GivenAmount += num.ToString();
                    RaisePropertyChanged("Changes");
                });
            }
        }

        public ICommand BackspaceCommand
        {
            get
            {
                return new Command(() =>
                {
                    if (GivenAmount?.Length > 0)
                    {
                        // Removing the last character down to an empty string makes HasGivenAmount
                        // false.
                        GivenAmount = GivenAmount.Remove(GivenAmount.Length - 1);
                    }
                });
            }
        }

        public ICommand OKCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await PopPageModel(null, true, false);
                });
            }
        }

        decimal CalculateChanges()
        {
            // Text that does not parse, or parses to zero, counts as nothing given and returns 0.
            // Parsing uses the current culture.
            if (!decimal.TryParse(GivenAmount, out var amountClientGave) || amountClientGave == 0m)
                return 0m;

            // For example, a total of 12.50 with 20 given returns 7.50.
            return amountClientGave - Total;
        }
    }
}
