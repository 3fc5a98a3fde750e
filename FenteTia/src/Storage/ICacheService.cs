/*
 * Defines a keyed async cache of typed objects with optional expiration, fetch-on-miss and
 * removal; IStorageCacheService adds overloads scoped by a category, which UserStorageCache maps
 * to a folder.
 */
using System;
using System.Threading.Tasks;

namespace FenteTia.Storage
{
    public interface ICacheService
    {
        Task<T> GetObjectAsync<T>(string key);
        /// <summary>
        /// Returns the stored value together with the time it was stored.
        /// </summary>
        Task<ValueTuple<T, DateTime>> GetObjectCreationAsync<T>(string key);
        Task<T[]> GetAllObjectsAsync<T>();
        Task<string[]> GetAllKeysStartsWithAsync(string startsWithkey);
        /// <summary>
        /// The fetch runs only when the key is missing or expired. A null result is returned without
        /// being stored.
        /// </summary>
        Task<T> GetOrInsertObjectAsync<T>(string key, Func<Task<T>> fetchAction,TimeSpan? expiration = null) where T : class;
        
        Task InsertObjectAsync<T>(string key, T value, TimeSpan? expiration = null) where T : class;
        Task RemoveObjectAsync<T>(string key);
        /// <summary>
        /// In UserStorageCache this clears every key in every category at once.
        /// </summary>
        Task VacuumAsync();
    }

    public interface IStorageCacheService: ICacheService
    {

        Task<T> GetObjectAsync<T>(string category, string key);
        Task<ValueTuple<T, DateTime>> GetObjectCreationAsync<T>(string category, string key);
        Task<T[]> GetAllObjectsAsync<T>(string category);
        /// <summary>
        /// In UserStorageCache seed skips that many stored files first and limit caps the number of
        /// results, while a limit of 0 or less returns everything.
        /// </summary>
        Task<T[]> GetAllObjectsAsync<T>(string category, int limit, int seed);
        Task<string[]> GetAllKeysStartsWithAsync(string category, string startsWithkey);
        Task<T> GetOrInsertObjectAsync<T>(string category, string key, Func<Task<T>> fetchAction, TimeSpan? expiration = null) where T : class;
        
        Task RemoveObjectAsync<T>(string category, string key);
       
        Task InsertObjectAsync<T>(string category, string key, T value, TimeSpan? expiration = null) where T : class;
    }
}
