using System;
using System.Threading;
using System.Threading.Tasks;

namespace PrisaRix.Hardware.Printer;

/// <summary>
/// 打印机连接类型
/// </summary>
public enum PrinterCommType
{
    /// <summary>
    /// 连接windows打印机驱动
    /// </summary>
    WindowsDriver,

    /// <summary>
    /// 安卓打印机
    /// </summary>
    AndroidPrinter,

    /// <summary>
    /// ios打印机
    /// </summary>
    iOSPrinter,

    /// <summary>
    /// 网络打印机
    /// </summary>
    Ethernet,

    /// <summary>
    /// 蓝牙打印机
    /// </summary>
    Bluetooth,
}

/// <summary>
/// 打印机实例
/// </summary>
public interface IPrinter : IDisposable
{
    /// <summary>
    /// Tells whether image data can be sent to this printer through PrintAsync.
    /// </summary>
    bool SupportsGraphics { get; }

    /// <summary>
    /// When false, QueryStatusAsync may throw NotSupportedException, as the base class does.
    /// </summary>
    bool SupportsQueryStatus { get; }

    /// <summary>
    /// 打印
    /// </summary>
    /// <param name="buffer"></param>
    /// <param name="mimeType"></param>
    /// <returns></returns>
    Task<PrintResult> PrintAsync(byte[] buffer, string mimeType);

    Task<PrintResult> QueryStatusAsync(CancellationToken cancellationToken);

    /// <summary>
    /// After Close the instance cannot be used again; Dispose calls the same method.
    /// </summary>
    void Close();
}
