/*
 * Holds the port number, baud rate and text encoding for a serial connection.
 */
using System.Text;

namespace PrisaRix.Hardware
{
    public class SerialPortParams
    {
        public int Port { get; set; }
        public int BaudRate { get; set; }
        public Encoding Encoding { get; set; }
    }
}
