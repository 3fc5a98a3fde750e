namespace FenteTia.Models
{
    /// <summary>
    /// Specify what paper print is the type of
    /// </summary>
    public enum EkdoshType
    {
        /// <summary>
        /// Αποθήκευση @ "ΑΛΠΟ ΑΠΟΘ"
        /// </summary>
        ALPO = 0,
        /// <summary>
        /// Αποθήκευση @ "ΔΕΜΑ"
        /// </summary>
        DEPA = 1,
        /// <summary>
        /// @ "ΤΙΜΟΛΟΓΙΟ"
        /// </summary>
        TIMOLOGIO = 2,
        /// <summary>
        /// Values 3 to 7 are explicit and stored.
        /// </summary>
        SAVE = 3,
        CANCEL_DEPA = 4,
        Autoparadosi = 5,
        Cancel_ALPO = 6,
        Epistrofi = 7,
        /// <summary>
        /// Whatever document each part of the order needs.
        /// </summary>
        AllMixed = 8
    }
}
