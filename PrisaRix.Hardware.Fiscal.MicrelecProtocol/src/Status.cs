namespace PrisaRix.Hardware.Fiscal.MicrelecProtocol;
    /// <summary>
    /// Status byte 1 of a reply, sent as two hex digits. Bit 0 is paper end.
    /// </summary>
    public class Status1
    {
        public byte Value { get; }
        public Status1(FrameDataField field)
        {
            Value = (byte)field.ReadInt32();
        }
        public bool PrinterPaperEnd => (Value & 0x01) != 0;
    }

    /// <summary>
    /// Status byte 2 of a reply, sent as two hex digits.
    /// </summary>
    public class Status2
    {
        public byte Value { get; }
        public Status2(FrameDataField field)
        {
            Value = (byte)field.ReadInt32();
        }
    }

    public enum DateFieldType
    {
        ddMMyy,
        ddMMyyyy
    }

    public static class OrderTerminal2FiscalMicrelecElectronics
    {
        public static class MessageExchangeControlCodes
        {
            public const byte EXTENDED_END = 0x03;
            public const byte EOT = 0x04;
            public const byte ENQ = 0x05;
        }
    }
