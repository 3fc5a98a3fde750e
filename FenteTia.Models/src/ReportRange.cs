/*
 * Selects a report range: from the last closure, by closure or Z numbers, or by dates.
 */
namespace FenteTia.Models
{
    public enum ReportRange
    {
        FromLastClosure,
        ClosureNums,
        ZNums,
        Dates
    }
}
