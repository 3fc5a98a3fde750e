/*
 * Reads a series flags string by fixed zero-based positions, one character for each method. Most
 * methods check the length first and return false or None when the string is too short.
 * QuantityMove, AmountsMove and IsRetail do not check, so they need at least 2, 3 and 12
 * characters, or Substring throws. Example: "x+-*" gives Add, Remove and RequiresIssue true, while
 * HasVatTax is false because the length is under 5.
 */
namespace FenteTia.Invoicing
{
    public static class InvoiceSeriesFlagsHelper
    {
        /// <summary>
        /// True when index 4 holds any character other than "*", a space included.
        /// </summary>
        public static bool HasVatTax(string seriesFlags) => seriesFlags.Length >= 5 && seriesFlags.Substring(4, 1) != "*";

        public static QntMove QuantityMove(string seriesFlags)
        {
            return (seriesFlags.Substring(1, 1)) switch
            {
                "+" => QntMove.Add,
                "-" => QntMove.Remove,
                _ => QntMove.None,
            };
        }

        public static AmountMove AmountsMove(string seriesFlags)
        {
            return (seriesFlags.Substring(2, 1)) switch
            {
                "+" => AmountMove.Add,
                "-" => AmountMove.Remove,
                _ => AmountMove.None,
            };
        }

        public static bool IsCreditInvoice(string seriesFlags) => (seriesFlags.Length >= 20) && (seriesFlags.Substring(19, 1) == "Π");

        /// <summary>
        /// Index 7 maps "+" to Debit and "-" to Credit; any other character, or a string shorter
        /// than 8, gives None.
        /// </summary>
        public static TraderMove CounterPartMove(string seriesFlags)
        {
            if (seriesFlags.Length >= 8)
            {
                return seriesFlags.Substring(7, 1) switch
                {
                    "+" => TraderMove.Debit,
                    "-" => TraderMove.Credit,
                    _ => TraderMove.None,
                };
            }
            return TraderMove.None;
        }

        public static bool SelfPricing(string seriesFlags) => (seriesFlags.Length >= 16) && (seriesFlags.Substring(15, 1) == "*");

        public static bool IsService(string seriesFlags) => (seriesFlags.Length >= 19) && (seriesFlags.Substring(18, 1) == "Υ");

        public static bool RequiresIssue(string seriesFlags) => (seriesFlags.Length >= 4) && (seriesFlags.Substring(3, 1) == "*");

        /// <summary>
        /// Any character but a space at index 13 counts, so both "*" and "X" give true.
        /// </summary>
        public static bool ShowGrossAmounts(string seriesFlags) => (seriesFlags.Length >= 14) && (seriesFlags.Substring(13, 1) != " ");

        public static bool IsRetail(string seriesFlags) => (seriesFlags.Substring(11, 1) != " ");
    }
}
