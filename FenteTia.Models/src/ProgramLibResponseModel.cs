namespace FenteTia.Models
{
    /// <summary>
    /// Reply of the server's program calls: reply holds the result (report text in Base64, a
    /// "$message", or JSON), ErrorDescr the error when HasError is set.
    /// </summary>
    public class ProgramLibResponseModel
    {
        public object reply { get; set; }
        public bool HasError { get; set; }
        public string ErrorDescr { get; set; }
    }

    /// <summary>
    /// State of a command the server runs in the background.
    /// </summary>
    public class ReplyMessage
    {
        public bool Ready { get; set; }
        public KReply Jobs { get; set; }
    }
}
