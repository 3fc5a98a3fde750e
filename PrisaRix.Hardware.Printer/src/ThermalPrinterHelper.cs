using System;
using System.IO;
using System.Text;

namespace PrisaRix.Hardware.Printer;

    /// <summary>
    /// 热敏打印机帮助类，包括指令获取，图像转换
    /// Common use method one  
    /// </summary>
public static class ThermalPrinterHelper
{
        /// <summary>
        /// 通过 ESC * 33 指令按列(每行24点)输出位图，
        /// 先把行距设为24，逐行输出位图数据，最后把行距重置为30
        /// </summary>
        public static void GetColumnBaseImageV1(byte[] rasterImageData, BinaryWriter bw, int width, int height)
    {
        // Column data is laid out as 8-row stripes, one byte per column in each stripe, with the
        // highest row in bit 0.
        byte[] cdata = ConvertRasterToColumnFormat(rasterImageData, width, height);

        // Only the two low bytes of the width are sent, so widths above 65535 are truncated.
        byte[] widthBytes = BitConverter.GetBytes(width);
        //首先设置行距为24
        bw.Write(ESCPOSPrinterConfig.ESC);
        // BinaryWriter writes a char as one byte in its encoding, so '3' goes out as 0x33 and
        // builds ESC 3 24.
        bw.Write('3');
        bw.Write(Convert.ToByte(24));

        // Each ESC * 33 band is 24 dots high, so the image is printed in groups of 24 rows, and
        // setting line spacing to 24 keeps the bands touching.
        for (int k = 0; k < height; k += 24)//因为图片宽度是8的倍数，每3个字节表示8个列点(高度值)*8行，那么3个字节就能表示8*8列*8行，所以高度24个像素点一行，
        {
            bw.Write(ESCPOSPrinterConfig.ESC);
            bw.Write('*');
            bw.Write(Convert.ToByte(33));
            bw.Write(widthBytes[0]);//宽度的低字节
            bw.Write(widthBytes[1]);//宽度的高字节
            // Each column sends 3 bytes of 8 vertical dots each: 24 dots, with the top dot in the
            // high bit.
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < 3; j++)//因为是3个字节8个bit一列，这里要循环3次
                {
                    byte b = 0x00; //一个字节8列，高位在前，逐行打印
                    for (int p = 0; p < 8; p++)//p表示第几行，一列一列走,每一列8个点表示1个字节，下面算出有色像素点
                    {
                        //计算能否取到这个值
                        int r = (k / 8 + j) + ((height + 7) & ~0x07) * (i >> 3) + (i & 7) * ((height + 7) >> 3);
                        bool t = false;
                        // Indexes past the end of the data, in the last partial band, print as
                        // blank.
                        if (r < cdata.Length && (k / 8 + j) < ((height + 7) >> 3))
                        {
                            t = ((cdata[r] >> (7 - p)) & 1) != 0;
                        }
                        b |= (byte)((t ? 1 : 0) << (7 - p));
                    }
                    bw.Write(b);
                }
            }

            // 移动到下一行
            bw.Write('\n');
        }

        //把行距重置为30
        bw.Write(ESCPOSPrinterConfig.ESC);
        // Line spacing is reset to 30, so any earlier spacing is lost.
        bw.Write('3');
        bw.Write(Convert.ToByte(30));
    }

    /// <summary>
    /// 把8位栅格数据转换为列格式数据
    /// </summary>
    /// <param name="rasterData"></param>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <returns></returns>
    private static byte[] ConvertRasterToColumnFormat(byte[] rasterData, int width, int height)
    {
        // Height is rounded up to a multiple of 8: 20 rows give 24.
        int hByteCount = ((height + 7) & ~0x07);
        // Each source row holds 8 pixels per byte: width 20 gives 3 bytes.
        int rasterWidthInBytes = (width + 0x07) >> 3;
        int hStripeM2ByteCount = hByteCount >> 3;
        byte[] data = new byte[hByteCount * rasterWidthInBytes];
        // Eight source rows at a time are packed into one 64-bit word: byte n of the word is row
        // n.
        for (int h = 0; h < height; h += 8)
        {
            for (int byteColumn = 0; byteColumn < rasterWidthInBytes; ++byteColumn)
            {
                int x = byteColumn + rasterWidthInBytes * h;
                ulong b = rasterData[x];

                // Rows past the end of the data stay zero, which covers a height that is not a
                // multiple of 8.
                if ((x + rasterWidthInBytes) < rasterData.Length)
                {
                    b |= (ulong)rasterData[x + rasterWidthInBytes] << 8;
                }
                if ((x + rasterWidthInBytes * 2) < rasterData.Length)
                {
                    b |= (ulong)rasterData[x + rasterWidthInBytes * 2] << 16;
                }
                if ((x + rasterWidthInBytes * 3) < rasterData.Length)
                {
                    b |= (ulong)rasterData[x + rasterWidthInBytes * 3] << 24;
                }
                if ((x + rasterWidthInBytes * 4) < rasterData.Length)
                {
                    b |= (ulong)rasterData[x + rasterWidthInBytes * 4] << 32;
                }
                if ((x + rasterWidthInBytes * 5) < rasterData.Length)
                {
                    b |= (ulong)rasterData[x + rasterWidthInBytes * 5] << 40;
                }
                if ((x + rasterWidthInBytes * 6) < rasterData.Length)
                {
                    b |= (ulong)rasterData[x + rasterWidthInBytes * 6] << 48;
                }
                if ((x + rasterWidthInBytes * 7) < rasterData.Length)
                {
                    b |= (ulong)rasterData[x + rasterWidthInBytes * 7] << 56;
                }

                ulong t = 0;
                // The three swap steps transpose the 8x8 bit block, turning 8 row-bytes into 8
                // column-bytes.
                t = b ^ (b << 36);
                b ^= 0xf0f0f0f00f0f0f0fUL & (t ^ (b >> 36));
                t = 0xcccc0000cccc0000UL & (b ^ (b << 18));
                b ^= t ^ (t >> 18);
                t = 0xaa00aa00aa00aa00UL & (b ^ (b << 9));
                b ^= t ^ (t >> 9);

                // The output is column-major: each byte column takes hByteCount bytes, with a
                // stride of hByteCount/8 between its 8 bit columns.
                int hOffset = (h >> 3) + hByteCount * byteColumn;
                data[hOffset] = (byte)b;
                data[hOffset + hStripeM2ByteCount] = (byte)(b >> 8);
                data[hOffset + hStripeM2ByteCount * 2] = (byte)(b >> 16);
                data[hOffset + hStripeM2ByteCount * 3] = (byte)(b >> 24);
                data[hOffset + hStripeM2ByteCount * 4] = (byte)(b >> 32);
                data[hOffset + hStripeM2ByteCount * 5] = (byte)(b >> 40);
                data[hOffset + hStripeM2ByteCount * 6] = (byte)(b >> 48);
                data[hOffset + hStripeM2ByteCount * 7] = (byte)(b >> 56);
            }
        }
        return data;
    }
    /// <summary>
    /// Fixed command byte sequences; the arrays are public and static, so any change to one is seen
    /// by every user.
    /// </summary>
    private class ThermalPrinterCodes
    {
        /// <summary>
        /// This command will restore the printer to same default settings as the hardware initialization.
        /// Command listing.
        /// ESC @ -- Initialize Printer    1B 40
        /// </summary>
        public static byte[] INIT = {0x1b,0x40};
        /// <summary>
        /// This command will cause the printer to feed the paper one line.
        /// Command listing.
        /// LF -- Print and Line Feed       0Ahex
        /// </summary>
        public static byte[] FEED_LINE = { 0x0A};
        /// <summary>
        /// This command allows the printer’s Font A to be selected.  ESC ! - 9x12, ESC M - 12x24, ESC P - 8x12
        /// Command listing.
        /// ESC ! n -- Select print modes   1B 21 n
        /// </summary>
        public static byte[] SELECT_FONT_A ={0x1b,0x21,0x00};
        /// <summary>
        /// Командно предава размера по височина на кода, отпечатван по команда “GS k”.
        /// Command should be sent after the GS h (0x1d, 0x68) command that defines the bar code height.
        /// D = 1 - Bar Code Height; Range 1 to 255.
        /// </summary>
        public static byte[] SET_BAR_CODE_HEIGHT ={0x1d,0x68,0x64};
        /// <summary>
        /// Prints bar code.  
        /// GS k m n d  -- Printing bar code.
        /// m – specifying bar code system: Command format 2  (0x1d, h, n, d => 0x1d, 0x68, 0x02, 0x30)
        /// n – specifying characters number for the bar code: Command format 2 =>> Data   ----->>>>>   0 – variable length       
        /// d – specifying characters in the bar code: Code39   =>>   48 ‘0’   ...   57 ‘9’,  65 ‘A’   ...   90 ‘Z’  
        /// </summary>
        public static byte[] PRINT_BAR_CODE_1 = { 0x1d,0x6b,0x02};
        /// <summary>
        /// Control character used for bar code printing.
        /// </summary>
        public static byte[] SEND_NULL_BYTE = {0x00 };
        /// <summary>
        /// This command selects print sheet.     ESC c 0.
        /// Parameter:
        /// n – specifying print sheet: 0 for paper roll; 48 char \X30
        /// m – specifying position for sheet ejection for page printing mode in station C. 
        /// This parameter will not be used for roll paper since page mode is not available.
        /// Command listing.
        /// ESC c 0 n m -- Select Paper Sensor(s) to stop printing   1B 63 30 n m
        /// </summary>
        public static byte[] SELECT_PRINT_SHEET ={0x1b,0x63,0x30,0x02};
        /// <summary>
        /// This command will cause the printer to feed the Paper & Cut.
        /// Parameter:
        /// m – specifying cut mode = PARTIAL CUT - 1
        /// </summary>
        public static byte[] FEED_PAPER_AND_CUT ={0x1d,0x56,0x42,0x00};
        /// <summary>
        /// This command specifies that all subsequent data will be received 
        /// as single byte international character for defined character code table.       
        /// t = 17 – select code table CP866 Cyrillic#2.
        /// ESC t 17
        /// Command listing.
        /// ESC t n -- Select character code table   1B 74 n
        /// </summary>
        public static byte[] SELECT_CYRILLIC_CHARACTER_CODE_TABLE = {0x1b,0x74,0x011};
        /// <summary>
        /// This commands initializes printing of bmp images.
        /// ESC = $1b $2a $21 $ff $03 nL nH *horizontal data
        /// nL=FF=255
        /// nH=03=03
        /// </summary>
        public static byte[] SELECT_BIT_IMAGE_MODE ={0x1b,0x2a,0x21,0xff,0x03};
        /// <summary>
        /// This command will set the line spacing.
        /// Command listing.
        /// ESC 3 n -- Set line spacing     1B 33 n
        /// </summary>
        public static byte[] SET_LINE_SPACING_24 ={0x1b,0x33,0x18};
        /// <summary>
        /// This command will return line spacing to 30.
        /// Command listing.
        /// ESC 3 n -- Set line spacing     1B 33 n
        /// </summary>
        public static byte[] SET_LINE_SPACING_30 ={0x1b,0x33,0x1e};
        /// <summary>
        /// Transmit DLE printer status.
        /// [Example] In this example, 4 status are sent.
        /// print data     DLE     EOT     1     DLE     EOT     2     DLE     EOT     3     DLE     EOT     4
        /// <-><-despite-><-command-><-><-despite-><-command-><-><-despite-><-command-><-><-despite-><-command->
        /// 10     04     01     10     04     02     10     04     03     10     04     04     68 00 00 00
        /// </summary>
        public static byte[] TRANSMIT_DLE_PRINTER_STATUS = {0x10,0x04,0x01};
        /// <summary>
        /// Transmit DLE offline printer status
        /// </summary>
        public static byte[] TRANSMIT_DLE_OFFLINE_PRINTER_STATUS = {0x10,0x04,0x02};
        /// <summary>
        /// Transmit DLE error status
        /// </summary>
        public static byte[] TRANSMIT_DLE_ERROR_STATUS = {0x10,0x04,0x03};
        /// <summary>
        /// Transmit DLE roll paper sensor status
        /// </summary>
        public static byte[] TRANSMIT_DLE_ROLL_PAPER_SENSOR_STATUS = {0x10,0x04,0x04};
    }
}
