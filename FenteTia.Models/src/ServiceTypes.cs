namespace FenteTia.Models
{
    /// <summary>
    /// Explicit values 0 to 4 match the first five ProgramType members.
    /// </summary>
    public enum ServiceTypes
    {
        Restaurant = 0,
        Delivery = 1,
        TakeAway = 2,
        Bar = 3,
        Kiosk = 4,
        Rest = Restaurant
    }
}
