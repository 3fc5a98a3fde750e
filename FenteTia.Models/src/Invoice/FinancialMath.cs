using System;

namespace FenteTia.Models.Invoice
{
    using static System.Decimal;
    /// <summary>
    /// Invoice amount helpers. Amounts are rounded to 2 decimals unless noted.
    /// </summary>
    public static class FinancialMath
    {
        /// <summary>
        /// The rate is first cut to 2 decimals as a fraction. For example, gross 10.00 at 24 gives
        /// 10 / 1.24 = 8.0645, which rounds to 8.06.
        /// </summary>
        public static decimal CalcNetAmount(decimal grossAmount, decimal vatPercent, int decimalPlaces = 2)
        {
            return Math.Round(grossAmount / (One + Round(vatPercent / 100M, 2)),
            decimalPlaces, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Truncates toward zero, unlike the other helpers. For example, net 8.06 at 24 gives 8.06
        /// + 1.9344 = 9.9944, which becomes 9.99.
        /// </summary>
        public static decimal CalcGrossAmount(decimal netAmount, decimal vatPercent, int decimalPlaces = 2)
        {
            return Math.Round(Math.Round(netAmount, decimalPlaces) + netAmount * vatPercent / 100M,
            decimalPlaces, MidpointRounding.ToZero);
        }

        /// <summary>
        /// VAT is the remainder after the rounded net. For example, 10.00 at 24 gives 10.00 - 8.06
        /// = 1.94, so net plus VAT always equals gross.
        /// </summary>
        public static decimal CaclVatAmountByGross(decimal grossAmount, decimal vatPercent)
        {
            var finalNetAmount = CalcNetAmount(grossAmount, vatPercent, 2);
            var vatAmount = grossAmount - finalNetAmount;
            return Math.Round(vatAmount, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// For example, net 8.06 at 24 gives 1.9344, which rounds to 1.93.
        /// </summary>
        public static decimal CaclVatAmountByNet(decimal netAmount, decimal vatPercent)
        {
            return Math.Round(netAmount * vatPercent * 0.01m, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Calculate withheld amount. Usual value for percentage: 20. (dept percentage as integer)
        /// </summary>
        /// <param name="netAmount"></param>
        /// <param name="deductionsAmount"></param>
        /// <param name="percentage"></param>
        /// <returns></returns>
        public static decimal CalcWithheldAmount(decimal netAmount, decimal deductionsAmount, decimal percentage) => Math.Round((netAmount - deductionsAmount) * percentage / 100M, 2, MidpointRounding.AwayFromZero);

        /// <summary>
        /// Calculate stamp duty amount. Usual value for percentage: 3.
        /// </summary>
        /// <param name="netAmount"></param>
        /// <param name="percentage">Usual value for percentage: 3. (dept percentage as integer)</param>
        /// <returns></returns>
        public static decimal CalcStampDutyAmount(decimal netAmount, decimal percentage) => Math.Round(netAmount * percentage / 100M, 2, MidpointRounding.AwayFromZero);
    }
}
