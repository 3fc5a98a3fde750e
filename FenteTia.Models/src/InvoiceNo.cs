/*
 * An invoice number made of a type string and a number, written and read in the form "Type*No".
 */
using System;

namespace FenteTia.Models
{
    public class InvoiceNo
    {
        public required string Type
        {
            get;
            set;
        }
        public required long No
        {
            get;
            set;
        }

        public override string ToString()
        {
            // Pads No to a width of 6 with leading spaces: Type "A" and No 42 give "A*    42".
            return $"{Type}*{No,6}";
        }

        /// <summary>
        /// Returns false with null for any exception from Parse, such as a missing "*" or a part
        /// that is not a number.
        /// </summary>
        public static bool TryParse(string s, out InvoiceNo invoiceNo)
        {
            try
            {
                invoiceNo = Parse(s);
                return true;
            }
            catch (Exception)
            {
                invoiceNo = null;
                return false;
            }
        }

        /// <summary>
        /// Splits on "*", takes the first two parts and parses the second as an int; int.Parse
        /// skips the leading spaces that ToString adds, so "A*    42" reads back as 42.
        /// </summary>
        public static InvoiceNo Parse(string s)
        {
            var tmp = s.Split('*');
            return new InvoiceNo()
            {
                Type = tmp[0],
                No = int.Parse(tmp[1])
            };
        }
    }
}
