namespace FenteTia.Models
{
    /// <summary>
    /// Explicit values 0 to 4 are stored, so they must not be renumbered.
    /// </summary>
    public enum UserType 
    {
        /// <summary>
        /// ΣΕΡΒΙΤΟΡΟΣ TYPOS 0
        /// </summary>
        SERVITOROS = 0,
        /// <summary>
        /// ΔΙΑΝΟΜΕΑΣ TYPOS 1 
        /// </summary>
        DIANOMEAS = 1,
        /// <summary>
        /// ΓΚΑΡΣΟΝΙΕΡΑ ΜΠΑΡ TYPOS 2
        /// </summary>
        BAR = 2,
        /// <summary>
        /// ALL TYPOS 3
        /// </summary>
        User = 3,
        /// <summary>
        /// ALL 4
        /// </summary>
        ALL = 4,
        ServiceUser = SERVITOROS,
    }

    /// <summary>
    /// Stored by position, so new members go at the end.
    /// </summary>
    public enum VehicleType
    {
        Truck,
        Passenger,
        Bike,
        Boat,
        Airplane
    }
}
