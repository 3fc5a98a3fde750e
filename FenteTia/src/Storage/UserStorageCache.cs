/*
 * Stores cached objects as JSON files under rootPath/storageName/category/key, each wrapped with
 * its creation time and an optional lifetime in milliseconds. InsertObjectAsync creates the
 * category folder and overwrites the file; reads deserialize the wrapper and drop entries whose
 * lifetime has passed. Overloads without a category use the GUID of T as the folder name, so one
 * key under two types lands in two files. File work runs on the thread pool, and most reads
 * swallow exceptions, returning default values or partial results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace FenteTia.Storage
{
    public class UserStorageCache : IStorageCacheService
    {
        private string rootPath = null;
        private string storageName = null;

        /// <summary>
        /// Both values become the leading path segments, and VacuumAsync deletes everything beneath
        /// their combination.
        /// </summary>
        public UserStorageCache(string rootPath, string storageName)
        {
            this.rootPath = rootPath;
            this.storageName = storageName;
        }

        /// <summary>
        /// Reads every current entry stored by the key-only overloads for T, since those share the
        /// GUID folder.
        /// </summary>
        public Task<T[]> GetAllObjectsAsync<T>()
        {
            return this.GetAllObjectsAsync<T>(typeof(T).GUID.ToString());
        }

        /// <summary>
        /// Pages through the folder in Directory.GetFiles order. Example: limit 10 and seed 20 skip
        /// files 1 to 20, then collect up to 10 current entries from file 21 on; a limit of 0 or
        /// less reads every file and ignores seed.
        /// </summary>
        public async Task<T[]> GetAllObjectsAsync<T>(string category, int limit, int seed)
        {
            var result = new List<T>();
            var dir = Path.Combine(rootPath, storageName, category);
            await Task.Factory.StartNew(() =>
            {

                try
                {
                    if (Directory.Exists(dir))
                    {
                        var files = Directory.GetFiles(dir);
                        int count = 0;
                        foreach (var file in files)
                        {
                            // The short-circuit means count advances only when paging, and seed
                            // counts files, so expired or null entries inside the skipped range
                            // still use up the offset.
                            if (limit <= 0 || count++ >= seed)
                            {
                                using (FileStream fileStream = File.OpenRead(file))
                                {
                                    ObjectWrapper<T> o = JsonSerializer.Deserialize<ObjectWrapper<T>>(fileStream);
                                    if (o != null && o.IsCurrent())
                                    {
                                        // This check runs only after another current entry is
                                        // found, so the scan stops at entry limit plus one and the
                                        // result holds exactly limit items.
                                        if (limit > 0 && result.Count == limit)
                                            return;

                                        result.Add(o.Value);
                                    }

                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                }
            });
            // Any exception inside the scan, such as malformed JSON, ends it early, and whatever
            // was collected before it is returned.
            return result.ToArray();

        }

        public async Task<T[]> GetAllObjectsAsync<T>(string category)
        {
            var result = new List<T>();
            var dir = Path.Combine(rootPath, storageName, category);
            await Task.Factory.StartNew(() =>
            {

                try
                {
                    if (Directory.Exists(dir))
                    {
                        var files = Directory.GetFiles(dir);
                        foreach (var file in files)
                        {
                            using (FileStream fileStream = File.OpenRead(file))
                            {
                                var o = JsonSerializer.Deserialize<ObjectWrapper<T>>(fileStream);
                                // Null and expired entries are skipped but left on disk; only
                                // RemoveObjectAsync or VacuumAsync deletes files.
                                if (o != null && o.IsCurrent())
                                    result.Add(o.Value);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                }
            });
            // A failure on one file, for example a file holding another type, stops the loop, and
            // only the entries read so far are returned.
            return result.ToArray();

        }

        /// <summary>
        /// Returns default(T) when the file is missing, unreadable, holds null or has expired.
        /// </summary>
        public async Task<T> GetObjectAsync<T>(string category, string key)
        {
            // Dropping the creation time means callers cannot tell a missing or expired entry from
            // a stored default value.
            return (await GetObjectCreationAsync<T>(category, key)).Item1;
        }

        public async Task<T> GetObjectAsync<T>(string key)
        {
            return (await GetObjectCreationAsync<T>(key)).Item1;
        }

        public Task<(T, DateTime)> GetObjectCreationAsync<T>(string key)
        {
            return GetObjectCreationAsync<T>(typeof(T).GUID.ToString(), key);
        }

        /// <summary>
        /// Returns the value with its CreatedAt stamp, or (default(T), DateTime.MinValue) when the
        /// file is missing, expired or null, or fails to read or parse.
        /// </summary>
        public async Task<(T, DateTime)> GetObjectCreationAsync<T>(string category, string key)
        {
            T result = default(T);
            DateTime creationTime = DateTime.MinValue;

            // The key is used directly as the file name, so it must be usable as a single path
            // segment.
            var file = Path.Combine(rootPath, storageName, category, key);
            await Task.Factory.StartNew(() =>
            {
                try
                {
                    if (File.Exists(file))
                    {
                        using (FileStream fileStream = File.OpenRead(file))
                        {
                            ObjectWrapper<T> o = JsonSerializer.Deserialize<ObjectWrapper<T>>(fileStream);
                            if (o != null && o.IsCurrent())
                            {
                                result = o.Value;
                                creationTime = o.CreatedAt;
                            }
                            else
                                result = default(T);

                        }

                    }
                    else
                        result = default(T);
                }
                catch (Exception ex)
                {
                    result = default(T);
                }
            });
            return (result, creationTime);

        }

        public Task InsertObjectAsync<T>(string key, T value, TimeSpan? expiration = null) where T : class
        {
            return InsertObjectAsync<T>(typeof(T).GUID.ToString(), key, value, expiration);
        }
        /// <summary>
        /// Overwrites any existing file under the same key, so a second insert also restarts the
        /// expiry clock.
        /// </summary>
        public async Task InsertObjectAsync<T>(string category, string key, T value, TimeSpan? expiration = null) where T : class
        {
            var categDir = Path.Combine(rootPath, storageName, category);
            var file = Path.Combine(categDir, key);

            Directory.CreateDirectory(categDir);
            //if retried then we wait 
            bool retried = false;
            // some time an IOException can appear cause file is written more than one times at the same time
            // we retry in case of exception.
            while (true)
            {
                // The using declaration closes the stream at the end of the try block, so the
                // handle is released before the delay and the retry reopens the file.
                try
                {
                    using FileStream fileStream = File.Create(file);
                    // Without an expiration 0 is stored, which the reads take as never expiring.
                    ObjectWrapper<T> o = new ObjectWrapper<T>() { Value = value, CreatedAt = DateTime.Now, ExpiresInMilisec = expiration.HasValue ? (int)expiration.Value.TotalMilliseconds : 0 };
                    JsonSerializer.Serialize<ObjectWrapper<T>>(fileStream, o);
                    await fileStream.FlushAsync();
                    return;
                }
                catch(IOException ex)
                {
                    // Only one retry is made: a second IOException propagates to the caller, and
                    // other exception types are never caught here.
                    if(retried)
                    {
                        throw;
                    }
                    retried = true;
                    await Task.Delay(400);
                }
            }
            
        }

        /// <summary>
        /// Shape of every file on disk; all read paths deserialize into it and check IsCurrent
        /// before exposing Value.
        /// </summary>
        class ObjectWrapper<T>
        {
            public T Value { get; set; }
            public int ExpiresInMilisec { get; set; }
            /// <summary>
            /// Local time from DateTime.Now, compared against local time in IsCurrent. Example: a 5
            /// minute expiration stores 300000, so an entry created at 10:00:00 stays current
            /// through 10:05:00 inclusive.
            /// </summary>
            public DateTime CreatedAt { get; set; }

            /// <summary>
            /// An entry stored without an expiration (0) never expires.
            /// </summary>
            public bool IsCurrent() => ExpiresInMilisec == 0 || CreatedAt.AddMilliseconds(ExpiresInMilisec) >= DateTime.Now;
        }

        /// <summary>
        /// An exception from fetchAction is swallowed and null is returned, so a failed fetch looks
        /// like a null result; an entry that deserializes to null is also fetched again.
        /// </summary>
        public async Task<T> GetOrInsertObjectAsync<T>(string key, Func<Task<T>> fetchAction, TimeSpan? expiration = null) where T : class
        {
            T o = await this.GetObjectAsync<T>(key);
            if (o != null)
                return o;

            try
            {
                o = await fetchAction();
            }
            catch { }

            // The key-only insert writes to the same GUID folder for T that the lookup above read.
            if (o != null)
                await this.InsertObjectAsync<T>(key, o, expiration);

            return o;
        }

        public async Task<T> GetOrInsertObjectAsync<T>(string category, string key, Func<Task<T>> fetchAction, TimeSpan? expiration = null) where T : class
        {
            T o = await this.GetObjectAsync<T>(category, key);
            if (o != null)
                return o;

            try
            {
                o = await fetchAction();
            }
            catch { }

            if (o != null)
                await this.InsertObjectAsync<T>(category, key, o, expiration);

            return o;
        }

        public Task RemoveObjectAsync<T>(string key)
        {
            return RemoveObjectAsync<T>(typeof(T).GUID.ToString(), key);
        }
        /// <summary>
        /// Deleting a missing file does nothing; unlike the reads, an IO error here propagates
        /// through the awaited task.
        /// </summary>
        public async Task RemoveObjectAsync<T>(string category, string key)
        {
            await Task.Factory.StartNew(() =>
            {
                var file = Path.Combine(rootPath, storageName, category, key);
                if (File.Exists(file))
                    File.Delete(file);
            });
        }

        /// <summary>
        /// Recursively deletes the whole storage folder with every category and entry; any
        /// exception during the delete is ignored.
        /// </summary>
        public async Task VacuumAsync()
        {
            await Task.Factory.StartNew(() =>
            {
                var file = Path.Combine(rootPath, storageName);
                if (Directory.Exists(file))
                {
                    try
                    {

                        Directory.Delete(file, true);
                    }
                    catch (Exception ex)
                    {
                    }
                }

            });
        }

        /// <summary>
        /// An empty category starts the search at the storage root, and because subdirectories are
        /// searched too, matching keys from every category are returned.
        /// </summary>
        public Task<string[]> GetAllKeysStartsWithAsync(string startsWithkey)
        {
            return GetAllKeysStartsWithAsync("", startsWithkey);
        }

        /// <summary>
        /// Returns file names only, including expired entries since no file is opened; returns null
        /// rather than an empty array when the folder is missing or the search throws.
        /// </summary>
        public async Task<string[]> GetAllKeysStartsWithAsync(string category, string startsWithkey)
        {
            var dir = Path.Combine(rootPath, storageName, category);
            string[] results = null;

            await Task.Factory.StartNew(() =>
            {
                try
                {
                    if (Directory.Exists(dir))
                    {
                        // The prefix becomes a file-system pattern with a trailing *, so wildcard
                        // characters in startsWithkey act as wildcards. Example: prefix order_
                        // matches order_12 and order_99.
                        var files = Directory.GetFiles(dir, startsWithkey + "*", SearchOption.AllDirectories);
                        for (int n = 0; n < files.Length; n++)
                        {
                            files[n] = Path.GetFileName(files[n]);
                        }
                        results = files;
                    }
                }
                catch (Exception ex)
                {
                }
            });

            return results;
        }
    }
}
