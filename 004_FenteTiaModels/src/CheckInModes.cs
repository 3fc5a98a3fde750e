namespace FenteTia.Models
{
    /// <summary>
    /// Stored by position. Inactive is 0.
    /// </summary>
    public enum CheckInModes
    {
        Inactive,
        WithSupervisor,
        NoSupervisor
    }
}
