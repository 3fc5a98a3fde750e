/*
 * Stamp duty category: code, description and an optional percentage, null when not given.
 */
namespace FenteTia.Models.Invoice
{
    public class AADEStampDutyCategory
    {
        public int Code { get; set; }
        public string Descr { get; set; }

        /// <summary>
        /// Default percentage is 3%
        /// </summary>
        public decimal? Percentage { get; set; }
    }
}
