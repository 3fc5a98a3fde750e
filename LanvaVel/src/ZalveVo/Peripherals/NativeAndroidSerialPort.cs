/*
 * Opens an Android tty device as a read-only asynchronous FileStream and puts it into raw mode at
 * 9600 or 115200 baud through direct libc termios calls. OpenSerialAsFileStream first runs
 * SetFilePermission, which pipes a chmod command into su. It then opens the file and passes the
 * stream's native handle to SetBoundrate. SetFilePermission only logs its failures, so a failed
 * chmod reaches the caller only if the later open fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace ZalveVo.Peripherals;

class NativeAndroidSerialPort
{
    #region speed constants
    // ---------- Baud 常量 ----------
    public const nint B9600 = 13;      // 0000015 (octal)
    public const nint B115200 = 4098;  // 0010002 (octal)
    #endregion
    #region Termios 结构体（需与 C 头文件布局对齐）
    /// <summary>
    /// Marshalled by value into the native termios struct, so field order, types and the 20-byte
    /// c_cc array must match the C layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Termios
    {
        public uint c_iflag;
        public uint c_oflag;
        public uint c_cflag;
        public uint c_lflag;
        public byte c_line;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] c_cc;

        public nuint c_ispeed;       // 输入波特率
        public nuint c_ospeed;       // 输出波特率
    }
    #endregion


    #region native methods of Termios
    // ---------- P/Invoke 直接调用 libc ----------
    [DllImport("libc", SetLastError = true)]
    private static extern nint tcgetattr(IntPtr fileDes, out Termios termios);

    [DllImport("libc", SetLastError = true)]
    private static extern nint tcsetattr(IntPtr fileDes, nuint optionalActions, in Termios termios);

    [DllImport("libc", SetLastError = true)]
    public static extern void cfmakeraw(ref Termios termios);

    [DllImport("libc", SetLastError = true)]
    public static extern nuint cfsetispeed(ref Termios termios, nint speed);

    [DllImport("libc", SetLastError = true)]
    public static extern nuint cfsetospeed(ref Termios termios, nint speed);


    #endregion
    #region wraped termios function
    public static FileStream OpenSerialAsFileStream(string device_ttysFile, int boundrate = 115200)
    {
        SetFilePermission(device_ttysFile);//需要root权限

        // Read access with FileShare.ReadWrite still lets other handles open the same device for
        // writing.
        var fileStream = new FileStream(device_ttysFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1024, FileOptions.Asynchronous);

        // The raw handle is used without taking a reference, so the stream must stay open until
        // SetBoundrate returns.
        SetBoundrate(fileStream.SafeFileHandle.DangerousGetHandle(), boundrate);

        return fileStream;
    }


    public const nuint TCSANOW = 0;

    public static void SetBoundrate(IntPtr fileHandle, int boundrate)
    {
        nint speed;
        // Only 9600 and 115200 have speed codes. Any other rate, for example 57600, throws before
        // any termios call.
        switch(boundrate)
        {
            case 9600:
                { speed = B9600; break; }
            case 115200:
                { speed = B115200; break; }
            default:
                {
                    throw new ArgumentOutOfRangeException();
                }
        }

        Termios t = new();
        // Starts from the device's current settings, so fields that cfmakeraw and the speed
        // setters leave alone keep their values.
        tcgetattr(fileHandle, out t);

        // All edits act on the local copy. Nothing reaches the device until tcsetattr.
        cfmakeraw(ref t);
        cfsetispeed(ref t, speed);
        cfsetospeed(ref t, speed);

        // Passing 0 matches TCSANOW, so the new settings apply at once. A non-zero result throws.
        if (tcsetattr(fileHandle, 0, in t) != 0)
            throw new Exception("set attributes failed");
    }

    public static void SetFilePermission(string device_ttysFile)
    {
        try
        {
            using (Process p = new Process())
            {
                // If /system/bin/su is missing, /system/xbin/su is used without checking that it
                // exists. A failed Start is caught by the outer handler.
                if (File.Exists("/system/bin/su"))
                    p.StartInfo.FileName = "/system/bin/su";
                else
                    p.StartInfo.FileName = "/system/xbin/su";

                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.Start();

                try
                {
                    // Disposing the writer closes su's stdin, so su sees end of input after the
                    // exit line.
                    using (StreamWriter stdinWriter = p.StandardInput)
                    {
                        if (stdinWriter.BaseStream.CanWrite)
                        {
                            // Quotes the path and rewrites each embedded quote, so a'b becomes
                            // 'a'\''b' and the shell receives one argument. A null path becomes
                            // ''.
                            stdinWriter.WriteLine("chmod 777 '" + (device_ttysFile ?? string.Empty).Replace("'", "'\\''") + "'");
                            stdinWriter.WriteLine("exit");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }

                string output = p.StandardOutput.ReadToEnd();
                string errors = p.StandardError.ReadToEnd();

                p.WaitForExit();

                Console.WriteLine("Output: " + output);
                Console.WriteLine("Error: " + errors);

                // The thrown exception is caught by the outer handler, so a non-zero exit code
                // only ends up in the console log.
                if (p.ExitCode != 0)
                {
                    throw new Exception("SU command execution failed.");
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine("Exception: " + ex.Message);
        }

    }

    #endregion
}
