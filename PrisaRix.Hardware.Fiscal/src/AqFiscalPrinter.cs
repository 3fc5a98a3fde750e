/*
 * Quorion printer variant whose constructor sets DelayBetweenItems to 100 and whose Timeout
 * defaults to 1000 instead of the base value.
 */
using PrisaRix.Hardware.Fiscal.MicrelecProtocol;

namespace PrisaRix.Hardware.Fiscal
{
    public class AQFiscalPrinter : QuorionFiscalPrinter
    {
        public override int Timeout { get; set; } = 1000;

        public AQFiscalPrinter(ICommunicationManager communicationManager) : base(communicationManager)
        {
            DelayBetweenItems = 100;
        }
    }
}
