/*
 * Numbers for each notification type. A type travels as a single byte, both as the first byte of a
 * received payload and in the list of watched types sent when connecting. The aliases share the
 * values of the types above them.
 */
namespace FenteTia.Notifications {

    public enum NotifyTypes : int {
        TRAPEZI = 5,
        DELIVERY = 7,
        DELIVERY_PHONE = 8,
        MESSAGE = 6,
        EXTERNAL_ORDERS = 9,
        TEST = 10,

        EXITCODE = 11,

        RING = 12,

        UPDATE_FILES = 13,

        PASSADOROS = 14,

        KITCHEN = 15,

        ADMIN_COMMAND = 16,

        ADMIN_APPROVAL = 17,

        BACKOFFICE_MODEL_CHANGE = 18,

        CUSTOMER_QUEUE_MONITOR = 19,

        CALL_WAITER = 20,

        // Names the app uses for the types above.
        TablesUpdates = TRAPEZI,
        NewMessage = MESSAGE,
        Panta_Kitchen = KITCHEN,
        QUEUED_ORDER_STATUS_CHANGE_RESPONSE = CUSTOMER_QUEUE_MONITOR,

        ServerConnectToOtherDevice = 21,
    }
}
