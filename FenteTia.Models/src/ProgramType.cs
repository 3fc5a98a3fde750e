namespace FenteTia.Models
{
    /// <summary>
    /// Stored by position. Unlike ServiceTypes, it also has None.
    /// </summary>
    public enum ProgramType
    {
        Restaurant,
        Delivery,
        TakeAway,
        BAR,
        Kiosk,
        None,//to be used for debugging
        KSmart,
        Anonymous,
        PARAGELIA,

        // Names the app uses for the members above.
        Dinein = Restaurant,
        Takeaway = TakeAway,
        FastRetail = TakeAway
    }
}
