/*
 * Holds a Bluetooth device's name, hardware address and service UUIDs.
 */
using System;

namespace PrisaRix.Hardware
{
    public class BluetoothDevice
    {
        public string Name { get; set; }
        public string Mac { get; set; }
        public Guid[] UUIDs { get; set; }
    }
}
