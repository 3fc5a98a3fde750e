/*
 * Contract to get a download folder path and to execute a file.
 */
namespace LanvaVel.Helpers
{
    public interface IAppUpdateService
    {
        void ExecuteFile( string file );

        string GetDownloadFolder();
    }
}
