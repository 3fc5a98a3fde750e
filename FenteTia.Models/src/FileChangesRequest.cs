/*
 * Asks for changes since FromDate, with Seed and Limit values.
 */
using System;

namespace FenteTia.Models
{
    public class FileChangesRequest
    {
        public DateTime FromDate { get; set; }
        public int Seed { get; set; }
        public int Limit { get; set; }
    }
}
