/*
 * Why a receipt request is sent: issue, reprint or cancel.
 */
namespace FenteTia.Models
{
    public enum IssueReceiptRequestPurpose
    {
        Issue,
        Reprint,
        Cancel,
    }
}
