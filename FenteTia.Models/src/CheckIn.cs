/*
 * Records a check-in by IdServit at station IdStation_In, with check-in and check-out times and
 * cash amounts.
 */
using System;

namespace FenteTia.Models
{
    public class CheckIn
    {
        public int Id
        {
            get;
            set;
        }
        public int IdServit
        {
            get;
            set;
        }
        public int IdStation_In
        {
            get;
            set;
        }
        public System.DateTime Check_In
        {
            get;
            set;
        }
        /// <summary>
        /// Not nullable: if never set it holds default(DateTime), that is DateTime.MinValue.
        /// </summary>
        public System.DateTime Check_Out
        {
            get;
            set;
        }
        public decimal Cash_In
        {
            get;
            set;
        }
        public decimal Cash_Out
        {
            get;
            set;
        }
    }
}
