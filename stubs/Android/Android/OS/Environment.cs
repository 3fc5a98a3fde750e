// Stands in for Android.OS.Environment (Mono.Android): the names of the standard storage folders.
namespace Android.OS;

public static class Environment
{
    public const string DirectoryDocuments = "Documents";
}
