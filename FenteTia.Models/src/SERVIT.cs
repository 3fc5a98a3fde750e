namespace FenteTia.Models
{
    /// <summary>
    /// A user (waiter, cashier...) with the rights of its type.
    /// </summary>
    public class SERVIT
    {
        public int id { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string FullName => string.IsNullOrWhiteSpace(FirstName) ? LastName : LastName + " " + FirstName;
        public int? IdLang { get; set; }
        public UserAccess Access { get; set; }
    }

    /// <summary>
    /// A print department.
    /// </summary>
    public class TMHMATA_REST
    {
        public int ID { get; set; }
        public string perig { get; set; }
    }
}
