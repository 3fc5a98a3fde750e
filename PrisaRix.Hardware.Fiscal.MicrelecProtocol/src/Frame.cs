/*
 * Pairs a 12-byte header with a list of data fields and writes both to a stream, header bytes
 * first, then each field. The parameterless constructor creates only an empty FrameData, so Header
 * must be assigned before writing or hex dumping.
 */
using System.Threading.Tasks;
using System.IO;
namespace PrisaRix.Hardware.Fiscal.MicrelecProtocol;
    public class Frame
    {
        /// <summary>
        /// Frame Header - First 12 Bytes
        /// </summary>
        public FrameHeader Header { get; set; }
        /// <summary>
        /// Data - Optional Content
        /// </summary>
        public FrameData Data { get; set; }

        public Frame()
        {
            Data = new FrameData();
        }

        public Frame(FrameHeader header)
            : this()
        {
            Header = header;
        }

        public async Task WriteToStreamAsync(Stream stream)
        {
            // The header stamps its own checksum as it writes.
            await Header.WriteToStreamAsync(stream);
            if (Data != null)
            {
                await Data.WriteToStreamAsync(stream);
            }
        }



        public string ToStringHex()
        {
            return Header.ToStringHex() + "  " + Data.ToStringHex();
        }
    }
