/*
 * Carries a delivery or pickup order request: customer, address, card, item lines, execution time
 * and payment state. When the order comes from outside, it also carries the external provider and
 * that provider's order id.
 */
using System;
using System.Collections.Generic;

namespace FenteTia.Models.Delivery
{
    public class DeliveryCommand
    {
        public CustomerExtraInfo Address { get; set; }
        public DeliveryCustomer Customer { get; set; }
        public string Phone { get; set; }
        public int CallId { get; set; }
        public bool IsNewCustomer { get; set; }
        public string Comments { get; set; }
        public string NewArea { get; set; }
        public bool IsPickup { get; set; }
        public string Guid { get; set; }
        public CustomerCard Card { get; set; }
        public object Map { get; set; }
        public List<ParagItemModel> itms { get; set; }
        public int ServerIDPelat { get; set; }
        public int ServerID_LOGAR { get; set; }
        public DateTime ExecuteTime { get; set; }
        public bool Paid { get; set; }
        /// <summary>
        /// PaymentId and ExternalProvider are nullable, so null means no value was given.
        /// </summary>
        public int? PaymentId { get; set; }
        public ExternalProviders? ExternalProvider { get; set; }
        public string ExtrnalProviderOrderId { get; set; }
    }
}
