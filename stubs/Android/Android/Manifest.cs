// Stands in for Android.Manifest (Mono.Android): the names of the permissions an app can ask for.
namespace Android;

public static class Manifest
{
    public static class Permission
    {
        public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
        public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
    }
}
