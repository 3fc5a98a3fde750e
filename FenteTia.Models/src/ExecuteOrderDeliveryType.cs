namespace FenteTia.Models
{
    public enum ExecuteOrderDeliveryType
    {
        /// <summary>
        /// Αν δεν θέσει ο χειριστής την επιλογή, αυτή τη χρησιμοποιεί το πρόγραμμα για να ξέρει ότι δεν είναι ούτε σε δέμα ούτε με αμεσότητα.
        /// </summary>
        None,
        Packet,
        OnHand,

        // Names the kiosk uses for the members above.
        Immediate = None,
        TakeOut = Packet,
        EatIn = OnHand
    }
}
