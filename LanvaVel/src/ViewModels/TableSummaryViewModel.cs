/*
 * Derives display values for a table summary from App.Model on each read: State looks up the table
 * by TableId, Background turns that state into a colour.
 */
using System;
using FenteTia.Models;
using Microsoft.Maui.Graphics;

namespace LanvaVel.ViewModels
{
    class TableSummaryViewModel : TableSummaryModel
    {
        #region State
        public enumFREE State
        {
            get
            {
                try
                {
                    return App.Model.Tables[TableId].State;
                }
                catch(Exception)
                {
                    // Any lookup failure, such as an unknown TableId, reports the table as free.
                    return enumFREE.FREE;
                }
            }
            internal set { }
        }
        #endregion

        #region Background
        public Color Background
        {
            // The state's integer value is the index, so TableColors needs an entry for each
            // state.
            get { return App.Model.TableColors[(int)State]; }
            internal set { }
        }
        #endregion

        #region UnpaidTotalWithEuro
        public string UnpaidTotalWithEuro
        {
            // F2 keeps two decimals, so 12.5 becomes "12.50 €" under a dot-decimal culture.
            get { return UnpaidTotal.ToString("F2") + " €"; }
            internal set { }
        }
        #endregion

        public TableSummaryViewModel() : base()
        {
        }
    }
}
