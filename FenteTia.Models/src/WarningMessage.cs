/*
 * Pairs a warning kind with its message text; WarningType is declared alongside it.
 */
namespace FenteTia.Models
{
    public enum WarningType
    {
        Expiration,
        Mydata
    }

    public class WarningMessage
    {
        public WarningType WarningType { get; set; }
        public string Message { get; set; }
    }
}
