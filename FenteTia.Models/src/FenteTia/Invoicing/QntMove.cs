/*
 * Direction of a quantity change as a sign: 1, -1 or 0.
 */
namespace FenteTia.Invoicing
{
    public enum QntMove
    {
        None,
        Add = 1,
        Remove = -1
    }
}
