using System;
using System.ComponentModel;
using System.Linq;

namespace FenteTia.Models
{
    /// <summary>
    /// One line of a table's bill (LogarModel.TRANS).
    /// </summary>
    public class TranstrModel
    {
        public int Id { get; set; }
        public int IdLogar { get; set; }
        public int idAPOTH { get; set; }
        public string perig { get; set; }
        public decimal posot { get; set; }
        /// <summary>
        /// Unit price.
        /// </summary>
        public decimal timhm { get; set; }
        /// <summary>
        /// Line amount after the discount.
        /// </summary>
        public decimal telaxia { get; set; }
        /// <summary>
        /// Discount amount.
        /// </summary>
        public decimal ekpt { get; set; }
        public decimal fpa100 { get; set; }
        public decimal fpa { get; set; }
        public byte piato { get; set; }
        /// <summary>
        /// The sub-bill (parea) the line belongs to.
        /// </summary>
        public byte ypologar { get; set; }
        public string guid { get; set; }
        public DateTime time1 { get; set; }
        public int IdServit { get; set; }
        /// <summary>
        /// The user who was paid for the line; -1 while unpaid.
        /// </summary>
        public int idSERVITCash { get; set; } = -1;
        public int idServitkerasma { get; set; }
        public int? kerasma_idtrans { get; set; }
        public int iddiscount { get; set; }
        public int IdBonus { get; set; }
        public int? CreditCardId { get; set; }
        public int? HotelId { get; set; }
        /// <summary>
        /// The receipt (Parastatiko.Id) issued for the line; 0 when none.
        /// </summary>
        public long IdPHEAD { get; set; }
        public int deltio_paraggelias { get; set; }
        public decimal kitchenready { get; set; }
        public bool HasReceipt { get; set; }
    }

    public class TranstrExtendedModel : TranstrModel, INotifyPropertyChanged
    {
        public ExtraModel[] Extras { get; set; }

        public string ExtrasInlineString => string.Join(", ", Extras?.Select(e => e.DescrWithQnt) ?? Enumerable.Empty<string>());

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
