/*
 * Direction of an amount change as a sign: 1, -1 or 0.
 */
namespace FenteTia.Invoicing
{
    public enum AmountMove
    {
        None,
        Add = 1,
        Remove = -1
    }
}
