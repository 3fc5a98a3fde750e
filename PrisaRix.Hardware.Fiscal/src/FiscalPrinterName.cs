/*
 * Plain data record that pairs a display name and a code with a communication type and a Type.
 */
using System;

namespace PrisaRix.Hardware.Fiscal;

public class FiscalPrinterName
{

    public string FriendlyName { get; set; }
    public string Code { get; set; }
    public CommunicationType CommunicationType { get; set; }
    public Type Type { get; set; }
}
