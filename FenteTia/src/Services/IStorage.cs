/*
 * Exposes two folder paths, a data folder and a roaming folder.
 */
namespace FenteTia.Services
{
    public interface IStorage
    {
        public string DataFolder { get; }

        public string RoamingFolder { get; }

    }
}
