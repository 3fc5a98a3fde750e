/*
 * Builds ESC/POS command byte sequences for alignment, styles, cutting, feeding and status,
 * exposed as virtual members so a printer-specific subclass can replace any of them. Every
 * array-returning member except Beep builds a new array on each call. The class also holds the
 * text encoding and the number of columns per line.
 */
using System.Linq;
using System.Text;

namespace PrisaRix.Hardware.Printer;

/// <summary>
/// 打印命令集
/// </summary>
public class ESCPOSPrinterConfig
{
    /// <summary>
    /// 打印格式
    /// </summary>
    [System.Flags]
    public enum PrintStyle
    {
        None = 0x0,
        FontB = 0x1,//小号
        Proportional = 0x2,
        Condensed = 0x4,
        Bold = 0x8,
        DoubleHeight = 0x10,
        DoubleWidth = 0x20,
        Italic = 0x40,
        Underline = 0x80
    };
    public const byte ESC = 0x1b;
    public const byte GS = 0x1d;
    public const byte AutomaticStatusBack = 0x61;
    public const byte AutomaticInkStatusBack = 0x6a;
    public const byte RequestStatus = 0x72;
    public const byte Initialize = 0x40;

    public const byte EnableDisable = 0x3d;
    public const byte PaperCut = 0x56;
    public const byte CashDrawerPulse = 0x70;
    public const byte StandardMode = 0x1B;
    public const byte PaperCutFullCut = 0x00;
    public const byte PaperCutFullCutWithFeed = 0x41;
    public const byte PaperCutPartialCut = 0x01;
    public const byte PaperCutPartialCutWithFeed = 0x42;
    public const byte ReversePrintMode = 0x42;
    public const byte StyleMode = 0x21;

    /// <summary>
    /// No default is set, so it stays null until assigned.
    /// </summary>
    public Encoding PrinterEncoding { get; set; }

    /// <summary>
    /// 每行可显示的字符个数
    /// </summary>
    public virtual int ColumnsCount { get; set; } = 50;

    /// <summary>
    /// 打印片后行间停顿时间
    /// </summary>
    protected virtual int PictureLineSleepTimeMs => 10;

    /// <summary>
    /// 打印文字行间停顿时间
    /// </summary>
    protected virtual int WriteLineSleepTimeMs => 0;

    /// <summary>
    /// Sends ESC, the 0x61 byte and n; in ESC/POS, ESC a with 0, 1 or 2 sets left, center or right
    /// justification.
    /// </summary>
    public virtual byte[] AlignLeft => [ESC, AutomaticStatusBack, 0];

    public virtual byte[] AlignCenter => [ESC, AutomaticStatusBack, 1];

    public virtual byte[] AlignRight => [ESC, AutomaticStatusBack, 2];

    /// <summary>
    /// ESC SP n sets right-side character spacing, and ESC E n (69 is 'E') turns emphasis on;
    /// BoldOff sets both back to 0.
    /// </summary>
    public virtual byte[] BoldOn => [ESC, 0x20, 1, ESC, 69, 1];

    public virtual byte[] BoldOff => [ESC, 0x20, 0, ESC, 69, 0];

    /// <summary>
    /// The flags are sent as the ESC ! mode byte: Bold | DoubleHeight gives 0x18, so the bytes are
    /// 1B 21 18.
    /// </summary>
    public virtual byte[] SetStyles(PrintStyle style) => [ESC, 0x21, (byte)style];

    public virtual byte[] BlackBackgroundOn => [GS, 66, 1];

    public virtual byte[] BlackBackgroundOff => [GS, 66, 0];

    public virtual byte[] FontSizeDefault => [ESC, 0x21, 0x00];

    public virtual byte[] FontSizeSmall => [ESC, 0x21, 0x00];

    /// <summary>
    /// 56 is 0x38, which is the Bold, DoubleHeight and DoubleWidth flags together.
    /// </summary>
    public virtual byte[] FontSizeLarge => [ESC, 0x21, 56];

    /// <summary>
    /// This array is created only once, so a change to its contents shows in every later read.
    /// </summary>
    public virtual byte[] Beep { get; } = [0x1E, 0x1E];

    public virtual byte[] PartialCut => [ESC, 0x6D];

    public virtual byte[] ReverseMode(bool enable) => [GS, 0x42, (byte)(enable ? 1 : 0)];

    public virtual byte[] HorizontalLine => Enumerable.Repeat((byte)0xc4, 32).ToArray();

    public virtual byte[] RequestPaperStatus() => [GS, 0x72, 49];

    /// <summary>
    /// Sends GS V 66 n. lineCount is cast to a byte, so 300 is sent as 44.
    /// </summary>
    public virtual byte[] PartialCutAfterFeed(int lineCount) => [GS, 0x56, 66, (byte)lineCount];

    public virtual byte[] GetAutomaticStatusBack(bool enable) => [GS, 0x61, (byte)(enable ? 255 : 0)];

    /// <summary>
    /// 。发送走纸命令，lines为走纸行数。
    /// ESC d n 打印数据并进纸n行
    /// 此命令先把打印缓冲区的数据打印出来，然后进纸n行，每一行走纸量根据ESC 3 n 命令中所定义的大小决
    /// 定，或者根据后面将要讲到的ESC （ U 命令中所定义的大小决定，其默认值为3.75mm。
    /// 范围：0 ≤ n ≤ 255
    /// </summary>
    /// <param name="lines"></param>
    /// <returns></returns>
    public virtual byte[] LineFeed(byte lines) => [ESC, 100, lines];

    /// <summary>
    /// 条码打印指令，各打印机有所不同
    /// </summary>
    /// <param name="barcodeText"></param>
    public virtual string Barcode(string barcodeText) => "";
}
