/*
 * Describes one invoice grid column: its binding member, storage column, formulas, visibility and
 * format. The constructor makes a column visible and gives it an empty Size by default.
 */
using System;

namespace FenteTia.Models
{
    public class InvoiceColumn
    {
        public InvoiceColumn()
        {
            IsVisible = true;
            Size = "";
        }

        public string Title { get; set; }
        public string Member { get; set; }
        public string StorageColumn { get; set; }
        public string CalcFormula { get; set; }
        public string DependsOn { get; set; }

        /// <summary>
        /// A public field rather than a property, and nothing in this class fills it.
        /// </summary>
        public string[] allDependencyColumns;

        public string SetFormula { get; set; }

        public bool IsPrimitive { get; set; }

        public bool Editable { get; set; }

        public bool IsVisible { get; set; }
        
        public string Size { get; set; }

        public bool IsTotalsVisible { get; set; }

        public virtual string StringFormat { get; set; }

        public InvoiceColumnType Type { get; set; }

        public string Category { get; set; }

        public bool HideInMobile { get; set; }

        /// <summary>
        /// Gives "Member : Title", so Member "Qnt" with Title "Quantity" yields "Qnt : Quantity".
        /// </summary>
        public override string ToString()
        {
            return Member + " : " + Title;
        }
    }
}
