/*
 * Extends KReply with a receipt issue status and an array of queued Guid ids.
 */
using System;

namespace FenteTia.Models
{
    public class IssueReceiptResponse : KReply
    {
        public ReceiptIssueStatus Status { get; set; }
        public Guid[] QueuedIds { get; set; }
    }

   
}
