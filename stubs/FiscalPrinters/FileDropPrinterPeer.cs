// Stand-in for a file-drop fiscal printer (IpCash, Prolink): the device side that takes the
// command files PrisaRix.Hardware.Fiscal's Filebase printers write into a shared folder. Collect()
// picks up every file there, as the device would, records its text and removes it.
using System.Text;

namespace FiscalPrinters;

public class FileDropPrinterPeer
{
    private readonly Encoding encoding;
    private readonly List<string> received = new();

    public string Folder { get; }
    public IReadOnlyList<string> Received => received;

    public FileDropPrinterPeer(string folder, Encoding encoding)
    {
        Folder = folder;
        this.encoding = encoding;
        Directory.CreateDirectory(folder);
    }

    /// <summary>Reads and removes the files waiting in the folder, oldest first; returns their texts.</summary>
    public IReadOnlyList<string> Collect()
    {
        var texts = new List<string>();
        foreach (var file in new DirectoryInfo(Folder).GetFiles().OrderBy(f => f.LastWriteTimeUtc))
        {
            texts.Add(File.ReadAllText(file.FullName, encoding));
            file.Delete();
        }
        received.AddRange(texts);
        return texts;
    }
}
