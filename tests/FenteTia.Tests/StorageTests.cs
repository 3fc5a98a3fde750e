/*
 * Exercises UserStorageCache against a fresh temporary folder per test, and the finally block
 * deletes that folder even when an assertion fails. Entries are addressed by a section and a key.
 * The file check below shows they are stored at root/StorageCache/section/key, so a second cache
 * object over the same root reads what the first one wrote. The tests cover fetch-once caching,
 * null fetches, listing with paging, removal, vacuuming and expiration.
 */
using FenteTia.Models;
using FenteTia.Storage;

namespace FenteTia.Tests;

public class StorageTests
{
    [Fact]
    public async Task UserStorageCacheRoundTrip()
    {
        var root = Path.Combine(Path.GetTempPath(), "fentetia-tests-" + Guid.NewGuid());
        var cache = new UserStorageCache(root, "StorageCache");
        try
        {
            // The pattern EcatalogPageModel uses: fetched once, then served from the file.
            int fetches = 0;
            // The local function counts its calls, so the assertion can prove that the second
            // lookup never fetched.
            Task<PricelistModel[]> Fetch() { fetches++; return Task.FromResult(new[] { new PricelistModel { IdTimokat = 4, perig = "Βράδυ" } }); }
            await cache.GetOrInsertObjectAsync("pricelist", Fetch);
            // A new cache instance over the same root must serve this hit from the file, not from
            // anything the first object holds, so fetches stays at 1.
            var again = await new UserStorageCache(root, "StorageCache").GetOrInsertObjectAsync("pricelist", Fetch);
            Assert.Equal((1, 4, "Βράδυ"), (fetches, again[0].IdTimokat, again[0].perig));
            // A null fetch is not stored.
            Assert.Null(await cache.GetOrInsertObjectAsync<string>("c", "none", () => Task.FromResult<string>(null)));
            Assert.False(File.Exists(Path.Combine(root, "StorageCache", "c", "none")));

            for (int i = 0; i < 5; i++)
                await cache.InsertObjectAsync("customers", "cust" + i, new Customer { id = i });
            var (value, created) = await cache.GetObjectCreationAsync<Customer>("customers", "cust3");
            Assert.Equal(3, value.id);
            Assert.True(created > DateTime.Now.AddMinutes(-1));
            Assert.Equal(5, (await cache.GetAllObjectsAsync<Customer>("customers")).Length);
            // Paging: skip 1, take 3.
            Assert.Equal(3, (await cache.GetAllObjectsAsync<Customer>("customers", 3, 1)).Length);
            Assert.Equal(2, (await cache.GetAllObjectsAsync<Customer>("customers", 3, 3)).Length);
            Assert.Equal(5, (await cache.GetAllKeysStartsWithAsync("customers", "cust")).Length);

            await cache.RemoveObjectAsync<Customer>("customers", "cust3");
            Assert.Null(await cache.GetObjectAsync<Customer>("customers", "cust3"));
            // The pricelist entry, stored without an explicit lifetime, is expected to be gone
            // after VacuumAsync as well.
            await cache.VacuumAsync();
            Assert.Null(await cache.GetObjectAsync<PricelistModel[]>("pricelist"));
        }
        finally
        {
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }
    }

    [Fact]
    public async Task UserStorageCacheEntriesPastTheirExpirationAreMisses()
    {
        var root = Path.Combine(Path.GetTempPath(), "fentetia-tests-" + Guid.NewGuid());
        var cache = new UserStorageCache(root, "StorageCache");
        try
        {
            // A one-millisecond lifetime and the 50 ms delay below make this entry expired before
            // it is read, while the one-hour entry stays live.
            await cache.InsertObjectAsync("customers", "old", new Customer { id = 1 }, TimeSpan.FromMilliseconds(1));
            await cache.InsertObjectAsync("customers", "new", new Customer { id = 2 }, TimeSpan.FromHours(1));
            await Task.Delay(50);
            Assert.Null(await cache.GetObjectAsync<Customer>("customers", "old"));
            Assert.Equal(2, (await cache.GetObjectAsync<Customer>("customers", "new")).id);
            // Listing skips expired entries too, both unpaged and paged, so only the id 2 customer
            // comes back.
            Assert.Equal(2, Assert.Single(await cache.GetAllObjectsAsync<Customer>("customers")).id);
            Assert.Equal(2, Assert.Single(await cache.GetAllObjectsAsync<Customer>("customers", 5, 0)).id);
            // The stale entry is fetched again.
            Assert.Equal(3, (await cache.GetOrInsertObjectAsync("customers", "old", () => Task.FromResult(new Customer { id = 3 }))).id);
        }
        finally
        {
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }
    }
}
