/*
 * Movement directions: QntMove and AmountMove use signed values +1 and -1, while TraderMove uses 1
 * and 2.
 */
namespace FenteTia.Common.Helpers
{
    public enum QntMove
    {
        None = 0,
        Add = 1,
        Remove = -1
    }

    public enum AmountMove
    {
        None = 0,
        Add = 1,
        Remove = -1
    }

    public enum TraderMove
    {
        None=0,
        Credit=1,
        Debit=2
    }
}
