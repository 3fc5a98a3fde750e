/*
 * Trader balance movement: none, credit (1) or debit (2).
 */
namespace FenteTia.Invoicing
{
    public enum TraderMove
    {
        None,
        Credit = 1,
        Debit = 2
    }
}
