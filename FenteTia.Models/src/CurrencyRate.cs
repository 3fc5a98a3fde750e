/*
 * A currency with its names, symbol, rate and an Enabled flag.
 */
namespace FenteTia.Models
{
    public class CurrencyRate
    {
        public int Id
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public string Symbol
        {
            get;
            set;
        }
        public string ShortName
        {
            get;
            set;
        }
        /// <summary>
        /// Stored as a decimal; this class does no conversion with it.
        /// </summary>
        public decimal Rate
        {
            get;
            set;
        }
        public bool Enabled
        {
            get;
            set;
        }
    }
}
