/*
 * Payload shapes. RaiseTypedEvent reads CallWaiterNotification from the bytes after a CALL_WAITER
 * type byte.
 */
using System;

namespace FenteTia.Notifications.Models {
    public class CustomerQueueNotification {
        public string OrderNo { get; set; }
        public string Status  { get; set; }
        public DateTime? Completed { get; set; }
    }

    public class CallWaiterNotification {
        public int TableId { get; set; }
    }
}
