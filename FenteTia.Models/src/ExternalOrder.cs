/*
 * An order received from an outside provider, with nested types for its customer, address and
 * product lines, plus provider, price list, timing and pickup data.
 */
using System;

namespace FenteTia.Models
{
    using System.Collections.Generic;

    public class ExternalOrder
    {
        public class ExternalCustomer
        {
            public string Id { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string Phone { get; set; }
        }

        public class ExternalAddress
        {
            public string Id { get; set; }
            public string Address { get; set; }
            /// <summary>
            /// A short, so only whole-number street numbers fit; CustomerExtraInfo.StreetNo is a
            /// string.
            /// </summary>
            public short StreetNo { get; set; }
            public string Flat { get; set; }
            public string Area { get; set; }
            public double Lat { get; set; }
            public double Lng { get; set; }
            public string Comments { get; set; }
            public string Koudouni { get; set; }
        }

        /// <summary>
        /// Each line holds a ProductId, a quantity, extras, a price and a name.
        /// </summary>
        public class ExternalOrderProduct
        {
            public int ProductId { get; set; }
            public decimal Qnt { get; set; }
            public ExtraModel[] Extras { get; set; }
            public decimal Price { get; set; }
            public string Name { get; set; }
        }

        public string Id { get; set; }
        public int ProviderId { get; set; }
        public DateTime OrderTime { get; set; }
        /// <summary>
        /// OrderTime and ExpiresAt are not nullable and hold DateTime.MinValue unless set; only
        /// ExecuteTime is nullable.
        /// </summary>
        public DateTime ExpiresAt { get; set; }
        public int PriceListId { get; set; }
        public ExternalCustomer Customer { get; set; }
        public ExternalAddress Address { get; set; }
        public string Comments { get; set; }
        /// <summary>
        /// Kept apart from Customer.Phone; nothing here copies one into the other.
        /// </summary>
        public string Phone { get; set; }
        public bool IsPickup { get; set; }
        public DateTime? ExecuteTime { get; set; }
        public int EstDeliveryMin { get; set; }
        public List<ExternalOrderProduct> Products { get; set; }
    }
}
