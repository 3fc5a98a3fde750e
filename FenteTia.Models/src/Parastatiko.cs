/*
 * An invoice document with its customer, lines, payments, numbering, dates and totals, plus
 * optional transport details.
 */
namespace FenteTia.Models
{
    using System;
    using System.Collections.Generic;
    using System.Text.Json.Serialization;

    public class Parastatiko
    {
        public long Id { get; set; }
        /// <summary>
        /// Required, so every initializer must set customer.
        /// </summary>
        public required Customer customer { get; set; }
        /// <summary>
        /// ParastLines and payments start as empty lists, so a new instance has no null
        /// collections.
        /// </summary>
        public List<ParastLine> ParastLines { get; set; } = [];
        public List<Payment> payments { get; set; } = [];
        [Obsolete]
        public byte bTropPlir { get; set; }
        public int PricelistId { get; set; }
        public long cancelingPheadId { get; set; }
        public ProgramType program { get; set; }
        public int? idlogar { get; set; }
        public int idKK { get; set; }
        public string Comments { get; set; }
        public InvoiceNo InvoiceNo { get; set; }
        public DateTime IssueDate { get; set; }
        public decimal ChangesAmount { get; set; }
        public decimal Total { get; set; }
        /// <summary>
        /// System.Text.Json leaves this member and the next three out of its output when they hold
        /// their default, which is null for each.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingDefault)]
        public int? MovePurposeId { get; set; }
        [System.Text.Json.Serialization.JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public InvoiceAddress LoadingAddress { get; set; }
        [System.Text.Json.Serialization.JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public InvoiceAddress DeliveryAddress { get; set; }
        [System.Text.Json.Serialization.JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public List<Guid> CorrelatedInvoices { get; set; }
        public int? VehicleId { get; set; }
    }
}
