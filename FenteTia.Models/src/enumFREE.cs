namespace FenteTia.Models
{
    /// <summary>
    /// Values are not in declaration order. Closed is 0 and Green is 1, the rest are explicit.
    /// </summary>
    public enum enumFREE
    {
        Closed,
        Green,
        Yellow = 3,
        Red = 4,
        Blue = 2,
        Magenta = 5,
        Brown = 6,
        PaymentPending = 7,

        // A free table (no open bill).
        FREE = Closed,
        LIBRE = Closed
    }
}
