/*
 * Exposes two shared cache services, each resolved lazily from IoC.Kernel on first read unless a
 * setter has already supplied one.
 */
using FenteTia.Storage;
using LightInject;

namespace FenteTia
{
public static class CacheManager
{
    private static IMemoryCacheService _inMemoryCache;
    private static IStorageCacheService _UserStorageCache;


    public static IMemoryCacheService InMemoryCache {
        get {
            // IoC.Kernel must be assigned before the first read; setting this property to null
            // makes the next read resolve it again.
            if (_inMemoryCache == null) {
                _inMemoryCache = IoC.Kernel.GetInstance<IMemoryCacheService>();
            }
            return _inMemoryCache;
        }
        set {
            _inMemoryCache = value;
        }
    }

    public static IStorageCacheService UserStorageCache {
        get {
            if (_UserStorageCache == null) {
                _UserStorageCache = IoC.Kernel.GetInstance<IStorageCacheService>();
            }
            return _UserStorageCache;
        }
        set {
            _UserStorageCache = value;
        }
    }

}
}
