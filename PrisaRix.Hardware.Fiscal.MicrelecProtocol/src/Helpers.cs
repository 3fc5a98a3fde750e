/*
 * Convert bytes or longs to binary digit strings, and binary strings back to integers.
 */
using System;
namespace PrisaRix.Hardware.Fiscal.MicrelecProtocol;
    static class Helpers
    {
        public static string ByteToBinary(byte Dec)
        {
            string SBin = "";
            byte rem = Dec;
            while (true)
            {
                // Digits are prepended from low to high until the value reaches 0 or 1: 5 gives
                // '1', then '01', then '101', and padding yields '00000101'.
                SBin = ((rem % 2)).ToString() + SBin;
                if (rem == 1 || rem == 0)
                {
                    break;
                }
                else
                {
                    rem = (byte)(rem / 2);
                }
            }
            SBin = SBin.PadLeft(8, '0');
            return (SBin);
        }
        public static string ByteToBinary(long Dec)
        {
            string SBin = "";
            long rem = Dec;
            while (true)
            {
                SBin = ((rem % 2)).ToString() + SBin;
                if (rem == 1 || rem == 0)
                {
                    break;
                }
                else
                {
                    rem = (rem / Convert.ToInt64(2));
                }
            }
            // Padding only lengthens, so values above 255 keep all their digits; 256, for example,
            // gives nine.
            SBin = SBin.PadLeft(8, '0');
            return (SBin);
        }
        public static Int32 BinToDecimal(string bin)
        {
            // '1010' gives 10; a value beyond the Int32 range throws OverflowException in
            // Convert.ToInt32.
            return Convert.ToInt32(Convert.ToInt64(bin, 2));
        }
    }
