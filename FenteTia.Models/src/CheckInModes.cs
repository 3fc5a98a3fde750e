namespace FenteTia.Models
{
    /// <summary>
    /// Stored by position. Inactive is 0.
    /// </summary>
    public enum CheckInModes
    {
        Inactive,
        WithSupervisor,
        NoSupervisor,
        // The cashier (supervisor) confirms each check-in and check-out.
        CheckInOutByCashier = WithSupervisor
    }
}
