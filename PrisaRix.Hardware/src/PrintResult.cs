/*
 * Lists print outcomes; the later names are aliases sharing values with the six base members, e.g.
 * PaperOut equals PaperEnd.
 */
namespace PrisaRix.Hardware;

public enum PrintResult
{
    Success,
    PaperEnd,
    NoConnection,
    OtherError,
    WrongSettings,
    Spooled,
    Succeeded = Success,
    OK = Success,
    PrintNotConnected = NoConnection,
    PaperOut = PaperEnd,
    Exception = OtherError,
    CommandError = OtherError,
    InvalidData = OtherError,
    BadPrinter = OtherError
}
