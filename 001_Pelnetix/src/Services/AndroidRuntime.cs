/*
 * Supplies the Android answers to IRuntime: fixed platform flags, bundled files opened from the
 * application's assets, and a cache directory path chosen once on first use.
 */
using System;
using Android.Content;
using Android.OS;
using WelbeBex.Xplat;

namespace Pelnetix.Services
{
    public class AndroidRuntime : IRuntime
    {
        public bool iOS => false;

        public bool Android => true;

        public string CacheDirectoryPath => cacheDirectoryPath.Value;

        public System.IO.Stream LoadBundledAsset(string assetPath)
        {
            return global::Android.App.Application.Context.Assets.Open(assetPath);
        }

        /// <summary>
        /// Computed on first read and shared by all instances: the external cache when external
        /// storage is mounted, otherwise the internal cache.
        /// </summary>
        static Lazy<string> cacheDirectoryPath = new Lazy<string>(() =>
        {
            return global::Android.OS.Environment.ExternalStorageState == global::Android.OS.Environment.MediaMounted ? global::Android.App.Application.Context.ExternalCacheDir.AbsolutePath :
                global::Android.App.Application.Context.CacheDir.AbsolutePath;
        });
    }
}
