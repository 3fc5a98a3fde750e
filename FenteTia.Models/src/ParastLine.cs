/*
 * Describes one line of a document: product id and description, VAT data, quantity, value, unit
 * and gross prices, discounts, deductions, withholding and stamp duty, and user fields. Many
 * members use JsonIgnore with WhenWritingDefault, so System.Text.Json leaves them out of written
 * JSON when they hold their type's default: zero for numbers, null for strings and nullable types.
 * Members without that attribute, such as axia and posot, are written even when zero.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace FenteTia.Models
{
    /// <summary>
    /// perig, VatId and sxolia are required, so any object initializer that creates a ParastLine
    /// must set all three.
    /// </summary>
    public class ParastLine
    {
        [DataMember]
        public int idAPOTH { get; set; }
        [DataMember]
        public required string perig { get; set; }
        [DataMember]
        public decimal FPA_100 { get; set; }
        [DataMember]
        public decimal fpa { get; set; }
        [DataMember]
        public required int VatId { get; set; }
        /// <summary>
        /// A plain int with WhenWritingDefault, so a code of 0 is dropped on write and reads back
        /// as 0.
        /// </summary>
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public int VatExemptionCode { get; set; }
        /// <summary>
        /// For string? members WhenWritingDefault drops only null; an empty string is still
        /// written.
        /// </summary>
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string? VatExemptionUBL { get; set; }
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string? CPVCode { get; set; }
        /// <summary>
        /// For int? the default is null, so a unit id of 0 is still written and only an absent unit
        /// is dropped.
        /// </summary>
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public int? MeasureUnitId { get; set; }
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public int? InvoiceMeasureUnitId { get; set; }
        /// <summary>
        /// No JsonIgnore, so a value of 0 is still emitted.
        /// </summary>
        [DataMember]
        public decimal axia { get; set; }
        [DataMember]
        public decimal posot { get; set; }
        [DataMember]
        public decimal UnitNetPrice { get; set; }
        [DataMember]
        public decimal UnitGrossPrice { get; set; }
        [DataMember]
        public decimal GrossAmount { get; set; }
        [DataMember]
        public long idtrans_ap { get; set; }
        /// <summary>
        /// required applies when constructing or reading the object, while JsonIgnore affects only
        /// writing, where a null value is dropped.
        /// </summary>
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public required string sxolia { get; set; }
        /// <summary>
        /// Has no attributes of its own, so whether a null is written depends on the serializer
        /// options in use.
        /// </summary>
        public int? IdTransTr { get; set; }
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public decimal ekpt { get; set; }
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public decimal ekpt_100 { get; set; }
        [DataMember]
        public long idPHead { get; set; }
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public float miza { get; set; }
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public float elga { get; set; }
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public decimal DHM_FOR { get; set; }
        /// <summary>
        /// Omitted from output whenever no InvoiceLineMydata is attached.
        /// </summary>
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public InvoiceLineMydata? MyData { get; set; }
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public decimal DeductionsAmount { get; set; }
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public decimal WithheldAmount { get; set; }
        /// <summary>
        /// Uses WhenWritingNull rather than WhenWritingDefault. For int? both drop only null, so a
        /// category id of 0 is written.
        /// </summary>
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public int? WithheldCategoryId { get; set; }
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public decimal StampDutyAmount { get; set; }
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public int? StampDutyCategoryId { get; set; }
        /// <summary>
        /// This is a decimal, whereas UserSingleField1 to UserSingleField4 are float, so only this
        /// field keeps exact decimal values.
        /// </summary>
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public decimal UserSingleField5 { get; set; }
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public int flagESOTERIKH { get; set; }
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public float UserSingleField4 { get; set; }
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public float UserSingleField3 { get; set; }
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public float UserSingleField2 { get; set; }
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public float UserSingleField1 { get; set; }
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string? UserTextField5 { get; set; }
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string? UserTextField4 { get; set; }
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string? UserTextField3 { get; set; }
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string? UserTextField2 { get; set; }
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string? UserTextField1 { get; set; }
        /// <summary>
        /// Like the other float fields, it is omitted on write only when it is exactly 0.
        /// </summary>
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public float elog { get; set; }
        [DataMember]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public string? Serialnumber { get; set; }
    }


}
