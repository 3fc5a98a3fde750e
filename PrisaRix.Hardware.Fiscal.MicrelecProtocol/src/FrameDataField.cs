/*
 * Wraps the raw bytes of one message field and converts typed values to and from them. Ints, times
 * and dates are written as ASCII text, strings and decimals in the Greek ISO-8859-7 code page, and
 * a bool or byte as one raw byte. The Read methods parse the bytes as text of a given shape.
 * Length and SumAllBytes feed the frame's length and checksum sums.
 */
using System.Text;
using System.Globalization;
using System;
using System.IO;
namespace PrisaRix.Hardware.Fiscal.MicrelecProtocol;
    public class FrameDataField
    {
        /// <summary>
        /// Copy of the current culture with '.' as the decimal separator, used only by ReadDecimal
        /// so parsing does not follow the machine's locale.
        /// </summary>
        private static CultureInfo decimalCulture ;
        private byte[] buffer;
        static FrameDataField()
        {
            // ISO-8859-7 (28597) comes from the code-pages provider, which .NET does not register by itself.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            decimalCulture = new CultureInfo(CultureInfo.CurrentCulture.Name);
            decimalCulture.NumberFormat.CurrencyDecimalSeparator = ".";
            decimalCulture.NumberFormat.NumberDecimalSeparator = ".";
        }
        public FrameDataField(int data)
        {
            // The range is ±999999, so at most six digits plus a sign; for example, 42 becomes the
            // two bytes '4','2'.
            if (data < -999999 || data > 999999) throw new OverflowException();
            buffer = Encoding.ASCII.GetBytes(data.ToString());
        }
        public FrameDataField(decimal data)
        {
            // Greek culture with '.' as the decimal point. The group separator is cleared, so the
            // "N" format writes 1234.5 as "1234.50".
            CultureInfo culture = new CultureInfo("el-GR");
            culture.NumberFormat.NumberDecimalDigits = 2;
            culture.NumberFormat.NumberDecimalSeparator = ".";
            culture.NumberFormat.NumberGroupSeparator = "";
            buffer = Encoding.GetEncoding(28597).GetBytes(data.ToString("N2", culture));
        }
        public FrameDataField(decimal data, int decimalDigits)
        {
            CultureInfo culture = new CultureInfo("el-GR");
            culture.NumberFormat.NumberDecimalDigits = decimalDigits;
            culture.NumberFormat.NumberDecimalSeparator = ".";
            culture.NumberFormat.NumberGroupSeparator = "";
            // For 3.14159 with decimalDigits 3 the text is '3.142', rounded by the N format.
            buffer = Encoding.GetEncoding(28597).GetBytes(data.ToString("N" + decimalDigits.ToString(), culture));
        }
        public FrameDataField(string data)
        {
            // '/' separates fields on the wire, so every '/' is removed; a null string throws
            // here.
            if (data.Contains("/")) data = data.Replace("/", "");
            buffer = Encoding.GetEncoding(28597).GetBytes(data);
        }

        public FrameDataField(TimeSpan data)
        {
            // The span's ticks become a time of day, so 9 h 5 min 7 s is written as '090507'.
            buffer = Encoding.ASCII.GetBytes(new DateTime(data.Ticks).ToString("HHmmss"));
        }
        public FrameDataField(bool data)
        {
            if (data)
            {
                // These are raw byte values, not the ASCII characters '0' and '1'.
                buffer = new byte[] { 0x01 };
            }
            else
            {
                buffer = new byte[1];
            }
        }
        public FrameDataField(DateTime data, DateFieldType datetype)
        {
            if (datetype == DateFieldType.ddMMyy)
            {
                buffer = Encoding.ASCII.GetBytes(data.ToString("ddMMyy"));
            }
            else
            {
                buffer = Encoding.ASCII.GetBytes(data.ToString("ddMMyyyy"));
            }
        }
        /// <summary>
        /// Δημιουργεί ένα FrameDataField από byte[] Χρησιμοποιείται από την FrameData.Parse για να
        /// χτίσει το Frame από data που εστάλησαν απ το fiscal
        /// </summary>
        public FrameDataField(byte[] data)
        {
            // The array is kept as given, not copied.
            buffer = data;
        }
        public FrameDataField(byte data)
        {
            buffer = new byte[] { data };
        }
        public string ReadString()
        {
            return Encoding.GetEncoding(28597).GetString(buffer);
        }
        public int ReadInt32()
        {
            // The text is parsed as hexadecimal, so '1A' gives 26.
            return (int.Parse(Encoding.ASCII.GetString(buffer), System.Globalization.NumberStyles.HexNumber));
        }
        public decimal ReadDecimal()
        {
            // This style allows only digits and a '.' point, so '12.50' gives 12.50.
            return (decimal.Parse(Encoding.ASCII.GetString(buffer), System.Globalization.NumberStyles.AllowDecimalPoint, decimalCulture));
        }
        public bool TryReadInt32(ref int result)
        {
            // Unlike ReadInt32, this parses decimal text.
            return int.TryParse(Encoding.ASCII.GetString(buffer), out result);
        }
        public Int16 ReadInt16()
        {
            return Int16.Parse(Encoding.ASCII.GetString(buffer));
        }
        public TimeSpan ReadTime()
        {
            string readtime = Encoding.ASCII.GetString(buffer);
            // Expects HHmmss at the start, so '093015' gives 9:30:15.
            int hh = int.Parse(readtime.Substring(0, 2));
            int mm = int.Parse(readtime.Substring(2, 2));
            int ss = int.Parse(readtime.Substring(4, 2));
            return new TimeSpan(hh, mm, ss);
        }

        public DateTime ReadDate()
        {
            string readdate = Encoding.ASCII.GetString(buffer);
            // The day comes from the first two characters, the month from the next two, and the
            // year from the last two plus 2000, so both ddMMyy and ddMMyyyy text read back.
            int year = 2000 + int.Parse(readdate.Substring(readdate.Length - 2));
            int month = int.Parse(readdate.Substring(2, 2));
            int day = int.Parse(readdate.Substring(0, 2));
            return new DateTime(year, month, day);
        }


        public byte[] Buffer { get {return buffer; } }

        public void WriteToStream(ref Stream stream)
        {
            // An empty field writes nothing, which leaves only its '/' separator in the frame.
            if (buffer.Length>0) stream.Write(buffer, 0, buffer.Length);
        }
        public ushort Length
        {
            get
            {
                if (buffer == null)
                {
                    return 0;
                }
                else
                {
                    return Convert.ToUInt16(buffer.Length);
                }
            }
        }
        /// <summary>
        /// A plain sum of byte values, 0 for a null or empty buffer; 'AB' gives 65 + 66 = 131.
        /// </summary>
        public ushort SumAllBytes()
        {
            if ((buffer != null) && buffer.Length > 0)
            {
                ushort result = 0;
                foreach (byte x in buffer)
                {
                    result += x;
                }
                return result;
            }
            else
            {
                return 0;
            }
        }
        public override string ToString()
        {
            return ReadString();
        }
    }
