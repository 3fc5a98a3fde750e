namespace FenteTia.Storage
{
    /// <summary>
    /// The key-only cache kept in memory for the life of the process.
    /// </summary>
    public interface IMemoryCacheService : ICacheService
    {
    }
}
