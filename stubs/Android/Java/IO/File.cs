// Stands in for Java.IO.File (Mono.Android): a path on the device's file system.
namespace Java.IO;

public class File : Java.Lang.Object
{
    public File(string path) => Path = path;

    public string Path { get; }

    public string AbsolutePath => System.IO.Path.GetFullPath(Path);

    public File AbsoluteFile => new(AbsolutePath);

    public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);

    public override string ToString() => Path;
}
