/*
 * Keeps cached values in one concurrent dictionary keyed by string. Every typed read goes through
 * TryGet, which drops an entry only when it is read after its lifetime has passed, so expired
 * entries stay until then or until VacuumAsync clears them all. Inserts overwrite any entry with
 * the same key and restart its clock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FenteTia.Storage
{
    /// <summary>
    /// In-memory cache: each key holds the value, its creation time and an optional lifetime after
    /// which the entry is dropped.
    /// </summary>
    public class MemoryCacheService : IMemoryCacheService
    {
        private readonly ConcurrentDictionary<string, (object Value, DateTime CreatedAt, TimeSpan? Expiration)> entries = new();

        private bool TryGet<T>(string key, out (object Value, DateTime CreatedAt, TimeSpan? Expiration) entry)
        {
            if (entries.TryGetValue(key, out entry))
            {
                // Expiry is checked only on read: an entry made at 10:00 with a 5-minute lifetime
                // and read at 10:06 is 6 minutes old, so it is removed and the read misses.
                if (entry.Expiration.HasValue && DateTime.Now - entry.CreatedAt > entry.Expiration.Value)
                {
                    entries.TryRemove(key, out _);
                    return false;
                }
                // A value of another type counts as a miss but stays stored.
                return entry.Value is T;
            }
            return false;
        }

        public Task<T> GetObjectAsync<T>(string key)
        {
            // A miss returns default(T): null for classes, zero for numbers.
            return Task.FromResult(TryGet<T>(key, out var entry) ? (T)entry.Value : default(T));
        }

        public Task<(T, DateTime)> GetObjectCreationAsync<T>(string key)
        {
            return Task.FromResult(TryGet<T>(key, out var entry) ? ((T)entry.Value, entry.CreatedAt) : (default(T), DateTime.MinValue));
        }

        public Task<T[]> GetAllObjectsAsync<T>()
        {
            var values = new List<T>();
            foreach (var key in entries.Keys)
            {
                if (TryGet<T>(key, out var entry))
                    values.Add((T)entry.Value);
            }
            return Task.FromResult(values.ToArray());
        }

        public Task<string[]> GetAllKeysStartsWithAsync(string startsWithkey)
        {
            // Keys are listed without the expiry check, so expired entries not yet read still
            // appear.
            return Task.FromResult(entries.Keys.Where(k => k.StartsWith(startsWithkey)).ToArray());
        }

        public async Task<T> GetOrInsertObjectAsync<T>(string key, Func<Task<T>> fetchAction, TimeSpan? expiration = null) where T : class
        {
            T o = await GetObjectAsync<T>(key);
            if (o != null)
                return o;

            try
            {
                o = await fetchAction();
            }
            catch { }

            if (o != null)
                await InsertObjectAsync(key, o, expiration);

            return o;
        }

        public Task InsertObjectAsync<T>(string key, T value, TimeSpan? expiration = null) where T : class
        {
            entries[key] = (value, DateTime.Now, expiration);
            return Task.CompletedTask;
        }

        public Task RemoveObjectAsync<T>(string key)
        {
            entries.TryRemove(key, out _);
            return Task.CompletedTask;
        }

        public Task VacuumAsync()
        {
            entries.Clear();
            return Task.CompletedTask;
        }
    }
}
