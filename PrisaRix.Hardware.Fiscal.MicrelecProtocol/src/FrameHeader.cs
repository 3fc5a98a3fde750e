/*
 * Holds the fixed 12-byte frame header as a byte array and exposes its parts as properties that
 * read and write fixed offsets with BitConverter, so in the machine's byte order. The layout is
 * FrameId at 0, FSN at 2, OPCODE at 4, OPDATA at 5, DataLength at 6, DataCheckSum at 8 and
 * HeaderCheckSum at 10, each two bytes except the single-byte opcode and opdata.
 * WriteToStreamAsync recomputes HeaderCheckSum from the other ten bytes just before writing.
 */
using PrisaRix.Hardware.Logging;
using System.Threading.Tasks;
using System.IO;
using System;
namespace PrisaRix.Hardware.Fiscal.MicrelecProtocol;
    public class FrameHeader
    {
        public enum OpCodes
        {
            Query = 0x00,
            Active = 0x01,
            Rst = 0x10,
            Sync = 0x11,
            Ack = 0x12,
            Nak = 0x13,
            RequestHost2Device = 0x21,
            Reply = 0x22
        }
        public const int HEADER_SIZE = 12;
        byte[] buffer = new byte[HEADER_SIZE];
        public FrameHeader(byte[] buffer)
        {
            // The array is kept, not copied, and Parse lets longer arrays through, so writes and
            // hex dumps cover every byte of it.
            this.buffer = buffer;
        }
        /// <summary>
        /// Starts from the zeroed 12-byte buffer; only FSN is set, and OPDATA is written as 0.
        /// </summary>
        public FrameHeader(ushort fsn)
        {
            FSN = fsn;
            OPDATA = 0;
        }
        public ushort FrameId
        {
            get
            {
                return BitConverter.ToUInt16(buffer, 0);
            }
            set
            {
                BitConverter.GetBytes(value).CopyTo(buffer, 0);
            }
        }
        public ushort FSN
        {
            get
            {
                return BitConverter.ToUInt16(buffer, 2);
            }
            set
            {
                BitConverter.GetBytes(value).CopyTo(buffer, 2);
            }
        }
        public OpCodes OPCODE
        {
            get
            {
                // Byte values not defined in OpCodes still cast without error.
                return (OpCodes)buffer[4];
            }
            set
            {
                buffer[4] = Convert.ToByte(value);
            }
        }
        public byte OPDATA
        {
            get
            {
                return (buffer[5]);
            }
            set
            {
                buffer[5] = value;
            }
        }
        public ushort DataLength
        {
            get
            {
                return BitConverter.ToUInt16(buffer, 6);
            }
            set
            {
                BitConverter.GetBytes(value).CopyTo(buffer, 6);
            }
        }
        /// <summary>
        /// DataCheckSum = άθροισμα όλων των bytes των πεδίων
        /// </summary>
        public ushort DataCheckSum
        {
            get
            {
                return BitConverter.ToUInt16(buffer, 8);
            }
            set
            {
                BitConverter.GetBytes(value).CopyTo(buffer, 8);
            }
        }
        public ushort HeaderCheckSum
        {
            get
            {
                return BitConverter.ToUInt16(buffer, 10);
            }
            set
            {
                BitConverter.GetBytes(value).CopyTo(buffer, 10);
            }
        }
        /// <summary>
        /// Checksum = άθροισμα όλων των bytes του header, εκτός του HeaderCheckSum + 43605
        /// </summary>
        public ushort CalcChechsum()
        {
            unchecked
            {
                // Sums bytes 0 to 9 and adds 43605, wrapping inside 16 bits: a header whose only
                // non-zero byte is 1 gives 1 + 43605 = 43606.
                ushort result = 0;
                for (byte x = 0; x <= 9; x++)
                {
                    result += buffer[x];
                }
                result += Convert.ToUInt16(43605);
                return result;
            }
        }

        public async Task WriteToStreamAsync(Stream stream)
        {
            // Stamping here keeps the checksum in step with any property changed after
            // construction; it changes this header's buffer.
            HeaderCheckSum = CalcChechsum();
            await stream.WriteAsync(buffer, 0, buffer.Length);
        }

        public static FrameHeader Parse(byte[] buffer, ILogger logger)
        {
            try
            {
                // A shorter or null buffer gives null, and any exception is also turned into null.
                if (buffer != null && buffer.Length >= HEADER_SIZE)
                {
                    return new FrameHeader(buffer);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        public override string ToString()
        {
            return $"frid:{FrameId} fsn:{FSN} op:{Convert.ToInt32(OPCODE)} DLen:{DataLength}";
        }
        public string ToStringHex()
        {
            return BitConverter.ToString(buffer).Replace("-", " ");
        }
    }
