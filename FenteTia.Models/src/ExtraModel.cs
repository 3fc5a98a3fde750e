/*
 * Models order extras for data binding. OrderExtraModel holds the quantity, unit price and
 * modifier text, ExtraModel adds descriptions and display strings, and ExtraCategory groups
 * extras. ExtraModel re-raises change notices for the display strings that depend on Qnt and
 * Modif.
 */
using System;
using System.Runtime.CompilerServices;

namespace FenteTia.Models
{
    using System.Collections.Generic;
    using System.Text.Json.Serialization;

    public class OrderExtraModel : PropertyChangedBase
    {
        public int Id { get; set; }
        private decimal _qnt;
        public decimal Qnt
        {
            get { return _qnt; }
            set { SetProperty(value, ref _qnt); }
        }
        public decimal UPrice { get; set; }
        
        /// <summary>
        /// Starts as an empty string rather than null, so DescrWithQnt can read Modif.Length on a
        /// new object.
        /// </summary>
        private string _modif = string.Empty;
        public string Modif
        {
            get 
            { 
                return _modif; 
            }
            set 
            { 
                SetProperty(value, ref _modif); 
            }
        }

        /// <summary>
        /// Final Price
        /// </summary>
        public decimal FPrice { get => Qnt * UPrice; }
    }

    /// <summary>
    /// Equality rests on Id alone, so two categories with the same Id but a different Descr or
    /// Required are equal and hash alike.
    /// </summary>
    public class ExtraCategory : IEquatable<ExtraCategory>
    {
        public int Id { get; set; }
        public string Descr { get; set; }
        public bool Required { get; set; }

        public bool Equals(ExtraCategory other)
        {
            return Id.Equals(other.Id);
        }
        public override bool Equals(object obj)
        {
            if (obj is ExtraCategory item)
            {
                return Id == item.Id;
            }
            return false;
        }
        public override int GetHashCode()
        {
            // Starts from a constant and folds in the hash of Id, so equal Ids always give equal
            // hashes, as Equals requires.
            var hashCode = -546921290;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            return hashCode;
        }
    }

    public class ExtraModel : OrderExtraModel, IEquatable<ExtraModel>
    {
        public string Descr { get; set; }
        public int IngredId { get; set; }
        public decimal IngredQnt { get; set; }
        public bool ChkDef { get; set; }
        public ExtraCategory Category { get; set; }
        public int ExtraCategId { get; set; }
        /// <summary>
        /// Puts Modif and a space in front of Descr when Modif is not empty: Modif "extra" with
        /// Descr "cheese" gives "extra cheese"; otherwise the result is just Descr.
        /// </summary>
        public string DescrWithModifiers => !string.IsNullOrEmpty(Modif) ? Modif + " " + Descr : Descr;
        /// <summary>
        /// Adds "{Qnt} X " in front only when Qnt is above 1, so Qnt 2 gives "2 X extra cheese" and
        /// Qnt 1 gives "extra cheese".
        /// </summary>
        public string DescrWithQnt => Qnt > 1 & Modif.Length > 0 ? $"{Qnt} X {DescrWithModifiers}" : Qnt > 1 ? $"{Qnt} X {DescrWithModifiers}" : DescrWithModifiers;
        
        public ProductLanguage[] Descriptions { get; set; }

        public override string ToString()
        {
            return DescrWithQnt;
        }

        /// <summary>
        /// Compares Id, Modif, Qnt, UPrice, IngredId and Descr; Category, ChkDef, ExtraCategId and
        /// Descriptions play no part.
        /// </summary>
        public bool Equals(ExtraModel other) => Id == other.Id && Modif == other.Modif && Qnt == other.Qnt && UPrice == other.UPrice && IngredId == other.IngredId && Descr == other.Descr;


        /// <summary>
        /// Raises the base notice first, then notices for the display strings that depend on the
        /// changed member: a change to Qnt refreshes DescrWithQnt, and a change to Modif refreshes
        /// both DescrWithQnt and DescrWithModifiers.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(Qnt):
                    base.OnPropertyChanged(nameof(DescrWithQnt));
                    break;
                case nameof(Modif):
                    base.OnPropertyChanged(nameof(DescrWithQnt));
                    base.OnPropertyChanged(nameof(DescrWithModifiers));
                    break;
            }
        }
    }
}
