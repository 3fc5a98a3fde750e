using System.Net.Http.Json;

namespace PrisaRix.Hardware.Fiscal
{
    public partial class ASSOFiscalPrinter
    {
        
    }
}
