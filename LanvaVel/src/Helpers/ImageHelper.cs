/*
 * Builds image URLs on the connected server's IP and a fixed port under an Images path, with
 * backslashes turned into forward slashes.
 */
using System.Text;

namespace LanvaVel.Helpers;

static class ImageHelper
{
    public static string? MakeUrl(string? url)
    {
        // A null url returns null, and leading slashes are trimmed before the base is prepended.
        return url?.Replace(@"\", "/").TrimStart('/').Insert(0, "http://" + App.Model.CurrentConnectedServer!.Ip + ":31514/FENLEVIA/Images/");
    }

    public static string? MakeUrlAndSize(string directory, string? url, char size)
    {
        if (url is null)
        {
            return null;
        }

        url = url.Replace("\\", "/");

        string ext = System.IO.Path.GetExtension(url);
        // Only the file name is kept and any folders in the url are dropped; the directory
        // argument supplies the path instead.
        string filename = System.IO.Path.GetFileNameWithoutExtension(url);
        StringBuilder sb = new(filename);

        // For "a\b_s.png" with size 'l', "b_s" becomes "b_l", so the result ends in
        // "/Images/{directory}/b_l.png"; names without a suffix keep their name.
        if (filename.EndsWith("_s") || filename.EndsWith("_m") || filename.EndsWith("_l"))
        {
            sb.Remove(sb.Length - 1, 1);
            sb.Append(size);
        }

        sb.Append(ext);

        if (sb.Length > 0 && sb[0] == '/')
        {
            sb.Remove(0, 1);
        }

        sb.Insert(0, $"http://{(App.Model.CurrentConnectedServer!.Ip)}:31514/FENLEVIA/Images/{directory}/");

        return sb.ToString();
    }
}
