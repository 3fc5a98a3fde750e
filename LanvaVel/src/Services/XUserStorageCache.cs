/*
 * Points the base user storage cache at a "StorageCache" store in the app's local data folder, the
 * same folder the file logger writes to.
 */
using FenteTia.Storage;
using System;

namespace LanvaVel.Services
{
    class XUserStorageCache : UserStorageCache
    {
        public static readonly string DATA_FOLDER = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PrisaRix", "KalypsoX");

        public XUserStorageCache() : base(DATA_FOLDER, "StorageCache")
        { }
    }
}
